/*
 * Wraps the current token string in a one-property object.
 */
namespace Percorsi.Models
{
    public class TokenRefresh
    {
        public string CurrentToken { get; set; }
    }
}
