using System;
using System.Windows.Input;
using System.Windows.Threading;
using FA450_ModBusLib;
using FA450Config.Model;
using FAxxCommon.Data;
using MvvmFoundation.Wpf;

namespace FA450Config.ViewModel
{
    /// <summary>
    /// Calibration window: polls the sensor's temperature and filtered counts once a second and
    /// takes them, with the reference frost point the user types, into the calibration point
    /// selected in the main window. Closing sends "RetCalib" (the main view model recalculates and
    /// polls again) and then "CalibrationClose".
    /// </summary>
    public class CalibrationVM : ObservableObject
    {
        private readonly CalibrationData _calDat;
        private readonly DispatcherTimer _pollTimer;
        private float _Temp;
        private uint _CntR;
        private uint _CntS;
        private uint _CntM;
        private bool _isPolled;
        private string _RefFrostPoint = "";
        private string _Status = "";
        private RelayCommand _TakeCommand;
        private RelayCommand _CloseCommand;

        /// <param name="calDat">The CalibrationData of the main view model.</param>
        public CalibrationVM(object calDat)
        {
            _calDat = (CalibrationData)calDat;
            // The reads run on the UI thread, so none overlaps the close that hands the sensor back.
            _pollTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            _pollTimer.Tick += Poll;
            _pollTimer.Start();
        }

        public float Temp
        {
            get { return _Temp; }
            private set
            {
                _Temp = value;
                RaisePropertyChanged("Temp");
            }
        }

        public uint CntR
        {
            get { return _CntR; }
            private set
            {
                _CntR = value;
                RaisePropertyChanged("CntR");
            }
        }

        public uint CntS
        {
            get { return _CntS; }
            private set
            {
                _CntS = value;
                RaisePropertyChanged("CntS");
            }
        }

        public uint CntM
        {
            get { return _CntM; }
            private set
            {
                _CntM = value;
                RaisePropertyChanged("CntM");
            }
        }

        /// <summary>
        /// Frost point of the reference in °C, as typed (current culture).
        /// </summary>
        public string RefFrostPoint
        {
            get { return _RefFrostPoint; }
            set
            {
                _RefFrostPoint = value;
                RaisePropertyChanged("RefFrostPoint");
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

        public RelayCommand TakeCommand
        {
            get
            {
                return _TakeCommand ?? (_TakeCommand = new RelayCommand(Take, CanTake));
            }
        }

        public RelayCommand CloseCommand
        {
            get
            {
                return _CloseCommand ?? (_CloseCommand = new RelayCommand(Close));
            }
        }

        /// <summary>
        /// Stops polling and hands the sensor back with "RetCalib"; only the first call does so.
        /// The view calls it when the window is closed.
        /// </summary>
        public void ViewClosed()
        {
            if (_pollTimer.IsEnabled)
            {
                _pollTimer.Stop();
                App.Messenger.NotifyColleagues("RetCalib");
            }
        }

        private void Poll(object sender, EventArgs e)
        {
            try
            {
                Temp = _calDat.Sensor.getTemp();
                RawActualData raw = _calDat.Sensor.getRawActualData();
                CntR = raw.CntRFilter;
                CntS = raw.CntSFilter;
                CntM = raw.CntMFilter;
                if (!_isPolled)
                {
                    Status = "";
                    _isPolled = true;
                    CommandManager.InvalidateRequerySuggested();
                }
            }
            catch (Exception exception)
            {
                _isPolled = false;
                Status = exception.Message;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        private bool CanTake()
        {
            return _isPolled && _calDat.SelectedPoint != null;
        }

        /// <summary>
        /// Takes the last values read and the reference frost point into the selected point (no
        /// selected point: the command is disabled).
        /// </summary>
        private void Take()
        {
            try
            {
                SensorCalibrationPoint point = _calDat.SelectedPoint;
                point.FrostP = Convert.ToSingle(RefFrostPoint);
                point.Temp = Temp;
                point.CntR = CntR;
                point.CntS = CntS;
                point.CntM = CntM;
                Status = "Values taken at " + DateTime.Now.ToLongTimeString() + ".";
            }
            catch (Exception exception)
            {
                Status = exception.Message;
            }
        }

        private void Close()
        {
            ViewClosed();
            App.Messenger.NotifyColleagues("CalibrationClose");
        }
    }
}
