/*
 * Bindable view of one sensor's live readings and configuration. The write-only properties
 * ActualData, RawActualData and PressureData unpack library structures into individual notifying
 * properties. The chosen temperature unit decides which ActualData fields feed Temp, FrostP and
 * AtmDP, and which unit labels are shown. Values already copied are not converted when the unit
 * changes, so TempUnitIdx must be set before ActualData is assigned for the readings to match the
 * labels. SecondStageFilter holds the text of one second-stage filter entry.
 */
#region Using


using MvvmFoundation.Wpf;
using FA450_ModBusLib;
using System.Collections.ObjectModel;

#endregion

namespace FAxxCommon.Data
{
    public class SensorData : ObservableObject
    {
        #region Members

        private ActualData _ActualData;
        private eTempSet _TempUnitIdx;
        private string _UnitDp;
        private string _UnitTemp;
        /// <summary>
        /// Text settings start as empty strings rather than null.
        /// </summary>
        private string _inputFilterGrade = "";
        private string _Filter2StageGrade = "";
        private bool _boundaryEnable;
        private bool _autoCalEnable;
        private bool _autoCalReloadEnable;
        private float _upperBoundary;
        private float _lowerBoundary;
        private float _autoCalOffset;
        private float _autoCalResetVal;
        private uint _AutoCalDelay;
        private float _boundaryRandomOffset;
        private float _boundaryRandomDeviation;
        private float _autoCalBndLow;
        private float _autoCalOffsetAct;
        private string _onePVal = "";
        private string _onePCnt = "";
        private string _onePOffset = "";
        private float _AutoCalOffsetTempAct;
        /// <summary>
        /// Created in the constructor. The property setters for these two raise no notification.
        /// </summary>
        private OffsetVal _stdOffset;
        private OffsetVal _onePointCalib;
        private uint _CntS;
        private uint _CntR;
        private uint _CntM;
        private uint _CntSFiltered;
        private uint _CntRFiltered;
        private uint _CntMFiltered;
        private double _Ratio;
        private float _RelHumRaw;
        private float _PartPresRaw;
        private float _TempRaw;
        private float _Temp;
        private float _RelHum;
        private float _FrostP;
        private float _AbsHum;
        private float _AbsHumMg;
        private float _HumGrade;
        private float _VapRatio;
        private float _SatPres;
        private float _PartPres;
        private float _AtmDP;
        private float _Pressure;
        private uint _DeviceState;
        private float _systemAbsolute;
        private float _ambientAbsolute;
        private float _ambientTemperature;

        /// <summary>
        /// Creates exactly two second-stage filter entries and both offset objects. SetUnits runs
        /// with the default Celsius unit, so the labels read °C and °Ctd before any unit is chosen.
        /// </summary>
        public SensorData()
        {
            Filter2StageArr = new ObservableCollection<SecondStageFilter>();
            Filter2StageArr.Add(new SecondStageFilter());
            Filter2StageArr.Add(new SecondStageFilter());
            _stdOffset = new OffsetVal();
            _onePointCalib = new OffsetVal();
            SetUnits();
        }

        /// <summary>
        /// The last assigned ActualData is kept, and its values are spread into the separate
        /// properties, each raising its own notification.
        /// </summary>
        public ActualData ActualData
        {
            get { return _ActualData; }
            set
            {
                _ActualData = value;
                // For Celsius the plain Temp, DewPoint and AtmDP fields are used. Any other unit
                // uses the Fahrenheit variants. DewPoint is stored into FrostP.
                if (_TempUnitIdx == eTempSet.Celsius)
                {
                    Temp = _ActualData.Temp;
                    FrostP = _ActualData.DewPoint;
                    AtmDP = _ActualData.AtmDP;
                }
                else
                {
                    Temp = _ActualData.TempFahren;
                    FrostP = _ActualData.DewPointFahren;
                    AtmDP = _ActualData.AtmDpFahren;
                }

                // These values are copied unchanged, whatever the temperature unit.
                RelHum = _ActualData.RelHum;
                AbsHum = _ActualData.AbsHum;
                AbsHumMg = _ActualData.AbsHumMg;
                HumGrade = _ActualData.HumGrade;
                VapRatio = _ActualData.VapRatio;
                SatPres = _ActualData.SatPres;
                PartPres = _ActualData.PartPres;
                Pressure = _ActualData.Pressure;
            }
        }

