/*
 * Carries a target view and optional parameter for navigation messages.
 */
namespace Percorsi
{
    public class NavigationItem
    {
        public Views View { get; set; }
        public object Parameter { get; set; }
    }
}
