/*
 * Bindable copy of Modbus TCP connection settings (port, unit id, word order, socket timeout) that
 * converts to and from the library's ModbusTcpSettings object.
 */
using MvvmFoundation.Wpf;
using ModbusLib;
using FA450_ModBusLib;

namespace FAxxCommon.Data
{
    public class ModbusTcpData:ObservableObject
    {
        #region Members

        private uint _port;
        private uint _id;
        private eMbWordOrder _wordOder;
        private uint _SocketTimeout;

        #endregion

        #region Properties

        public uint Port
        {
            get => _port;
            set
            {
                _port = value;
                RaisePropertyChanged("Port");
            }
        }

        public uint Id
        {
            get => _id;
            set
            {
                _id = value;
                RaisePropertyChanged("Id");
            }
        }

        public eMbWordOrder WordOder
        {
            get => _wordOder;
            set
            {
                _wordOder = value;
                RaisePropertyChanged("WordOder");
            }
        }

        public uint SocketTimeout
        {
            get => _SocketTimeout;
            set
            {
                _SocketTimeout = value;
                RaisePropertyChanged("SocketTimeout");
            }
        }
        #endregion

        /// <summary>
        /// Builds a fresh settings object from the current values. Later edits here do not affect
        /// an object already returned.
        /// </summary>
        public ModbusTcpSettings GetSettings()
        {
            return new ModbusTcpSettings()
            {
                Id = _id,
                Port = _port,
                WordOrder = _wordOder,
                SocketTimeout = SocketTimeout
            };
        }

        /// <summary>
        /// Assigns through the properties rather than the fields, so each of the four values raises
        /// its own change notification for bound views.
        /// </summary>
        public void Set(ModbusTcpSettings set)
        {
            Id = set.Id;
            Port = set.Port;
            WordOder = set.WordOrder;
            SocketTimeout= set.SocketTimeout;
        }
    }
}
