/*
 * Plain property bags for an IO-Link description: IoLinkData holds an Identification with vendor
 * and device IDs and a DeviceInfo with vendor and product texts, all kept as strings.
 */
namespace FA450Config.Model
{
    /// <summary>
    /// An IO-Link description file (JSON).
    /// </summary>
    public class IoLinkData
    {
        public Identification Identification { get; set; }
        public DeviceInfo DeviceInfo { get; set; }
    }

    public class Identification
    {
        /// <summary>
        /// Strings, not numbers: no parsing or range check of the IDs happens in this class.
        /// </summary>
        public string VendorID { get; set; }
        public string DeviceID { get; set; }
    }

    public class DeviceInfo
    {
        public string VendorName { get; set; }
        public string VendorText { get; set; }
        public string ProductName { get; set; }
        public string ProductID { get; set; }
        public string ProductText { get; set; }
        public string ProductURI { get; set; }
    }
}
