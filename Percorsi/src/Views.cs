/*
 * Lists the app's screens; the values count up from zero in the order shown.
 */
namespace Percorsi
{
    public enum Views
    {
        Send,
        Receive,
        Paths,
        PathDetails,
        UserProfile,
        FotoView
    }
}
