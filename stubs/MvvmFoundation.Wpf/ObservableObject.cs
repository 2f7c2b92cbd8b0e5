// Stand-in for MVVM Foundation's ObservableObject (the library is not served here); written from
// its callers in this program.
using System.ComponentModel;

namespace MvvmFoundation.Wpf
{
    /// <summary>
    /// Base class of the bindable objects: raises PropertyChanged for a named property.
    /// </summary>
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Tells the bound views that the property of this name has a new value.
        /// </summary>
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
