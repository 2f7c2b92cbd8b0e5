/*
 * Holds the three display units the view selected, each setter storing the name and raising
 * PropertyChanged under the property's name. The values are unit names, not numbers;
 * SSUnits.getUnitIndex maps a name to its number and gives 0 for any name not in its table,
 * including null.
 */
using MvvmFoundation.Wpf;

namespace FA450Config.Model
{
    /// <summary>
    /// The display units chosen for temperature, pressure and absolute humidity, by name (see
    /// SSUnits).
    /// </summary>
    public class SUnits : ObservableObject
    {
        private string _SelectedUnitTemp;
        private string _SelectedUnitPres;
        private string _SelectedUnitAbsHum;

        public string SelectedUnitTemp
        {
            get { return _SelectedUnitTemp; }
            set
            {
                _SelectedUnitTemp = value;
                // This string must match the property name, or bound controls will not refresh.
                RaisePropertyChanged("SelectedUnitTemp");
            }
        }

        public string SelectedUnitPres
        {
            get { return _SelectedUnitPres; }
            set
            {
                _SelectedUnitPres = value;
                RaisePropertyChanged("SelectedUnitPres");
            }
        }

        public string SelectedUnitAbsHum
        {
            get { return _SelectedUnitAbsHum; }
            set
            {
                _SelectedUnitAbsHum = value;
                RaisePropertyChanged("SelectedUnitAbsHum");
            }
        }
    }
}
