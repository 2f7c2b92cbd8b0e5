/*
 * Configures one sensor over Modbus from the main window. It can reach the sensor over a serial
 * port, through a CA5xx or DP500 adapter, or over TCP. It reads the sensor's identity and settings
 * and exposes a RelayCommand for each read or write the view offers. ConnectTask runs on a pool
 * thread: InitModbusMaster builds the master, TestSensorConnection picks the word order and reads
 * basic data and user settings, and RealTimeTask then polls live values about once a second until
 * it is cancelled or a read fails. Command handlers generally wrap a lower-case worker in a try
 * that shows a message box, while the connect path calls the same workers directly so their
 * exceptions end the attempt. _fa450Sens and _modbusEvrato share one link, so StopRealTimeTask
 * runs before dialogs, factory mode or disconnects take over the device, and changes to bound
 * lists made on worker threads go through _dispatcher.
 */
using ComPortSettings;
using FA450Config.Model;
using FA450Config.Settings;
using FA450Config.View;
using FA450_ModBusLib;
using FAxxCommon;
using FAxxCommon.Data;
using HumCalibration;
using ModbusLib;
using MvvM_Helpers;
using MvvmFoundation.Wpf;
using Newtonsoft.Json;
using NModbus;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Utilities;
using FA450Config.Data;

namespace FA450Config.ViewModel
{
    /// <summary>
    /// View model of the main window. It holds the link to one sensor, the data read from it and
    /// every command the view binds. Connecting and polling run on worker tasks, so collection
    /// updates made there go through the dispatcher.
    /// </summary>
    public class FA450ConfigVM : ObservableObject, IDataErrorInfo
    {
        /// <summary>
        /// Connection state shown in the view. CONNECTING lasts while ConnectTask opens the link
        /// and reads the initial data.
        /// </summary>
        public enum ConStat
        {
            /// <summary>
            /// DISCONNECTED is member 0, so it is also the value _ConnectionState holds before the
            /// constructor reaches UpdateConStat. The view therefore starts out showing a
            /// disconnected state even when setup fails early and UpdateConStat is never called.
            /// </summary>
            DISCONNECTED,
            CONNECTING,
            CONNECTED
        }

        /// <summary>
        /// Evrato commands go through _modbusEvrato, which is built on _fa450Sens. Each getter
        /// shows its own error box, so in GetEvratoData a failed field does not stop the next
        /// one.
        /// </summary>
        private RelayCommand _setEvratoSerialCmd;
        private RelayCommand _getEvratoSerialCmd;
        private RelayCommand _getEvratoMaterialCmd;
        private RelayCommand _setEvratoMaterialCmd;
        private RelayCommand _getEvratoCsSerialCmd;
        private RelayCommand _getEvratoSwVersionCmd;
        private RelayCommand _getEvratoHwVersionCmd;
        private RelayCommand _getEvratoProductionDateCmd;
        private RelayCommand _getEvratoCalibrationDateCmd;
        private RelayCommand _getEvratoRuntimeCmd;
        private RelayCommand _getEvratoEthernetCmd;
        private RelayCommand _setEvratoEthernetCmd;

        /// <summary>
        /// The command is built on first access and then cached, so the view always binds the same
        /// command object. The other command properties in this class use the same lazy pattern,
        /// some with a CanExecute predicate and some without.
        /// </summary>
        public RelayCommand SetEvratoSerialCmd => _setEvratoSerialCmd ?? (_setEvratoSerialCmd = new RelayCommand(SetEvratoSerial));

        private void SetEvratoSerial()
        {
            try
            {
                // Writes the serial currently held in _EvratoDat, which is whatever the view has
                // edited. Nothing is read back afterwards, so the view keeps the typed text even
                // if the device stores it differently; GetEvratoSerialCmd shows what the device
                // actually holds.
                _modbusEvrato.SetSerialEvrato(_EvratoDat.Serial);
            }
            catch (Exception exception)
            {
                // Exception.ToString adds the exception type, any inner exceptions and the stack
                // trace after the plain message, so this box is long but complete. The Evrato
                // handlers in this block share this layout, caption and Hand icon.
                MessageBox.Show(exception.Message + "\n" + exception, "Error", MessageBoxButton.OK,
                    MessageBoxImage.Hand);
            }
        }

        public RelayCommand GetEvratoSerialCmd => _getEvratoSerialCmd ?? (_getEvratoSerialCmd = new RelayCommand(GetEvratoSerial));

        private void GetEvratoSerial()
        {
            try
            {
                // Writes into the bound EvratoData instance in place rather than replacing it, so
                // the view keeps the same object. During connect this runs on the connect task,
                // and its error box is then shown from that worker thread.
                _EvratoDat.Serial = _modbusEvrato.GetSerialEvrato();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message + "\n" + exception, "Error", MessageBoxButton.OK,
                    MessageBoxImage.Hand);
            }
        }

        public RelayCommand GetEvratoMaterialCmd => _getEvratoMaterialCmd ?? (_getEvratoMaterialCmd = new RelayCommand(GetEvratoMaterial));

