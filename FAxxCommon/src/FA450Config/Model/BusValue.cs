using MvvmFoundation.Wpf;

namespace FA450Config.Model
{
    /// <summary>
    /// One value of the M-Bus or Profibus value list: the value and its unit by name (see ValIdx and
    /// SSUnits) and its place in the list.
    /// </summary>
    public class BusValue : ObservableObject
    {
        private string _SelectedValue;
        private string _SelectedUnit;
        private int _SequenceNumber;

        public BusValue()
        {
        }

        /// <summary>
        /// Takes the device's value and unit index.
        /// </summary>
        public BusValue(int valueIdx, int unitIdx)
        {
            _SelectedValue = ValIdx.getValName(valueIdx);
            _SelectedUnit = SSUnits.getUnitName((uint)unitIdx);
        }

        public string SelectedValue
        {
            get { return _SelectedValue; }
            set
            {
                _SelectedValue = value;
                RaisePropertyChanged("SelectedValue");
            }
        }

        public string SelectedUnit
        {
            get { return _SelectedUnit; }
            set
            {
                _SelectedUnit = value;
                RaisePropertyChanged("SelectedUnit");
            }
        }

        public int SequenceNumber
        {
            get { return _SequenceNumber; }
            set
            {
                _SequenceNumber = value;
                RaisePropertyChanged("SequenceNumber");
            }
        }
    }
}
