/*
 * Finds Modbus TCP devices in an IPv4 range. Search turns the two typed addresses into 32-bit
 * numbers, checks the range, then starts one Probe per address at once and waits for all of them.
 * Each Probe connects with a timeout, reads the code signature off the UI thread and yields a
 * FoundSensor or null; the non-null results fill Sensors in address order. _isSearching disables
 * SearchCommand while a search runs, and Choose sends the selected address and port to the main
 * view model.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows.Input;
using FA450Config.Model;
using FAxxCommon;
using FAxxCommon.Data;
using ModbusLib;
using MvvmFoundation.Wpf;
using NModbus;

namespace FA450Config.ViewModel
{
    /// <summary>
    /// Ethernet search: probes every address of the range the user types (at most 256) on the
    /// Modbus TCP port, reads the code signature of each device that answers and lists it with its
    /// type name. The one chosen goes to the main view model with "EthernetSearchView_Closed".
    /// </summary>
    public class EthernetSearchVM : ObservableObject
    {
        /// <summary>
        /// Connect and answer timeout of each probe in ms.
        /// </summary>
        private const int ProbeTimeout = 500;
        private const int MaxAddresses = 256;

        private string _FromAddress = "192.168.1.1";
        private string _ToAddress = "192.168.1.254";
        private ushort _Port = 502;
        private string _Status = "";
        private bool _isSearching;
        private FoundSensor _SelectedSensor;
        private RelayCommand _SearchCommand;
        private RelayCommand _ChooseCommand;

        /// <summary>
        /// A device that answered: its address and type name.
        /// </summary>
        public class FoundSensor
        {
            public FoundSensor(IPAddress address, string typeName)
            {
                Address = address;
                TypeName = typeName;
            }

            public IPAddress Address { get; }
            public string TypeName { get; }

            public override string ToString()
            {
                return Address + "   " + TypeName;
            }
        }

        public ObservableCollection<FoundSensor> Sensors { get; } = new ObservableCollection<FoundSensor>();

        public string FromAddress
        {
            get { return _FromAddress; }
            set
            {
                _FromAddress = value;
                RaisePropertyChanged("FromAddress");
            }
        }

        public string ToAddress
        {
            get { return _ToAddress; }
            set
            {
                _ToAddress = value;
                RaisePropertyChanged("ToAddress");
            }
        }

        public ushort Port
        {
            get { return _Port; }
            set
            {
                _Port = value;
                RaisePropertyChanged("Port");
            }
        }

        public string Status
        {
            get { return _Status; }
            private set
            {
                _Status = value;
                RaisePropertyChanged("Status");
            }
        }

        public FoundSensor SelectedSensor
        {
            get { return _SelectedSensor; }
            set
            {
                _SelectedSensor = value;
                RaisePropertyChanged("SelectedSensor");
            }
        }

        public RelayCommand SearchCommand
        {
            get
            {
                return _SearchCommand ?? (_SearchCommand = new RelayCommand(Search, () => !_isSearching));
            }
        }

        public RelayCommand ChooseCommand
        {
            get
            {
                return _ChooseCommand ?? (_ChooseCommand = new RelayCommand(Choose, () => SelectedSensor != null));
            }
        }

        /// <summary>
        /// Probes the whole range at once and lists the devices that answered, in address order.
        /// </summary>
        private async void Search()
        {
            uint first, last;
            try
            {
                first = ToUInt32(FromAddress);
                last = ToUInt32(ToAddress);
                if (last < first || last - first >= MaxAddresses)
                {
                    throw new ArgumentException("The range must hold 1 to " + MaxAddresses + " addresses.");
                }
            }
            catch (Exception exception)
            {
                // Unparsable text, an IPv6 address or a bad range ends here; the list of the
                // previous search stays and no probe starts.
                Status = exception.Message;
                return;
            }
            _isSearching = true;
            Sensors.Clear();
            Status = "Searching...";
            CommandManager.InvalidateRequerySuggested();

            // The port is read once, so every probe of this search uses the same value.
            ushort port = Port;
            // Task.WhenAll returns results in task order, so index i always belongs to address
            // first + i, whatever order the devices answer in.
            FoundSensor[] found = await Task.WhenAll(Enumerable.Range(0, (int)(last - first) + 1)
                .Select(i => Probe(FromUInt32(first + (uint)i), port)));
            // Null marks an address that timed out, refused the connection or failed the signature
            // read.
            foreach (FoundSensor sensor in found.Where(s => s != null))
            {
                Sensors.Add(sensor);
            }
            Status = Sensors.Count + " device(s) found.";
            _isSearching = false;
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// The device at the address, or null when none answers there.
        /// </summary>
        private static async Task<FoundSensor> Probe(IPAddress address, ushort port)
        {
            // Disposing the client closes the socket on every path, including the timeout return
            // while ConnectAsync is still pending.
            using (TcpClient client = new TcpClient())
            {
                try
                {
                    Task connect = client.ConnectAsync(address, port);
                    // The connect races ProbeTimeout; the probes run at once, so the waits of
                    // addresses without a device do not add up.
                    if (await Task.WhenAny(connect, Task.Delay(ProbeTimeout)) != connect)
                    {
                        return null;
                    }
                    // Awaiting the finished task rethrows a refused or failed connect, which the
                    // catch turns into null.
                    await connect;
                    // ReadSignature blocks on Modbus calls, so it runs on a pool thread rather
                    // than the UI thread this method resumes on.
                    uint signature = await Task.Run(() => ReadSignature(client));
                    return new FoundSensor(address, SensorType.getTypeName(signature));
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Reads the code signature over Modbus TCP, in the word order the device uses there.
        /// </summary>
        private static uint ReadSignature(TcpClient client)
        {
            Sensor sensor = new Sensor { MBMaster = new ModbusFactory().CreateMaster(client), SlaveId = 0 };
            // Reads also time out after ProbeTimeout, so a listener that does not answer Modbus
            // also ends as null.
            sensor.MBMaster.Transport.ReadTimeout = ProbeTimeout;
            // The word-order register is read first; any value other than ABCD is taken as CDAB,
            // and the 32-bit signature read after it depends on this choice.
            sensor.WordOrder = sensor.GetMBTCWordOrder() == (ushort)eMbWordOrder.ABCD ? eMbWordOrder.ABCD : eMbWordOrder.CDAB;
            return sensor.GetCodeSigApp();
        }

        private void Choose()
        {
            // EthernetSearchView closes on this same message.
            App.Messenger.NotifyColleagues("EthernetSearchView_Closed", new TCPConnect
            {
                IP = new IpAddressModel(SelectedSensor.Address),
                Port = Port,
                SocketTimeout = ProbeTimeout
            });
        }

        private static uint ToUInt32(string text)
        {
            // IPAddress.Parse throws a FormatException on text that is not an address; an IPv6
            // address gives 16 bytes and is refused below.
            byte[] bytes = IPAddress.Parse(text).GetAddressBytes();
            if (bytes.Length != 4)
            {
                throw new FormatException("Only IPv4 addresses can be searched.");
            }
            return (uint)(bytes[0] << 24 | bytes[1] << 16 | bytes[2] << 8 | bytes[3]);
        }

        private static IPAddress FromUInt32(uint address)
        {
            return new IPAddress(new[] { (byte)(address >> 24), (byte)(address >> 16), (byte)(address >> 8), (byte)address });
        }
    }
}
