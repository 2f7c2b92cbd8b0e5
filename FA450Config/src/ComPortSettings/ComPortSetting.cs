/*
 * Wraps one SerialPort as a bindable view model: each setting property reads and writes the port
 * directly and raises a change notification, while the list properties supply the choices a view
 * offers. Setting the port name and rescanning the ports broadcast "CheckConnection" through
 * App.Messenger so other view models can react. UpdatePortListCommand, gated by Enabled, raises a
 * change on portnameList, which makes bound views read that getter again and so rescan the
 * system's ports.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using MvvmFoundation.Wpf;
using FA450Config;

namespace ComPortSettings
{
  public class ComPortSetting: ObservableObject 
  {
        private SerialPort _serialport;

        /// <summary>
        /// A null argument is replaced by a new SerialPort with its library defaults; otherwise the
        /// caller's port object itself is used, so settings changed here change that port.
        /// </summary>
        public ComPortSetting(SerialPort serialpor)
        {
            if (serialpor != null)
            {
                _serialport = serialpor;
            }
            else
            {
                _serialport = new SerialPort();
            }
        }
        public ComPortSetting()
        {
          // The defaults below go through the property setters, so they already raise change
          // notifications and, through portname, send "CheckConnection" during construction.
          _serialport = new SerialPort();         
          string[] names = SerialPort.GetPortNames();
          // GetPortNames is not sorted here, unlike portnameList; with no ports, null makes the
          // portname setter store a blank name and report false.
          portname = names.Length > 0 ? names[0] : null; //default value
          parity = Parity.Even;  //default value
          stopbits = StopBits.One; //default value
          baudrate = 19200;  //default value
          databits = 8;  //default vlaue
        }
        //シリアルポート設定
        public SerialPort serialport
        {
            get { return _serialport; }
        }

        // Properties
        // parity リスト
        public List<string> parityList
        {
          get
          {
            // リストに格納する
            List<string> list = new List<string>(Enum.GetNames(typeof(Parity)));
            // Mark and Space are left out of the choices, but parityValue still accepts them
            // because it looks names up in the full enum list.
            list.Remove(Parity.Mark.ToString());
            list.Remove(Parity.Space.ToString());
            return list;
          }
        }
        //parityの値の代入と取得
        public string parityValue
        {
            get { return serialport.Parity.ToString(); }
            set
            {
                // Enum.GetNames lists names in value order, so the index equals the numeric value:
                // "Even" sits at index 2 and maps to Parity.Even; an unknown name gives -1, which
                // the SerialPort setter rejects with an exception.
                this.parity = (Parity)(new List<string>(Enum.GetNames(typeof(Parity)))).IndexOf(value);
            }
        }

        //★　Parity
        public Parity parity
        {
          get { return serialport.Parity; }
          set 
          {
            serialport.Parity = value;
            // Only the change of parityValue is raised; bindings to parity itself get no
            // notification.
            RaisePropertyChanged("parityValue");
          }
        }
        // stopbit リスト
        public List<string> stopbitList
        {
            get {
              List<string> list = new List<string>(Enum.GetNames(typeof(StopBits)));
              // OnePointFive and None are removed from the choices only; stopbitValue still looks
              // names up in the full enum list.
              list.Remove(StopBits.OnePointFive.ToString());
              list.Remove(StopBits.None.ToString());
              return list; }
        }
        //stopbitの値の取得と代入
        public string stopbitValue
        {
            get { return serialport.StopBits.ToString(); }
            set
            {
                // Same index lookup as parityValue: "Two" sits at index 2, which is StopBits.Two.
                this.stopbits = (StopBits)(new List<string>(Enum.GetNames(typeof(StopBits)))).IndexOf(value);
            }
        }

        //★stopbit
        public StopBits stopbits
        {
          get { return serialport.StopBits; }
          set
          {
            serialport.StopBits = value;
            RaisePropertyChanged("stopbitValue");
          }
        }


        // baudrateリスト
        public List<int> baudrateList
        {
            get { 
              // A new list is built on every read.
              return new List<int>{1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200};
            }
        }

        //★　baudrate
        public int baudrate
        {
          get { return serialport.BaudRate; }
          set {
            serialport.BaudRate = value;
            RaisePropertyChanged("baudrate");
          }
        }

        // portlistの呼び出しバッファ
        private List<string> _portnamelist;
        //ポート名リスト
        public List<string> portnameList
        {
          get
          {
            // Rebuilt on every read, so each refresh rescans and sorts the ports; the field only
            // holds the last scan.
            _portnamelist = new List<string>(SerialPort.GetPortNames());
            _portnamelist.Sort();
            foreach(string porname in _portnamelist)
            {
              // A current port still present reports a possible connection; an absent one sends
              // nothing, so the last "CheckConnection" state stays.
              if(porname.Equals(portname))
              {
                App.Messenger.NotifyColleagues("CheckConnection", true);
                break;
              }
            }
            return _portnamelist;
          }
        }

        // ★ portname
        public string portname
        {
          get { return serialport.PortName; }
          set
          {
            // Null stores a blank name and reports the connection unavailable; any other name,
            // even one not present, reports it available.
            if(value == null)
            {
              serialport.PortName = " ";
              App.Messenger.NotifyColleagues("CheckConnection", false);
            }
            else
            {
              serialport.PortName = value;
              App.Messenger.NotifyColleagues("CheckConnection", true);
            }
            RaisePropertyChanged("portname");
          }
        }

        // databitリスト
        public List<int> databitsList
        {
          get
          {
            return new List<int> { 7, 8};
          }
        }
        // databits
        public int databits
        {
          get { return serialport.DataBits; }
          set
          {
            serialport.DataBits = value;
            RaisePropertyChanged("databits");
          }
        }

        //ラベル表示切り替え（connect/disconnect）
        public string Buttonlabel
        {
          get
          {
            if (serialport.IsOpen)
            {
              return "Disonnect";
            }
            else
            {
              return "Connect";
            }
          }
        }
        
        // Portname Refresh
        public void refresh_PortNameList()
        {
          // The raised change makes bound views call the portnameList getter again, which does the
          // actual rescan.
          RaisePropertyChanged("portnameList");
        }

        // Update Command Enable(View)
        private bool _Enabled = true;
        /// <summary>
        /// Read by CanUpdate, so false disables UpdatePortListCommand.
        /// </summary>
        public bool Enabled
        {
          get { return _Enabled; }
          set
          {
              _Enabled = value;
              RaisePropertyChanged("Enabled");
          }
        }

        /// <summary>
        /// Port update Command
        /// </summary>
        ///
        private RelayCommand _UpdateCommand;
        public RelayCommand UpdatePortListCommand
        {
          get
          {
            // Created on first read and reused afterwards.
            if (_UpdateCommand == null)
            {
              _UpdateCommand = new RelayCommand(
                  () => UpdatePortList(),
                  () => CanUpdate());
            }
            return _UpdateCommand;
          }
        }

        /// <summary>
        /// Port update
        /// </summary>
        private bool CanUpdate()
        {
          return Enabled;
        }

        /// <summary>
        /// Port update
        /// </summary>
        ///
        private void UpdatePortList()
        {
          refresh_PortNameList();
        }
    }
}
