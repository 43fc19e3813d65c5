/*
 * Wraps one user path for display in a list. It exposes the path's name, an icon file name chosen
 * by route type and status, and a background colour derived from the begin time, end time and sent
 * flag. The path is fixed at construction and every property is read-only and computed on each
 * read.
 */
namespace Percorsi
{
    using Models.Common;
    using Xamarin.Forms;

    /// <summary>
    /// User paths view model.
    /// </summary>
    public class UserPathViewModel : BaseViewModel
    {
        /// <summary>
        /// The u path.
        /// </summary>
        private UserPath _uPath;
        
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="T:Percorsi.UserPathViewModel"/> class.
        /// </summary>
        /// <param name="upath">Upath.</param>
        public UserPathViewModel(UserPath upath)
        {
            // No null check is made here. ListName and Icon need a non-null path with a non-null
            // Path, while BackgroundColor handles either being null.
            _uPath = upath;
        }

        /// <summary>
        /// Gets the user path.
        /// </summary>
        /// <value>The user path.</value>
        public UserPath UserPath
        {
            get
            {
                return _uPath;
            }
        }

        /// <summary>
        /// Gets the name of the list.
        /// </summary>
        /// <value>The name of the list.</value>
        public string ListName
        {
            get
            {
                // A null Name becomes an empty string, so the bound label never receives null.
                return _uPath.Path.Name ?? "";
            }
        }


        /// <summary>
        /// Gets the icon.
        /// </summary>
        /// <value>The icon.</value>
        public string Icon
        {
            get
            {
                // The outer switch picks the file prefix by route type and the inner one picks the
                // suffix by status. For example, MTB with IsInProgress gives
                // "stato_percorso_mtb_incorso.svg". Corsa maps to the "bici" files.
                switch (_uPath.Path.PathType)
                {
                    case PathTypeEnum.Corsa:

                        switch (_uPath.Status)
                        {
                            case UserPathStateMachineEnum.IsNew:
                                return "stato_percorso_bici_nuovo.svg";
                            case UserPathStateMachineEnum.IsInProgress:
                                return "stato_percorso_bici_incorso.svg";
                            case UserPathStateMachineEnum.IsCompleted:
                                return "stato_percorso_bici_fatto.svg";
                            // The partially completed state uses the "inviabile" file.
                            case UserPathStateMachineEnum.IsPartiallyCompleted:
                                return "stato_percorso_bici_inviabile.svg";
                            case UserPathStateMachineEnum.IsSent:
                                return "stato_percorso_bici_archiviato.svg";
                            default:
                                // A status outside the five listed values yields an empty name.
                                return "";
                        }

                    case PathTypeEnum.MTB:

                        switch (_uPath.Status)
                        {
                            case UserPathStateMachineEnum.IsNew:
                                return "stato_percorso_mtb_nuovo.svg";
                            case UserPathStateMachineEnum.IsInProgress:
                                return "stato_percorso_mtb_incorso.svg";
                            case UserPathStateMachineEnum.IsCompleted:
                                return "stato_percorso_mtb_fatto.svg";
                            case UserPathStateMachineEnum.IsPartiallyCompleted:
                                return "stato_percorso_mtb_inviabile.svg";
                            case UserPathStateMachineEnum.IsSent:
                                return "stato_percorso_mtb_archiviato.svg";
                            default:
                                return "";
                        }

                    // Only Corsa and MTB have icons; any other route type gets an empty name.
                    default:
                        return "";
                }
            }
        }

        /// <summary>
        /// The colour is derived from the times and the sent flag rather than from Status.
        /// DateTime.MinValue means unset, and the checks run in order: no begin time, then no end
        /// time, then sent, then ended but unsent. For example, a BeginTime that is set with
        /// EndTime at MinValue returns FromRgb(249, 80, 27).
        /// </summary>
        public Color BackgroundColor
        {
            get
            {
                // A missing path or route gets Transparent instead of throwing.
                if (_uPath == null || _uPath.Path == null)
                    return Color.Transparent;

                if (_uPath.BeginTime == System.DateTime.MinValue)
                {
                    return Color.FromRgb(86, 136, 21);
                }
                else if (_uPath.EndTime == System.DateTime.MinValue)
                {
                    return Color.FromRgb(249, 80, 27);
                }
                else if (_uPath.IsSent)
                {
                    return Color.FromRgb(21, 100, 250);
                }
                else
                {
                    // The path has ended and IsSent is false.
                    return Color.FromRgb(35, 255, 6);
                }
            }
        }
    }
}
