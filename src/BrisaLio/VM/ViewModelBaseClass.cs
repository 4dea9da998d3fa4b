/*
 * Base class for view models. OnPropertyChanged raises PropertyChanged with the given name, and
 * does nothing when no handler is attached.
 */
using System.ComponentModel;

namespace BrisaLio.VM
{
    public class ViewModelBaseClass : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
