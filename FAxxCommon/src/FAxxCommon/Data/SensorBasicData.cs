/*
 * Holds a sensor's identity and calibration metadata (serial, codes, versions, dates, part and
 * ATEX numbers) as notifying properties. CodeSignature and Option are plain fields outside that
 * scheme. ToString renders a tab-indented multi-line summary.
 */
using System;
#region Using

using FA450_ModBusLib;
using MvvmFoundation.Wpf;

#endregion
namespace FAxxCommon.Data
{
    public class SensorBasicData : ObservableObject
    {
        #region Members

        private string _Serial;
        private string _ProdCode;
        private string _hwVersion;
        private string _swVersion;
        /// <summary>
        /// The date fields stay DateTime.MinValue until assigned, and ToString prints that value
        /// for any date never set.
        /// </summary>
        private DateTime _ProdDate;
        private DateTime _CalDate;
        /// <summary>
        /// Kept separate from CalDate and NextCalDate.
        /// </summary>
        private DateTime _OnePCalDate;
        private DateTime _NextCalDate;
        private string _PartNum;
        private uint _AtexNum;
        private string _RT;
        private string _Type;

        #endregion

        #region Properties

        public string Serial
        {
            get { return _Serial; }
            set
            {
                _Serial = value;
                RaisePropertyChanged("Serial");
            }
        }

        public string ProdCode
        {
            get { return _ProdCode; }
            set
            {
                _ProdCode = value;
                RaisePropertyChanged("ProdCode");
            }
        }

        public string HwVersion
        {
            get { return _hwVersion; }
            set
            {
                _hwVersion = value;
                RaisePropertyChanged("HwVersion");
            }
        }

        public string SwVersion
        {
            get { return _swVersion; }
            set
            {
                _swVersion = value;
                RaisePropertyChanged("SwVersion");
            }
        }

        public DateTime ProdDate
        {
            get { return _ProdDate; }
            set
            {
                _ProdDate = value;
                RaisePropertyChanged("ProdDate");
            }
        }

        public DateTime CalDate
        {
            get { return _CalDate; }
            set
            {
                _CalDate = value;
                RaisePropertyChanged("CalDate");
            }
        }

        public DateTime OnePCalDate
        {
            get => _OnePCalDate;
            set
            {
                _OnePCalDate = value;
                RaisePropertyChanged("OnePCalDate");
            }
        }

        public DateTime NextCalDate
        {
            get { return _NextCalDate; }
            set
            {
                _NextCalDate = value;
                RaisePropertyChanged("NextCalDate");
            }
        }

        public string PartNum
        {
            get { return _PartNum; }
            set
            {
                _PartNum = value;
                RaisePropertyChanged("PartNum");
            }
        }

        public uint AtexNum
        {
            get { return _AtexNum; }
            set
            {
                _AtexNum = value;
                RaisePropertyChanged("AtexNum");
            }
        }

        public string RT
        {
            get { return _RT; }
            set
            {
                _RT = value;
                RaisePropertyChanged("RT");
            }
        }

        public string Type
        {
            get { return _Type; }
            set
            {
                _Type = value;
                RaisePropertyChanged("Type");
            }
        }
        /// <summary>
        /// Public fields, not properties, so changing them raises no notification and bound views
        /// are not refreshed.
        /// </summary>
        public uint CodeSignature;
        public uint Option;
        #endregion

        #region Methods

        /// <summary>
        /// Every entry starts with a newline and a tab, so the text begins with a line break. Null
        /// strings print as empty. OnePCalDate, AtexNum, CodeSignature and Option are not included.
        /// Dates use DateTime's default culture-dependent format.
        /// </summary>
        public override string ToString()
        {
            return "\n\tSerial = " + Serial +
                   "\n\tProdCode = " + ProdCode +
                   "\n\tHwVersion = " + HwVersion +
                   "\n\tSwVersion = " + SwVersion +
                   "\n\tProdDate = " + ProdDate.ToString() +
                   "\n\tCalDate = " + CalDate.ToString() +
                   "\n\tNextCalDate = " + NextCalDate.ToString() +
                   "\n\tPartNum = " + PartNum +
                   "\n\tRT = " + RT +
                   "\n\tType = " + Type;
        }
        #endregion
    }
}
