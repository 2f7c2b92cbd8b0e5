/*
 * Holds the M-Bus fields the view edits. Each setter stores the value and then raises
 * PropertyChanged under the property's name so bound controls refresh. The event is raised even
 * when the new value equals the old one, and nothing is validated, so any byte or string,
 * including null, is accepted.
 */
using MvvmFoundation.Wpf;

namespace FA450Config.Model
{
    /// <summary>
    /// The M-Bus settings as the view edits them; copied to and from FA450_ModBusLib.MBusDat.
    /// </summary>
    public class MBusData : ObservableObject
    {
        private byte _PrimAddr;
        private string _ID;
        private byte _Br_index;
        private byte _Medium;
        private string _Mfc;

        public byte PrimAddr
        {
            get { return _PrimAddr; }
            set
            {
                _PrimAddr = value;
                // This string must match the property name exactly; a rename that misses it leaves
                // bindings showing the old value.
                RaisePropertyChanged("PrimAddr");
            }
        }

        public string ID
        {
            get { return _ID; }
            set
            {
                _ID = value;
                RaisePropertyChanged("ID");
            }
        }

        public byte Br_index
        {
            get { return _Br_index; }
            set
            {
                _Br_index = value;
                RaisePropertyChanged("Br_index");
            }
        }

        public byte Medium
        {
            get { return _Medium; }
            set
            {
                _Medium = value;
                RaisePropertyChanged("Medium");
            }
        }

        public string Mfc
        {
            get { return _Mfc; }
            set
            {
                _Mfc = value;
                RaisePropertyChanged("Mfc");
            }
        }
    }
}
