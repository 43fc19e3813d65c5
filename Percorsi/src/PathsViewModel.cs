/*
 * Exposes the user's paths as UserPathViewModel items and turns a selection into a navigation
 * request. Refresh rebuilds the list from ServicePercorsi.Paths and gives an empty list when that
 * is null or empty.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Percorsi
{
    public class PathsViewModel : BaseViewModel
    {
        private List<UserPathViewModel> _items;
        private UserPathViewModel _selectedPath;

        public PathsViewModel()
        {
            Title = "Elenco percorsi";
            Refresh();
        }

        public List<UserPathViewModel> Items
        {
            get { return _items; }
            set { SetProperty(ref _items, value); }
        }

        public UserPathViewModel SelectedPath
        {
            get { return _selectedPath; }
            // The setter never stores the value, so SelectedPath always reads back null. Raising
            // the change notification makes bindings re-read that null, and the chosen UserPath is
            // sent as the parameter for navigating to the path details view.
            set
            {
                if (value != null)
                {
                    var path = value;
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
                        OnPropertyChanged("SelectedPath");
                        MessagingCenter.Send(MessageBroadcaster.Instance, MessageKeys.Message_NavigateTo, new NavigationItem { View = Views.PathDetails, Parameter = path.UserPath });
                    });
                    
                }
            }
        }

        public void Refresh()
        {
            var items = new List<UserPathViewModel>();

            if (ServicePercorsi.Paths != null && ServicePercorsi.Paths.Count > 0)
            {
                foreach (var path in ServicePercorsi.Paths)
                {
                    items.Add(new UserPathViewModel(path));
                }
            }

            // Assigning a new list, rather than editing the old one, lets SetProperty raise the
            // change notification that bound views react to.
            Items = items;
        }
    }
}
