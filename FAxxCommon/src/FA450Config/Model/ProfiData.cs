using MvvmFoundation.Wpf;

namespace FA450Config.Model
{
    /// <summary>
    /// The Profibus settings as the view edits them; copied to and from FA450_ModBusLib.ProfiDat.
    /// </summary>
    public class ProfiData : ObservableObject
    {
        private byte _StatAddr;

        public byte StatAddr
        {
            get { return _StatAddr; }
            set
            {
                _StatAddr = value;
                RaisePropertyChanged("StatAddr");
            }
        }
    }
}
