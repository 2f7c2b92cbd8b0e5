using FAxxCommon.Data;
using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Data;

namespace FA450Config
{
    /// <summary>
    /// Shows an IpAddressModel as dotted text and turns the text typed back into a new
    /// IpAddressModel. Binding AddressString alone would not do for editing: the view model writes
    /// the model's Address, which a changed AddressString leaves as it was.
    /// </summary>
    public class IpAddressConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as IpAddressModel)?.AddressString ?? "";
        }

        /// <summary>
        /// Only four dotted numbers make an address, e.g. "192.168.1.50"; other text leaves the
        /// bound address unchanged and marks the box invalid.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = (value as string ?? "").Trim();
            if (text.Split('.').Length == 4 && IPAddress.TryParse(text, out IPAddress address)
                && address.AddressFamily == AddressFamily.InterNetwork)
            {
                return new IpAddressModel(address);
            }
            return DependencyProperty.UnsetValue;
        }
    }
}