        /// <summary>
        /// Write-only: the structure itself is not stored. Only its counts, filtered counts,
        /// capacity ratio (into Ratio), raw humidity, raw partial pressure, actual auto-calibration
        /// offset and raw temperature (into TempRaw) are copied.
        /// </summary>
        public RawActualData RawActualData
        {
            set
            {
                CntR = value.CntR;
                CntS = value.CntS;
                CntM = value.CntM;
                CntRFiltered = value.CntRFilter;
                CntSFiltered = value.CntSFilter;
                CntMFiltered = value.CntMFilter;
                Ratio = value.CapRatio;
                RelHumRaw = value.RelHumRaw;
                PartPresRaw = value.PartPresRaw;
                AutoCalOffsetAct = value.AutoCalOffsetAct;
                TempRaw = value.RawTemp;
            }
        }

        /// <summary>
        /// Write-only: only the three absolute pressure and ambient temperature values are copied.
        /// These are separate from Pressure, which comes from ActualData.
        /// </summary>
        public Pressure PressureData
        {
            set
            {
                SystemAbsolute = value.SystemAbsolute;
                AmbientAbsolute = value.AmbientAbsolute;
                AmbientTemperature = value.AmbientTemperature;
            }
        }

        /// <summary>
        /// Celsius is the first member and so the default value of _TempUnitIdx.
        /// </summary>
        public enum eTempSet
        {
            Celsius,
            Fahrenheit
        }

        public eTempSet TempUnitIdx
        {
            get { return _TempUnitIdx; }
            set
            {
                // Changing the unit refreshes UnitTemp and UnitDp before TempUnitIdx itself
                // notifies. Temp, FrostP and AtmDP keep their old numbers until the next
                // ActualData assignment selects the matching fields.
                _TempUnitIdx = value;
                SetUnits();
                RaisePropertyChanged("TempUnitIdx");
            }
        }

        #endregion

        public string UnitDp
        {
            get { return _UnitDp; }
            set
            {
                _UnitDp = value;
                RaisePropertyChanged("UnitDp");
            }
        }

        public string UnitTemp
        {
            get { return _UnitTemp; }
            set
            {
                _UnitTemp = value;
                RaisePropertyChanged("UnitTemp");
            }
        }

        private void SetUnits()
        {
            // Values outside the two enum members, for example cast from an int, match no case and
            // leave both labels unchanged.
            switch (_TempUnitIdx)
            {
                case eTempSet.Celsius:
                    UnitTemp = "°C";
                    UnitDp = "°Ctd";
                    break;
                case eTempSet.Fahrenheit:
                    UnitTemp = "°F";
                    UnitDp = "°Ftd";
                    break;
            }
        }

        public string InputFilterGrade
        {
            get { return _inputFilterGrade; }
            set
            {
                _inputFilterGrade = value;
                RaisePropertyChanged("InputFilterGrade");
            }
        }

        public string Filter2StageGrade
        {
            get { return _Filter2StageGrade; }
            set
            {
                _Filter2StageGrade = value;
                RaisePropertyChanged("Filter2StageGrade");
            }
        }

        /// <summary>
        /// Replacing the collection raises no notification. Adding or removing items notifies
        /// through ObservableCollection.
        /// </summary>
        public ObservableCollection<SecondStageFilter> Filter2StageArr { get; set; }

        public bool BoundaryEnable
        {
            get { return _boundaryEnable; }
            set
            {
                _boundaryEnable = value;
                RaisePropertyChanged("BoundaryEnable");
            }
        }

        public bool AutoCalEnable
        {
            get { return _autoCalEnable; }
            set
            {
                _autoCalEnable = value;
                RaisePropertyChanged("AutoCalEnable");
            }
        }

        public bool AutoCalReloadEnable
        {
            get { return _autoCalReloadEnable; }
            set
            {
                _autoCalReloadEnable = value;
                RaisePropertyChanged("AutoCalReloadEnable");
            }
        }

        public float UpperBoundary
        {
            get { return _upperBoundary; }
            set
            {
                _upperBoundary = value;
                RaisePropertyChanged("UpperBoundary");
            }
        }

        public float LowerBoundary
        {
            get { return _lowerBoundary; }
            set
            {
                _lowerBoundary = value;
                RaisePropertyChanged("LowerBoundary");
            }
        }

        public float AutoCalOffset
        {
            get { return _autoCalOffset; }
            set
            {
                _autoCalOffset = value;
                RaisePropertyChanged("AutoCalOffset");
            }
        }

