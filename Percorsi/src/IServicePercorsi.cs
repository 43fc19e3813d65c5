/*
 * Declares the remote service: login and token refresh return a ServiceToken. It also fetches the
 * user profile and the list of paths and sends a completed user path. Paths holds the routes kept
 * in memory.
 */
using Percorsi.Models;
using Rg.Plugins.Popup.Extensions;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Percorsi
{
    public interface IServicePercorsi
    {
        // Lista dei percorsi in memoria
        List<UserPath> Paths { get; set; }

        Task<ServiceToken> UserLogin(string UserName, string Password);

        Task<ServiceToken> TokenRefresh();

        // Dati utente per inizializzazione applicazione
        Task<UserProfile> UserGetProfile();

        // Percorsi
        Task<IEnumerable<Percorsi.Models.Path>> PercorsiGet();

        Task<CommonCommunicationResult> PercorsiSend(UserPath Percorsi);
    }
}
