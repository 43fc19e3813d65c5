/*
 * Pairs a username with a password as plain strings.
 */
namespace Percorsi.Models
{
    public class UserLogin
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
