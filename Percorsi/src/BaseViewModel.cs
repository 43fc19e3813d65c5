using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Percorsi
{
    /// <summary>
    /// Base of every view model: title, busy flag, change notification and the app's services,
    /// looked up in the DependencyService on each use.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        public IServicePercorsi ServicePercorsi => DependencyService.Get<IServicePercorsi>();

        public ICacheProvider CacheProvider => DependencyService.Get<ICacheProvider>();

        public IDevice DeviceService => DependencyService.Get<IDevice>();

        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        private string _title = string.Empty;
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged; returns false when the value was already
        /// the same.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "")
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
