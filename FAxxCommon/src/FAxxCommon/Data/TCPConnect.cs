/*
 * Plain holder for a TCP endpoint: IP model, port and socket timeout, kept in public fields that
 * raise no notifications.
 */
using MvvmFoundation.Wpf;

namespace FAxxCommon.Data
{
    public class TCPConnect : ObservableObject
    {
        public IpAddressModel IP;
        public int Port;
        public int SocketTimeout;
    }
}