        public float AutoCalResetVal
        {
            get { return _autoCalResetVal; }
            set
            {
                _autoCalResetVal = value;
                RaisePropertyChanged("AutoCalResetVal");
            }
        }

        /// <summary>
        /// Stored as an unsigned integer, so it cannot be negative.
        /// </summary>
        public uint AutoCalDelay
        {
            get => _AutoCalDelay;
            set
            {
                _AutoCalDelay = value;
                RaisePropertyChanged("AutoCalDelay");
            }
        }
        public float BoundaryRandomOffset
        {
            get { return _boundaryRandomOffset; }
            set
            {
                _boundaryRandomOffset = value;
                RaisePropertyChanged("BoundaryRandomOffset");
            }
        }

        public float BoundaryRandomDeviation
        {
            get { return _boundaryRandomDeviation; }
            set
            {
                _boundaryRandomDeviation = value;
                RaisePropertyChanged("BoundaryRandomDeviation");
            }
        }

        public float AutoCalBndLow
        {
            get { return _autoCalBndLow; }
            set
            {
                _autoCalBndLow = value;
                RaisePropertyChanged("AutoCalBndLow");
            }
        }

        /// <summary>
        /// Filled from RawActualData as well as being settable directly.
        /// </summary>
        public float AutoCalOffsetAct
        {
            get => _autoCalOffsetAct;
            set
            {
                _autoCalOffsetAct = value;
                RaisePropertyChanged("AutoCalOffsetAct");
            }
        }

        /// <summary>
        /// None of the three unpacking setters fill this value, so it changes only when assigned
        /// directly.
        /// </summary>
        public float AutoCalOffsetTempAct
        {
            get => _AutoCalOffsetTempAct;
            set
            {
                _AutoCalOffsetTempAct = value;
                RaisePropertyChanged("AutoCalOffsetTempAct");
            }
        }




        /// <summary>
        /// Unlike most properties here, the setter raises no notification, so bound views do not
        /// see a replaced object.
        /// </summary>
        public OffsetVal StdOffset
        {
            get => _stdOffset;
            set { _stdOffset = value; }
        }




        /// <summary>
        /// The one-point values are held as text, not numbers.
        /// </summary>
        public string OnePVal
        {
            get => _onePVal;
            set
            {
                _onePVal = value;
                RaisePropertyChanged("OnePVal");
            }
        }

        public string OnePCnt
        {
            get => _onePCnt;
            set
            {
                _onePCnt = value;
                RaisePropertyChanged("OnePCnt");
            }
        }

        public string OnePOffset
        {
            get => _onePOffset;
            set
            {
                _onePOffset = value;
                RaisePropertyChanged("OnePOffset");
            }
        }
        /// <summary>
        /// Also raises no notification when replaced. The constructor ensures a non-null starting
        /// object.
        /// </summary>
        public OffsetVal OnePointCalib
        {
            get => _onePointCalib;
            set { _onePointCalib = value; }
        }

        // Raw Measured Data
        public uint CntS
        {
            get { return _CntS; }
            set
            {
                _CntS = value;
                RaisePropertyChanged("CntS");
            }
        }

        public uint CntR
        {
            get { return _CntR; }
            set
            {
                _CntR = value;
                RaisePropertyChanged("CntR");
            }
        }

        public uint CntM
        {
            get { return _CntM; }
            set
            {
                _CntM = value;
                RaisePropertyChanged("CntM");
            }
        }

        /// <summary>
        /// The filtered counts come from the CntRFilter, CntSFilter and CntMFilter members of
        /// RawActualData.
        /// </summary>
        public uint CntSFiltered
        {
            get { return _CntSFiltered; }
            set
            {
                _CntSFiltered = value;
                RaisePropertyChanged("CntSFiltered");
            }
        }

        public uint CntRFiltered
        {
            get { return _CntRFiltered; }
            set
            {
                _CntRFiltered = value;
                RaisePropertyChanged("CntRFiltered");
            }
        }

        public uint CntMFiltered
        {
            get { return _CntMFiltered; }
            set
            {
                _CntMFiltered = value;
                RaisePropertyChanged("CntMFiltered");
            }
        }

        /// <summary>
        /// Double, unlike the float raw values, matching the CapRatio source.
        /// </summary>
        public double Ratio
        {
            get { return _Ratio; }
            set
            {
                _Ratio = value;
                RaisePropertyChanged("Ratio");
            }
        }

