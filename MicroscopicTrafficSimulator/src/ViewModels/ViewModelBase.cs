using System.ComponentModel;

namespace Microscopic_Traffic_Simulator.ViewModels
{
    /// <summary>
    /// Base of the view models: property change notification and the messenger that the view
    /// models share.
    /// </summary>
    abstract class ViewModelBase : INotifyPropertyChanged
    {
        protected Messages.Messenger messenger;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
