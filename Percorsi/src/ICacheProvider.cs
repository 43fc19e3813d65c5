/*
 * Declares local storage for the app: it saves and loads the list of user paths, clears that
 * cache, and caches photos that it reads back as streams.
 */
using Percorsi.Models;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Percorsi
{
    public interface ICacheProvider
    {
        #region Paths

        Task<bool> PathsCache(List<UserPath> paths);

        Task<List<UserPath>> PathsLoad();

        bool ClearCache();

        #endregion Paths

        #region Images

        Task<bool> ImageCache(Photo foto);

        Stream ImageLoad(Photo foto);

        #endregion Images
    }
}