        public float RelHumRaw
        {
            get { return _RelHumRaw; }
            set
            {
                _RelHumRaw = value;
                RaisePropertyChanged("RelHumRaw");
            }
        }

        public float PartPresRaw
        {
            get { return _PartPresRaw; }
            set
            {
                _PartPresRaw = value;
                RaisePropertyChanged("PartPresRaw");
            }
        }

        public float TempRaw
        {
            get => _TempRaw;
            set
            {
                _TempRaw = value;
                RaisePropertyChanged("TempRaw");
            }
        }

        // Calculated Measured Data Data
        public float Temp
        {
            get { return _Temp; }
            set
            {
                _Temp = value;
                RaisePropertyChanged("Temp");
            }
        }

        public float RelHum
        {
            get { return _RelHum; }
            set
            {
                _RelHum = value;
                RaisePropertyChanged("RelHum");
            }
        }

        public float FrostP
        {
            // Holds DewPoint or DewPointFahren, depending on the unit in effect when ActualData
            // was last assigned.
            get { return _FrostP; }
            set
            {
                _FrostP = value;
                RaisePropertyChanged("FrostP");
            }
        }

        public float AbsHum
        {
            get { return _AbsHum; }
            set
            {
                _AbsHum = value;
                RaisePropertyChanged("AbsHum");
            }
        }

        public float AbsHumMg
        {
            get { return _AbsHumMg; }
            set
            {
                _AbsHumMg = value;
                RaisePropertyChanged("AbsHumMg");
            }
        }

        public float HumGrade
        {
            get { return _HumGrade; }
            set
            {
                _HumGrade = value;
                RaisePropertyChanged("HumGrade");
            }
        }

        public float VapRatio
        {
            get { return _VapRatio; }
            set
            {
                _VapRatio = value;
                RaisePropertyChanged("VapRatio");
            }
        }

        public float SatPres
        {
            get { return _SatPres; }
            set
            {
                _SatPres = value;
                RaisePropertyChanged("SatPres");
            }
        }

        public float PartPres
        {
            get { return _PartPres; }
            set
            {
                _PartPres = value;
                RaisePropertyChanged("PartPres");
            }
        }

        public float AtmDP
        {
            // Like Temp and FrostP, the unit depends on TempUnitIdx at the time of the last
            // ActualData assignment.
            get { return _AtmDP; }
            set
            {
                _AtmDP = value;
                RaisePropertyChanged("AtmDP");
            }
        }

        public float Pressure
        {
            get { return _Pressure; }
            set
            {
                _Pressure = value;
                RaisePropertyChanged("Pressure");
            }
        }

        public uint DeviceState
        {
            // None of the unpacking setters fill this value, so it changes only when assigned
            // directly.
            get { return _DeviceState; }
            set
            {
                _DeviceState = value;
                RaisePropertyChanged("DeviceState");
            }
        }

        public float SystemAbsolute
        {
            // SystemAbsolute, AmbientAbsolute and AmbientTemperature are filled from PressureData.
            get => _systemAbsolute;
            set
            {
                _systemAbsolute = value;
                RaisePropertyChanged("SystemAbsolute");
            }
        }

        public float AmbientAbsolute
        {
            get => _ambientAbsolute;
            set
            {
                _ambientAbsolute = value;
                RaisePropertyChanged("AmbientAbsolute");
            }
        }

        public float AmbientTemperature
        {
            get => _ambientTemperature;
            set
            {
                _ambientTemperature = value;
                RaisePropertyChanged("AmbientTemperature");
            }
        }

    }

    #region Misc
    /// <summary>
    /// Text of one second-stage filter entry: grade, boundary and hysteresis, each starting as an
    /// empty string.
    /// </summary>
    public class SecondStageFilter : ObservableObject
    {
        private string _FilterGrade = "";
        private string _Boundary = "";
        private string _Hysteresis = "";

        public string FilterGrade
        {
            get { return _FilterGrade; }
            set
            {
                _FilterGrade = value;
                RaisePropertyChanged("FilterGrade");
            }
        }

        public string Boundary
        {
            get { return _Boundary; }
            set
            {
                _Boundary = value;
                RaisePropertyChanged("Boundary");
            }
        }

        public string Hysteresis
        {
            get { return _Hysteresis; }
            set
            {
                _Hysteresis = value;
                RaisePropertyChanged("Hysteresis");
            }
        }
    }

    #endregion
}
