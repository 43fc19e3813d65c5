using Xamarin.Forms;

namespace Percorsi
{
    /// <summary>
    /// Path details view model.
    /// </summary>
    public class PathDetailsViewModel : BaseViewModel
    {
        /// <summary>
        /// The user path.
        /// </summary>
        UserPath _userPath;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="T:Percorsi.PathDetailsViewModel"/> class.
        /// </summary>
        public PathDetailsViewModel()
        {
        }

        /// <summary>
        /// Gets or sets the user path.
        /// </summary>
        /// <value>The user path.</value>
        public UserPath UserPath
        {
            get
            {
                return _userPath;
            }
            set
            {
                // The title is rebuilt only when a different path is set, not on every assignment.
                if (SetProperty(ref _userPath, value, nameof(UserPath)))
                {
                    SetTitle();
                }
            }
        }

        /// <summary>
        /// Sets the title.
        /// </summary>
        public void SetTitle()
        {
            // With no path the title is cleared rather than left from an earlier path.
            if (_userPath == null || _userPath.Path == null)
            {
                this.Title = "";
                return;
            }

            // Same order of checks as the list colours: not started, under way, sent, then
            // finished but not sent.
            if (_userPath.BeginTime == System.DateTime.MinValue)
                this.Title = _userPath.Path.Name + " (da fare)";
            else if (_userPath.EndTime == System.DateTime.MinValue)
                this.Title = _userPath.Path.Name + " (avviato)";
            else if (_userPath.IsSent)
                this.Title = _userPath.Path.Name + " (fatto e inviato)";
            else this.Title = _userPath.Path.Name + " (fatto, da inviare)";
        }
    }
}
