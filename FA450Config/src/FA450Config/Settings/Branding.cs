using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Utilities;

namespace FA450Config.Settings
{
    /// <summary>
    /// The texts of the title and the About box and the code signatures of the devices this
    /// program serves, read from Branding.xml beside the program.
    /// </summary>
    public class Branding : Settings<Branding>
    {
        private static Branding _instance;

        public string AppHeader;
        public bool AboutMenuEnable;
        public string Developer;
        public string Company;
        public string CompanyWebsite;
        public string Copyright;

        /// <summary>
        /// Code signatures as hexadecimal text, e.g. 0x71482155.
        /// </summary>
        [XmlArrayItem("Signature")]
        public List<string> CodeSignatures = new List<string>();

        /// <summary>
        /// The branding, read on first use.
        /// </summary>
        public static Branding Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Branding.xml"), FileAccess.Read);
                }
                return _instance;
            }
        }

        /// <summary>
        /// Whether a device with this code signature is served.
        /// </summary>
        public bool ContainsSignature(int signature)
        {
            return CodeSignatures.Exists(s => (int)Convert.ToUInt32(s, 16) == signature);
        }
    }
}
