/*
 * Keeps local copies of remote photos and of the user's path list in two folders under the app's
 * personal directory. ImageCache downloads a photo's bytes over FTP and writes them into the image
 * folder, and ImageLoad later opens that file as a stream. Both check the combined file name with
 * IsInsideFolder, so a name with relative segments cannot reach outside the folder. PathsCache
 * writes the path list as JSON to one file in the data folder, and PathsLoad reads it back.
 * ClearCache deletes both folders, so later loads return null until the caches are written again.
 */
using Newtonsoft.Json;
using Percorsi.Helpers;
using Percorsi.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Percorsi
{
    public class FileCacheProvider : ICacheProvider
    {
        private HttpClient _images;
        private string _imageFolderName = "ImageCache";
        private string _dataFolderName = "MainData";

        public FileCacheProvider()
        {
            _images = new HttpClient();
        }

        /// <summary>
        /// Resolves both paths to absolute form and checks by ordinal prefix that the file lies
        /// under the folder. The separator is trimmed and then added back, so the root ends with
        /// exactly one separator: /x/ImageCache/ matches /x/ImageCache/a.jpg but not
        /// /x/ImageCacheOld/a.jpg, and a name like ../a.jpg resolves outside and fails.
        /// </summary>
        private static bool IsInsideFolder(string folder, string fileName)
        {
            string root = System.IO.Path.GetFullPath(folder).TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            string full = System.IO.Path.GetFullPath(fileName);
            return full.StartsWith(root, StringComparison.Ordinal);
        }

        public async Task<bool> ImageCache(Photo foto)
        {
            //Scarica la foto 
            //Cancella la foto precedente
            //Salva l'immagine in formato stream
            WebClient webClient = new WebClient();
            // The remote address is the FTP base URL followed directly by the photo's file name,
            // with no separator added here.
            string url = Constants.FtpUrl + foto.FileName;
            webClient.Credentials = new NetworkCredential("<ftp-user>", "<ftp-password>");
            try
            {
                // DownloadData blocks, so it runs on a thread-pool task. Any download or write
                // failure lands in the catch, and the method returns false.
                byte[] image = await Task.Run(() => webClient.DownloadData(url));
                string path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), _imageFolderName);
                if (!System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.CreateDirectory(path);
                }

                string fileName = System.IO.Path.Combine(path, foto.FileName);
                // The file is written only when its resolved path stays inside the image folder,
                // and an existing file with the same name is overwritten.
                if (IsInsideFolder(path, fileName))
                {
                    System.IO.File.WriteAllBytes(fileName, image);
                }
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                // Runs on both the success and the failure path, so the WebClient is released even
                // when false is returned.
                webClient.Dispose();
            }

            return true;
        }

        public Stream ImageLoad(Photo foto)
        {
            // A null photo or file name returns null without touching the disk, the same result as
            // a photo that is not cached.
            if (foto == null || foto.FileName == null)
            {
                return null;
            }
            try
            {
                //legge l'immagine dalla cache e la restituisce 
                //se non esiste ritorna null
                string path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), _imageFolderName);
                if (!System.IO.Directory.Exists(path))
                {
                    return null;
                }

                var fileName = System.IO.Path.Combine(path, foto.FileName);
                if (!IsInsideFolder(path, fileName) || !System.IO.File.Exists(fileName))
                {
                    return null;
                }

                // The caller owns the returned stream and has to dispose it.
                return System.IO.File.OpenRead(fileName);
            }
            catch (Exception ex)
            {
                // The error text is broadcast to the UI on the main thread, and the method still
                // returns null.
                Device.BeginInvokeOnMainThread(() => {
                    MessagingCenter.Send(MessageBroadcaster.Instance, MessageKeys.Message_Error, ex.Message);
                });
            }
            return null;
        }

        public bool ClearCache()
        {
            try
            {
                string path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), _imageFolderName);
                if (System.IO.Directory.Exists(path))
                {
                    //elimina file in ImageCache
                    System.IO.Directory.Delete(path, true);
                }
                //elimina file in Paths
                path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), _dataFolderName);
                if (System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.Delete(path, true);
                }
                // True means both folders are now absent. Any deletion error skips this line and
                // yields false.
                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }
                     
        public async Task<bool> PathsCache(List<UserPath> paths)
        {
            //serializa la lista dei percorsi in json e la salva su file
            try
            {
                if (paths == null)
                {
                    return false;
                }

                //salvo su file
                string path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), _dataFolderName);
                
                if (!System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.CreateDirectory(path);
                }

                // The whole list lives in one file named percorsi, and each call replaces the
                // previous contents entirely.
                var fileName = System.IO.Path.Combine(path, "percorsi");
                if (System.IO.File.Exists(fileName))
                {
                    System.IO.File.Delete(fileName);
                }
                using (StreamWriter output = System.IO.File.CreateText(fileName))
                {
                    await output.WriteAsync(JsonConvert.SerializeObject(paths));
                }
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Returns null when the folder or the file is missing. Unlike the other methods, read and
        /// JSON errors are not caught here and reach the caller.
        /// </summary>
        public async Task<List<UserPath>> PathsLoad()
        {
            List<UserPath> paths = null;

            string path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), _dataFolderName);

            if (!System.IO.Directory.Exists(path))
            {
                return null;
            }

            var fileName = System.IO.Path.Combine(path, "percorsi");
            if (!System.IO.File.Exists(fileName))
            {
                return null;
            }

            using (var stream = System.IO.File.OpenText(fileName))
            {
                var contents = await stream.ReadToEndAsync();
                paths = JsonConvert.DeserializeObject<List<UserPath>>(contents);
            }
            return paths;
        }
    }
}
