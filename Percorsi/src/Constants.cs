namespace Percorsi
{
    /// <summary>
    /// Addresses of the club's REST service ({0} is the resource, e.g. "Token" or "Paths") and of
    /// the FTP folder that holds the route images.
    /// </summary>
    public static class Constants
    {
        public static string RestUrl = "http://127.0.0.1:5080/api/{0}";

        public static string FtpUrl = "ftp://127.0.0.1:2121/www.trailsapp.example/app/";
    }
}
