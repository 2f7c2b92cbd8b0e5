/*
 * Groups a device's network configuration (DHCP flag, IP, MAC, host name, gateway, mask, DNS) into
 * notifying properties. The addresses are wrapped in models that keep raw bytes alongside display
 * strings and, for MAC, a numeric form.
 */
using MvvmFoundation.Wpf;
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace FAxxCommon.Data
{
    public class EthernetData : ObservableObject
    {
        private bool _isDHCPEnabled;
        private IpAddressModel _ipAddress;
        private MacAddressModel _mac;
        private string _hostName;
        private IpAddressModel _gateway;
        private IpAddressModel _mask;
        private IpAddressModel _dns;

        public bool IsDHCPEnabled
        {
            get { return _isDHCPEnabled; }
            set
            {
                _isDHCPEnabled = value;
                RaisePropertyChanged("IsDHCPEnabled");
            }
        }

        public IpAddressModel IpAddress
        {
            get { return _ipAddress; }
            set
            {
                _ipAddress = value;
                RaisePropertyChanged("IpAddress");
            }
        }

        public MacAddressModel Mac
        {
            get { return _mac; }
            set
            {
                _mac = value;
                RaisePropertyChanged("Mac");
            }
        }

        public string HostName
        {
            get { return _hostName; }
            set
            {
                _hostName = value;
                RaisePropertyChanged("HostName");
            }
        }

        public IpAddressModel Gateway
        {
            get { return _gateway; }
            set
            {
                _gateway = value;
                RaisePropertyChanged("Gateway");
            }
        }

        public IpAddressModel Mask
        {
            get { return _mask; }
            set
            {
                _mask = value;
                RaisePropertyChanged("Mask");
            }
        }

        public IpAddressModel Dns
        {
            get { return _dns; }
            set
            {
                _dns = value;
                RaisePropertyChanged("Dns");
            }
        }
    }

    /// <summary>
    /// Wraps an IP address as raw bytes. The Address and AddressString properties are derived
    /// copies that are refreshed only by the constructor and by reading Bytes.
    /// </summary>
    public class IpAddressModel : ObservableObject
    {
        private byte[] _bytes;

        public IpAddressModel(IPAddress adr)
        {
            Address = adr;
            // Reads the bytes from adr, so adr must be non-null.
            _bytes = adr.GetAddressBytes();
            AddressString = ToString();
        }

        public IPAddress Address { get; set; }
        public String AddressString { get; set; }

        public byte[] Bytes
        {
            get
            {
                // Address and AddressString are rebuilt on every read. After assigning Bytes, both
                // keep their old values until Bytes is read again.
                Address = new IPAddress(_bytes);
                AddressString = ToString();
                return _bytes;
            }
            set
            {
                _bytes = value;
            }
        }

        public override string ToString()
        {
            return _bytes[0] + "." + _bytes[1] + "." + _bytes[2] + "." + _bytes[3];
        }
    }

    public class MacAddressModel : ObservableObject
    {
        private byte[] _bytes;
        private string _addressString;

        /// <summary>
        /// Derives three forms of a MAC address from one PhysicalAddress: raw bytes, a hyphenated
        /// hex string and a 64-bit number. At least six bytes are required.
        /// </summary>
        public MacAddressModel(PhysicalAddress adr)
        {
            Address = adr;
            _bytes = adr.GetAddressBytes();

            // Each byte is written as two uppercase hex digits joined by hyphens, for example
            // 00-1A-2B-3C-4D-5E.
            _addressString =
                    _bytes[0].ToString("X2") + "-" + // Mac Address
                    _bytes[1].ToString("X2") + "-" + // Mac Address
                    _bytes[2].ToString("X2") + "-" + // Mac Address
                    _bytes[3].ToString("X2") + "-" + // Mac Address
                    _bytes[4].ToString("X2") + "-" + // Mac Address
                    _bytes[5].ToString("X2");           // Mac Address

            byte[] addressBytes = new byte[6];
            Array.Copy(_bytes, addressBytes, 6);
            // Reversing puts the last MAC byte at index 0. After padding to eight bytes,
            // BitConverter on a little-endian machine makes the first MAC byte the most
            // significant, so 00-1A-2B-3C-4D-5E becomes 0x001A2B3C4D5E.
            addressBytes = addressBytes.Reverse().ToArray();
            byte[] longEncAddress = new byte[8];
            Array.Copy(addressBytes, longEncAddress, 6);
            AddressULong = BitConverter.ToUInt64(longEncAddress, 0);
        }

        public byte[] Bytes => _bytes;
        public PhysicalAddress Address { get; set; }
        public ulong AddressULong { get; set; }

        public string AddressString
        {
            get { return _addressString; }
            // Replacing the string raises a notification but does not change Bytes, Address or
            // AddressString-derived numbers.
            set
            {
                _addressString = value;
                RaisePropertyChanged("AddressString");
            }
        }

        public bool IsLocal()
        {
            // Tests the locally administered bit (0x02) of the first byte of Address, not of the
            // cached bytes. For example, 02-00-00-00-00-01 is local.
            if ((Address.GetAddressBytes()[0] & 0x02) == 0x02)
                return true;

            return false;
        }

        /// <summary>
        /// Inverse of AddressULong: the low six bytes of value are taken and reversed, so
        /// 0x001A2B3C4D5E gives 00-1A-2B-3C-4D-5E. The top two bytes of value are dropped.
        /// </summary>
        public static PhysicalAddress ConvertToPhysicalAddress(ulong value)
        {
            byte[] longEncAddress = BitConverter.GetBytes(value);
            byte[] addressBytes = new byte[6];
            Array.Copy(longEncAddress, addressBytes, 6);
            addressBytes = addressBytes.Reverse().ToArray();
            return new PhysicalAddress(addressBytes);
        }
    }
}
