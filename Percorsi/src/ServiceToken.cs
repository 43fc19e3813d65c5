/*
 * Holds a token string, an integer expiry value and a last-updated timestamp, with no logic.
 */
using System;

namespace Percorsi
{
    public class ServiceToken
    {
        public string Token { get; set; }
        public int Expires { get; set; }
        public DateTime LastUpdated { get; set; }
    }
}
