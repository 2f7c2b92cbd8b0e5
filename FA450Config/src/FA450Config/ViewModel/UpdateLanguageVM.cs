using System.IO.Ports;
using FA450_ModBusLib;
using FA450Config.Settings;

namespace FA450Config.ViewModel
{
    /// <summary>
    /// Writes a language (font) file into the font area of an FA500-class device.
    /// </summary>
    public class UpdateLanguageVM : UpdateVM<FA500UpdateSerial>
    {
        /// <param name="reference">The main view model (FA450ConfigVM) of the connected device.</param>
        public UpdateLanguageVM(object reference)
            : base(CreateUpdater((FA450ConfigVM)reference), "Select language file",
                "Language (*.bin)|*.bin|All files (*.*)|*.*", ProgramSettings.Instance.LanguagePath)
        {
        }

        /// <summary>
        /// UpdateFont closes the serial port at the end; over Ethernet an unused port stands in.
        /// </summary>
        private static FA500UpdateSerial CreateUpdater(FA450ConfigVM mainVM)
        {
            return new FA500UpdateSerial(mainVM.getSensor(), mainVM.Ethernet ? new SerialPort() : mainVM.serialPort);
        }

        protected override string ReadHeader(string filePath)
        {
            FontHeader header = Updater.getFontHdr(filePath);
            ProgramSettings.Instance.LanguagePath = filePath;
            return "Signature: 0x" + header.Signature.ToString("X8")
                + "\nVersion: " + SensorUpdate.Codeversion2String(header.Version)
                + "\nLength: " + header.Length + " bytes";
        }

        protected override void RunUpdate(string filePath)
        {
            Updater.UpdateFont(filePath);
        }
    }
}