        private void GetEvratoMaterial()
        {
            try
            {
                // Shares its field with SetEvratoMaterial, which writes back exactly this value,
                // so a read followed by a write sends the device's own material number unchanged.
                _EvratoDat.MaterialNumber = _modbusEvrato.GetMaterialNumber();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message + "\n" + exception, "Error", MessageBoxButton.OK,
                    MessageBoxImage.Hand);
            }
        }

        public RelayCommand SetEvratoMaterialCmd => _setEvratoMaterialCmd ?? (_setEvratoMaterialCmd = new RelayCommand(SetEvratoMaterial));

        private void SetEvratoMaterial()
        {
            try
            {
                _modbusEvrato.SetMaterialNumber(_EvratoDat.MaterialNumber);
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message + "\n" + exception, "Error", MessageBoxButton.OK,
                    MessageBoxImage.Hand);
            }
        }

        public RelayCommand GetEvratoCsSerialCmd => _getEvratoCsSerialCmd ?? (_getEvratoCsSerialCmd = new RelayCommand(GetEvratoCsSerial));

        private void GetEvratoCsSerial()
        {
            try
            {
                // The CS serial comes from GetSerial, while the serial above comes from
                // GetSerialEvrato. The two calls fill different fields of EvratoData and are read
                // one after the other during connect.
                _EvratoDat.CsSerial = _modbusEvrato.GetSerial();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message + "\n" + exception, "Error", MessageBoxButton.OK,
                    MessageBoxImage.Hand);
            }
        }

        public RelayCommand GetEvratoSwVersionCmd => _getEvratoSwVersionCmd ?? (_getEvratoSwVersionCmd = new RelayCommand(GetEvratoSwVersion));

        private void GetEvratoSwVersion()
        {
            try
            {
                _EvratoDat.SoftwareVersion = _modbusEvrato.GetSoftwareVersion();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message + "\n" + exception, "Error", MessageBoxButton.OK,
                    MessageBoxImage.Hand);
            }
        }

        public RelayCommand GetEvratoHwVersionCmd => _getEvratoHwVersionCmd ?? (_getEvratoHwVersionCmd = new RelayCommand(GetEvratoHwVersion));

        private void GetEvratoHwVersion()
        {
            try
            {
                _EvratoDat.HardwareVersion = _modbusEvrato.GetHardwareVersion();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message + "\n" + exception, "Error", MessageBoxButton.OK,
                    MessageBoxImage.Hand);
            }
        }

        public RelayCommand GetEvratoProductionDateCmd =>
            _getEvratoProductionDateCmd ?? (_getEvratoProductionDateCmd = new RelayCommand(GetEvratoProductionDate));

        private void GetEvratoProductionDate()
        {
            try
            {
                // Production and calibration dates are only read in this block; there are no
                // matching set commands for them here, so the view fields are display only as far
                // as the Evrato device is concerned.
                _EvratoDat.ProductionDate = _modbusEvrato.GetProductionDate();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message + "\n" + exception, "Error", MessageBoxButton.OK,
                    MessageBoxImage.Hand);
            }
        }

        public RelayCommand GetEvratoCalibrationDateCmd =>
            _getEvratoCalibrationDateCmd ?? (_getEvratoCalibrationDateCmd = new RelayCommand(GetEvratoCalibrationDate));

        private void GetEvratoCalibrationDate()
        {
            try
            {
                _EvratoDat.CalibrationDate = _modbusEvrato.GetCalibrationDate();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message + "\n" + exception, "Error", MessageBoxButton.OK,
                    MessageBoxImage.Hand);
            }
        }

        public RelayCommand GetEvratoRuntimeCmd => _getEvratoRuntimeCmd ?? (_getEvratoRuntimeCmd = new RelayCommand(GetEvratoRuntime));

        private void GetEvratoRuntime()
        {
            try
            {
                // Runtime is read here at connect and on demand only. The poll loop refreshes
                // BasicData.RT each second, not this field, so the two can differ until this
                // command runs again.
                _EvratoDat.Runtime = _modbusEvrato.GetRuntime();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message + "\n" + exception, "Error", MessageBoxButton.OK,
                    MessageBoxImage.Hand);
            }
        }

        public RelayCommand GetEvratoEthernetCmd => _getEvratoEthernetCmd ?? (_getEvratoEthernetCmd = new RelayCommand(GetEvratoEthernet));

        private void GetEvratoEthernet()
        {
            // Unlike the other getters, this one has no error box of its own; failures propagate
            // to the command.
            GetEvratoIpData();
        }

        public RelayCommand SetEvratoEthernetCmd => _setEvratoEthernetCmd ?? (_setEvratoEthernetCmd = new RelayCommand(SetEvratoEthernet));

        /// <summary>
        /// After confirmation, the IP settings and host name are written and then AdoptIpSettings
        /// is sent. The confirmation warns that an established Ethernet link closes.
        /// </summary>
        private void SetEvratoEthernet()
        {
            try
            {
                // With OKCancel the box returns Cancel both for the Cancel button and for closing
                // the window, so only an explicit OK goes on to write anything to the device.
                if (MessageBox.Show(
                        "Settings will directly be adopted.\nAn established ethernet connection will be closed.\nDo you want to proceed?",
                        "Info Ethernet Settings", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    // SetEvratoIpData sends two writes in turn. If either throws, AdoptIpSettings
                    // is skipped and the error box reports that first failure, so values already
                    // written are not adopted by this call.
                    SetEvratoIpData();
                    _modbusEvrato.AdoptIpSettings();
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message + "\n" + exception, "Error", MessageBoxButton.OK,
                    MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// The host name is read separately from the IP settings block.
        /// </summary>
        private void GetEvratoIpData()
        {
            // One call returns the whole IP block. Each address is wrapped in a fresh
            // IpAddressModel, so the view's address objects are replaced rather than edited, and
            // any edits the user typed but did not write are lost.
            IpSettings tmpIpSet = _modbusEvrato.GetIpSettings();
            EvratoDat.Ethernet.IsDHCPEnabled = tmpIpSet.Dhcp;
            EvratoDat.Ethernet.IpAddress = new IpAddressModel(tmpIpSet.IpAddress);
            EvratoDat.Ethernet.Gateway = new IpAddressModel(tmpIpSet.StdGateway);
            EvratoDat.Ethernet.Mask = new IpAddressModel(tmpIpSet.SubnetMask);
            EvratoDat.Ethernet.Dns = new IpAddressModel(tmpIpSet.DnsServer);
            EvratoDat.Ethernet.HostName = _modbusEvrato.GetHostName();
        }

        private void SetEvratoIpData()
        {
            // Only the fields the view edits are filled. IpSettings members not listed here, such
            // as MacAddress, keep their default values in the block that is sent.
            IpSettings tmpIpSet = new IpSettings
            {
                Dhcp = EvratoDat.Ethernet.IsDHCPEnabled,
                IpAddress = EvratoDat.Ethernet.IpAddress.Address,
                StdGateway = EvratoDat.Ethernet.Gateway.Address,
                SubnetMask = EvratoDat.Ethernet.Mask.Address,
                DnsServer = EvratoDat.Ethernet.Dns.Address
            };

            // The IP block is written before the host name, so a failure in the first call also
            // skips the host name write.
            _modbusEvrato.SetIpSettings(tmpIpSet);
            _modbusEvrato.SetHostName(EvratoDat.Ethernet.HostName);
        }

        /// <summary>
        /// Called from getBasicDat during connect. The field readers catch their own errors, but
        /// the IP read at the end does not, so its failure aborts the connect attempt.
        /// </summary>
        private void GetEvratoData()
        {
            // Each of these eight readers has its own catch, so a failed field shows an error box
            // and the rest still run. With a silent device that can mean eight boxes from the
            // connect task before the IP read at the end throws and ends the attempt.
            GetEvratoSerial();
            GetEvratoMaterial();
            GetEvratoCsSerial();
            GetEvratoSwVersion();
            GetEvratoHwVersion();
            GetEvratoProductionDate();
            GetEvratoCalibrationDate();
            GetEvratoRuntime();
            GetEvratoIpData();
        }

        private RelayCommand _GetTemperatureOffsetCmd;
        private RelayCommand _SetTemperatureOffsetCmd;
        private RelayCommand _GetPressureOffsetCmd;
        private RelayCommand _SetPressureOffsetCmd;
        private RelayCommand _GetHumidityOffsetCmd;
        private RelayCommand _SetHumidityOffsetCmd;

        /// <summary>
        /// Any failure sets all six offsets to NaN, including those already read, so the view never
        /// mixes read and unread values.
        /// </summary>
        private void GetEvratoDataExtended()
        {
            // The three pairs are read in this order, and the first failure jumps straight to the
            // catch, so later pairs are not requested at all.
            try
            {
                getTemperatureOffset();
                getHumidityOffset();
                getPressureOffset();
            }
            catch
            {
                // The offset set commands send these fields as they stand, NaN included, so after
                // this fallback a set command passes NaN on to the device.
                EvratoDat.TemperatureOffset = float.NaN;
                EvratoDat.TemperatureOffsetFactory = float.NaN;
                EvratoDat.HumidityOffset = float.NaN;
                EvratoDat.HumidityOffsetFactory = float.NaN;
                EvratoDat.PressureOffset = float.NaN;
                EvratoDat.PressureOffsetFactory = float.NaN;
            }
        }

        public RelayCommand GetTemperatureOffsetCmd =>
            _GetTemperatureOffsetCmd ?? (_GetTemperatureOffsetCmd = new RelayCommand(() => { GetTemperatureOffset(); }));

        /// <summary>
        /// Command wrapper that turns a failure into an error box. GetEvratoDataExtended calls the
        /// lower-case worker instead, because it needs the exception to reach its NaN fallback
        /// rather than a message box.
        /// </summary>
        private void GetTemperatureOffset()
        {
            try
            {
                getTemperatureOffset();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message + "\n" + exception, "Error", MessageBoxButton.OK,
                    MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// The factory offset is read before the user offset, and the set methods write in the same
        /// order.
        /// </summary>
        private void getTemperatureOffset()
        {
            EvratoDat.TemperatureOffsetFactory = _modbusEvrato.GetTemperatureOffsetFactory();
            EvratoDat.TemperatureOffset = _modbusEvrato.GetTemperatureOffset();
        }

        public RelayCommand SetTemperatureOffsetCmd =>
            _SetTemperatureOffsetCmd ?? (_SetTemperatureOffsetCmd = new RelayCommand(() => { SetTemperatureOffset(); }));

        private void SetTemperatureOffset()
        {
            try
            {
                // If the factory write fails, the user offset is not written. The error box
                // reports only that first failure, and the view still shows both values as typed.
                _modbusEvrato.SetTemperatureOffsetFactory(EvratoDat.TemperatureOffsetFactory);
                _modbusEvrato.SetTemperatureOffset(EvratoDat.TemperatureOffset);
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message + "\n" + exception, "Error", MessageBoxButton.OK,
                    MessageBoxImage.Hand);
            }
        }

        public RelayCommand GetPressureOffsetCmd =>
            _GetPressureOffsetCmd ?? (_GetPressureOffsetCmd = new RelayCommand(() => { GetPressureOffset(); }));

        private void GetPressureOffset()
        {
            try
            {
                getPressureOffset();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message + "\n" + exception, "Error", MessageBoxButton.OK,
                    MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Same order as the temperature pair: factory value first, then the user value. If the
        /// second read fails, the view shows the new factory value beside the previous user value.
        /// </summary>
        private void getPressureOffset()
        {
            EvratoDat.PressureOffsetFactory = _modbusEvrato.GetPressureOffsetFactory();
            EvratoDat.PressureOffset = _modbusEvrato.GetPressureOffset();
        }

        public RelayCommand SetPressureOffsetCmd =>
            _SetPressureOffsetCmd ?? (_SetPressureOffsetCmd = new RelayCommand(() => { SetPressureOffset(); }));

        private void SetPressureOffset()
        {
            try
            {
                // Pressure offsets follow the temperature pattern: the factory value is written
                // first and the user value second, and a failure on the first skips the second.
                _modbusEvrato.SetPressureOffsetFactory(EvratoDat.PressureOffsetFactory);
                _modbusEvrato.SetPressureOffset(EvratoDat.PressureOffset);
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message + "\n" + exception, "Error", MessageBoxButton.OK,
                    MessageBoxImage.Hand);
            }
        }

        public RelayCommand GetHumidityOffsetCmd =>
            _GetHumidityOffsetCmd ?? (_GetHumidityOffsetCmd = new RelayCommand(() => { GetHumidityOffset(); }));

        private void GetHumidityOffset()
        {
            try
            {
                getHumidityOffset();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message + "\n" + exception, "Error", MessageBoxButton.OK,
                    MessageBoxImage.Hand);
            }
        }

        private void getHumidityOffset()
        {
            // Humidity offsets are read in the same factory-then-user order as the other two
            // pairs, and GetEvratoDataExtended calls this between temperature and pressure.
            EvratoDat.HumidityOffsetFactory = _modbusEvrato.GetHumidityOffsetFactory();
            EvratoDat.HumidityOffset = _modbusEvrato.GetHumidityOffset();
        }

        public RelayCommand SetHumidityOffsetCmd =>
            _SetHumidityOffsetCmd ?? (_SetHumidityOffsetCmd = new RelayCommand(() => { SetHumidityOffset(); }));

        private void SetHumidityOffset()
        {
            try
            {
                _modbusEvrato.SetHumidityOffsetFactory(EvratoDat.HumidityOffsetFactory);
                _modbusEvrato.SetHumidityOffset(EvratoDat.HumidityOffset);
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message + "\n" + exception, "Error", MessageBoxButton.OK,
                    MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Dispatcher of the thread that created this view model. Worker tasks use it for requeries
        /// and changes to bound lists.
        /// </summary>
        private readonly Dispatcher _dispatcher;

        /// <summary>
        /// Set once in the constructor from the branding header and the assembly version; the view
        /// binds Title to show it.
        /// </summary>
        private string _Title;
        /// <summary>
        /// Shared settings singleton. The constructor loads from it; Close, SelectedPath,
        /// SaveSettingsCal and EnableAdvancedOpt write into it, and only Close calls Save, so the
        /// others take effect on disk only at the next Close.
        /// </summary>
        private ProgramSettings progSettings;
        /// <summary>
        /// Starts false and changes only through the CheckConnection message. It counts only when
        /// CheckConnectability runs, which happens on that message, on Ethernet changes and when
        /// the ModbusId binding is validated.
        /// </summary>
        private bool PortCon;
        /// <summary>
        /// Starts true, so until the ID is first validated only PortCon limits serial connects.
        /// </summary>
        private bool IdCon = true;
        private bool _IsConnected;
        /// <summary>
        /// Loaded from HTerm at start and set by EnableAdvancedOpt. It decides whether ConnectTask
        /// enters factory mode and reads production data, and whether an IO-Link option is reported
        /// as detected.
        /// </summary>
        private bool _IsAdvanced;
        /// <summary>
        /// Loaded from HTermS at start. When true, getAnalogCalVal reports AnalogCalibState.Both
        /// whatever method the device answers with.
        /// </summary>
        private bool _isSuperUser;

        private bool _IsNotConfidental;

        /// <summary>
        /// True while a DP500 has been switched into sensor update mode. The disconnect paths in
        /// ConnectTask, RealTimeTask, EnableAdvancedOpt and UpdateReturn check it so they can send
        /// the reset over the port before closing it.
        /// </summary>
        private bool DP500IsConnected;

        private bool _IsIOLinkDetected;

        /// <summary>
        /// The single sensor object for the link. Identity, settings and polling calls go to it
        /// directly, and the Evrato calls reach it through _modbusEvrato, so both share one master.
        /// </summary>
        private Model.Sensor _fa450Sens;
        private ModbusEvrato _modbusEvrato;
        /// <summary>
        /// Replaced by a new SerialPort on every serial connect in InitModbusMaster and null until
        /// the first one. Ethernet links leave it untouched.
        /// </summary>
        public SerialPort serialPort;
        /// <summary>
        /// Seeded from the saved serial settings. Direct links take port name, baud rate, stop bits
        /// and parity from it; adapter links take only the port name and use fixed values for the
        /// rest.
        /// </summary>
        private ComPortSettings.ComPortSetting _comPortSet;
        /// <summary>
        /// Bound to the calibration grid. Commands edit it in place, while LoadSettingsCal replaces
        /// the whole object through the property so the view rebinds.
        /// </summary>
        private ObservableCollection<SensorCalibrationPoint> _CalPointList = new ObservableCollection<SensorCalibrationPoint>();

        /// <summary>
        /// These data holders are created in the constructor and edited in place afterwards, so
        /// bindings keep pointing at the same objects across connects and disconnects.
        /// </summary>
        private SensorBasicData _BasicData;
        private SensorData _SensorDat;
        private EvratoData _EvratoDat;
        private SUnits _UnitDat;

        private bool _ConDp500;
        private bool _CA5xx;
        /// <summary>
        /// Chooses TCP over serial in InitModbusMaster, DeInitModbusMaster and
        /// TestSensorConnection. It is loaded from program settings in the constructor and saved
        /// back by Close.
        /// </summary>
        private bool _Ethernet;

        private bool _MbSetEnable;
        private int _ID;
        private bool _AboutMenuEnable;
        /// <summary>
        /// Last valid Modbus ID as a number. Direct serial links use it as slave ID and Close saves
        /// it; text typed into ModbusId reaches it only when IsModbusId accepts it.
        /// </summary>
        private int ModbusIdNum;
        private string _ModbusId;

        private string _selectedPath;

        /// <summary>
        /// Mirror of CalPointList.Count. UpdateCalValCnt and the list loaders refresh it, and the
        /// CanExecute checks and DeleteValue read it instead of the list itself.
        /// </summary>
        private int _CalValCnt;
        private int _CalValCntMax = 10;
        private SensorCalibrationPoint _SelectedCalPoint;
        /// <summary>
        /// The single temperature compensation point, kept apart from the list. It is saved and
        /// loaded together with the list and written to the device by setTempCalVal.
        /// </summary>
        private SensorCalibrationPoint _TempCalPoint = new SensorCalibrationPoint();
        private bool _TempCompEnabled;
        private float _AmbTempOffset;

        private bool IsPossibleToCal;

        //Analog
        public enum AnalogCalibState
        {
            /// <summary>
            /// Old and New follow the device's answer in getAnalogCalVal; Both is set only for
            /// super users.
            /// </summary>
            Old, New, Both
        }

        private AnalogCalibState _AnalogCalibrationState;
        /// <summary>
        /// Kept as text for the view. AnalogCalTest converts it only when the command runs, so text
        /// that does not parse fails at that moment with an error box.
        /// </summary>
        private string _AnalogTestCurrent = "5";

        /// <summary>
        /// Old-style calibration currents for channel 1 and channel 2. getAnalogCalVal reads all
        /// four; AnalogCalValSet writes the channel 2 pair only when that option exists.
        /// </summary>
        private float _AnalogCalCurrentLow;
        private float _AnalogCalCurrentHigh;
        private float _AnalogCalCurrentLowCh2;
        private float _AnalogCalCurrentHighCh2;
        /// <summary>
        /// Test current for the channel in AnalogChIdx, sent by AnalogSetTestCurrent. It is
        /// separate from the text value that AnalogCalTest uses.
        /// </summary>
        private float _AnalogCurrent = 5.0f;
        private int _AnalogChIdx;
        /// <summary>
        /// Two entries, one per channel, created at the end of the constructor. getAnalogCalVal
        /// edits them in place; GetCalibration replaces the entry for the selected channel.
        /// </summary>
        private List<AnalogCalibrationNew> _analogCalList;
        private AnalogCalibrationNew _AnalogCal;

        /// <summary>
        /// IsConnectable follows CheckConnectability and gates ConnectCommand. Enable gates
        /// CanBasic and CanRs485Set, and IsClosable gates CanClose.
        /// </summary>
        private bool IsConnectable = true;
        private bool IsClosable = true;
        private bool Enable = true;

        private string _Rs485Id;
        /// <summary>
        /// Numeric RS-485 ID, starting at 1. Only valid text in Rs485Id changes it, and setRs485
        /// sends it to the device as a byte.
        /// </summary>
        private int Rs485IdNum = 1;
        /// <summary>
        /// The RS-485 list indexes are sent to the device as they are, so each combo box's item
        /// order must match the device's numbering. The defaults are 4 for baud, 1 for parity and 0
        /// for stop bits.
        /// </summary>
        private int _Rs485BdIndex = 4;
        private int _Rs485ParIndex = 1;
        private int _Rs485SbIndex;
        private bool _Rs485Enabled = true;

        /// <summary>
        /// Holds eMbWordOrder names, not values. Both the RS-485 and the Modbus TCP combo boxes use
        /// it, each with its own selection field.
        /// </summary>
        private ObservableCollection<string> _WordOrderList;
        private string _WordOrderSelItem;
        private string _WordOrderMBTCPSelItem;

        private bool _AnalogCh2Enabled;
        /// <summary>
        /// Index of the value on analog channel 1, sent as it stands by set4_20. The channel 2
        /// index below works the same way and also starts at 4.
        /// </summary>
        private int _Analog_20ValSetIndex = 4;
        private int _Analog_20ValCh2SetIndex = 4;
        /// <summary>
        /// Scale ends per channel, sent as ScaleLow and ScaleHigh of AnaSetDat. Channel 2 values
        /// are read and written only when that option exists.
        /// </summary>
        private float _Analog4mA;
        private float _Analog4mACh2;
        private float _Analog20mA;
        private float _Analog20mACh2;
        private eAnalogError _ErrorIdx;
        private eAnalogError _ErrorIdxCh2;

        /// <summary>
        /// Cast to and from the device's error index, so the member order must match the device's
        /// numbering.
        /// </summary>
        public enum eAnalogError
        {
            ErrorLimits, ErrorHighLimit, ErrorLowLimit
        }

        //Sensor
        private bool _internalPressureSensor;
        private bool _extPresEnabled;
        private float _SysPres;
        private float _refPres;
        private float _pressureOffset;
        /// <summary>
        /// Derived from HTerm1 through ProgramSettings.IsConfidential in the constructor; the poll
        /// loop reads it on every cycle.
        /// </summary>
        private bool _confidential;
        InternalPressure.ePressureType _pressureType;

        private string _Location = "";

        private ObservableCollection<SensorState> _SensorStates;
        private SensorStat _SensStatEnum;
        private bool _IsSensorError;

        /// <summary>
        /// True only for STM32F103 devices, set in getBasicDat on each connect so switching devices
        /// updates it.
        /// </summary>
        private bool _DisplayEnable;
        private uint _BlBrightness;
        private bool _LCDRotate;
        private bool _LCDDim;
        private uint _LCDTimeOut;

        private bool _AlarmEnable;
        private int _AlarmValueIdx;
        private float _AlarmValue;
        private float _AlarmHyst;
        private string _UnitAlarm;
        private int _AlarmLim;

        /// <summary>
        /// Nested view models for the auto calibration pages. They convert to and from the device
        /// structures through setData and, for stability, GetModbusData.
        /// </summary>
        private AutoCalTEmpCompVM _AutoCalTempCompDat = new AutoCalTEmpCompVM();
        private AutoCalStabilityVM _AutoCalStabilityDat = new AutoCalStabilityVM();

        /// <summary>
        /// Cached count of MBusValueList. The list commands' CanExecute methods read this cache, so
        /// each list change must be followed by UpdateMBusValueCount.
        /// </summary>
        private int _mBusValCnt;
        private MBusData _mBusDat = new MBusData();
        private ObservableCollection<BusValue> _MBusValueList = new ObservableCollection<BusValue>();
        private bool _MBusEnable;
        private BusValue _selMBusVal;

        /// <summary>
        /// Same cached count for ProfiValList, refreshed by UpdateProfiValueCount after each
        /// change.
        /// </summary>
        private int _profiValCnt;
        private ProfiData _ProfiDat = new ProfiData();
        private ObservableCollection<BusValue> _ProfiValList = new ObservableCollection<BusValue>();
        private bool _ProfiEnable;
        private BusValue _selProfiVal;

        /// <summary>
        /// Configured IP settings as stored on the device. The view edits them, setIpData writes
        /// them and getIpData reads them.
        /// </summary>
        private EthernetData _ethernetData = new EthernetData();
        /// <summary>
        /// Settings the device reports as in use, refreshed by the poll loop. Kept apart from
        /// EthernetData so the once-a-second refresh never overwrites the user's edits.
        /// </summary>
        private EthernetData _ethernetDataActual = new EthernetData();
        private bool _EthernetEnable;
        /// <summary>
        /// Target address for TCP connects. It is loaded from program settings, replaced by the
        /// Ethernet search and saved by Close.
        /// </summary>
        private IpAddressModel _ipAddr;
        private ushort _port;

        private ModbusTcpData _modbusTcpData = new ModbusTcpData();

        private ConStat _ConnectionState;
        public ConStat ConnectionState
        {
            get
            {
                return _ConnectionState;
            }
            // State changes go through UpdateConStat, which also sets IsConnected and
            // IsUpdateAble. The change notice is raised on whatever thread calls it, often a
            // worker task.
            private set
            {
                _ConnectionState = value;
                RaisePropertyChanged("ConnectionState");
            }
        }

        private RelayCommand _ConnectCommand;

        #region UpdateCommand
        /// <summary>
        /// True on CONNECTED and false on DISCONNECTED. It gates the update, language, reset,
        /// factory reset and EEPROM clear commands through CanUpdate.
        /// </summary>
        private bool IsUpdateAble;
        /// <summary>
        /// Starts uncanceled. StopRealTimeTask swaps in a canceled token and then a fresh one.
        /// </summary>
        private CancellationToken RealTimeCancelToken = new CancellationTokenSource().Token;
        /// <summary>
        /// Delegate type used to marshal UpdateView through Dispatcher.Invoke.
        /// </summary>
        private delegate void delUpdateView();
        private RelayCommand _UpdateDeviceCommand;
        private RelayCommand _UpdateLanguageCommand;
        private RelayCommand _ResetDeviceCommand;
        private RelayCommand _FactoryResetDeviceCommand;
        private RelayCommand _clearEEPromCmd;
        private RelayCommand _CloseCommand;
        private RelayCommand _GetSerialCommand;
        private RelayCommand _SetSerialCommand;
        private RelayCommand _GetProdCodeCommand;
        private RelayCommand _SetProdCodeCommand;
        private RelayCommand _GetSwvCommand;
        private RelayCommand _GetHwvCommand;
        private RelayCommand _SetHwvCommand;
        private RelayCommand _GetProdDateCommand;
        private RelayCommand _SetProdDateCommand;
        private RelayCommand _PDateNowCommand;
        private RelayCommand _GetCalDateCommand;
        private RelayCommand _SetCalDateCommand;
        private RelayCommand _CDateNowCommand;
        private RelayCommand _GetPartNumCommand;
        private RelayCommand _SetPartNumCommand;
        private RelayCommand _GetAtexNumCommand;
        private RelayCommand _SetAtexNumCommand;
        private RelayCommand _GetRtCntCommand;
        private RelayCommand _ResetRtCntCommand;
        #endregion UpdateCommand

        private RelayCommand _AnalogCalSetCommand;
        private RelayCommand _AnalogCalHighSetCommand;
        private RelayCommand _AnalogCalValSetCommand;
        private RelayCommand _AnalogCalValGetCommand;
        private RelayCommand _AnalogCalTestCommand;
        private RelayCommand _AnalogCalResetCommand;
        private RelayCommand _AnalogSetCalCurrentLowCmd;
        private RelayCommand _AnalogSetCalCurrentHighCmd;
        private RelayCommand _AnalogSetTestCurrentCmd;

        private RelayCommand _SetCalibrationCmd;
        private RelayCommand _GetCalibrationCmd;

        #region CalibrationCommand
        private RelayCommand _GetFilterGradeCommand;
        private RelayCommand _SetFilterGradeCommand;
        private RelayCommand _CalValSetCommand;
        private RelayCommand _CalValGetCommand;
        private RelayCommand _CalValSetAllCommand;
        private RelayCommand _CalValGetAllCommand;
        private RelayCommand _CalValCalcCommand;
        private RelayCommand _TempCompCalcCommand;
        private RelayCommand _TempCalValGetCommand;
        private RelayCommand _TempCalValSetCommand;
        private RelayCommand _deleteValueCommand;
        private RelayCommand _addValueUnderSelectedCommand;
        private RelayCommand _addNewValueCommand;
        private RelayCommand _CalibCmd;
        private RelayCommand _clearCommand;
        private RelayCommand _saveSettingsCommand;
        private RelayCommand _loadSettingsCommand;

        /// <summary>
        /// Cached CanExecute results. The delete, add, clear and save flags are recomputed by their
        /// Can methods on every query; the load flag stays true.
        /// </summary>
        private bool IsPosibleToDelete = true;
        private bool IsPosibleToAddValueUnderSelected = true;
        private bool IsPosibleToAdd = true;
        private bool IsPosibleToClear = true;
        private bool IsPosibleToSaveSettings = true;
        private bool IsPosibleToLoadSettings = true;

        #endregion CalibrationCommand

        #region FormulaDevCommand
        private RelayCommand _AmbTempOffGetCommand;
        private RelayCommand _AmbTempOffSetCommand;
        private RelayCommand _StdValSetCommand;
        private RelayCommand _StdValGetCommand;
        private RelayCommand _StdValResetCommand;
        private RelayCommand _BoundarySetCommand;
        private RelayCommand _BoundaryGetCommand;
        private RelayCommand _BoundaryResetAutoCalCommand;
        private RelayCommand _BoundarySetAutoCalCommand;
        private RelayCommand _AutocalTempCompSetCmd;
        private RelayCommand _AutocalTempCompGetCmd;
        #endregion FormulaDevCommand

        #region ModbusCommand
        private RelayCommand _SetRs485Command;
        private byte Rs485ErrorBits;
        private bool IsRs485Setable = true;
        private bool IsPosibleToAddMBusValUnderSelected = true;
        private bool IsPossibleToDeleteMbVal = true;
        private bool IsPosibleToClearMBusValues = true;

        private bool IsPosibleToAddProfiValUnderSelected = true;
        private bool IsPossibleToDeleteProfiVal = true;
        private bool IsPosibleToClearProfiValues = true;

        private RelayCommand _GetRs485Command;
        private RelayCommand _Get4_20CommandCommand;
        private RelayCommand _Set4_20CommandCommand;
        private RelayCommand _GetSysPresCommand;
        private RelayCommand _SetSysPresCommand;
        private RelayCommand _GetOnePCalibCommand;
        private RelayCommand _SetOnePCalibCommand;
        private RelayCommand _ResetOnePCalibCommand;
        private RelayCommand _OnePCalibSetCommand;
        private RelayCommand _OnePCalibGetCommand;
        private RelayCommand _OnePCalibResetCommand;
        private RelayCommand _GetLocationCommand;
        private RelayCommand _SetLocationCommand;
        private RelayCommand _NextCalDateDefaultCommand;
        private RelayCommand _SetNextCalDateCmd;
        private RelayCommand _SetDisplayCmd;
        private RelayCommand _SetAlarmCmd;
        private RelayCommand _SetUnitCmd;
        private RelayCommand _SetMBusDatCmd;
        private RelayCommand _GetMBusDatCmd;
        private RelayCommand _SetMBusValCmd;
        private RelayCommand _GetMBusValCmd;
        private RelayCommand _AddMBusValUnderSelectedCmd;
        private RelayCommand _DeleteMbValCmd;
        private RelayCommand _clearMBusValuesCommand;

        private RelayCommand _SetProfiDatCmd;
        private RelayCommand _GetProfiDatCmd;
        private RelayCommand _SetProfiValCmd;
        private RelayCommand _GetProfiValCmd;
        private RelayCommand _AddProfiValUnderSelectedCmd;
        private RelayCommand _DeleteProfiValCmd;
        private RelayCommand _clearProfiValuesCommand;

        private RelayCommand _setIpSettingsCmd;
        private RelayCommand _getIpSettingsCmd;
        private RelayCommand _setHostNameCommand;
        private RelayCommand _getHostNameCommand;
        private RelayCommand _setMacCommand;
        private RelayCommand _getMacCommand;
        private RelayCommand _getRandomMacCommand;
        private RelayCommand _setModbusTcpSettingsCmd;
        private RelayCommand _getModbusTcpSettingsCmd;
        #endregion ModbusCommand

        #region RealTime and Connect
        /// <summary>
        /// Handle of the running poll loop. StopRealTimeTask checks and waits on it, and each start
        /// replaces it.
        /// </summary>
        private Task RealTimeT;
        /// <summary>
        /// Handle of the latest connect task; each connect or disconnect starts a new one.
        /// </summary>
        private Task ConnectT;
        private CancellationToken ConnectCancelToken = new CancellationTokenSource().Token;
        #endregion RealTime and Connect

        #region IOLink
        private string _VendorID;
        private string _DeviceID;
        private string _VendorName;
        private string _VendorText;
        private string _ProductName;
        private string _ProductID;
        private string _ProductText;
        private string _ProductURI;

        private bool IsIOLinkGetAble = true;
        private bool IsIOLinkSetAble = true;
        private bool IsIOLinkDefaultAble = true;
        private bool IsIOLinkImportAble = true;
        private bool IsIOLinkExportAble = true;

        private RelayCommand _IOLinkGetCommand;
        private RelayCommand _IOLinkSetCommand;
        private RelayCommand _IOLinkDefaultCommand;
        private RelayCommand _IOLinkImportCommand;
        private RelayCommand _IOLinkExportCommand;

        #endregion IOLink

        /// <summary>
        /// Any failure inside this try skips the remaining setup steps, including the later
        /// messenger registrations and CheckMbSet. The only trace is a text file under the local
        /// application data folder. IPAddress.Parse on the stored address throws on malformed text.
        /// </summary>
        public FA450ConfigVM()
        {
            try
            {
                // Captured first, since worker tasks later marshal back through it.
                // CurrentDispatcher belongs to the calling thread, so the view model must be
                // created on the UI thread for this to work.
                _dispatcher = Dispatcher.CurrentDispatcher;
                _BasicData = new SensorBasicData();
                _SensorDat = new SensorData();
                _EvratoDat = new EvratoData();
                _UnitDat = new SUnits();

                progSettings = ProgramSettings.Instance;
                _Title = Branding.Instance.AppHeader + Assembly.GetExecutingAssembly().GetName().Version;
                _AboutMenuEnable = Branding.Instance.AboutMenuEnable;

                // PwAdvOpt delivers the password result to EnableAdvancedOpt; ReturnUpdate arrives
                // when the update view is done and calls UpdateReturn.
                App.Messenger.Register<int>("PwAdvOpt", EnableAdvancedOpt);
                App.Messenger.Register("ReturnUpdate", UpdateReturn);

                // _modbusEvrato wraps this same sensor object, so both use one master and one
                // link, and any transport or slave ID set on the sensor also applies to the Evrato
                // calls.
                _fa450Sens = new Model.Sensor();
                _modbusEvrato = new ModbusEvrato(_fa450Sens);

                // Must run before anything selects a word order, since setWordOrder and
                // setWordOrderMbTcp look names up in the list it builds.
                fillWordOrder();
                _comPortSet = new ComPortSetting(progSettings.ModbusSettings.serialport);
                // The sensor state rows must exist before the first poll calls GetSensorStates,
                // which updates them in place.
                InitSensorStates();
                ModbusIdNum = progSettings.ModbusId;
                // The text is built from the number just loaded, so a stored 0 or 300 shows up as
                // invalid text and is flagged by the data-error indexer, while ModbusIdNum keeps
                // the stored number.
                ModbusId = ModbusIdNum.ToString();
                Rs485Id = Rs485IdNum.ToString();
                // The saved int is cast to SensorData.eTempSet without a range check; Close saves
                // it back the same way.
                SensorDat.TempUnitIdx = (SensorData.eTempSet)progSettings.SelectedTempUnit;
                _IsAdvanced = progSettings.HTerm;
                _isSuperUser = progSettings.HTermS;
                // The DP500 choice is not restored and starts false, so only the CA5xx choice
                // survives a restart. These fields are set directly, bypassing the setters, and
                // CheckMbSet below brings MbSetEnable in line.
                _CA5xx = progSettings.IsCAConnected;
                _Ethernet = progSettings.Ethernet;
                _ipAddr = new IpAddressModel(IPAddress.Parse(progSettings.IpAddress));
                _port = progSettings.Port;
                _confidential = ProgramSettings.IsConfidential(progSettings.HTerm1);
                CheckMbSet();

                App.Messenger.Register<object>("CheckConnection", CheckConnectivity);

                App.Messenger.Register("RetCalib", RetCalib);

                // EthernetSearchReturn fills address and port from the chosen device and then
                // toggles the link.
                App.Messenger.Register<TCPConnect>("EthernetSearchView_Closed", EthernetSearchReturn);

                // Sets the initial state and requeries all commands through the dispatcher
                // captured above.
                UpdateConStat(ConStat.DISCONNECTED);
            }
            catch (Exception exception)
            {
                // Only the message and the inner message are kept; stack traces are dropped, and a
                // missing inner exception leaves just a trailing space.
                string excText = exception.Message + " " + exception.InnerException?.Message;
                // The file is overwritten on each failure, so only the latest message survives.
                File.WriteAllText(Environment.GetEnvironmentVariable("LocalAppData") + "\\ZALVETIA-Instruments\\FA5xx\\FAServiceTool.text.txt", excText);
            }

            // Set up outside the try so AnalogCal is always assigned. Each entry maps set point to
            // measured value one to one: a low target of 4 reads 4 and a high target of 20 reads
            // 20.
            _analogCalList = new List<AnalogCalibrationNew>()
            {
                new AnalogCalibrationNew( 4f, 4f, 20f, 20f ), new AnalogCalibrationNew( 4f, 4f, 20f, 20f )
            };
            AnalogCal = _analogCalList[0];
        }
        public string Title
        {
            get { return _Title; }
            set
            {
                _Title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        public bool IsConnected
        {
            get
            {
                return _IsConnected;
            }
            set
            {
                _IsConnected = value;
                RaisePropertyChanged(nameof(IsConnected));
            }
        }
        public bool IsAdvanced
        {
            get
            {
                return _IsAdvanced;
            }
            set
            {
                _IsAdvanced = value;
                RaisePropertyChanged(nameof(IsAdvanced));
            }
        }
        public bool IsSuperUser
        {
            get
            {
                return _isSuperUser;
            }
            set
            {
                _isSuperUser = value;
                RaisePropertyChanged(nameof(IsSuperUser));
            }
        }

        public bool IsNotConfidental
        {
            get
            {
                return _IsNotConfidental;
            }
            set
            {
                _IsNotConfidental = value;
                RaisePropertyChanged(nameof(IsNotConfidental));
            }
        }

        public bool IsIOLinkDetected
        {
            get
            {
                return _IsIOLinkDetected;
            }
            set
            {
                _IsIOLinkDetected = value;
                RaisePropertyChanged(nameof(IsIOLinkDetected));
            }
        }

        public ComPortSetting ComPortSet
        {
            get { return _comPortSet; }
            set
            {
                _comPortSet = value;
                RaisePropertyChanged(nameof(ComPortSet));
            }
        }
        

        /// <summary>
        /// The setter raises no change notice, so the view would not follow a replaced object; the
        /// code in this class only edits the instance in place.
        /// </summary>
        public SensorBasicData BasicData
        {
            get { return _BasicData; }
            set { _BasicData = value; }
        }
        public SensorData SensorDat
        {
            get { return _SensorDat; }
            set { _SensorDat = value; }
        }
        public EvratoData EvratoDat
        {
            get { return _EvratoDat; }
            set
            {
                _EvratoDat = value;
                RaisePropertyChanged("EvratoDat");
            }
        }
        public SUnits UnitDat
        {
            get { return _UnitDat; }
            set { _UnitDat = value; }
        }

        /// <summary>
        /// Setting ConDp500 true clears CA5xx through its setter, and the reverse holds too, so at
        /// most one adapter mode is active. The nested call stops because the other flag is then
        /// already false.
        /// </summary>
        public bool ConDp500
        {
            get
            {
                return _ConDp500;
            }
            set
            {
                _ConDp500 = value;
                if (_ConDp500 && _CA5xx)
                {
                    CA5xx = false;
                }
                // Runs after the exclusion so MbSetEnable reflects the final value of both adapter
                // flags.
                CheckMbSet();
                RaisePropertyChanged(nameof(ConDp500));
            }
        }

        public bool CA5xx
        {
            get
            {
                return _CA5xx;
            }
            set
            {
                _CA5xx = value;
                if (_CA5xx && _ConDp500)
                {
                    ConDp500 = false;
                }
                CheckMbSet();
                RaisePropertyChanged(nameof(CA5xx));
            }
        }

        public bool Ethernet
        {
            get
            {
                return _Ethernet;
            }
            set
            {
                _Ethernet = value;
                RaisePropertyChanged(nameof(Ethernet));
                // Re-evaluated because the Ethernet flag alone can make a link connectable, and
                // clearing it can disable Connect again when no port or valid ID is there.
                CheckConnectability();
            }
        }

        public bool MbSetEnable
        {
            get
            {
                return _MbSetEnable;
            }
            set
            {
                _MbSetEnable = value;
                RaisePropertyChanged(nameof(MbSetEnable));
            }
        }
        /// <summary>
        /// Adapter links use fixed serial settings in InitModbusMaster, so the Modbus settings are
        /// disabled while either adapter is selected.
        /// </summary>
        private void CheckMbSet()
        {
            if (_CA5xx || _ConDp500)
            {
                MbSetEnable = false;
            }
            else
            {
                MbSetEnable = true;
            }
        }
        public int ID
        {
            get
            {
                return _ID;
            }
            set
            {
                _ID = value;
                RaisePropertyChanged(nameof(ID));
            }
        }
        public bool AboutMenuEnable
        {
            get { return _AboutMenuEnable; }
            set
            {
                _AboutMenuEnable = value;
                RaisePropertyChanged(nameof(AboutMenuEnable));
            }
        }

        /// <summary>
        /// Only text that parses to an ID from 1 to 246 updates ModbusIdNum. Other text keeps the
        /// last valid number; the data-error indexer disables connecting meanwhile.
        /// </summary>
        public string ModbusId
        {
            get
            {
                return _ModbusId;
            }
            set
            {
                _ModbusId = value;
                RaisePropertyChanged(nameof(ModbusId));
                if ((!string.IsNullOrEmpty(_ModbusId)) && IsModbusId(_ModbusId))
                {
                    // Cannot fail here, since IsModbusId has just parsed the same text with the
                    // same culture.
                    ModbusIdNum = Convert.ToInt32(_ModbusId);
                }
            }
        }

        /// <summary>
        /// Accepts decimal text from 1 to 246 inclusive. Example: "1" and "246" pass; "0", "247",
        /// "" and "x" fail.
        /// </summary>
        private bool IsModbusId(string numStr)
        {
            int num;
            bool val = false;
            // TryParse with default styles accepts surrounding white space and a leading sign, so
            // " 12 " passes as 12 while "-5" parses but fails the range check.
            if (int.TryParse(numStr, out num))
            {
                if ((num > 0) && (num <= 246))
                {
                    val = true;
                }
            }
            else
            {
                val = false;
            }
            return val;
        }
        /// <summary>
        /// Valid display timeouts run from 1 to 240 inclusive.
        /// </summary>
        private bool CheckTimeout(uint timeout)
        {
            // Zero and anything above 240 fail, and uint rules out negatives; for example 240
            // passes and 241 fails.
            if (timeout < 1 || timeout > 240)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Also stored in the program settings, which Close saves.
        /// </summary>
        public string SelectedPath
        {
            get { return _selectedPath; }
            set
            {
                _selectedPath = value;
                // Written into memory only; the settings file changes when Close calls Save.
                progSettings.SettingsPath = value;
                RaisePropertyChanged(nameof(SelectedPath));
            }
        }

        public ObservableCollection<SensorCalibrationPoint> CalPointList
        {
            get
            {
                return _CalPointList;
            }
            set
            {
                _CalPointList = value;
                RaisePropertyChanged(nameof(CalPointList));
            }
        }
        public int CalValCntMax
        {
            get
            {
                return _CalValCntMax;
            }

            set
            {
                _CalValCntMax = value;
                RaisePropertyChanged(nameof(CalValCntMax));
            }
        }
        public int CalValCnt
        {
            get
            {
                return _CalValCnt;
            }

            set
            {
                _CalValCnt = value;
                RaisePropertyChanged(nameof(CalValCnt));
            }
        }
        /// <summary>
        /// CalValCnt drives the CanExecute checks of the list commands. Call this after every
        /// change to CalPointList.
        /// </summary>
        public void UpdateCalValCnt()
        {
            CalValCnt = _CalPointList.Count;
        }
        public SensorCalibrationPoint SelectedCalPoint
        {
            get
            {
                return _SelectedCalPoint;
            }
            set
            {
                _SelectedCalPoint = value;
                RaisePropertyChanged(nameof(SelectedCalPoint));
            }
        }

        public SensorCalibrationPoint TempCalPoint
        {
            get
            {
                return _TempCalPoint;
            }
            set
            {
                _TempCalPoint = value;
                RaisePropertyChanged(nameof(TempCalPoint));
            }
        }
        public bool TempCompEnabled
        {
            get
            {
                return _TempCompEnabled;
            }
            set
            {
                _TempCompEnabled = value;
                RaisePropertyChanged(nameof(TempCompEnabled));
            }
        }
        public float AmbTempOffset
        {
            get
            {
                return _AmbTempOffset;
            }
            set
            {
                _AmbTempOffset = value;
                RaisePropertyChanged(nameof(AmbTempOffset));
            }
        }
        public AnalogCalibState AnalogCalibrationState
        {
            get
            {
                return _AnalogCalibrationState;
            }

            set
            {
                _AnalogCalibrationState = value;
                RaisePropertyChanged("AnalogCalibrationState");
            }
        }

        public float AnalogCalCurrentLow
        {
            get { return _AnalogCalCurrentLow; }
            set
            {
                _AnalogCalCurrentLow = value;
                RaisePropertyChanged("AnalogCalCurrentLow");
            }
        }
        public float AnalogCalCurrentHigh
        {
            get { return _AnalogCalCurrentHigh; }
            set
            {
                _AnalogCalCurrentHigh = value;
                RaisePropertyChanged("AnalogCalCurrentHigh");
            }
        }
        public float AnalogCalCurrentLowCh2
        {
            get { return _AnalogCalCurrentLowCh2; }
            set
            {
                _AnalogCalCurrentLowCh2 = value;
                RaisePropertyChanged("AnalogCalCurrentLowCh2");
            }
        }
        public float AnalogCalCurrentHighCh2
        {
            get { return _AnalogCalCurrentHighCh2; }
            set
            {
                _AnalogCalCurrentHighCh2 = value;
                RaisePropertyChanged("AnalogCalCurrentHighCh2");
            }
        }
        /// <summary>
        /// Indexes the two-entry calibration list, so only 0 and 1 are valid. The same index is
        /// cast to eAnalogChannel for the device calls.
        /// </summary>
        public int AnalogChIdx
        {
            get { return _AnalogChIdx; }
            set
            {
                _AnalogChIdx = value;
                RaisePropertyChanged("AnalogChIdx");
                // Rebinds AnalogCal to the chosen channel's entry. An index other than 0 or 1
                // throws here after the field has already been set and announced.
                AnalogCal = _analogCalList[_AnalogChIdx];
            }
        }
        public AnalogCalibrationNew AnalogCal
        {
            get { return _AnalogCal; }
            set
            {
                _AnalogCal = value;
                RaisePropertyChanged("AnalogCal");
            }
        }
        public string AnalogTestCurrent
        {
            get { return _AnalogTestCurrent; }
            set
            {
                _AnalogTestCurrent = value;
                RaisePropertyChanged("AnalogTestCurrent");
            }
        }
        public float AnalogCurrent
        {
            get { return _AnalogCurrent; }
            set
            {
                _AnalogCurrent = value;
                RaisePropertyChanged("AnalogCurrent");
            }
        }

        public string Rs485Id
        {
            get
            {
                return _Rs485Id;
            }
            set
            {
                _Rs485Id = value;
                RaisePropertyChanged(nameof(Rs485Id));
                // Follows the same rule as ModbusId: only valid text updates Rs485IdNum.
                if ((!string.IsNullOrEmpty(_Rs485Id)) && IsModbusId(_Rs485Id))
                {
                    Rs485IdNum = Convert.ToInt32(_Rs485Id);
                }
            }
        }

        public int Rs485BdIndex
        {
            get { return _Rs485BdIndex; }
            set
            {
                _Rs485BdIndex = value;
                RaisePropertyChanged("Rs485BdIndex");
            }
        }
        public int Rs485SbIndex
        {
            get { return _Rs485SbIndex; }
            set
            {
                _Rs485SbIndex = value;
                RaisePropertyChanged("Rs485SbIndex");
            }
        }
        public int Rs485ParIndex
        {
            get { return _Rs485ParIndex; }
            set
            {
                _Rs485ParIndex = value;
                RaisePropertyChanged("Rs485ParIndex");
            }
        }
        public bool Rs485Enabled
        {
            get { return _Rs485Enabled; }
            set
            {
                _Rs485Enabled = value;
                RaisePropertyChanged("Rs485Enabled");
            }
        }
        /// <summary>
        /// The list holds the eMbWordOrder names in declaration order, and the first one is the
        /// initial selection.
        /// </summary>
        private void fillWordOrder()
        {
            // Enum.GetNames sorts the names by the members' values, so the list order and the
            // initial selection follow those values.
            _WordOrderList = new ObservableCollection<string>(Enum.GetNames(typeof(eMbWordOrder)).ToList());
            _WordOrderSelItem = _WordOrderList[0];
        }
        /// <summary>
        /// Only ABCD and CDAB are shown; any other value from the device selects CDAB. The list is
        /// built from the enum names, so the name found is always in it.
        /// </summary>
        private void setWordOrder(ushort order)
        {
            // Enum.GetName resolves these literals to member names, so the ABCD and CDAB members
            // must have these values; a value without a member would give a null name, IndexOf
            // would return -1 and ElementAt would throw.
            if ((order == 0xABCD) || (order == 0xCDAB))
            {
                WordOrderSelItem = _WordOrderList.ElementAt(_WordOrderList.IndexOf(Enum.GetName(typeof(eMbWordOrder), order)));
            }
            else
            {
                WordOrderSelItem = Enum.GetName(typeof(eMbWordOrder), (int)eMbWordOrder.CDAB);
            }
        }
        public ObservableCollection<string> WordOrderList
        {
            get { return _WordOrderList; }
            set
            {
                _WordOrderList = value;
            }
        }
        public string WordOrderSelItem
        {
            get { return _WordOrderSelItem; }
            set
            {
                _WordOrderSelItem = value;
                RaisePropertyChanged(nameof(WordOrderSelItem));
            }
        }
        public string WordOrderMBTCPSelItem
        {
            get { return _WordOrderMBTCPSelItem; }
            set
            {
                _WordOrderMBTCPSelItem = value;
                RaisePropertyChanged(nameof(WordOrderMBTCPSelItem));
            }
        }

        private void setWordOrderMbTcp(ushort order)
        {
            // Same mapping as setWordOrder, but it sets the Modbus TCP selection and leaves the
            // RS-485 one alone.
            if ((order == 0xABCD) || (order == 0xCDAB))
            {
                WordOrderMBTCPSelItem = _WordOrderList.ElementAt(_WordOrderList.IndexOf(Enum.GetName(typeof(eMbWordOrder), order)));
            }
            else
            {
                WordOrderMBTCPSelItem = Enum.GetName(typeof(eMbWordOrder), (int)eMbWordOrder.CDAB);
            }
        }

        public bool AnalogCh2Enabled
        {
            get { return _AnalogCh2Enabled; }
            set
            {
                _AnalogCh2Enabled = value;
                RaisePropertyChanged("AnalogCh2Enabled");
            }
        }
        public int Analog_20ValSetIndex
        {
            get { return _Analog_20ValSetIndex; }
            set
            {
                _Analog_20ValSetIndex = value;
                RaisePropertyChanged("Analog_20ValSetIndex");
            }
        }
        public int Analog_20ValCh2SetIndex
        {
            get { return _Analog_20ValCh2SetIndex; }
            set
            {
                _Analog_20ValCh2SetIndex = value;
                RaisePropertyChanged("Analog_20ValCh2SetIndex");
            }
        }
        public float Analog4mA
        {
            get { return _Analog4mA; }
            set
            {
                _Analog4mA = value;
                RaisePropertyChanged("Analog4mA");
            }
        }
        public float Analog4mACh2
        {
            get { return _Analog4mACh2; }
            set
            {
                _Analog4mACh2 = value;
                RaisePropertyChanged("Analog4mACh2");
            }
        }
        public float Analog20mA
        {
            get { return _Analog20mA; }
            set
            {
                _Analog20mA = value;
                RaisePropertyChanged("Analog20mA");
            }
        }
        public float Analog20mACh2
        {
            get { return _Analog20mACh2; }
            set
            {
                _Analog20mACh2 = value;
                RaisePropertyChanged("Analog20mACh2");
            }
        }
        public eAnalogError ErrorIdx
        {
            get { return _ErrorIdx; }
            set
            {
                _ErrorIdx = value;
                RaisePropertyChanged("ErrorIdx");
            }
        }
        public eAnalogError ErrorIdxCh2
        {
            get { return _ErrorIdxCh2; }
            set
            {
                _ErrorIdxCh2 = value;
                RaisePropertyChanged("ErrorIdxCh2");
            }
        }
        public bool InternalPressureSensor
        {
            get
            {
                return _internalPressureSensor;
            }
            set
            {
                _internalPressureSensor = value;
                RaisePropertyChanged("InternalPressureSensor");
            }
        }
        public bool ExtPresEnabled
        {
            get
            {
                return _extPresEnabled;
            }
            set
            {
                _extPresEnabled = value;
                RaisePropertyChanged("ExtPresEnabled");
            }
        }
        public float SysPres
        {
            get { return _SysPres; }
            set
            {
                _SysPres = value;
                RaisePropertyChanged("SysPres");
            }
        }
        public float RefPres
        {
            get { return _refPres; }
            set
            {
                _refPres = value;
                RaisePropertyChanged("RefPres");
            }
        }
        public float PressureOffset
        {
            get { return _pressureOffset; }
            set
            {
                _pressureOffset = value;
                RaisePropertyChanged("PressureOffset");
            }
        }
        public bool Confidential
        {
            get { return _confidential; }
            set
            {
                _confidential = value;
                RaisePropertyChanged("Confidential");
            }
        }
        public InternalPressure.ePressureType PressureType
        {
            get { return _pressureType; }
            set
            {
                _pressureType = value;
                RaisePropertyChanged("PressureType");
            }
        }
        public string Location
        {
            get { return _Location; }
            set
            {
                _Location = value;
                RaisePropertyChanged("Location");
            }
        }
        public ObservableCollection<SensorState> SensorStates
        {
            get { return _SensorStates; }
            set
            {
                _SensorStates = value;
                RaisePropertyChanged("SensorStates");
            }
        }

        /// <summary>
        /// The collection is built once, and GetSensorStates updates these rows in place.
        /// </summary>
        private void InitSensorStates()
        {
            _SensorStates = new ObservableCollection<SensorState>();
            _SensorStates.Add(new SensorState("Humidity Sensor", true, 24));
            _SensorStates.Add(new SensorState("Temp. Sensor", true, 96));
            _SensorStates.Add(new SensorState("Intern", true, 96));
        }
        /// <summary>
        /// A device state of 0 counts as no error. Every row in SensorStates is updated from the
        /// same state word.
        /// </summary>
        private void GetSensorStates()
        {
            // Runs on the poll task once per cycle, so the rows and SensorDat are updated from
            // that worker thread.
            SensorDat.DeviceState = _fa450Sens.getDeviceState();
            SensStatEnum = SSensorState.getSensorStat(SensorDat.DeviceState);

            if (SensorDat.DeviceState == 0)
            {
                IsSensorError = false;
            }
            else
            {
                IsSensorError = true;
            }

            foreach (SensorState sensState in _SensorStates)
            {
                sensState.SetState(SensorDat.DeviceState);
            }

        }

        public SensorStat SensStatEnum
        {
            get { return _SensStatEnum; }
            set
            {
                _SensStatEnum = value;
                RaisePropertyChanged("SensStatEnum");
            }
        }
        public bool IsSensorError
        {
            get { return _IsSensorError; }
            set
            {
                _IsSensorError = value;
                RaisePropertyChanged("IsSensorError");
            }
        }

        public bool DisplayEnable
        {
            get
            {
                return _DisplayEnable;
            }
            set
            {
                _DisplayEnable = value;
                RaisePropertyChanged(nameof(DisplayEnable));
            }
        }
        public uint BlBrightness
        {
            get
            {
                return _BlBrightness;
            }
            set
            {
                _BlBrightness = value;
                RaisePropertyChanged(nameof(BlBrightness));
            }
        }
        public bool LCDRotate
        {
            get
            {
                return _LCDRotate;
            }
            set
            {
                _LCDRotate = value;
                RaisePropertyChanged(nameof(LCDRotate));
            }
        }
        public bool LCDDim
        {
            get
            {
                return _LCDDim;
            }
            set
            {
                _LCDDim = value;
                RaisePropertyChanged(nameof(LCDDim));
            }
        }
        public uint LCDTimeOut
        {
            get
            {
                return _LCDTimeOut;
            }
            set
            {
                _LCDTimeOut = value;
                RaisePropertyChanged(nameof(LCDTimeOut));
            }
        }

        public bool AlarmEnable
        {
            get
            {
                return _AlarmEnable;
            }
            set
            {
                _AlarmEnable = value;
                RaisePropertyChanged(nameof(AlarmEnable));
            }
        }
        /// <summary>
        /// The unit name uses the same 1-based number: index 2 looks up unit 3.
        /// </summary>
        public int AlarmValueIdx
        {
            get { return _AlarmValueIdx; }
            set
            {
                _AlarmValueIdx = value;
                UnitAlarm = SSUnits.getUnitName((uint)(_AlarmValueIdx + 1));
                RaisePropertyChanged("AlarmValueIdx");
            }
        }
        public float AlarmValue
        {
            get { return _AlarmValue; }
            set
            {
                _AlarmValue = value;
                RaisePropertyChanged("AlarmValue");
            }
        }
        public float AlarmHyst
        {
            get { return _AlarmHyst; }
            set
            {
                _AlarmHyst = value;
                RaisePropertyChanged("AlarmHyst");
            }
        }
        public string UnitAlarm
        {
            get { return _UnitAlarm; }
            set
            {
                _UnitAlarm = value;
                RaisePropertyChanged("UnitAlarm");
            }
        }
        public int AlarmLim
        {
            get
            {
                return _AlarmLim;
            }
            set
            {
                _AlarmLim = value;
                RaisePropertyChanged("AlarmLim");
            }
        }
        public AutoCalTEmpCompVM AutoCalTempCompDat
        {
            get { return _AutoCalTempCompDat; }
            set
            {
                _AutoCalTempCompDat = value;
            }
        }
        public AutoCalStabilityVM AutoCalStabilityDat
        {
            get { return _AutoCalStabilityDat; }
            set
            {
                _AutoCalStabilityDat = value;
            }
        }
        public bool MBusEnable
        {
            get { return _MBusEnable; }
            set
            {
                _MBusEnable = value;
                RaisePropertyChanged(nameof(MBusEnable));
            }
        }
        public MBusData MBusDat
        {
            get { return _mBusDat; }
            set
            {
                _mBusDat = value;
            }
        }
        public BusValue SelMBusVal
        {
            get { return _selMBusVal; }
            set
            {
                _selMBusVal = value;
            }
        }
        public ObservableCollection<BusValue> MBusValueList
        {
            get
            {
                return _MBusValueList;
            }
            set
            {
                _MBusValueList = value;
                RaisePropertyChanged(nameof(MBusValueList));
            }
        }
        public bool ProfiEnable
        {
            get { return _ProfiEnable; }
            set
            {
                _ProfiEnable = value;
                RaisePropertyChanged(nameof(ProfiEnable));
            }
        }
        public ProfiData ProfiDat
        {
            get { return _ProfiDat; }
            set
            {
                _ProfiDat = value;
            }
        }
        public BusValue SelProfiVal
        {
            get { return _selProfiVal; }
            set
            {
                _selProfiVal = value;
            }
        }
        public ObservableCollection<BusValue> ProfiValList
        {
            get
            {
                return _ProfiValList;
            }
            set
            {
                _ProfiValList = value;
                RaisePropertyChanged(nameof(ProfiValList));
            }
        }

        public EthernetData EthernetData
        {
            get
            {
                return _ethernetData;
            }
            set
            {
                _ethernetData = value;
                RaisePropertyChanged(nameof(EthernetData));
            }
        }
        public EthernetData EthernetDataActual
        {
            get
            {
                return _ethernetDataActual;
            }
            set
            {
                _ethernetDataActual = value;
                RaisePropertyChanged(nameof(EthernetDataActual));
            }
        }

        public ModbusTcpData ModbusTcpData
        {
            get { return _modbusTcpData; }
            set
            {
                _modbusTcpData = value;
            }
        }

        public bool EthernetEnable
        {
            get { return _EthernetEnable; }
            set
            {
                _EthernetEnable = value;
                RaisePropertyChanged(nameof(EthernetEnable));
            }
        }
        public IpAddressModel IpAddr
        {
            get
            {
                return _ipAddr;
            }
            set
            {
                _ipAddr = value;
                RaisePropertyChanged(nameof(IpAddr));
            }
        }
        public ushort Port
        {
            get
            {
                return _port;
            }
            set
            {
                _port = value;
                RaisePropertyChanged(nameof(Port));
            }
        }

        /// <summary>
        /// Makes WPF run every command's CanExecute again.
        /// </summary>
        private void UpdateView()
        {
            CommandManager.InvalidateRequerySuggested();
        }
        private void UpdateConStat(ConStat stat)
        {
            switch (stat)
            {
                case ConStat.DISCONNECTED:
                    ConnectionState = ConStat.DISCONNECTED;
                    IsConnected = false;
                    IsUpdateAble = false;
                    break;

                case ConStat.CONNECTING:
                    ConnectionState = ConStat.CONNECTING;
                    // IsConnected drops while connecting, so the bus list commands, which require
                    // it, disable until the outcome is known.
                    IsConnected = false;
                    break;

                case ConStat.CONNECTED:
                    ConnectionState = ConStat.CONNECTED;
                    IsConnected = true;
                    IsUpdateAble = true;
                    break;
            }
            // UpdateConStat is called from worker tasks, and the command requery must run on the
            // UI thread. CONNECTING leaves IsUpdateAble as it was.
            _dispatcher.Invoke(new delUpdateView(() => UpdateView()));
        }

        #region ConnectCommand
        public RelayCommand ConnectCommand
        {
            get
            {
                return _ConnectCommand ?? (_ConnectCommand = new RelayCommand(() => Connect(),
                    () => CanConnect()));
            }
        }

        private bool CanConnect()
        {
            return IsConnectable;
        }

        private void Connect()
        {
            // Only starts the connect task and returns, so the UI thread never waits for the
            // device; the same call disconnects when a link is already open.
            StartConnectTask();
        }

        /// <summary>
        /// The CheckConnection message must carry a boxed bool; any other payload throws on the
        /// cast.
        /// </summary>
        private void CheckConnectivity(object stat)
        {
            PortCon = (bool)stat;
            CheckConnectability();
        }
        /// <summary>
        /// An Ethernet link needs neither an open port nor a valid Modbus ID.
        /// </summary>
        private void CheckConnectability()
        {
            // Example: a serial link with a reported port and ID 5 gives true; the same port with
            // ID 0 gives false; with Ethernet set, both checks are skipped and the result is true.
            if ((PortCon && IdCon) || Ethernet)
            {
                IsConnectable = true;
            }
            else
            {
                IsConnectable = false;
            }
        }

        /// <summary>
        /// Uses the assembly title when it is set and not empty. Otherwise it uses the assembly's
        /// code base file name without extension.
        /// </summary>
        private string getAppName()
        {
            object[] attrs = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
            if (attrs.Length > 0)
            {
                AssemblyTitleAttribute titleAttr = (AssemblyTitleAttribute)attrs[0];
                if (titleAttr.Title != "")
                {
                    return titleAttr.Title;
                }
            }
            // CodeBase is a file URI, and GetFileNameWithoutExtension keeps its last segment
            // without the extension, so a code base ending in /Tool.exe gives Tool.
            return System.IO.Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
        }

        /// <summary>
        /// Builds the Modbus master for the chosen link. Ethernet uses a TCP client with slave ID 0
        /// and leaves the word order to TestSensorConnection. Serial uses an RTU master with 1000
        /// ms read and write timeouts and no retries.
        /// </summary>
        private void InitModbusMaster()
        {
            try
            {
                // Create TCP client
                if (_Ethernet)
                {
                    // A fresh TcpClient per connect. Address, port and slave ID are set on the
                    // sensor before ConnectModbusMaster is called.
                    _fa450Sens.Client = new TcpClient();
                    _fa450Sens.IpAddr = IpAddr.AddressString;
                    _fa450Sens.Port = Port;
                    _fa450Sens.SlaveId = 0;
                    _fa450Sens.ConnectModbusMaster();
                    // Ethernet always passes false, so the CA5xx connection mode is never sent
                    // over TCP.
                    UpdateConStat(TestSensorConnection(false));
                }
                else
                {
                    // A fresh SerialPort per serial connect; the one from a previous link is not
                    // reused.
                    serialPort = new SerialPort();
                    ModbusFactory factory = new ModbusFactory();
                    NModbus.Serial.SerialPortAdapter adapter;

                    adapter = new NModbus.Serial.SerialPortAdapter(serialPort);
                    _fa450Sens.IsEthernetEnabled = false;

                    serialPort.PortName = _comPortSet.portname;
                    _fa450Sens.MBMaster = factory.CreateRtuMaster(adapter);
                    _fa450Sens.MBMaster.Transport.ReadTimeout = FA450_ModBus.MB_RTU_READ_TO;
                    _fa450Sens.MBMaster.Transport.WriteTimeout = FA450_ModBus.MB_RTU_WRITE_TO;
                    // With no retries a single timed-out request throws straight to the caller.
                    _fa450Sens.MBMaster.Transport.Retries = 0;

                    // For a CA5xx, the RTS line of the FT232R is dropped and raised again with 500
                    // ms pauses. This happens before the port is opened.
                    if (_CA5xx)
                    {
                        FT232R_Pins_Control.FT232RL.Set_RTS(_comPortSet.portname, false);
                        Thread.Sleep(500);
                        FT232R_Pins_Control.FT232RL.Set_RTS(_comPortSet.portname, true);
                        Thread.Sleep(500);
                    }

                    // CA5xx and DP500 links always use slave ID 1, CDAB, 19200 baud, one stop bit
                    // and even parity. The saved port settings and Modbus ID apply only to direct
                    // links, which is why CheckMbSet disables those settings for adapter links.
                    if (_CA5xx || _ConDp500)
                    {
                        _fa450Sens.SlaveId = 1;
                        _fa450Sens.WordOrder = eMbWordOrder.CDAB;
                        serialPort.BaudRate = 19200;
                        serialPort.StopBits = StopBits.One;
                        serialPort.Parity = Parity.Even;

                        // Open throws when the port is missing or already in use; the catch below
                        // then still runs the connection test on the closed port.
                        serialPort.Open();
                    }
                    else
                    {
                        // Direct links address the device by the last valid ID from the view, or
                        // by the saved one if none was typed.
                        _fa450Sens.SlaveId = (byte)ModbusIdNum;
                        serialPort.BaudRate = _comPortSet.baudrate;
                        serialPort.StopBits = _comPortSet.stopbits;
                        serialPort.Parity = _comPortSet.parity;

                        serialPort.Open();
                    }

                    // The DP500 is switched only after the port is open, since DP500Com talks over
                    // the same port.
                    if (_ConDp500)
                    {
                        DP500Connect();
                    }
                    // Only a CA5xx link passes true. That sets the device's connection mode
                    // instead of reading the word order.
                    UpdateConStat(TestSensorConnection(_CA5xx));
                }
            }
            catch
            {
                // Any failure while opening still runs the connection test. An unanswered port
                // therefore ends in the boot loader probe, which throws to ConnectTask.
                UpdateConStat(TestSensorConnection(false));
            }
        }
        /// <summary>
        /// Closes whichever link is in use. The serial branch expects serialPort to have been
        /// created by a serial connect.
        /// </summary>
        private void DeInitModbusMaster()
        {
            if (!_Ethernet)
            {
                if (serialPort.IsOpen == true)
                {
                    serialPort.Dispose();
                    serialPort.Close();
                }
            }
            else if (_fa450Sens.Client.Connected)
            {
                _fa450Sens.Client.Close();
            }
        }
        private void getBasicDat()
        {
            // The code signature comes first because it decides whether the device is accepted and
            // which type name, Evrato flag and CPU checks apply.
            BasicData.CodeSignature = _fa450Sens.GetCodeSigApp();
            // A device whose code signature is not in the branding list is rejected here. The
            // exception ends the normal read and leads to the boot loader probe.
            if (!Branding.Instance.ContainsSignature((int)BasicData.CodeSignature))
            {
                throw new Exception("Signature from device does not fit!");
            }
            BasicData.Serial = _fa450Sens.getSerial();
            BasicData.ProdCode = _fa450Sens.getProductionCode();
            BasicData.HwVersion = _fa450Sens.getHwVersion();
            BasicData.SwVersion = _fa450Sens.getSwVersion();
            BasicData.ProdDate = _fa450Sens.getProductionDate();
            BasicData.CalDate = _fa450Sens.getCalDate();
            BasicData.PartNum = _fa450Sens.getPartNum();
            BasicData.RT = _fa450Sens.getRTCount();
            BasicData.Type = SensorType.getTypeName(BasicData.CodeSignature);
            EvratoDat.IsEvrato = SensorType.IsEvrato(BasicData.CodeSignature);
            BasicData.NextCalDate = _fa450Sens.getNextCalDate();
            // The display, alarm, unit, remote mode and next-date real-time calls are all gated by
            // this same STM32F103 check elsewhere in the class.
            if (SensorType.GetCpuType(_BasicData.CodeSignature) == TypeDescription.CpuType.STM32F103)
            {
                // Set on every connect, so switching to a device with another CPU type updates the
                // display settings availability.
                DisplayEnable = true;
            }
            else
            {
                DisplayEnable = false;
            }
            Thread.Sleep(1000);
            BasicData.Option = _fa450Sens.getOption();
            selectOption(BasicData.Option);

            // Evrato data is read only after the signature has marked the device as a Evrato.
            // Its IP read can still abort the connect attempt.
            if (EvratoDat.IsEvrato)
            {
                GetEvratoData();
            }
        }
        /// <summary>
        /// Runs only in advanced mode after factory mode is set. Any failed read here aborts the
        /// connect attempt through ConnectTask's catch.
        /// </summary>
        private void getProductionDat()
        {
            // Each read here throws straight to ConnectTask, so the first failure leaves all later
            // values unread and the link is closed.
            getFilterGrade();
            getAnalogCalVal();
            getBoundary();
            getStandardOffset();
            OnePCalibGet();
            getCalValUiThread();
            // getTempCalVal catches its own errors and shows a box, so a failure here does not
            // abort the connect.
            getTempCalVal();
            getAmbTempOff();
            if (EvratoDat.IsEvrato)
            {
                // The extended Evrato offsets fall back to NaN instead of throwing, so they never
                // abort the connect.
                GetEvratoDataExtended();
            }
        }
        /// <summary>
        /// Reads the user-level settings. The bus value lists are filled through the dispatcher
        /// because this runs on the connect task and those lists are bound.
        /// </summary>
        private void getUserSettings()
        {
            // Each read here throws on failure, so one failed read ends the attempt through
            // TestSensorConnection's catch and the boot loader probe.
            getRs485Set();
            get4_20();
            getSysPres();
            getOnePointCalib();
            getLocation();
            if (SensorType.GetCpuType(_BasicData.CodeSignature) == TypeDescription.CpuType.STM32F103)
            {
                GetDisplay();
                GetAlarm();
                GetUnit();
            }
            // getMBusData and getProfiData check MBusEnable and ProfiEnable themselves and do
            // nothing when the option is absent.
            getMBusData();
            // M-Bus and Profibus value lists are bound, so they are filled on the UI thread.
            _dispatcher.Invoke(new Action(() => { getMBusValues(); }));

            getProfiData();
            _dispatcher.Invoke(new Action(() => { getProfiValues(); }));
        }
        /// <summary>
        /// Decides the result of a connect attempt. A CA5xx link switches the device's connection
        /// mode. An Ethernet link takes the word order from the device's Modbus TCP setting, and a
        /// direct serial link takes the device's current word order. The identity data and user
        /// settings are then read. Any failure falls through to the boot loader probe and yields
        /// DISCONNECTED.
        /// </summary>
        private ConStat TestSensorConnection(bool conMode)
        {
            // Starts as DISCONNECTED and becomes CONNECTED only after every read below has
            // succeeded.
            ConStat tmpStat = ConStat.DISCONNECTED;
            try
            {
                if (conMode)
                {
                    // On the CA5xx path no word order is read, so the CDAB set in InitModbusMaster
                    // stays in force for all later reads.
                    _fa450Sens.setConnectionMode(1);
                }
                else
                {
                    if (_Ethernet)
                    {
                        // Routing the value through setWordOrderMbTcp maps anything other than
                        // ABCD or CDAB to CDAB before it is parsed back.
                        setWordOrderMbTcp(_fa450Sens.GetMBTCWordOrder());
                        _fa450Sens.WordOrder = (eMbWordOrder)Enum.Parse(typeof(eMbWordOrder), WordOrderMBTCPSelItem);
                    }
                    else
                    {
                        // Direct serial links ask the device which word order it uses right now
                        // and adopt it for every following read.
                        _fa450Sens.WordOrder = _fa450Sens.getMbWordOrderAct();
                    }
                }
                // getBasicDat must run before getUserSettings. selectOption, called inside it,
                // sets MBusEnable, ProfiEnable, InternalPressureSensor and AnalogCh2Enabled, and
                // the later reads check those flags.
                getBasicDat();
                getUserSettings();

                tmpStat = ConStat.CONNECTED;
            }
            catch (Exception)
            {
                // When the probe finds a known signature, this method returns DISCONNECTED and
                // ConnectTask offers a firmware update. When the probe gets no answer, it throws
                // out of this catch. The exception then reaches ConnectTask, which disconnects
                // without asking.
                CheckBootLoader();
                tmpStat = ConStat.DISCONNECTED;
            }
            return tmpStat;
        }
        /// <summary>
        /// Probes for a device that answers only to the code signature request. It tries CDAB at
        /// the current baud rate first, then ABCD at 115200 baud. The saved baud rate is put back
        /// in either case. A signature not in the branding list throws.
        /// </summary>
        private void CheckBootLoader()
        {
            int tmpBaud = serialPort.BaudRate;
            try
            {
                _fa450Sens.WordOrder = eMbWordOrder.CDAB;
                // This first attempt keeps the baud rate the connect opened with.
                BasicData.CodeSignature = _fa450Sens.GetCodeSignature();
            }
            catch
            {
                // Changing BaudRate on an open SerialPort takes effect at once, so the second
                // request goes out at 115200.
                serialPort.BaudRate = 115200;
                _fa450Sens.WordOrder = eMbWordOrder.ABCD;
                try
                {
                    // Second attempt with ABCD at 115200. If it also fails, the exception leaves
                    // the probe after the finally has restored the original baud rate.
                    BasicData.CodeSignature = _fa450Sens.GetCodeSignature();
                }
                catch (Exception e)
                {
                    throw e;
                }
                finally
                {
                    // Runs on success and on failure, so the port leaves the probe at the baud
                    // rate it entered with.
                    serialPort.BaudRate = tmpBaud;
                }
            }

            if (!Branding.Instance.ContainsSignature((int)BasicData.CodeSignature))
            {
                throw new Exception("Signature from device does not fit!");
            }
            // Only the type name is set from the signature; the view's other identity fields keep
            // what they held.
            BasicData.Type = SensorType.getTypeName(_BasicData.CodeSignature);
        }
        /// <summary>
        /// Clears the identity fields shown in the view after a disconnect.
        /// </summary>
        private void resetBasicDat()
        {
            // Empty strings and a default DateTime clear the view. ProdDate, NextCalDate, AtexNum
            // and CodeSignature are kept, so later STM32F103 checks still see the last device.
            BasicData.Serial = "";
            BasicData.ProdCode = "";
            BasicData.HwVersion = "";
            BasicData.SwVersion = "";
            BasicData.PartNum = "";
            BasicData.RT = "";
            BasicData.Type = "";
            BasicData.CalDate = new DateTime();
        }

        /// <summary>
        /// Switches a DP500 into sensor update mode. Failures are swallowed and DP500IsConnected
        /// stays false, so no reset is attempted on disconnect.
        /// </summary>
        private void DP500Connect()
        {
            // A short-lived DP500Com on the port InitModbusMaster has just opened; it is disposed
            // when the block ends.
            using (DP500Com dp500 = new DP500Com(serialPort))
            {
                try
                {
                    try
                    {
                        // The inner catch only adds context to the message; the outer empty catch
                        // then drops the whole exception.
                        dp500.SetUdSensorMode();
                    }
                    catch (Exception e)
                    {
                        throw new Exception(e.Message + "\nerror: DP500 switch to sensor update mode..");
                    }
                    // The flag is set only after the mode switch and a 200 ms pause.
                    Thread.Sleep(200);
                    DP500IsConnected = true;
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// DP500IsConnected is cleared only when the reset succeeds. A failure throws with a
        /// restart hint and leaves the flag set.
        /// </summary>
        private void DP500Disconnect()
        {
            // The reset goes out over the same port, so this must run before the port is closed.
            using (DP500Com dp500 = new DP500Com(serialPort))
            {
                try
                {
                    // The message gains a restart hint before it is rethrown to the caller.
                    dp500.ResetUdSensorMode();
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message + "\nerror: please restart DP500..");
                }
            }
            DP500IsConnected = false;
        }

        public FA450_ModBus getSensor()
        {
            // Hands out the shared sensor object, so callers use this view model's link with its
            // current word order and slave ID.
            return _fa450Sens;
        }

        /// <summary>
        /// Derives the feature flags from the option word. Each enum value is masked out of opt,
        /// and the switch matches only when all of that value's bits are set. Example: an option
        /// word with the MBus and Ethernet bits set enables both and reads the Ethernet data. The
        /// flags cleared first follow the device again on every connect.
        /// </summary>
        private void selectOption(uint opt)
        {
            MBusEnable = false;
            ProfiEnable = false;
            EthernetEnable = false;
            InternalPressureSensor = false;
            AnalogCh2Enabled = false;
            IsIOLinkDetected = false;

            FA450_ModBus.eOption option;
            // A bit without a case here, or a member whose bits are only partly set, is ignored.
            // Example: if opt has only the Ethernet bit, only the Ethernet case fires and reads
            // the Ethernet data.
            foreach (FA450_ModBus.eOption optionValue in Enum.GetValues(typeof(FA450_ModBus.eOption)))
            {
                option = (FA450_ModBus.eOption)(opt & (uint)optionValue);
                switch (option)
                {
                    case FA450_ModBus.eOption.MBus:
                        MBusEnable = true;
                        break;
                    case FA450_ModBus.eOption.Profibus:
                        ProfiEnable = true;
                        break;
                    case FA450_ModBus.eOption.AnalogOut2:
                        AnalogCh2Enabled = true;
                        break;
                    case FA450_ModBus.eOption.Ethernet:
                        EthernetEnable = true;
                        // The Ethernet data is read while the options are parsed. A failed IP or
                        // host name read here aborts getBasicDat and so the connect attempt.
                        getEthernetData();
                        break;
                    case FA450_ModBus.eOption.Pressure:
                        InternalPressureSensor = true;
                        break;
                    case FA450_ModBus.eOption.IOLink:
                        // The IO-Link page appears only in advanced mode. ConnectTask reads the
                        // IO-Link data only when this flag is set.
                        if (IsAdvanced)
                        {
                            IsIOLinkDetected = true;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Each step is guarded on its own, so a failed recalculation still restarts polling.
        /// </summary>
        private void RetCalib()
        {
            try
            {
                CalValCalc();
            }
            catch
            {
            }
            try
            {
                StartRealTimeTask();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Connect toggles the link, so if a link is already open this call closes it instead.
        /// </summary>
        private void EthernetSearchReturn(TCPConnect tcpConnect)
        {
            // IpAddr and Port raise change notices for the view; InitModbusMaster reads them when
            // the connect task runs.
            IpAddr = tcpConnect.IP;
            Port = (ushort)tcpConnect.Port;
            // Goes through Connect, so the work still runs on the connect task rather than in the
            // messenger callback.
            Connect();
        }

        #endregion ConnectCommand

        #region UpdateCmd
        /// <summary>
        /// Handles the password result. A state of 0 or more while not yet advanced first drops the
        /// connection, so the next connect reads the production data in factory mode. State 1
        /// enables advanced mode with HTerm stored as false; state 2 stores HTerm as true, and the
        /// constructor reads HTerm back into IsAdvanced. Negative states change nothing.
        /// </summary>
        private void EnableAdvancedOpt(int state)
        {
            if (state >= 0 && !_IsAdvanced)
            {
                // Polling stops first so no read is in flight when the port and client are
                // released below.
                StopRealTimeTask();
                if (DP500IsConnected)
                {
                    try
                    {
                        // The DP500 is reset while the port is still open; any failure is ignored
                        // so the rest of the teardown runs.
                        DP500Disconnect();
                    }
                    catch
                    {
                    }
                }
                // Only an open port is released; a port that was never created or opened is left
                // as it is.
                if (serialPort != null && serialPort.IsOpen)
                {
                    serialPort.Dispose();
                }
                if (_fa450Sens.Client != null && _fa450Sens.Client.Connected)
                {
                    _fa450Sens.Client.Close();
                }
                // Marks the link down and clears identity data as a normal disconnect would,
                // before the mode flags change below.
                UpdateConStat(ConStat.DISCONNECTED);
                resetBasicDat();
            }
            if (state == 1)
            {
                IsAdvanced = true;
                progSettings.HTerm = false;
            }
            if (state == 2)
            {
                IsAdvanced = true;
                progSettings.HTerm = true;
            }
        }
        public RelayCommand UpdateDeviceCommand
        {
            get
            {
                return _UpdateDeviceCommand ?? (_UpdateDeviceCommand = new RelayCommand(() => UpdateDevice(),
                    () => CanUpdate()));
            }
        }

        private bool CanUpdate()
        {
            return IsUpdateAble;
        }

        /// <summary>
        /// Polling stops and the state goes to DISCONNECTED before the device enters factory mode.
        /// The update view then has the link to itself.
        /// </summary>
        private void UpdateDevice()
        {
            // Blocks the UI thread until the poll loop finishes its current cycle.
            StopRealTimeTask();
            try
            {
                UpdateConStat(ConStat.DISCONNECTED);
                // A failure to enter factory mode is shown, and the update view is not opened.
                _fa450Sens.setFactoryMode();
                // ShowDialog blocks until the update view closes. Nothing here reconnects
                // afterwards, so the state stays DISCONNECTED and the user connects again.
                new SensorUpdateView(this).ShowDialog();
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Runs when the update view reports back. It restores the DP500 mode and releases the
        /// port, ignoring any errors.
        /// </summary>
        private void UpdateReturn()
        {
            try
            {
                if (DP500IsConnected)
                {
                    try
                    {
                        DP500Disconnect();
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
            try
            {
                if (serialPort.IsOpen)
                {
                    // Disposed, and only when open; a null port throws into the empty catch and is
                    // ignored.
                    serialPort.Dispose();
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Used from the firmware prompt in ConnectTask. Unlike UpdateDevice, it sends no factory
        /// mode request before opening the update view.
        /// </summary>
        private void UpdateDeviceFromBoot()
        {
            StopRealTimeTask();
            // The port the failed connect opened is left as it is for the update view.
            new SensorUpdateView(this).ShowDialog();
        }

        public RelayCommand UpdateLanguageCommand
        {
            get
            {
                return _UpdateLanguageCommand ?? (_UpdateLanguageCommand = new RelayCommand(() => UpdateLanguage(),
                    () => CanUpdate()));
            }
        }
        private void UpdateLanguage()
        {
            try
            {
                // Stops polling and marks the link down before notifying; the port and client are
                // not closed here.
                StopRealTimeTask();
                UpdateConStat(ConStat.DISCONNECTED);
                // The language update itself is handled by whoever listens for UpdateLanguage,
                // which receives this view model.
                App.Messenger.NotifyColleagues("UpdateLanguage", this);
            }
            catch
            {
                //do nothing
            }
        }

        public RelayCommand ResetDeviceCommand
        {
            get
            {
                return _ResetDeviceCommand ?? (_ResetDeviceCommand = new RelayCommand(() => ResetDevice(),
                    () => CanUpdate()));
            }
        }
        private void ResetDevice()
        {
            // No error box of its own: any exception propagates out of the command handler.
            _fa450Sens.resetDevice();
        }

        public RelayCommand FactoryResetDeviceCommand
        {
            get
            {
                return _FactoryResetDeviceCommand ?? (_FactoryResetDeviceCommand = new RelayCommand(() => FactoryResetDevice(),
                    () => CanUpdate()));
            }
        }
        private void FactoryResetDevice()
        {
            // Like ResetDevice, this has no handler of its own, so a device error propagates out
            // of the command.
            _fa450Sens.ResetToFactorySettings();
        }

        public RelayCommand ClearEEPromCmd => _clearEEPromCmd ?? (_clearEEPromCmd = new RelayCommand(ClearEeprom, CanUpdate));

        /// <summary>
        /// Asks first, and only Yes erases. The wait cursor stays up for the whole call.
        /// </summary>
        private void ClearEeprom()
        {
            if (MessageBox.Show("Do you really want to clear EEProm?\rOnly do this if you know what you doing!", "Clear EEPROM", MessageBoxButton.YesNo,
                MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
            {
                using (new WaitCursor())
                {
                    try
                    {
                        // The erase runs inside the wait cursor block, and a failure shows only
                        // the plain message.
                        _fa450Sens.ClearEeprom();
                    }
                    catch (Exception exception)
                    {
                        MessageBox.Show(exception.Message);
                    }
                }
            }
        }
        #endregion UpdateCmd

        #region CloseCommand
        public RelayCommand CloseCommand
        {
            get
            {
                return _CloseCommand ?? (_CloseCommand = new RelayCommand(() => Close(),
                    () => CanClose()));
            }
        }

        private bool CanClose()
        {
            return IsClosable;
        }

        /// <summary>
        /// Program settings are saved first, so a failure later in the teardown does not lose them.
        /// Every error in this method is swallowed.
        /// </summary>
        private void Close()
        {
            try
            {
                // ModbusIdNum holds the last valid ID, so invalid text left in the box is not
                // saved.
                progSettings.ModbusId = ModbusIdNum;
                // The selected temperature unit and adapter choices come back at the next start
                // through the constructor.
                progSettings.SelectedTempUnit = (int)SensorDat.TempUnitIdx;
                // Only the CA5xx flag is saved; the DP500 flag is not, so it is off at every
                // start.
                progSettings.IsCAConnected = _CA5xx;
                progSettings.Ethernet = _Ethernet;
                progSettings.IpAddress = _ipAddr.AddressString;
                progSettings.Port = _port;
                progSettings.Save();

                // The poll loop stops after the settings are saved and before the device is told
                // to leave remote mode.
                StopRealTimeTask();

                // Uses the last code signature read, which survives a disconnect. If the call
                // fails, the catch ends Close here and the disposal steps below are skipped.
                if (SensorType.GetCpuType(_BasicData.CodeSignature) == TypeDescription.CpuType.STM32F103)
                {
                    _fa450Sens.setRemoteConnectionMode(false);
                }

                serialPort.Dispose();
                // The Modbus master is disposed after the serial port.
                _fa450Sens.MBMaster.Dispose();
            }
            catch { }
        } 
        #endregion CloseCommand

        #region BasicDataCommand
        public RelayCommand GetSerialCommand
        {
            get
            {
                return _GetSerialCommand ?? (_GetSerialCommand = new RelayCommand(() => GetSerial(),
                    () => CanBasic()));
            }
        }
        private bool CanBasic()
        {
            return Enable;
        }

        /// <summary>
        /// The basic data handlers each show their own message box, so one failed field never
        /// affects another.
        /// </summary>
        private void GetSerial()
        {
            try
            {
                BasicData.Serial = _fa450Sens.getSerial();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public RelayCommand SetSerialCommand
        {
            get
            {
                return _SetSerialCommand ?? (_SetSerialCommand = new RelayCommand(() => SetSerial(),
                    () => CanBasic()));
            }
        }

        private void SetSerial()
        {
            try
            {
                // Sends the text from the view as it stands; no length or format check happens
                // here.
                _fa450Sens.setSerial(BasicData.Serial);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public RelayCommand GetProdCodeCommand
        {
            get
            {
                return _GetProdCodeCommand ?? (_GetProdCodeCommand = new RelayCommand(() => GetProdCode(),
                    () => CanBasic()));
            }
        }
        private void GetProdCode()
        {
            try
            {
                BasicData.ProdCode = _fa450Sens.getProductionCode();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public RelayCommand SetProdCodeCommand
        {
            get
            {
                return _SetProdCodeCommand ?? (_SetProdCodeCommand = new RelayCommand(() => SetProdCode(),
                    () => CanBasic()));
            }
        }
        private void SetProdCode()
        {
            try
            {
                _fa450Sens.setProductionCode(BasicData.ProdCode);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public RelayCommand GetSwvCommand
        {
            get
            {
                return _GetSwvCommand ?? (_GetSwvCommand = new RelayCommand(() => GetSwVersion(),
                    () => CanBasic()));
            }
        }
        private void GetSwVersion()
        {
            try
            {
                BasicData.SwVersion = _fa450Sens.getSwVersion();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public RelayCommand GetHwvCommand
        {
            get
            {
                return _GetHwvCommand ?? (_GetHwvCommand = new RelayCommand(() => GetHwVersion(),
                    () => CanBasic()));
            }
        }
        private void GetHwVersion()
        {
            try
            {
                BasicData.HwVersion = _fa450Sens.getHwVersion();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public RelayCommand SetHwvCommand
        {
            get
            {
                return _SetHwvCommand ?? (_SetHwvCommand = new RelayCommand(() => SetHwVersion(),
                    () => CanBasic()));
            }
        }
        private void SetHwVersion()
        {
            try
            {
                _fa450Sens.setHwVersion(BasicData.HwVersion);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public RelayCommand GetProdDateCommand
        {
            get
            {
                return _GetProdDateCommand ?? (_GetProdDateCommand = new RelayCommand(() => GetProdDate(),
                    () => CanBasic()));
            }
        }
        private void GetProdDate()
        {
            try
            {
                BasicData.ProdDate = _fa450Sens.getProductionDate();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public RelayCommand SetProdDateCommand
        {
            get
            {
                return _SetProdDateCommand ?? (_SetProdDateCommand = new RelayCommand(() => SetProdDate(),
                    () => CanBasic()));
            }
        }
        private void SetProdDate()
        {
            try
            {
                _fa450Sens.setProductionDate(BasicData.ProdDate);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public RelayCommand PDateNowCommand
        {
            get
            {
                return _PDateNowCommand ?? (_PDateNowCommand = new RelayCommand(() => SetProdDateNow(),
                    () => CanBasic()));
            }
        }
        private void SetProdDateNow()
        {
            try
            {
                // Only the view value changes; SetProdDate must follow to store it on the device.
                BasicData.ProdDate = DateTime.Now;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public RelayCommand GetCalDateCommand
        {
            get
            {
                return _GetCalDateCommand ?? (_GetCalDateCommand = new RelayCommand(() => GetCalDate(),
                    () => CanBasic()));
            }
        }
        private void GetCalDate()
        {
            try
            {
                BasicData.CalDate = _fa450Sens.getCalDate();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public RelayCommand SetCalDateCommand
        {
            get
            {
                return _SetCalDateCommand ?? (_SetCalDateCommand = new RelayCommand(() => SetCalDate(),
                    () => CanBasic()));
            }
        }
        private void SetCalDate()
        {
            try
            {
                _fa450Sens.setCalDate(BasicData.CalDate);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public RelayCommand CDateNowCommand
        {
            get
            {
                return _CDateNowCommand ?? (_CDateNowCommand = new RelayCommand(() => SetCalDateNow(),
                    () => CanBasic()));
            }
        }
        private void SetCalDateNow()
        {
            try
            {
                // Likewise only fills the view; SetCalDate stores it on the device.
                BasicData.CalDate = DateTime.Now;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public RelayCommand GetPartNumCommand
        {
            get
            {
                return _GetPartNumCommand ?? (_GetPartNumCommand = new RelayCommand(() => GetPartNum(),
                    () => CanBasic()));
            }
        }
        private void GetPartNum()
        {
            try
            {
                BasicData.PartNum = _fa450Sens.getPartNum();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public RelayCommand SetPartNumCommand
        {
            get
            {
                return _SetPartNumCommand ?? (_SetPartNumCommand = new RelayCommand(() => SetPartNum(),
                    () => CanBasic()));
            }
        }
        private void SetPartNum()
        {
            try
            {
                _fa450Sens.setPartNum(BasicData.PartNum);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public RelayCommand GetAtexNumCommand
        {
            get
            {
                return _GetAtexNumCommand ?? (_GetAtexNumCommand = new RelayCommand(() => GetAtexNum(),
                    () => CanBasic()));
            }
        }
        private void GetAtexNum()
        {
            try
            {
                // The ATEX number is not read during connect; only this command fills it.
                BasicData.AtexNum = _fa450Sens.getAtexNum();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public RelayCommand SetAtexNumCommand
        {
            get
            {
                return _SetAtexNumCommand ?? (_SetAtexNumCommand = new RelayCommand(() => SetAtexNum(),
                    () => CanBasic()));
            }
        }
        private void SetAtexNum()
        {
            try
            {
                _fa450Sens.setAtexNum(BasicData.AtexNum);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public RelayCommand GetRtCntCommand
        {
            get
            {
                return _GetRtCntCommand ?? (_GetRtCntCommand = new RelayCommand(() => GetRtCnt(),
                    () => CanBasic()));
            }
        }
        private void GetRtCnt()
        {
            try
            {
                BasicData.RT = _fa450Sens.getRTCount();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public RelayCommand ResetRtCntCommand
        {
            get
            {
                return _ResetRtCntCommand ?? (_ResetRtCntCommand = new RelayCommand(() => ResetRtCnt(),
                    () => CanBasic()));
            }
        }

        private void ResetRtCnt()
        {
            try
            {
                // Reads the counter back right after the reset, so the view shows the device's
                // value instead of an assumed one.
                _fa450Sens.ResetRTCount();
                BasicData.RT = _fa450Sens.getRTCount();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        #endregion BasicDataCommand

        #region AnalogCommand
        public RelayCommand AnalogCalSetCommand
        {
            get
            {
                // No CanExecute predicate here, so the analog calibration state commands stay
                // enabled even without a link.
                return _AnalogCalSetCommand ?? (_AnalogCalSetCommand = new RelayCommand(() => AnalogCalSet()));
            }
        }

        private void AnalogCalSet()
        {
            try
            {
                // Sends the ANACALLOW state; AnalogCalHighSet sends ANACALHIGH, and
                // AnalogCalValSet ends with ANRESET.
                _fa450Sens.AnalogCalSet(FA450_ModBus.AnalogCalState.ANACALLOW);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public RelayCommand AnalogCalHighSetCommand
        {
            get
            {
                return _AnalogCalHighSetCommand ?? (_AnalogCalHighSetCommand = new RelayCommand(() => AnalogCalHighSet()));
            }
        }

        private void AnalogCalHighSet()
        {
            try
            {
                _fa450Sens.AnalogCalSet(FA450_ModBus.AnalogCalState.ANACALHIGH);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public RelayCommand AnalogCalValSetCommand
        {
            get
            {
                return _AnalogCalValSetCommand ?? (_AnalogCalValSetCommand = new RelayCommand(() => AnalogCalValSet()));
            }
        }

        /// <summary>
        /// Channel 2 is written only when that option is present. Calibration mode is switched off
        /// last, after all values are written.
        /// </summary>
        private void AnalogCalValSet()
        {
            try
            {
                _fa450Sens.AnalogCalValLowSet(FA450_ModBus.eAnalogChannel.Ch1, _AnalogCalCurrentLow);
                _fa450Sens.AnalogCalValHighSet(FA450_ModBus.eAnalogChannel.Ch1, _AnalogCalCurrentHigh);

                if (AnalogCh2Enabled)
                {
                    _fa450Sens.AnalogCalValLowSet(FA450_ModBus.eAnalogChannel.Ch2, _AnalogCalCurrentLowCh2);
                    _fa450Sens.AnalogCalValHighSet(FA450_ModBus.eAnalogChannel.Ch2, _AnalogCalCurrentHighCh2);
                }
                _fa450Sens.AnalogCalSet(FA450_ModBus.AnalogCalState.ANRESET);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public RelayCommand AnalogCalValGetCommand
        {
            get
            {
                return _AnalogCalValGetCommand ?? (_AnalogCalValGetCommand = new RelayCommand(() => AnalogCalValGet(),
                    () => CanBasic()));
            }
        }
        private void AnalogCalValGet()
        {
            try
            {
                getAnalogCalVal();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// Old-style low and high currents are read for both channels, whether or not channel 2 is
        /// enabled. New-style values are copied into the existing list entries, so the object bound
        /// through AnalogCal stays the same. A super user always gets Both.
        /// </summary>
        public void getAnalogCalVal()
        {
            AnalogCalCurrentLow = _fa450Sens.AnalogCalValLowGet(FA450_ModBus.eAnalogChannel.Ch1);
            AnalogCalCurrentHigh = _fa450Sens.AnalogCalValHighGet(FA450_ModBus.eAnalogChannel.Ch1);
            AnalogCalCurrentLowCh2 = _fa450Sens.AnalogCalValLowGet(FA450_ModBus.eAnalogChannel.Ch2);
            AnalogCalCurrentHighCh2 = _fa450Sens.AnalogCalValHighGet(FA450_ModBus.eAnalogChannel.Ch2);

            // The device reports which calibration method it holds, and that decides whether the
            // per-channel pairs are read.
            if (_fa450Sens.AnalogCalibrationIsNew())
            {
                FA450_ModBus.Analog4_20Calibration analogCal = _fa450Sens.GetAnalogCalVal(FA450_ModBus.eAnalogChannel.Ch1);

                _analogCalList[0].CurrentLow = analogCal.CurrentLow;
                _analogCalList[0].CurrentLowIs = analogCal.CurrentLowIs;
                _analogCalList[0].CurrentHigh = analogCal.CurrentHigh;
                _analogCalList[0].CurrentHighIs = analogCal.CurrentHighIs;
                // The state is set between the two channel reads, so if the channel 2 read fails
                // the state already says New while that entry keeps its old values.
                AnalogCalibrationState = AnalogCalibState.New;
                analogCal = _fa450Sens.GetAnalogCalVal(FA450_ModBus.eAnalogChannel.Ch2);

                _analogCalList[1].CurrentLow = analogCal.CurrentLow;
                _analogCalList[1].CurrentLowIs = analogCal.CurrentLowIs;
                _analogCalList[1].CurrentHigh = analogCal.CurrentHigh;
                _analogCalList[1].CurrentHighIs = analogCal.CurrentHighIs;
            }
            else
            {
                AnalogCalibrationState = AnalogCalibState.Old;
            }
            if (_isSuperUser)
            {
                AnalogCalibrationState = AnalogCalibState.Both;
            }
        }

        public RelayCommand AnalogCalTestCommand
        {
            get
            {
                return _AnalogCalTestCommand ?? (_AnalogCalTestCommand = new RelayCommand(() => AnalogCalTest(),
                    () => CanBasic()));
            }
        }
        /// <summary>
        /// Convert.ToSingle uses the current culture, so the decimal separator must match it. Text
        /// that does not parse throws and is shown.
        /// </summary>
        private void AnalogCalTest()
        {
            try
            {
                // Example: under a culture with a decimal comma, "5,5" gives 5.5 while "5.5" gives
                // 55, because the dot is then read as a group separator.
                _fa450Sens.AnalogTest(Convert.ToSingle(_AnalogTestCurrent));
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public RelayCommand AnalogCalResetCommand
        {
            get
            {
                return _AnalogCalResetCommand ?? (_AnalogCalResetCommand = new RelayCommand(() => AnalogCalReset(),
                    () => CanBasic()));
            }
        }
        private void AnalogCalReset()
        {
            try
            {
                // The same ANRESET that AnalogCalValSet sends at its end, here without writing any
                // values first.
                _fa450Sens.AnalogCalSet(FA450_ModBus.AnalogCalState.ANRESET);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public RelayCommand AnalogSetCalCurrentLowCmd
        {
            get
            {
                return _AnalogSetCalCurrentLowCmd ?? (_AnalogSetCalCurrentLowCmd = new RelayCommand(() => AnalogSetCalCurrentLow()));
            }
        }
        private void AnalogSetCalCurrentLow()
        {
            try
            {
                // Uses AnalogCal, the entry for the channel in AnalogChIdx; the same index selects
                // the device channel.
                _fa450Sens.SetAnalogCalCurrent((FA450_ModBus.eAnalogChannel)_AnalogChIdx, _AnalogCal.CurrentLow);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public RelayCommand AnalogSetCalCurrentHighCmd
        {
            get
            {
                return _AnalogSetCalCurrentHighCmd ?? (_AnalogSetCalCurrentHighCmd = new RelayCommand(() => AnalogSetCalCurrentHigh()));
            }
        }
        private void AnalogSetCalCurrentHigh()
        {
            try
            {
                _fa450Sens.SetAnalogCalCurrent((FA450_ModBus.eAnalogChannel)_AnalogChIdx, _AnalogCal.CurrentHigh);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public RelayCommand AnalogSetTestCurrentCmd
        {
            get
            {
                return _AnalogSetTestCurrentCmd ?? (_AnalogSetTestCurrentCmd = new RelayCommand(() => AnalogSetTestCurrent()));
            }
        }
        private void AnalogSetTestCurrent()
        {
            try
            {
                // Sends AnalogCurrent for the channel in AnalogChIdx, unlike AnalogCalTest, which
                // uses the text field and no channel.
                _fa450Sens.SetAnalogTestCurrent((FA450_ModBus.eAnalogChannel)_AnalogChIdx, AnalogCurrent);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public RelayCommand SetCalibrationCmd
        {
            get
            {
                return _SetCalibrationCmd ?? (_SetCalibrationCmd = new RelayCommand(() => SetCalibration()));
            }
        }
        /// <summary>
        /// The four calibration values for the selected channel are written before QuitAnalog is
        /// sent for it.
        /// </summary>
        private void SetCalibration()
        {
            try
            {
                // The four values come from the list entry for the channel, the same object
                // AnalogCal shows, so the view's edits are what is sent.
                _fa450Sens.SetAnalogCalVal((FA450_ModBus.eAnalogChannel)_AnalogChIdx, new FA450_ModBus.Analog4_20Calibration(
                    _analogCalList[_AnalogChIdx].CurrentLow,_analogCalList[_AnalogChIdx].CurrentLowIs,
                    _analogCalList[_AnalogChIdx].CurrentHigh, _analogCalList[_AnalogChIdx].CurrentHighIs));
                _fa450Sens.QuitAnalog((FA450_ModBus.eAnalogChannel)_AnalogChIdx);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public RelayCommand GetCalibrationCmd
        {
            get
            {
                return _GetCalibrationCmd ?? (_GetCalibrationCmd = new RelayCommand(() => GetCalibration()));
            }
        }
        /// <summary>
        /// Unlike getAnalogCalVal, this replaces the list entry and rebinds AnalogCal to the new
        /// object.
        /// </summary>
        private void GetCalibration()
        {
            try
            {
                // The device read happens first; on failure the old entry and the AnalogCal
                // binding stay as they were.
                FA450_ModBus.Analog4_20Calibration analogCal = _fa450Sens.GetAnalogCalVal((FA450_ModBus.eAnalogChannel)_AnalogChIdx);
                _analogCalList[_AnalogChIdx] = new AnalogCalibrationNew(analogCal.CurrentLow, analogCal.CurrentLowIs,
                    analogCal.CurrentHigh, analogCal.CurrentHighIs);
                AnalogCal = _analogCalList[_AnalogChIdx];
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        #endregion AnalogCommand

        #region CalibrationCommand
        public RelayCommand GetFilterGradeCommand
        {
            get
            {
                return _GetFilterGradeCommand ?? (_GetFilterGradeCommand = new RelayCommand(() => GetFilterGrade(),
                    () => CanBasic()));
            }
        }
        private void GetFilterGrade()
        {
            try
            {
                getFilterGrade();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// Pairs SensorDat.Filter2StageArr with the device's Filter2Stage array by position. The
        /// device array must be at least as long as the view's.
        /// </summary>
        private void getFilterGrade()
        {
            FilterSet filters;
            int i = 0;

            filters = _fa450Sens.GetInputFilterGrade();
            // Numbers are kept as text in SensorDat, so setFilterGrade must parse them back before
            // writing.
            SensorDat.InputFilterGrade = filters.InputFilterGrade.ToString();
            SensorDat.Filter2StageGrade = filters.Filter2StageGrade.ToString();
            // Filter2StageArr decides how many stages are copied; any further device entries are
            // ignored.
            foreach (var item in SensorDat.Filter2StageArr)
            {
                item.FilterGrade = filters.Filter2Stage[i].FilterGrade.ToString();
                item.Boundary = filters.Filter2Stage[i].Boundary.ToString();
                item.Hysteresis = filters.Filter2Stage[i].Hysteresis.ToString();
                i++;
            }
        }

        public RelayCommand SetFilterGradeCommand
        {
            get
            {
                return _SetFilterGradeCommand ?? (_SetFilterGradeCommand = new RelayCommand(() => SetFilterGrade(),
                    () => CanBasic()));
            }
        }
        private void SetFilterGrade()
        {
            try
            {
                setFilterGrade();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// Uses the same pairing by position. Every text field must parse, or nothing is written,
        /// because the single write comes last.
        /// </summary>
        private void setFilterGrade()
        {
            FilterSet filters = new FilterSet();
            int i = 0;

            // Convert.ToUInt16 throws on empty, non-numeric, negative or too-large text, which
            // ends the method before the single write.
            filters.InputFilterGrade = Convert.ToUInt16(SensorDat.InputFilterGrade);
            filters.Filter2StageGrade = Convert.ToUInt16(SensorDat.Filter2StageGrade);
            foreach (var item in SensorDat.Filter2StageArr)
            {
                filters.Filter2Stage[i].FilterGrade = Convert.ToUInt16(item.FilterGrade);
                filters.Filter2Stage[i].Boundary = Convert.ToSingle(item.Boundary);
                filters.Filter2Stage[i].Hysteresis = Convert.ToSingle(item.Hysteresis);
                i++;
            }
            // One call sends the whole filter set, input grade, second-stage grade and every stage
            // together.
            _fa450Sens.SetInputFilterGrade(filters);
        }

        public RelayCommand CalValSetCommand
        {
            get
            {
                return _CalValSetCommand ?? (_CalValSetCommand = new RelayCommand(() => CalValSet(),
                    () => CanBasic()));
            }
        }
        private void CalValSet()
        {
            try
            {
                setCalVal();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// CalibrationPoint takes Temp, FrostP, CntM, CntR, CntS, RelHum, while
        /// SensorCalibrationPoint takes Temp, CntR, CntS, CntM, FrostP, RelHum. Keep each type's
        /// argument order when editing these calls.
        /// </summary>
        private void setCalVal()
        {
            List<CalibrationPoint> tmpList = new List<CalibrationPoint>();
            // The grid order is kept, so the device receives the points in the order shown.
            foreach (SensorCalibrationPoint sensCp in CalPointList)
            {
                tmpList.Add(new CalibrationPoint(
                        sensCp.Temp,
                        sensCp.FrostP,
                        sensCp.CntM,
                        sensCp.CntR,
                        sensCp.CntS,
                        (float)sensCp.RelHum));
            }
            _fa450Sens.setCalVal(tmpList);
        }

        public RelayCommand CalValGetCommand
        {
            get
            {
                return _CalValGetCommand ?? (_CalValGetCommand = new RelayCommand(() => CalValGet(),
                    () => CanBasic()));
            }
        }
        private void CalValGet()
        {
            try
            {
                getCalVal();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// Used by the commands on the UI thread. During connect getCalValUiThread is used instead,
        /// because CalPointList is bound to the view.
        /// </summary>
        private void getCalVal()
        {
            // The device read happens before Clear, so a failed read leaves the old list in place.
            List<CalibrationPoint> tmpList = _fa450Sens.getCalVal();
            CalPointList.Clear();
            CalValCnt = tmpList.Count;

            foreach (CalibrationPoint calp in tmpList)
            {
                CalPointList.Add(new SensorCalibrationPoint(calp.Temp, calp.CntR, calp.CntS, calp.CntM, calp.FrostP, (float)calp.RelHum));
            }
        }
        private delegate void DelGetCalVal(List<CalibrationPoint> l);

        /// <summary>
        /// The device read runs on the calling worker thread. Only the change to the bound list is
        /// marshalled to the UI thread.
        /// </summary>
        private void getCalValUiThread()
        {
            List<CalibrationPoint> tmpList = _fa450Sens.getCalVal();
            // Invoke blocks the connect task until the UI thread has rebuilt the list, so the next
            // read starts only afterwards.
            _dispatcher.Invoke(new delUpdateCalVal(() => UpdateCalValList(tmpList)));
        }
        private delegate void delUpdateCalVal();

        private void UpdateCalValList(List<CalibrationPoint> dat)
        {
            CalPointList.Clear();
            CalValCnt = dat.Count;

            foreach (CalibrationPoint calp in dat)
            {
                CalPointList.Add(new SensorCalibrationPoint(calp.Temp, calp.CntR, calp.CntS, calp.CntM, calp.FrostP, (float)calp.RelHum));
            }
        }

        public RelayCommand CalValSetAllCommand
        {
            get
            {
                return _CalValSetAllCommand ?? (_CalValSetAllCommand = new RelayCommand(() => CalValSetAll(),
                    () => CanBasic()));
            }
        }
        private void CalValSetAll()
        {
            try
            {
                setCalVal();
                setTempCalVal();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public RelayCommand CalValGetAllCommand
        {
            get
            {
                return _CalValGetAllCommand ?? (_CalValGetAllCommand = new RelayCommand(() => CalValGetAll(),
                    () => CanBasic()));
            }
        }
        private void CalValGetAll()
        {
            try
            {
                // getTempCalVal catches its own failures, so only a failed list read reaches this
                // box.
                getCalVal();
                getTempCalVal();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public RelayCommand CalValCalcCommand
        {
            get
            {
                return _CalValCalcCommand ?? (_CalValCalcCommand = new RelayCommand(() => CalValCalc(),
                    () => CanBasic()));
            }
        }
        /// <summary>
        /// Recomputes each point's relative humidity from its temperature and frost point. A
        /// failure stops at that point and leaves the later points unchanged.
        /// </summary>
        private void CalValCalc()
        {
            try
            {
                foreach (SensorCalibrationPoint sensCp in CalPointList)
                {
                    // Only RelHum is overwritten; the counts stay as they were.
                    sensCp.RelHum = HumCalib.CalcRelHum(sensCp.Temp, sensCp.FrostP);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public RelayCommand TempCompCalcCommand
        {
            get
            {
                return _TempCompCalcCommand ?? (_TempCompCalcCommand = new RelayCommand(() => TempCompCalc(),
                    () => CanBasic()));
            }
        }
        private void TempCompCalc()
        {
            try
            {
                // Same recomputation for the single temperature compensation point.
                _TempCalPoint.RelHum = HumCalib.CalcRelHum(_TempCalPoint.Temp, _TempCalPoint.FrostP);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public RelayCommand TempCalValGetCommand
        {
            get
            {
                return _TempCalValGetCommand ?? (_TempCalValGetCommand = new RelayCommand(() => TempCalValGet(),
                    () => CanBasic()));
            }
        }
        private void TempCalValGet()
        {
            try
            {
                getTempCalVal();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        private void getTempCalVal()
        {
            try
            {
                CalibrationPoint tmp = new CalibrationPoint();
                // The flag returned says whether temperature compensation is on; the point itself
                // comes back through the ref argument.
                TempCompEnabled = _fa450Sens.getTempCompVal(ref tmp);
                // A new object is assigned, so the TempCalPoint setter raises the change and the
                // view rebinds.
                TempCalPoint = new SensorCalibrationPoint(tmp.Temp, tmp.CntR, tmp.CntS, tmp.CntM, tmp.FrostP, (float)tmp.RelHum);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public RelayCommand TempCalValSetCommand
        {
            get
            {
                return _TempCalValSetCommand ?? (_TempCalValSetCommand = new RelayCommand(() => TempCalValSet(),
                    () => CanBasic()));
            }
        }
        private void TempCalValSet()
        {
            try
            {
                setTempCalVal();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// Has its own error box, so CalValSetAll still reports a failure here after the
        /// calibration points were written.
        /// </summary>
        private void setTempCalVal()
        {
            try
            {
                CalibrationPoint tmp = new CalibrationPoint(
                    _TempCalPoint.Temp,
                    _TempCalPoint.FrostP,
                    _TempCalPoint.CntM,
                    _TempCalPoint.CntR,
                    _TempCalPoint.CntS,
                    (float)_TempCalPoint.RelHum);
                // The point and the enabled flag go to the device in one call.
                _fa450Sens.setTempCompVal(tmp, _TempCompEnabled);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public RelayCommand DeleteValueCommand
        {
            get
            {
                return _deleteValueCommand ?? (_deleteValueCommand = new RelayCommand(() => DeleteValue(),
                    () => CanDeleteValue()));
            }
        }

        private bool CanDeleteValue()
        {
            if (CalValCnt <= 0)
            {
                IsPosibleToDelete = false;
            }
            else
            {
                IsPosibleToDelete = true;
            }
            return IsPosibleToDelete;
        }
        /// <summary>
        /// Without a selection the last point is removed. With an empty list nothing changes.
        /// </summary>
        private void DeleteValue()
        {
            try
            {
                if (_SelectedCalPoint != null)
                {
                    // Remove leaves the list unchanged if the selected point is no longer in it.
                    CalPointList.Remove(_SelectedCalPoint);
                }
                else if (CalValCnt != 0)
                {
                    // Uses the cached count; it matches the list as long as each change is
                    // followed by UpdateCalValCnt.
                    CalPointList.RemoveAt(CalValCnt - 1);
                }
                UpdateCalValCnt();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message + "\n" + exception);
            }
        }

        public RelayCommand AddValueUnderSelectedCommand
        {
            get
            {
                return _addValueUnderSelectedCommand ?? (_addValueUnderSelectedCommand = new RelayCommand(() => AddValueUnderSelected(),
                    () => CanAddValueUnderSelected()));
            }
        }
        /// <summary>
        /// The list holds at most 10 points; at 10 the add commands are disabled.
        /// </summary>
        private bool CanAddValueUnderSelected()
        {
            // Example: with 9 points one more may be added; at 10 both add commands turn off.
            if (CalValCnt >= _CalValCntMax)
            {
                IsPosibleToAddValueUnderSelected = false;
            }
            else
            {
                IsPosibleToAddValueUnderSelected = true;
            }
            return IsPosibleToAddValueUnderSelected;
        }
        /// <summary>
        /// With no selection IndexOf returns -1, so the new point is inserted at the top.
        /// </summary>
        private void AddValueUnderSelected()
        {
            try
            {
                if (CalValCnt > _CalValCntMax)
                {
                    IsPosibleToAddValueUnderSelected = false;
                }
                else
                {
                    // Example: with the point at index 2 selected, the new point goes in at index
                    // 3.
                    int index = _CalPointList.IndexOf(SelectedCalPoint);
                    CalPointList.Insert(index+1, new SensorCalibrationPoint());
                    IsPosibleToAddValueUnderSelected = true;
                }
                UpdateCalValCnt();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message + "\n" + exception);
            }
        }

        public RelayCommand AddNewValueCommand
        {
            get
            {
                return _addNewValueCommand ?? (_addNewValueCommand = new RelayCommand(() => AddNewValue(),
                    () => CanAddNewValue()));
            }
        }

        private bool CanAddNewValue()
        {
            if (CalValCnt >= _CalValCntMax)
            {
                IsPosibleToAdd = false;
            }
            else
            {
                IsPosibleToAdd = true;
            }
            return IsPosibleToAdd;
        }
        private void AddNewValue()
        {
            try
            {
                if (CalValCnt >= _CalValCntMax)
                {
                    IsPosibleToAdd = false;
                }
                else
                {
                    IsPosibleToAdd = true;
                    CalPointList.Add(new SensorCalibrationPoint());
                }
                UpdateCalValCnt();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message + "\n" + exception);
            }
        }

        public RelayCommand CalibCmd
        {
            get
            {
                return _CalibCmd ?? (_CalibCmd = new RelayCommand(() => Calib(),
                    () => CanCalib()));
            }
        }
        /// <summary>
        /// Calibration needs at least one point in the list.
        /// </summary>
        private bool CanCalib()
        {
            if (CalValCnt > 0)
            {
                IsPossibleToCal = true;
            }
            else
            {
                IsPossibleToCal = false;
            }
            return IsPossibleToCal;
        }
        /// <summary>
        /// Polling is stopped while the calibration view uses the sensor. RetCalib restarts it when
        /// that view reports back.
        /// </summary>
        private void Calib()
        {
            StopRealTimeTask();
            // The selected point, which may be null, is handed over together with the shared
            // sensor object.
            CalibrationView calibView = new CalibrationView(new CalibrationData(_fa450Sens, SelectedCalPoint));
            calibView.ShowDialog();
        }

        public RelayCommand ClearCommand
        {
            get
            {
                return _clearCommand ?? (_clearCommand = new RelayCommand(() => Clear(),
                    () => CanClear()));
            }
        }

        private bool CanClear()
        {
            if (CalValCnt <= 0)
            {
                IsPosibleToClear = false;
            }
            else
            {
                IsPosibleToClear = true;
            }
            return IsPosibleToClear;
        }
        private void Clear()
        {
            try
            {
                CalPointList.Clear();
                UpdateCalValCnt();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message + "\n" + e);
            }
        }

        public RelayCommand SaveSettingsCommand
        {
            get
            {
                return _saveSettingsCommand ?? (_saveSettingsCommand = new RelayCommand(() => SaveSettingsCal(),
                    () => CanSaveSettings()));
            }
        }

        private bool CanSaveSettings()
        {
            if (CalValCnt <= 0)
            {
                IsPosibleToSaveSettings = false;
            }
            else
            {
                IsPosibleToSaveSettings = true;
            }
            return IsPosibleToSaveSettings;
        }

        /// <summary>
        /// The chosen folder is remembered so the load dialog opens there next time.
        /// </summary>
        private void SaveSettingsCal()
        {
            try
            {
                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog
                {
                    DefaultExt = ".xml",
                    Filter = "XML documents |*.xml"
                };
                // ShowDialog returns a nullable bool, and only true continues, so cancelling
                // leaves everything untouched.
                if (dlg.ShowDialog() == true)
                {
                    CalPointSettings tmp = new CalPointSettings();
                    // The live list and point are stored in the settings object, not copies of
                    // them.
                    tmp.CalPointList = _CalPointList;
                    tmp.TempCalPoint = _TempCalPoint;
                    tmp.Save(dlg.FileName);
                    progSettings.CalibrationPath = System.IO.Path.GetDirectoryName(dlg.FileName);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message + "\n" + e);
            }
        }

        public RelayCommand LoadSettingsCommand
        {
            get
            {
                return _loadSettingsCommand ?? (_loadSettingsCommand = new RelayCommand(() => LoadSettingsCal(),
                    () => CanLoadSettings()));
            }
        }

        private bool CanLoadSettings()
        {
            return IsPosibleToLoadSettings;
        }

        private void LoadSettingsCal()
        {
            try
            {
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                // If the remembered folder is gone, the dialog keeps its default start folder.
                if (Directory.Exists(progSettings.CalibrationPath))
                {
                    dlg.InitialDirectory = progSettings.CalibrationPath;
                }
                if (dlg.ShowDialog() == true)
                {
                    // Replaces the whole list object, so the setter must raise the change for the
                    // view to follow.
                    CalPointSettings tmp = CalPointSettings.Load(dlg.FileName, System.IO.FileAccess.ReadWrite);
                    CalPointList = tmp.CalPointList;
                    TempCalPoint = tmp.TempCalPoint;
                    // The loaded list bypasses the cached count, so it is refreshed here.
                    UpdateCalValCnt();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message + "\n" + e);
            }
        }
        #endregion CalibrationCommand

        #region FormulaDevCommand
        public RelayCommand AmbTempOffGetCommand
        {
            get
            {
                return _AmbTempOffGetCommand ?? (_AmbTempOffGetCommand = new RelayCommand(() => GetAmbTempOff(),
                    () => CanBasic()));
            }
        }
        private void GetAmbTempOff()
        {
            try
            {
                getAmbTempOff();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        private void getAmbTempOff()
        {
            AmbTempOffset = _fa450Sens.getAmbientTempOffset();
        }

        public RelayCommand AmbTempOffSetCommand
        {
            get
            {
                return _AmbTempOffSetCommand ?? (_AmbTempOffSetCommand = new RelayCommand(() => SetAmbTempOff(),
                    () => CanBasic()));
            }
        }

        private void SetAmbTempOff()
        {
            try
            {
                setAmbTempOff();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        private void setAmbTempOff()
        {
            _fa450Sens.setAmbientTempOffset(_AmbTempOffset);
        }

        public RelayCommand StdValSetCommand
        {
            get
            {
                return _StdValSetCommand ?? (_StdValSetCommand = new RelayCommand(() => StdValSet(),
                    () => CanBasic()));
            }
        }
        private void StdValSet()
        {
            try
            {
                stdValSet();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// The offset is written and then read back, so the view shows what the device stored.
        /// </summary>
        private void stdValSet()
        {
            // Field by field copy; the view's SensDp maps to SensorDp on the device type.
            Offset stdOffset = new Offset();
            stdOffset.Cnt = _SensorDat.StdOffset.Cnt;
            stdOffset.Temp = _SensorDat.StdOffset.Temp;
            stdOffset.RefDp = _SensorDat.StdOffset.RefDp;
            stdOffset.SensorDp = _SensorDat.StdOffset.SensDp;
            stdOffset.RelHumOffset = _SensorDat.StdOffset.RelHumOffset;

            _fa450Sens.setStdOffset(stdOffset);
            getStandardOffset();
        }

        public RelayCommand StdValGetCommand
        {
            get
            {
                return _StdValGetCommand ?? (_StdValGetCommand = new RelayCommand(() => StdValGet(),
                    () => CanBasic()));
            }
        }
        private void StdValGet()
        {
            try
            {
                getStandardOffset();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        private void getStandardOffset()
        {
            Offset stdOffset = _fa450Sens.getStdOffset();
            SensorDat.StdOffset.Cnt = stdOffset.Cnt;
            SensorDat.StdOffset.Temp = stdOffset.Temp;
            SensorDat.StdOffset.RefDp = stdOffset.RefDp;
            SensorDat.StdOffset.SensDp = stdOffset.SensorDp;
            SensorDat.StdOffset.RelHumOffset = stdOffset.RelHumOffset;
        }

        public RelayCommand StdValResetCommand
        {
            get
            {
                return _StdValResetCommand ?? (_StdValResetCommand = new RelayCommand(() => StdValReset(),
                    () => CanBasic()));
            }
        }
        private void StdValReset()
        {
            try
            {
                resetStandardOffset();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// A default Offset is written and the stored values are read back.
        /// </summary>
        private void resetStandardOffset()
        {
            _fa450Sens.setStdOffset(new Offset());
            getStandardOffset();
        }

        public RelayCommand BoundarySetCommand
        {
            get
            {
                return _BoundarySetCommand ?? (_BoundarySetCommand = new RelayCommand(() => BoundarySet(),
                    () => CanBasic()));
            }
        }
        private void BoundarySet()
        {
            try
            {
                boundarySet();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// Four separate writes in turn. A failure stops at that point and leaves the earlier
        /// writes applied on the device.
        /// </summary>
        private void boundarySet()
        {
            BoundarySet boundary = new BoundarySet();
            // Every boundary and auto calibration field of SensorDat goes into one block, sent by
            // a single call below.
            boundary.AutoCalEnable = _SensorDat.AutoCalEnable;
            boundary.BoundaryEnable = _SensorDat.BoundaryEnable;
            boundary.AutoCalReloadEnable = _SensorDat.AutoCalReloadEnable;
            boundary.UpperBoundary = _SensorDat.UpperBoundary;
            boundary.LowerBoundary = _SensorDat.LowerBoundary;
            boundary.AutoCalOffset = _SensorDat.AutoCalOffset;
            boundary.AutoCalResetVal = _SensorDat.AutoCalResetVal;
            boundary.BoundaryRandomOffset = _SensorDat.BoundaryRandomOffset;
            boundary.AutoCalBndLow = _SensorDat.AutoCalBndLow;
            boundary.BoundaryRandomDeviation = _SensorDat.BoundaryRandomDeviation;
            _fa450Sens.setBoundary(boundary);

            BoundaryExtendedSet boundaryExt = new BoundaryExtendedSet();
            boundaryExt.AutoCalDelay = _SensorDat.AutoCalDelay;
            _fa450Sens.setBoundaryExtended(boundaryExt);

            // The temperature compensation and stability blocks are written last, from their
            // nested view models.
            setAutoCalTempComp();
            setAutoCalStability();
        }

        public RelayCommand BoundaryGetCommand
        {
            get
            {
                return _BoundaryGetCommand ?? (_BoundaryGetCommand = new RelayCommand(() => BoundaryGet(),
                    () => CanBasic()));
            }
        }
        private void BoundaryGet()
        {
            try
            {
                getBoundary();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        private void getBoundary()
        {
            // Unlike boundarySet, this also reads the actual auto calibration offset and
            // temperature, which have their own set commands below.
            BoundarySet boundary = _fa450Sens.getBoundary();
            SensorDat.AutoCalEnable = boundary.AutoCalEnable;
            SensorDat.BoundaryEnable = boundary.BoundaryEnable;
            SensorDat.AutoCalReloadEnable = boundary.AutoCalReloadEnable;
            SensorDat.UpperBoundary = boundary.UpperBoundary;
            SensorDat.LowerBoundary = boundary.LowerBoundary;
            SensorDat.AutoCalOffset = boundary.AutoCalOffset;
            SensorDat.AutoCalResetVal = boundary.AutoCalResetVal;
            SensorDat.BoundaryRandomOffset = boundary.BoundaryRandomOffset;
            SensorDat.AutoCalBndLow = boundary.AutoCalBndLow;
            SensorDat.BoundaryRandomDeviation = boundary.BoundaryRandomDeviation;

            // The actual offset and its temperature come from a separate call and fill the fields
            // BoundarySetAutoCal writes back.
            AutoCal autoCal = _fa450Sens.getActAutoCalOffset();
            SensorDat.AutoCalOffsetAct = autoCal.Offset;
            SensorDat.AutoCalOffsetTempAct = autoCal.Temperature;

            BoundaryExtendedSet boundaryExt = _fa450Sens.getBoundaryExtended();
            SensorDat.AutoCalDelay = boundaryExt.AutoCalDelay;

            getAutoCalTempComp();
            getAutoCalStability();
        }

        public RelayCommand BoundaryResetAutoCalCommand
        {
            get
            {
                return _BoundaryResetAutoCalCommand ?? (_BoundaryResetAutoCalCommand = new RelayCommand(() => BoundaryResetAutoCal(),
                    () => CanBasic()));
            }
        }
        /// <summary>
        /// Resets the auto calibration to an offset of 0 at a temperature of 20.0.
        /// </summary>
        private void BoundaryResetAutoCal()
        {
            try
            {
                AutoCal autoCal = new AutoCal();
                autoCal.Temperature = 20.0f;
                autoCal.Offset = 0.0f;

                _fa450Sens.setAutcalOffset(autoCal);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public RelayCommand BoundarySetAutoCalCommand
        {
            get
            {
                return _BoundarySetAutoCalCommand ?? (_BoundarySetAutoCalCommand = new RelayCommand(() => BoundarySetAutoCal(),
                    () => CanBasic()));
            }
        }
        /// <summary>
        /// Writes back the actual offset and temperature last read by getBoundary or edited in the
        /// view.
        /// </summary>
        private void BoundarySetAutoCal()
        {
            try
            {
                AutoCal autoCal = new AutoCal();
                autoCal.Temperature = SensorDat.AutoCalOffsetTempAct;
                autoCal.Offset = SensorDat.AutoCalOffsetAct;

                _fa450Sens.setAutcalOffset(autoCal);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        public RelayCommand AutocalTempCompSetCmd
        {
            get
            {
                return _AutocalTempCompSetCmd ?? (_AutocalTempCompSetCmd = new RelayCommand(() => SetAutoCalTempComp()));
            }
        }
        private void SetAutoCalTempComp()
        {
            try
            {
                setAutoCalTempComp();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message + "\n" + exception, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public RelayCommand AutocalTempCompGetCmd
        {
            get
            {
                return _AutocalTempCompGetCmd ?? (_AutocalTempCompGetCmd = new RelayCommand(() => GetAutoCalTempComp()));
            }
        }
        private void GetAutoCalTempComp()
        {
            try
            {
                getAutoCalTempComp();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message + "\n" + exception, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        private void setAutoCalTempComp()
        {
            AutoCalTempComp newAutoCalTempComp = new AutoCalTempComp();
            newAutoCalTempComp.Enable = _AutoCalTempCompDat.Enable;
            newAutoCalTempComp.TempLow = _AutoCalTempCompDat.TempLow;
            newAutoCalTempComp.FactorLow = _AutoCalTempCompDat.FactorLow;
            newAutoCalTempComp.TempHigh = _AutoCalTempCompDat.TempHigh;
            newAutoCalTempComp.FactorHigh = _AutoCalTempCompDat.FactorHigh;
            _fa450Sens.setAutoCalTempComp(newAutoCalTempComp);
        }

        private void getAutoCalTempComp()
        {
            AutoCalTempCompDat.setData(_fa450Sens.getAutoCalTempComp());
            AutoCalTempComp tempComp = _fa450Sens.getAutoCalTempComp();
            AutoCalTempCompDat.Enable = tempComp.Enable;
            AutoCalTempCompDat.TempLow = tempComp.TempLow;
            AutoCalTempCompDat.FactorLow = tempComp.FactorLow;
            AutoCalTempCompDat.TempHigh = tempComp.TempHigh;
            AutoCalTempCompDat.FactorHigh = tempComp.FactorHigh;
        }

        private void setAutoCalStability()
        {
            // GetModbusData builds the device structure from the nested view model's fields.
            _fa450Sens.setAutoCalStability(AutoCalStabilityDat.GetModbusData());
        }

        private void getAutoCalStability()
        {
            AutoCalStabilityDat.setData(_fa450Sens.getAutoCalStability());
        }


        #endregion FormulaDevCommand

        #region ModbusCommand
        public RelayCommand SetRs485Command
        {
            get
            {
                return _SetRs485Command ?? (_SetRs485Command = new RelayCommand(() => SetRs485(),
                    () => CanRs485Set()));
            }
        }
        private bool CanRs485Set()
        {
            // The non-short-circuit & on two bools gives the same result as &&.
            return (IsRs485Setable & Enable);
        }

        private void SetRs485()
        {
            try
            {
                setRs485();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// The list indexes are sent as bytes. The ID fits a byte because validation limits it to 1
        /// to 246. The word order sent is the enum value of the selected name.
        /// </summary>
        private void setRs485()
        {
            Rs485Setting data = new Rs485Setting();
            data.ID = (byte)Rs485IdNum;
            data.Baud = (byte)_Rs485BdIndex;
            data.Par = (byte)_Rs485ParIndex;
            data.Stop = (byte)_Rs485SbIndex;
            data.Enable = _Rs485Enabled;
            data.WordOrder = (ushort)(eMbWordOrder)Enum.Parse(typeof(eMbWordOrder), WordOrderSelItem);
            _fa450Sens.setRs485(data);
        }
        private void CheckRs485Settability()
        {
            // Any set bit in Rs485ErrorBits disables the RS-485 write; only a value of 0 enables
            // it.
            if (this.Rs485ErrorBits == 0)
            {
                this.IsRs485Setable = true;
            }
            else
            {
                this.IsRs485Setable = false;
            }
        }

        public RelayCommand GetRs485Command
        {
            get
            {
                return _GetRs485Command ?? (_GetRs485Command = new RelayCommand(() => GetRs485(),
                    () => CanBasic()));
            }
        }
        private void GetRs485()
        {
            try
            {
                getRs485Set();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        private void getRs485Set()
        {
            Rs485Setting data = _fa450Sens.getRs485();
            // The number is set before the text, so the Rs485Id setter only confirms it.
            Rs485IdNum = data.ID;
            Rs485Id = Rs485IdNum.ToString();
            Rs485BdIndex = data.Baud;
            Rs485SbIndex = data.Stop;
            Rs485ParIndex = data.Par;
            Rs485Enabled = data.Enable;
            setWordOrder(data.WordOrder);
        }

        public RelayCommand Get4_20Command
        {
            get
            {
                return _Get4_20CommandCommand ?? (_Get4_20CommandCommand = new RelayCommand(() => Get4_20(),
                    () => CanBasic()));
            }
        }
        private void Get4_20()
        {
            try
            {
                get4_20();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// Channel 2 settings are read only when that option is present.
        /// </summary>
        private void get4_20()
        {
            AnaSetDat anaDat;
            anaDat = _fa450Sens.getAnaSettings(FA450_ModBus.eAnalogChannel.Ch1);
            Analog_20ValSetIndex = anaDat.Index;
            ErrorIdx = (eAnalogError)anaDat.ErrorIndex;
            Analog4mA = anaDat.ScaleLow;
            Analog20mA = anaDat.ScaleHigh;
            if (AnalogCh2Enabled)
            {
                // The channel 2 block is read with the same call and copied into the second set of
                // fields.
                anaDat = _fa450Sens.getAnaSettings(FA450_ModBus.eAnalogChannel.Ch2);
                Analog_20ValCh2SetIndex = anaDat.Index;
                ErrorIdxCh2 = (eAnalogError)anaDat.ErrorIndex;
                Analog4mACh2 = anaDat.ScaleLow;
                Analog20mACh2 = anaDat.ScaleHigh;
            }
        }

        public RelayCommand Set4_20Command
        {
            get
            {
                return _Set4_20CommandCommand ?? (_Set4_20CommandCommand = new RelayCommand(() => Set4_20(),
                    () => CanBasic()));
            }
        }
        private void Set4_20()
        {
            try
            {
                set4_20();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// The same AnaSetDat instance is refilled for channel 2 after channel 1 has been written.
        /// </summary>
        private void set4_20()
        {
            AnaSetDat anaDat = new AnaSetDat();
            anaDat.Index = _Analog_20ValSetIndex;
            anaDat.ErrorIndex = (int)_ErrorIdx;
            anaDat.ScaleLow = _Analog4mA;
            anaDat.ScaleHigh = _Analog20mA;
            // Channel 1 is written before channel 2 is even prepared, so a channel 2 failure
            // leaves channel 1 already stored.
            _fa450Sens.setAnaSettings(FA450_ModBus.eAnalogChannel.Ch1, anaDat);
            if (_AnalogCh2Enabled)
            {
                anaDat.Index = _Analog_20ValCh2SetIndex;
                anaDat.ErrorIndex = (int)_ErrorIdxCh2;
                anaDat.ScaleLow = _Analog4mACh2;
                anaDat.ScaleHigh = _Analog20mACh2;

                _fa450Sens.setAnaSettings(FA450_ModBus.eAnalogChannel.Ch2, anaDat);
            }
        }

        public RelayCommand GetSysPresCommand
        {
            get
            {
                return _GetSysPresCommand ?? (_GetSysPresCommand = new RelayCommand(() => GetSysPres(),
                    () => CanBasic()));
            }
        }
        private void GetSysPres()
        {
            try
            {
                getSysPres();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }
        /// <summary>
        /// The internal pressure sensor settings are read only when the option word reported one.
        /// </summary>
        private void getSysPres()
        {
            // The system pressure block is read whether or not an internal sensor exists.
            PresSet presDat = _fa450Sens.getSysPresSet();
            ExtPresEnabled = presDat.SysPresExtEnable;
            SysPres = presDat.SysPres;
            RefPres = presDat.RefPres;
            if (_internalPressureSensor)
            {
                getExtendedPressureSettings();
            }
        }
        private void getExtendedPressureSettings()
        {
            // Offset and type of the internal pressure sensor come back in one structure.
            InternalPressure intPres = _fa450Sens.getInternalPressureSettings();
            PressureOffset = intPres.Offset;
            PressureType = intPres.Type;
        }

        public RelayCommand SetSysPresCommand
        {
            get
            {
                return _SetSysPresCommand ?? (_SetSysPresCommand = new RelayCommand(() => SetSysPres(),
                    () => CanBasic()));
            }
        }
        private void SetSysPres()
        {
            try
            {
                PresSet presDat = new PresSet();
                presDat.SysPresExtEnable = _extPresEnabled;
                presDat.SysPres = _SysPres;
                presDat.RefPres = _refPres;
                _fa450Sens.setSysPresSet(presDat);
                // setExtendedPressureSettings has its own error box, so its failure is reported
                // apart from the system pressure write.
                if (_internalPressureSensor)
                {
                    setExtendedPressureSettings();
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }
        private void setExtendedPressureSettings()
        {
            try
            {
                InternalPressure intPres = new InternalPressure();
                intPres.Type = _pressureType;
                intPres.Offset = _pressureOffset;
                _fa450Sens.setInternalPressureSettings(intPres);
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }

        public RelayCommand GetOnePCalibCommand
        {
            get
            {
                return _GetOnePCalibCommand ?? (_GetOnePCalibCommand = new RelayCommand(() => GetOnePointCalib(),
                    () => CanBasic()));
            }
        }
        private void GetOnePointCalib()
        {
            try
            {
                getOnePointCalib();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }
        /// <summary>
        /// Counts and offset are kept as text in SensorDat for display.
        /// </summary>
        private void getOnePointCalib()
        {
            OnePointCalibration data = _fa450Sens.getOnePointCalib();
            // ToString uses the current culture, so the text shows the local decimal separator.
            SensorDat.OnePCnt = data.cnt.ToString();
            SensorDat.OnePOffset = data.relHumOffset.ToString();
            // The one-point calibration date is read with the values and shown with the identity
            // data.
            BasicData.OnePCalDate = _fa450Sens.getOnePointCalibDate();
        }

        public RelayCommand SetOnePCalibCommand
        {
            get
            {
                return _SetOnePCalibCommand ?? (_SetOnePCalibCommand = new RelayCommand(() => SetOnePointCalib(),
                    () => CanBasic()));
            }
        }
        private void SetOnePointCalib()
        {
            try
            {
                setOnePointCalib();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }
        /// <summary>
        /// Writes the reference value and stamps the calibration date with the PC's current time.
        /// It then waits 5 ms before reading back. OnePVal must parse as a number in the current
        /// culture.
        /// </summary>
        private void setOnePointCalib()
        {
            _fa450Sens.setOnePointCalib(Convert.ToSingle(SensorDat.OnePVal));
            _fa450Sens.setOnePointCalibDate(DateTime.Now);
            System.Threading.Thread.Sleep(5);
            OnePointCalibration result = _fa450Sens.getOnePointCalib();
            SensorDat.OnePCnt = result.cnt.ToString();
            SensorDat.OnePOffset = result.relHumOffset.ToString();
            // getOnePointCalib reads count and offset again and also fetches the date written
            // above.
            getOnePointCalib();
        }

        public RelayCommand ResetOnePCalibCommand
        {
            get
            {
                return _ResetOnePCalibCommand ?? (_ResetOnePCalibCommand = new RelayCommand(() => ResetOnePointCalib(),
                    () => CanBasic()));
            }
        }
        private void ResetOnePointCalib()
        {
            try
            {
                resetOnePointCalib();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }
        /// <summary>
        /// Also waits 5 ms after the reset before reading the values back.
        /// </summary>
        private void resetOnePointCalib()
        {
            _fa450Sens.resetOnePointCalib();
            System.Threading.Thread.Sleep(5);
            OnePointCalibration result = _fa450Sens.getOnePointCalib();
            SensorDat.OnePCnt = result.cnt.ToString();
            SensorDat.OnePOffset = result.relHumOffset.ToString();
        }

        public RelayCommand OnePCalibSetCommand
        {
            get
            {
                return _OnePCalibSetCommand ?? (_OnePCalibSetCommand = new RelayCommand(() => OnePointCalibSet(),
                    () => CanBasic()));
            }
        }
        private void OnePointCalibSet()
        {
            try
            {
                onePointCalibSet();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }
        private void onePointCalibSet()
        {
            Offset data = new Offset();
            // Same layout as stdValSet: the view's SensDp maps to the device's SensorDp.
            data.Cnt = _SensorDat.OnePointCalib.Cnt;
            data.Temp = _SensorDat.OnePointCalib.Temp;
            data.RefDp = _SensorDat.OnePointCalib.RefDp;
            data.SensorDp = _SensorDat.OnePointCalib.SensDp;
            data.RelHumOffset = _SensorDat.OnePointCalib.RelHumOffset;

            // The block is read back right after writing, so the view shows what the device
            // stored.
            _fa450Sens.setOnePointCalibration(data);
            onePointCalibGet();
        }

        public RelayCommand OnePCalibGetCommand
        {
            get
            {
                return _OnePCalibGetCommand ?? (_OnePCalibGetCommand = new RelayCommand(() => OnePCalibGet(),
                    () => CanBasic()));
            }
        }
        private void OnePCalibGet()
        {
            try
            {
                onePointCalibGet();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }
        /// <summary>
        /// Fills the one-point offset block field by field, in the same layout that
        /// onePointCalibSet writes.
        /// </summary>
        private void onePointCalibGet()
        {
            Offset dat = _fa450Sens.getOnePointCalibration();
            SensorDat.OnePointCalib.Cnt = dat.Cnt;
            SensorDat.OnePointCalib.Temp = dat.Temp;
            SensorDat.OnePointCalib.RefDp = dat.RefDp;
            SensorDat.OnePointCalib.SensDp = dat.SensorDp;
            SensorDat.OnePointCalib.RelHumOffset = dat.RelHumOffset;
        }

        public RelayCommand OnePCalibResetCommand
        {
            get
            {
                return _OnePCalibResetCommand ?? (_OnePCalibResetCommand = new RelayCommand(() => OnePCalibReset(),
                    () => CanBasic()));
            }
        }

        private void OnePCalibReset()
        {
            try
            {
                onePointCalibReset();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }

        private void onePointCalibReset()
        {
            // A default Offset is written and then read back, so the view shows what the device
            // kept.
            _fa450Sens.setOnePointCalibration(new Offset());
            onePointCalibGet();
        }


        public RelayCommand GetLocationCommand
        {
            get
            {
                return _GetLocationCommand ?? (_GetLocationCommand = new RelayCommand(() => GetLocation(),
                    () => CanBasic()));
            }
        }
        private void GetLocation()
        {
            try
            {
                getLocation();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }
        private void getLocation()
        {
            Location = _fa450Sens.GetLocation();
        }

        public RelayCommand SetLocationCommand
        {
            get
            {
                return _SetLocationCommand ?? (_SetLocationCommand = new RelayCommand(() => SetLocation(),
                    () => CanBasic()));
            }
        }
        private void SetLocation()
        {
            try
            {
                setLocation();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }
        private void setLocation()
        {
            _fa450Sens.SetLocation(_Location);
        }


        public RelayCommand NextCalDateDefaultCommand
        {
            get
            {
                return _NextCalDateDefaultCommand ?? (_NextCalDateDefaultCommand = new RelayCommand(() => NextCalDateDefault(),
                    () => CanBasic()));
            }
        }

        /// <summary>
        /// Proposes a next calibration date two calendar years after the calibration date. Nothing
        /// is written until SetNextCalDate.
        /// </summary>
        private void NextCalDateDefault()
        {
            // AddYears keeps month and day, except that a leap day becomes the last day of
            // February.
            BasicData.NextCalDate = BasicData.CalDate.AddYears(2);
        }
        public RelayCommand SetNextCalDateCmd
        {
            get
            {
                return _SetNextCalDateCmd ?? (_SetNextCalDateCmd = new RelayCommand(() => SetNextCalDate(),
                    () => CanBasic()));
            }
        }

        /// <summary>
        /// STM32F103 devices also receive the PC's current time along with the next date.
        /// </summary>
        private void SetNextCalDate()
        {
            try
            {
                // The next date is written for every CPU type; the extra call below adds the PC
                // time for STM32F103 only.
                _fa450Sens.setNextCalDate(BasicData.NextCalDate);
                if (SensorType.GetCpuType(_BasicData.CodeSignature) == TypeDescription.CpuType.STM32F103)
                {
                    _fa450Sens.setNextCalDateRT(BasicData.NextCalDate, DateTime.Now);
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }
        public RelayCommand SetDisplayCmd => _SetDisplayCmd ?? 
                                             (_SetDisplayCmd = new RelayCommand(() => SetDisplay()));     
        /// <summary>
        /// The uint values are cast to ushort. LCDTimeOut is checked to be 1 to 240 by the
        /// data-error indexer; brightness is not checked here.
        /// </summary>
        private void SetDisplay()
        {
            DisplaySet data = new DisplaySet();
            try
            {
                data.Rotate = _LCDRotate;
                data.DimEnable = _LCDDim;
                data.BlValue = (ushort)_BlBrightness;
                data.DimTimeout = (ushort)_LCDTimeOut;
                // All four display values go to the device in one call.
                _fa450Sens.SetDispSet(data);
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }
        private void GetDisplay()
        {
            DisplaySet data = _fa450Sens.GetDispSet();
            LCDRotate = data.Rotate;
            LCDDim = data.DimEnable;
            BlBrightness = data.BlValue;
            // BlValue and DimTimeout arrive as ushort and widen to uint.
            LCDTimeOut = data.DimTimeout;
        }

        public RelayCommand SetAlarmCmd => _SetAlarmCmd ?? (_SetAlarmCmd = new RelayCommand(() => SetAlarm()));
        /// <summary>
        /// The device numbers alarm values from 1 and the combo box from 0, hence the + 1 here and
        /// the - 1 in GetAlarm. Example: combo index 0 is sent as 1.
        /// </summary>
        private void SetAlarm()
        {
            try
            {      
                AlarmSet data = new AlarmSet();
                data.Enable = _AlarmEnable;
                data.ValIdx = (ushort)(_AlarmValueIdx + 1);
                data.Lim = (ushort)_AlarmLim;
                data.Value = _AlarmValue;
                data.Hyst = _AlarmHyst;
                // Only alarm channel 1 is handled here.
                _fa450Sens.SetAlarmSet(data, FA450_ModBus.eAlarmChannel.Ch1);
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }
        private void GetAlarm()
        {
            AlarmSet data = _fa450Sens.GetAlarmSet(FA450_ModBus.eAlarmChannel.Ch1);
            AlarmEnable = data.Enable;
            AlarmValue = data.Value;
            AlarmHyst = data.Hyst;
            // The AlarmValueIdx setter also looks up UnitAlarm, so the unit text follows the
            // index. A device value of 0 gives -1 here.
            AlarmValueIdx = data.ValIdx - 1;
            AlarmLim = data.Lim;
        }

        public RelayCommand SetUnitCmd => _SetUnitCmd ?? (_SetUnitCmd = new RelayCommand(() => SetUnit()));

        /// <summary>
        /// Units are stored on the device as indexes; SSUnits maps names to indexes and back.
        /// </summary>
        private void SetUnit()
        {
            try
            {
                UnitSet data = new UnitSet();
                data.Temp = (ushort)SSUnits.getUnitIndex(UnitDat.SelectedUnitTemp);
                data.Pres = (ushort)SSUnits.getUnitIndex(UnitDat.SelectedUnitPres);
                data.AbsHum = (ushort)SSUnits.getUnitIndex(UnitDat.SelectedUnitAbsHum);
                // The three unit indexes are written together in one call.
                _fa450Sens.SetUnitSet(data);
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }
        private void GetUnit()
        {
            UnitSet data = _fa450Sens.GetUnitSet();
            // getUnitName turns each stored index back into the name the combo box shows.
            UnitDat.SelectedUnitTemp = SSUnits.getUnitName(data.Temp);
            UnitDat.SelectedUnitPres = SSUnits.getUnitName(data.Pres);
            UnitDat.SelectedUnitAbsHum = SSUnits.getUnitName(data.AbsHum);
        }

        /// <summary>
        /// The MAC address is read on its own. A failure there keeps the value already set by
        /// getIpData.
        /// </summary>
        private void getEthernetData()
        {
            // getIpData already sets Mac from the IP block; the separate MAC read below may
            // replace it.
            getIpData();
            try
            {
                EthernetData.Mac = new MacAddressModel(_fa450Sens.GetMacAddress());
            }
            catch
            {
            }
            EthernetData.HostName = _fa450Sens.GetHostName();
            // GetModbusTcpSettings catches its own errors, so a failure there shows a box without
            // aborting the connect.
            GetModbusTcpSettings();
        }

        private void getEthernetDataActual()
        {
            // Fills EthernetDataActual only, leaving the configured values the user edits
            // untouched.
            IpSettings tmpIpSet = _fa450Sens.GetIpSettingsActual();
            EthernetDataActual.IsDHCPEnabled = tmpIpSet.Dhcp;
            EthernetDataActual.IpAddress = new IpAddressModel(tmpIpSet.IpAddress);
            EthernetDataActual.Gateway = new IpAddressModel(tmpIpSet.StdGateway);
            EthernetDataActual.Mask = new IpAddressModel(tmpIpSet.SubnetMask);
            EthernetDataActual.Dns = new IpAddressModel(tmpIpSet.DnsServer);
            EthernetDataActual.HostName = _fa450Sens.GetHostName();
        }

        private void getIpData()
        {
            IpSettings tmpIpSet = _fa450Sens.GetIpSettings();
            EthernetData.IsDHCPEnabled = tmpIpSet.Dhcp;
            EthernetData.IpAddress = new IpAddressModel(tmpIpSet.IpAddress);
            EthernetData.Mac = new MacAddressModel(tmpIpSet.MacAddress);
            EthernetData.Gateway = new IpAddressModel(tmpIpSet.StdGateway);
            EthernetData.Mask = new IpAddressModel(tmpIpSet.SubnetMask);
            EthernetData.Dns = new IpAddressModel(tmpIpSet.DnsServer);
            EthernetData.HostName = _fa450Sens.GetHostName();
        }

        /// <summary>
        /// The IP settings and host name are written, then ReloadIpSettings(false) is sent. The
        /// confirmation in SetIpSettings warns that an established Ethernet link closes.
        /// </summary>
        private void setIpData()
        {
            IpSettings tmpIpSet = new IpSettings
            {
                Dhcp = EthernetData.IsDHCPEnabled,
                IpAddress = EthernetData.IpAddress.Address,
                StdGateway = EthernetData.Gateway.Address,
                SubnetMask = EthernetData.Mask.Address,
                DnsServer = EthernetData.Dns.Address
            };

            _fa450Sens.SetIpSettings(tmpIpSet);
            _fa450Sens.SetHostName(EthernetData.HostName);
            // The reload follows both writes, so the device receives the full set of new values
            // before it is asked to reload.
            _fa450Sens.ReloadIpSettings(false);
        }

        private void setMBusData()
        {
            FA450_ModBusLib.MBusDat mBusSet = new FA450_ModBusLib.MBusDat();
            // Five fields copied by name; Br_index becomes Baudrate.
            mBusSet.PrimAdr = _mBusDat.PrimAddr;
            mBusSet.Id = _mBusDat.ID;
            mBusSet.Baudrate = _mBusDat.Br_index;
            mBusSet.Medium = _mBusDat.Medium;
            mBusSet.Mfc = _mBusDat.Mfc;
            _fa450Sens.SetMBusSet(mBusSet);
        }

        private void getMBusData()
        {
            if (MBusEnable)
            {
                FA450_ModBusLib.MBusDat mBusSet = _fa450Sens.GetMBusSet();
                MBusDat.PrimAddr = mBusSet.PrimAdr;
                MBusDat.ID = mBusSet.Id;
                MBusDat.Br_index = mBusSet.Baudrate;
                MBusDat.Medium = mBusSet.Medium;
                MBusDat.Mfc = mBusSet.Mfc;
            }
        }

        /// <summary>
        /// Rebuilds the list from the device, numbers the entries from 1, and refreshes the count
        /// that the list commands check.
        /// </summary>
        private void getMBusValues()
        {
            if (MBusEnable)
            {
                // The device list is read before Clear, so a failed read keeps the old rows.
                List<MBusVal> mBusValues = _fa450Sens.GetMBusValSet();
                _MBusValueList.Clear();
                foreach (MBusVal mBusVal in mBusValues)
                {
                    MBusValueList.Add(new BusValue((int)mBusVal.valueIdx, (int)mBusVal.unitIdx));
                }
                UpdateMBusValIdx();
                // The cached count is refreshed only after the list is rebuilt and renumbered.
                UpdateMBusValueCount();
            }
        }

        private void setMBusValues()
        {
            List<MBusVal> mBusValues = new List<MBusVal>();
            foreach (BusValue busValue in _MBusValueList)
            {
                // Reverse mapping: the value and unit chosen in each row become device indexes, in
                // list order.
                mBusValues.Add(new MBusVal((uint)ValIdx.getValIdx(busValue.SelectedValue), SSUnits.getUnitIndex(busValue.SelectedUnit)));
            }
            _fa450Sens.SetMBusValSet(mBusValues);
        }

        private void UpdateMBusValueCount()
        {
            _mBusValCnt = _MBusValueList.Count;
        }

        private void UpdateMBusValIdx()
        {
            int sequenceNumber = 1;
            foreach (BusValue busValue in MBusValueList)
            {
                // Example: three entries get 1, 2 and 3 in list order.
                busValue.SequenceNumber = sequenceNumber++;
            }
        }

        private void setProfiData()
        {
            FA450_ModBusLib.ProfiDat profiSet = new FA450_ModBusLib.ProfiDat();
            profiSet.StatAddr = _ProfiDat.StatAddr;
            // Only the station address is sent.
            _fa450Sens.SetProfiSet(profiSet);
        }

        private void getProfiData()
        {
            if (ProfiEnable)
            {
                FA450_ModBusLib.ProfiDat profiSet = _fa450Sens.GetProfiSet();
                ProfiDat.StatAddr = profiSet.StatAddr;
            }
        }

        private void getProfiValues()
        {
            if (ProfiEnable)
            {
                // Read before Clear, as for M-Bus, so a failed read keeps the old Profibus rows.
                List<ProfiVal> profiValues = _fa450Sens.GetProfiValSet();
                _ProfiValList.Clear();
                foreach (ProfiVal profiVal in profiValues)
                {
                    _ProfiValList.Add(new BusValue((int)profiVal.valueIdx, (int)profiVal.unitIdx));
                }
                UpdateProfiValIdx();
                UpdateProfiValueCount();
            }
        }

        private void setProfiValues()
        {
            List<ProfiVal> profiValues = new List<ProfiVal>();
            foreach (BusValue busValue in _ProfiValList)
            {
                // Same reverse mapping as the M-Bus list: names chosen in each row become device
                // indexes.
                profiValues.Add(new ProfiVal((uint)ValIdx.getValIdx(busValue.SelectedValue), SSUnits.getUnitIndex(busValue.SelectedUnit)));
            }
            _fa450Sens.SetProfiValSet(profiValues);
        }

        private void UpdateProfiValueCount()
        {
            _profiValCnt = _ProfiValList.Count;
        }

        private void UpdateProfiValIdx()
        {
            int sequenceNumber = 1;
            foreach (BusValue busValue in ProfiValList)
            {
                busValue.SequenceNumber = sequenceNumber++;
            }
        }

        public RelayCommand SetMBusDatCmd => _SetMBusDatCmd ?? (_SetMBusDatCmd = new RelayCommand(() => SetMBusDat()));
        private void SetMBusDat()
        {
            try
            {
                setMBusData();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message + "\n" + exception, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public RelayCommand GetMBusDatCmd => _GetMBusDatCmd ?? (_GetMBusDatCmd = new RelayCommand(() => GetMBusDat()));

        private void GetMBusDat()
        {
            try
            {
                getMBusData();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message + "\n" + exception, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public RelayCommand SetMBusValCmd => _SetMBusValCmd ?? (_SetMBusValCmd = new RelayCommand(() => SetMBusVal()));
        private void SetMBusVal()
        {
            try
            {
                setMBusValues();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message + "\n" + exception, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public RelayCommand GetMBusValCmd => _GetMBusValCmd ?? (_GetMBusValCmd = new RelayCommand(() => GetMBusVal()));

        private void GetMBusVal()
        {
            try
            {
                getMBusValues();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message + "\n" + exception, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public RelayCommand AddMBusValUnderSelectedCmd
        {
            get
            {
                return _AddMBusValUnderSelectedCmd ?? (_AddMBusValUnderSelectedCmd = new RelayCommand(() => AddMBusValUnderSelected(),
                    () => CanAddMBusValUnderSelected()));
            }
        }
        /// <summary>
        /// At most 20 values are allowed, and a connection is required. Example: with 20 entries
        /// the count is above 19 and adding is disabled.
        /// </summary>
        private bool CanAddMBusValUnderSelected()
        {
            if ((_mBusValCnt > 19) || !IsConnected)
            {
                IsPosibleToAddMBusValUnderSelected = false;
            }
            else
            {
                IsPosibleToAddMBusValUnderSelected = true;
            }
            return IsPosibleToAddMBusValUnderSelected;
        }
        /// <summary>
        /// With no selection IndexOf gives -1, so the new value goes first. Sequence numbers are
        /// renumbered after each change.
        /// </summary>
        private void AddMBusValUnderSelected()
        {
            try
            {
                UpdateMBusValueCount();
                // The count is refreshed before the check, so the limit does not depend on a stale
                // cache.
                if (_mBusValCnt > 19)
                {
                    IsPosibleToAddValueUnderSelected = false;
                }
                else
                {
                    int index = MBusValueList.IndexOf(_selMBusVal);
                    // The new value is inserted below the selection and the list is renumbered at
                    // once.
                    MBusValueList.Insert(index + 1, new BusValue());
                    UpdateMBusValIdx();
                    IsPosibleToAddValueUnderSelected = true;
                }
                UpdateMBusValueCount();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public RelayCommand DeleteMbValCmd
        {
            get
            {
                return _DeleteMbValCmd ?? (_DeleteMbValCmd = new RelayCommand(() => DelMbVal(),
                    () => CanDeleteMbVal()));
            }
        }
        private bool CanDeleteMbVal()
        {
            if ((_mBusValCnt <= 0) || !IsConnected)
            {
                IsPossibleToDeleteMbVal = false;
            }
            else
            {
                IsPossibleToDeleteMbVal = true;
            }
            return IsPossibleToDeleteMbVal;
        }
        /// <summary>
        /// Without a selection the last value is removed.
        /// </summary>
        private void DelMbVal()
        {
            try
            {
                if (_selMBusVal != null)
                {
                    MBusValueList.Remove(_selMBusVal);
                }
                else
                {
                    MBusValueList.Remove(MBusValueList[_mBusValCnt - 1]);
                }
                UpdateMBusValIdx();
                UpdateMBusValueCount();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public RelayCommand ClearMBusValuesCommand
        {
            get
            {
                return _clearMBusValuesCommand ?? (_clearMBusValuesCommand = new RelayCommand(() => ClearMBusValues(),
                    () => CanClearMBusValues()));
            }
        }
        private bool CanClearMBusValues()
        {
            if ((_mBusValCnt <= 0) || !IsConnected)
            {
                IsPosibleToClearMBusValues = false;
            }
            else
            {
                IsPosibleToClearMBusValues = true;
            }
            return IsPosibleToClearMBusValues;
        }

        /// <summary>
        /// Cleared through the application dispatcher so the bound list changes on the UI thread.
        /// </summary>
        private void ClearMBusValues()
        {
            try
            {
                // Uses Application.Current.Dispatcher where the rest of the class uses
                // _dispatcher; both are the UI dispatcher when the view model was built on the UI
                // thread.
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    MBusValueList.Clear();
                }));
                UpdateMBusValueCount();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public RelayCommand SetProfiDatCmd => _SetProfiDatCmd ?? (_SetProfiDatCmd = new RelayCommand(() => SetProfiDat()));
        private void SetProfiDat()
        {
            try
            {
                setProfiData();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message + "\n" + exception, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public RelayCommand GetProfiDatCmd => _GetProfiDatCmd ?? (_GetProfiDatCmd = new RelayCommand(() => GetProfiDat()));
        private void GetProfiDat()
        {
            try
            {
                getProfiData();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message + "\n" + exception, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public RelayCommand SetProfiValCmd => _SetProfiValCmd ?? (_SetProfiValCmd = new RelayCommand(() => SetProfiVal()));
        private void SetProfiVal()
        {
            try
            {
                setProfiValues();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message + "\n" + exception, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public RelayCommand GetProfiValCmd => _GetProfiValCmd ?? (_GetProfiValCmd = new RelayCommand(() => GetProfiVal()));

        private void GetProfiVal()
        {
            try
            {
                getProfiValues();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message + "\n" + exception, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public RelayCommand AddProfiValUnderSelectedCmd
        {
            get
            {
                return _AddProfiValUnderSelectedCmd ?? (_AddProfiValUnderSelectedCmd = new RelayCommand(() => AddProfiValUnderSelected(),
                    () => CanAddProfiValUnderSelected()));
            }
        }
        /// <summary>
        /// Profibus values follow the same 20-entry limit and connection rule as the M-Bus list.
        /// </summary>
        private bool CanAddProfiValUnderSelected()
        {
            if ((_profiValCnt > 19) || !IsConnected)
            {
                IsPosibleToAddProfiValUnderSelected = false;
            }
            else
            {
                IsPosibleToAddProfiValUnderSelected = true;
            }
            return IsPosibleToAddProfiValUnderSelected;
        }
        private void AddProfiValUnderSelected()
        {
            try
            {
                UpdateProfiValueCount();
                if (_profiValCnt > 19)
                {
                    IsPosibleToAddProfiValUnderSelected = false;
                }
                else
                {
                    // Same insertion rule as the M-Bus list: no selection gives -1, so the new
                    // value goes first.
                    int index = ProfiValList.IndexOf(_selProfiVal);
                    ProfiValList.Insert(index + 1, new BusValue());
                    UpdateProfiValIdx();
                    IsPosibleToAddProfiValUnderSelected = true;
                }
                UpdateProfiValueCount();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public RelayCommand DeleteProfiValCmd
        {
            get
            {
                return _DeleteProfiValCmd ?? (_DeleteProfiValCmd = new RelayCommand(() => DelProfiVal(),
                    () => CanDeleteProfiVal()));
            }
        }
        private bool CanDeleteProfiVal()
        {
            if ((_profiValCnt <= 0) || !IsConnected)
            {
                IsPossibleToDeleteProfiVal = false;
            }
            else
            {
                IsPossibleToDeleteProfiVal = true;
            }
            return IsPossibleToDeleteProfiVal;
        }
        /// <summary>
        /// Without a selection the last value is removed.
        /// </summary>
        private void DelProfiVal()
        {
            try
            {
                if (_selProfiVal != null)
                {
                    ProfiValList.Remove(_selProfiVal);
                }
                else
                {
                    ProfiValList.Remove(ProfiValList[_profiValCnt - 1]);
                }
                UpdateProfiValIdx();
                UpdateProfiValueCount();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public RelayCommand ClearProfiValuesCommand
        {
            get
            {
                return _clearProfiValuesCommand ?? (_clearProfiValuesCommand = new RelayCommand(() => ClearProfiValues(),
                    () => CanClearProfiValues()));
            }
        }
        private bool CanClearProfiValues()
        {
            if ((_profiValCnt <= 0) || !IsConnected)
            {
                IsPosibleToClearProfiValues = false;
            }
            else
            {
                IsPosibleToClearProfiValues = true;
            }
            return IsPosibleToClearProfiValues;
        }

        private void ClearProfiValues()
        {
            try
            {
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    ProfiValList.Clear();
                }));
                UpdateProfiValueCount();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public RelayCommand SetIpSettingsCmd
        {
            get
            {
                return _setIpSettingsCmd ?? (_setIpSettingsCmd = new RelayCommand(SetIpSettings, CanSetIpSettings));
            }
        }
        private bool CanSetIpSettings()
        {
            return true;
        }

        private void SetIpSettings()
        {
            try
            {
                if (MessageBox.Show("Settings will directly be adopted.\nAn established ethernet connection will be closed.\nDo you want to proceed?",
                        "Info Ethernet Settings", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    setIpData();
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message + "\n" + exception, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public RelayCommand GetIpSettingsCmd => _getIpSettingsCmd ?? (_getIpSettingsCmd = new RelayCommand(GetIpSettings));
        private void GetIpSettings()
        {
            try
            {
                getIpData();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message + "\n" + exception, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public RelayCommand SetHostNameCommand => _setHostNameCommand ?? (_setHostNameCommand = new RelayCommand(SetHostName));
        /// <summary>
        /// Sends the host name alone, with no IP block and no reload; setIpData sends it without
        /// the trailing NUL.
        /// </summary>
        private void SetHostName()
        {
            try
            {
                // The host name is sent with a trailing NUL character.
                _fa450Sens.SetHostName(EthernetData.HostName + "\0");
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message + "\n" + exception, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public RelayCommand GetHostNameCommand => _getHostNameCommand ?? (_getHostNameCommand = new RelayCommand(GetHostName));
        private void GetHostName()
        {
            try
            {
                // Replaces only the host name; the rest of EthernetData stays as it was.
                EthernetData.HostName = _fa450Sens.GetHostName();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message + "\n" + exception, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }


        public RelayCommand SetMacCommand => _setMacCommand ?? (_setMacCommand = new RelayCommand(SetMac));

        

        /// <summary>
        /// PhysicalAddress.Parse on .NET Framework accepts only uppercase hex digits, hence
        /// ToUpper. ReloadIpSettings(true) follows the write. Errors are shown in a message box.
        /// </summary>
        private void SetMac()
        {
            try
            {
                if (MessageBox.Show("New Mac-Address will be set.\nOnly do, if you know what you're doing!\nDevice will be reset!\nDo you want to proceed?",
                        "Set new Mac", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    // Parsing first rejects text that is not a valid MAC before anything is sent,
                    // and the parsed address replaces the view's.
                    EthernetData.Mac = new MacAddressModel(PhysicalAddress.Parse(EthernetData.Mac.AddressString.ToUpper()));
                    _fa450Sens.SetMacAddress(EthernetData.Mac.Address);
                    // The reload is sent with true here, while the IP and Modbus TCP writes send
                    // false.
                    _fa450Sens.ReloadIpSettings(true);
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message + "\n" + exception, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public RelayCommand GetMacCommand => _getMacCommand ?? (_getMacCommand = new RelayCommand(GetMac));

        private void GetMac()
        {
            try
            {
                // The view's MAC is replaced with a new model built from the device value.
                EthernetData.Mac = new MacAddressModel(_fa450Sens.GetMacAddress());
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message + "\n" + exception, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public RelayCommand GetRandomMacCommand => _getRandomMacCommand ?? (_getRandomMacCommand = new RelayCommand(SetDefaultMac));

        /// <summary>
        /// After confirmation a fixed address is written and ReloadIpSettings(true) is sent. Errors
        /// are shown in a message box.
        /// </summary>
        private void SetDefaultMac()
        {
            try
            {
                if (MessageBox.Show("Default Mac-Address will be set.\nOnly do, if you know what you're doing!\nDevice will be reset!\nDo you want to proceed?",
                        "Set default Mac", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    _fa450Sens.SetMacAddress(
                        new MacAddressModel(
                            PhysicalAddress.Parse("00-00-00-00-00-00"))
                            .Address);
                    _fa450Sens.ReloadIpSettings(true);
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message + "\n" + exception, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public RelayCommand SetModbusTcpSettingsCmd => _setModbusTcpSettingsCmd ??
                                                       (_setModbusTcpSettingsCmd =
                                                           new RelayCommand(SetModbusTcpSettings));

        /// <summary>
        /// The word order comes from the Modbus TCP combo box. ReloadIpSettings(false) is sent
        /// after the write.
        /// </summary>
        private void SetModbusTcpSettings()
        {
            try
            {
                // The TCP word order travels inside ModbusTcpData, while the RS-485 one goes in
                // Rs485Setting.
                ModbusTcpData.WordOder = (eMbWordOrder)Enum.Parse(typeof(eMbWordOrder), WordOrderMBTCPSelItem);
                _fa450Sens.SetModbusTcpSettings(ModbusTcpData.GetSettings());
                // The reload follows the write, so the new settings are sent before the device is
                // asked to reload.
                _fa450Sens.ReloadIpSettings(false);
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message + "\n" + exception, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public RelayCommand GetModbusTcpSettingsCmd => _getModbusTcpSettingsCmd ??
                                                       (_getModbusTcpSettingsCmd =
                                                           new RelayCommand(GetModbusTcpSettings));

        /// <summary>
        /// The stored word order is passed through setWordOrderMbTcp, so any value other than ABCD
        /// or CDAB shows as CDAB.
        /// </summary>
        private void GetModbusTcpSettings()
        {
            try
            {
                // ModbusTcpData is filled in place, then its word order picks the combo entry.
                ModbusTcpData.Set(_fa450Sens.GetModbusTcpSettings());
                setWordOrderMbTcp((ushort)ModbusTcpData.WordOder);
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message + "\n" + exception, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        #endregion ModbusCommand

        #region RealTime and Connect
        /// <summary>
        /// Polls the device about once a second while connected. Cancellation ends the loop
        /// quietly. Any other exception restores the DP500 mode, marks the link disconnected and
        /// closes it. With 1000 ms serial timeouts and no retries, one missed reply is enough to
        /// end polling.
        /// </summary>
        private void RealTimeTask()
        {
            // Once reading the live Ethernet data fails, it is not tried again for the rest of
            // this task's run. That failure does not end the polling.
            bool ethVal = true;
            try
            {
                while (true)
                {
                    // The state is checked each cycle, so a disconnect marked elsewhere switches
                    // the loop to the signature read without ending it.
                    if (_ConnectionState == ConStat.CONNECTED)
                    {
                        // The token field is read anew on every check, so StopRealTimeTask can
                        // cancel the loop by replacing the field.
                        RealTimeCancelToken.ThrowIfCancellationRequested();
                        SensorDat.ActualData = _fa450Sens.getActualData();
                        if (EvratoDat.IsEvrato)
                        {
                            // Evrato process data is read each cycle only for Evrato devices,
                            // through the same link.
                            EvratoDat.ProcessData = _modbusEvrato.GetProcessData();
                        }
                        GetSensorStates();
                        // The runtime counter is refreshed every cycle along with the live values.
                        BasicData.RT = _fa450Sens.getRTCount();
                        // Raw counts and pressure readings are not requested in confidential mode.
                        if (!Confidential)
                        {
                            SensorDat.RawActualData = _fa450Sens.getRawActualData();
                            SensorDat.PressureData = _fa450Sens.getPressureRaw();
                        }
                        if (EthernetEnable)
                        {
                            // The live Ethernet data is read only when the option word reported
                            // Ethernet.
                            if (ethVal)
                            {
                                try
                                {
                                    getEthernetDataActual();
                                }
                                catch
                                {
                                    ethVal = false;
                                }
                            }
                        }
                        Thread.Sleep(1000);
                    }
                    else
                    {
                        // When the state is no longer CONNECTED, only the code signature is read.
                        // A failure there still leads to the teardown below.
                        _fa450Sens.GetCodeSignature();
                        // The one-second pause also applies in this branch, so the loop never
                        // spins.
                        Thread.Sleep(1000);
                    }
                    // Checked again after the sleep, so a stop requested during it ends the loop
                    // before the next read.
                    RealTimeCancelToken.ThrowIfCancellationRequested();
                }
            }
            catch (OperationCanceledException)
            {
                //nothing to do
            }
            catch
            {
                // The DP500 is switched back before the port closes, while it can still be
                // reached.
                if (DP500IsConnected)
                {
                    try
                    {
                        // The reset is tried while the port is still open; its failure is ignored
                        // so the teardown continues.
                        DP500Disconnect();
                    }
                    catch
                    {
                    }
                }

                UpdateConStat(ConStat.DISCONNECTED);

                try
                {
                    // Errors while closing are dropped, since the link has already failed.
                    DeInitModbusMaster();
                }
                catch
                {
                }
            }
        }
        private void StartRealTimeTask()
        {
            // A new task on each start; RealTimeT keeps only the latest one.
            RealTimeT = Task.Factory.StartNew(() => RealTimeTask());
        }
        /// <summary>
        /// Cancels by swapping in a token that is already canceled, then blocks until the loop
        /// exits. That wait can last the one-second sleep plus a read in flight. A fresh uncanceled
        /// token is installed afterwards so the next StartRealTimeTask does not stop at once.
        /// </summary>
        private void StopRealTimeTask()
        {
            if (RealTimeT != null && (!RealTimeT.IsCompleted && !RealTimeT.IsCanceled))
            {
                RealTimeCancelToken = new CancellationToken(true);
                // Wait rethrows task faults wrapped in an AggregateException; RealTimeTask catches
                // its own exceptions, so the wait normally just returns.
                RealTimeT.Wait();
                RealTimeCancelToken = new CancellationToken(false);
            }
        }
        /// <summary>
        /// Toggles the link: it connects when not connected and disconnects otherwise.
        /// ConnectCommand and EthernetSearchReturn therefore both close an open link.
        /// </summary>
        private void ConnectTask()
        {
            if (_ConnectionState != ConStat.CONNECTED)
            {
                try
                {
                    // The requery inside UpdateConStat runs synchronously on the UI thread, so the
                    // connecting state is shown before InitModbusMaster starts.
                    UpdateConStat(ConStat.CONNECTING);
                    InitModbusMaster();
                    // InitModbusMaster has already set the state through UpdateConStat, so this
                    // branch reads its result.
                    if (_ConnectionState == ConStat.CONNECTED)
                    {
                        // Production data is read only in advanced mode, and only after the device
                        // is put into factory mode.
                        if (_IsAdvanced)
                        {
                            // Factory mode comes before the production reads; a failure in either
                            // aborts the connect.
                            _fa450Sens.setFactoryMode();
                            getProductionDat();
                        }

                        // IO-Link data is read once here. Later changes need IOLinkGetCommand.
                        if (_IsIOLinkDetected)
                        {
                            // IOLinkGet reports its own errors, so a failed IO-Link read does not
                            // abort the connect.
                            IOLinkGet();
                        }

                        // Polling starts only after all initial reads, so it never competes with
                        // them for the link.
                        StartRealTimeTask();
                    }
                    else
                    {
                        // Reached when TestSensorConnection returned DISCONNECTED without
                        // throwing, which means the boot loader probe found a known signature. The
                        // update view is opened through the dispatcher because this code runs on a
                        // worker task.
                        if (MessageBox.Show("Sensor has no valid Firmware, would you like to do a Firmware-Update?!", "No valid Firmware", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                        {
                            _dispatcher.Invoke(new Action(() => UpdateDeviceFromBoot()));
                        }
                        else
                        {
                            // On refusal the port is released so the next attempt can open it
                            // again.
                            if (serialPort.IsOpen)
                            {
                                serialPort.Dispose();
                            }
                            UpdateConStat(ConStat.DISCONNECTED);
                        }
                    }
                }
                catch
                {
                    UpdateConStat(ConStat.DISCONNECTED);
                    DeInitModbusMaster();
                }
            }
            else
            {
                // Polling stops first so no read runs against a link that is being closed.
                StopRealTimeTask();

                // STM32F103 devices leave remote connection mode before the link closes. A failure
                // there does not stop the disconnect.
                if (SensorType.GetCpuType(_BasicData.CodeSignature) == TypeDescription.CpuType.STM32F103)
                {
                    try
                    {
                        // The command to leave remote mode goes out before the DP500 reset and the
                        // close, while the link still works.
                        _fa450Sens.setRemoteConnectionMode(false);
                    }
                    catch
                    {
                    }
                }

                if (DP500IsConnected)
                {
                    try
                    {
                        DP500Disconnect();
                    }
                    catch
                    {
                    }
                }
                // The link closes after the DP500 reset, which is sent over the same port.
                DeInitModbusMaster();
                UpdateConStat(ConStat.DISCONNECTED);
                // Identity fields are cleared last, after the state change.
                resetBasicDat();
            }
        }
        /// <summary>
        /// Runs on a pool thread so the view stays responsive during the connect reads, which can
        /// take several seconds.
        /// </summary>
        private void StartConnectTask()
        {
            ConnectT = Task.Factory.StartNew(() => ConnectTask());
        }
        private void StopConnectTask()
        {
            if (ConnectT != null && (!ConnectT.IsCompleted && !ConnectT.IsCanceled))
            {
                ConnectCancelToken = new CancellationToken(true);
                ConnectT.Wait();
            }
        }
        #endregion RealTime and Connect

        #region Data Validation
        public string Error
        {
            // No object-level error; validation happens per property through the indexer below.
            get { return null; }
        }

        /// <summary>
        /// WPF calls this indexer for each validated binding. The ModbusId case also updates IdCon
        /// and the connect button's state, so the check does more than return a message.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case "ModbusId":
                        if (IsModbusId(_ModbusId))
                        {
                            // IdCon follows the same 1 to 246 rule as the ModbusId setter.
                            IdCon = true;
                        }
                        else
                        {
                            IdCon = false;
                        }
                        CheckConnectability();
                        if (!IdCon)
                        {
                            return "Id must be between 1 and 246";
                        }
                        break;

                    case "Rs485Id":
                        if (IsModbusId(_Rs485Id))
                        {
                            // Bit 0 of Rs485ErrorBits marks an invalid RS-485 ID. 255 ^ 1 is 254,
                            // which clears only that bit and leaves room for flags for other
                            // fields. Any set bit disables SetRs485Command through
                            // CheckRs485Settability.
                            Rs485ErrorBits &= (255 ^ (1 << 0));
                        }
                        else
                        {
                            // Setting bit 0 marks the RS-485 ID as invalid; the settability check
                            // below reads the whole byte.
                            Rs485ErrorBits |= (byte)(1 << 0);
                        }
                        CheckRs485Settability();
                        if ((Rs485ErrorBits & (1 << 0)) != 0)
                        {
                            return "Id must be between 1 and 246";
                        }
                        break;

                    case "LCDTimeOut":
                        // Values outside 1 to 240 only produce the message; SetDisplay still sends
                        // them.
                        if (!CheckTimeout(_LCDTimeOut))
                        {
                            return "Timeout must be between 1 and 240";
                        }
                        break;
                    default:
                        break;
                }
                return null;
            }
        }

        #endregion data validation

        #region IO-Link
        public string VendorID
        {
            get
            {
                return _VendorID;
            }
            set
            {
                _VendorID = value;
                RaisePropertyChanged("VendorID");
            }
        }
        public string DeviceID
        {
            get
            {
                return _DeviceID;
            }
            set
            {
                _DeviceID = value;
                RaisePropertyChanged("DeviceID");
            }
        }
        public string VendorName
        {
            get
            {
                return _VendorName;
            }
            set
            {
                _VendorName = value;
                RaisePropertyChanged("VendorName");
            }
        }
        public string VendorText
        {
            get
            {
                return _VendorText;
            }
            set
            {
                _VendorText = value;
                RaisePropertyChanged("VendorText");
            }
        }
        public string ProductName
        {
            get
            {
                return _ProductName;
            }
            set
            {
                _ProductName = value;
                RaisePropertyChanged("ProductName");
            }
        }
        public string ProductID
        {
            get
            {
                return _ProductID;
            }
            set
            {
                _ProductID = value;
                RaisePropertyChanged("ProductID");
            }
        }
        public string ProductText
        {
            get
            {
                return _ProductText;
            }
            set
            {
                _ProductText = value;
                RaisePropertyChanged("ProductText");
            }
        }
        public string ProductURI
        {
            get
            {
                return _ProductURI;
            }
            set
            {
                _ProductURI = value;
                RaisePropertyChanged("ProductURI");
            }
        }

        public RelayCommand IOLinkGetCommand => _IOLinkGetCommand ?? (_IOLinkGetCommand = new RelayCommand(IOLinkGet, CanIOLinkGet));

        private bool CanIOLinkGet()
        {
            return IsIOLinkGetAble;
        }

        private void IOLinkGet()
        {
            try
            {
                // The two IDs arrive as numbers and are shown as text; the other six are text
                // already.
                VendorID = _fa450Sens.GetIOLVendorID().ToString();
                DeviceID = _fa450Sens.GetIOLDeviceID().ToString();
                VendorName = _fa450Sens.GetIOLVendorName();
                VendorText = _fa450Sens.GetIOLVendorText();
                ProductName = _fa450Sens.GetIOLProductName();
                ProductID = _fa450Sens.GetIOLProductID();
                ProductText = _fa450Sens.GetIOLProductText();
                ProductURI = _fa450Sens.GetIOLProductURI();
            }
            catch (Exception exception)
            {
                // ExceptionHandler.Handle reports the error; fields read before the failure keep
                // their new values.
                ExceptionHandler.Handle(exception);
            }
        }

        public RelayCommand IOLinkSetCommand => _IOLinkSetCommand ?? (_IOLinkSetCommand = new RelayCommand(IOLinkSet, CanIOLinkSet));

        private bool CanIOLinkSet()
        {
            return IsIOLinkSetAble;
        }

        /// <summary>
        /// Each field is parsed and written in turn. A DeviceID that does not parse therefore
        /// leaves the new VendorID already on the device.
        /// </summary>
        private void IOLinkSet()
        {
            try
            {
                // Convert.ToUInt32 throws on text that is not a number in range, before that field
                // is written.
                _fa450Sens.SetIOLVendorID(Convert.ToUInt32(_VendorID));
                _fa450Sens.SetIOLDeviceID(Convert.ToUInt32(_DeviceID));
                _fa450Sens.SetIOLVendorName(_VendorName);
                _fa450Sens.SetIOLVendorText(_VendorText);
                _fa450Sens.SetIOLProductName(_ProductName);
                _fa450Sens.SetIOLProductID(_ProductID);
                _fa450Sens.SetIOLProductText(_ProductText);
                _fa450Sens.SetIOLProductURI(_ProductURI);
                MessageBox.Show("The IO-Link data is written", "IO-Link",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            catch (Exception exception)
            {
                ExceptionHandler.Handle(exception);
            }
        }

        public RelayCommand IOLinkDefaultCommand => _IOLinkDefaultCommand ?? (_IOLinkDefaultCommand = new RelayCommand(IOLinkDefault, CanIOLinkDefault));

        private bool CanIOLinkDefault()
        {
            return IsIOLinkDefaultAble;
        }

        /// <summary>
        /// Only Yes restores the defaults; No and Cancel change nothing. The data is read back
        /// afterwards so the view shows the restored values.
        /// </summary>
        private void IOLinkDefault()
        {
            try
            {
                if(MessageBox.Show("Do you really want to restore default IO-Link data?", "IO-Link",
                    MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // Read back right after the restore, so the view shows the defaults.
                    _fa450Sens.RestoreIOLDefaults();
                    IOLinkGet();
                    MessageBox.Show("The IO-Link default data is restored", "IO-Link",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.Handle(exception);
            }
        }

        public RelayCommand IOLinkImportCommand => _IOLinkImportCommand ?? (_IOLinkImportCommand = new RelayCommand(IOLinkImport, CanIOLinkImport));

        private bool CanIOLinkImport()
        {
            return IsIOLinkImportAble;
        }

        /// <summary>
        /// A file without an Identification section fails before anything changes. A file without
        /// DeviceInfo updates the two IDs and then fails.
        /// </summary>
        private void IOLinkImport()
        {
            try
            {
                OpenFileDialog dlg = new OpenFileDialog
                {
                    DefaultExt = ".json",
                    Filter = "JSON Files |*.json",
                    Title = "Import IO-Link Description File"
                };
                if (dlg.ShowDialog() == true)
                {
                    // The whole file is read into memory before it is parsed.
                    string jsonData = File.ReadAllText(dlg.FileName);
                    // Deserialize leaves a missing section null, so the first access to it throws.
                    IoLinkData insIoData = JsonConvert.DeserializeObject<IoLinkData>(jsonData);
                    VendorID = insIoData.Identification.VendorID;
                    DeviceID = insIoData.Identification.DeviceID;
                    VendorName = insIoData.DeviceInfo.VendorName;
                    VendorText = insIoData.DeviceInfo.VendorText;
                    ProductName = insIoData.DeviceInfo.ProductName;
                    ProductID = insIoData.DeviceInfo.ProductID;
                    ProductText = insIoData.DeviceInfo.ProductText;
                    ProductURI = insIoData.DeviceInfo.ProductURI;
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.Handle(exception);
            }
        }

        public RelayCommand IOLinkExportCommand => _IOLinkExportCommand ?? (_IOLinkExportCommand = new RelayCommand(IOLinkExport, CanIOLinkExport));

        private bool CanIOLinkExport()
        {
            return IsIOLinkExportAble;
        }

        /// <summary>
        /// Null fields are left out of the file, and the output is indented.
        /// </summary>
        private void IOLinkExport()
        {
            try
            {
                SaveFileDialog dlg = new SaveFileDialog
                {
                    DefaultExt = ".json",
                    Filter = "JSON Files |*.json",
                    Title = "Export IO-Link Description File"
                };
                if (dlg.ShowDialog() == true)
                {
                    // The view's current fields are copied into the two sections as they stand,
                    // including empty ones.
                    IoLinkData ioData = new IoLinkData
                    {
                        Identification = new Identification()
                        {
                            VendorID = _VendorID,
                            DeviceID = _DeviceID
                        },
                        DeviceInfo = new DeviceInfo()
                        {
                            VendorName = _VendorName,
                            VendorText = _VendorText,
                            ProductName = _ProductName,
                            ProductID = _ProductID,
                            ProductText = _ProductText,
                            ProductURI = _ProductURI
                        }
                    };
                    JsonSerializer serializer = new JsonSerializer() { NullValueHandling = NullValueHandling.Ignore, Formatting = Formatting.Indented };
                    // The using blocks close the writer and the stream, which flushes the file.
                    using (StreamWriter sw = new StreamWriter(dlg.FileName))
                    using (JsonWriter writer = new JsonTextWriter(sw))
                    {
                        serializer.Serialize(writer, ioData);
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.Handle(exception);
            }
        } 
        #endregion IO-Link
    }
}
