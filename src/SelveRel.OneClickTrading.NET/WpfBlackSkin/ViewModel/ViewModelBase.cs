using System.ComponentModel;

namespace SelveRel.OneClickTrading.NET.WpfBlackSkin.ViewModel
{
    /// <summary>
    /// Base of the view models: tells bound views which property changed.
    /// </summary>
    abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
