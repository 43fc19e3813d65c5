/*
 * Holds a photo's name, URL and file name as plain strings.
 */
namespace Percorsi.Models
{
    public class Photo
    {
        public string Name { get; set; }
        public string Url { get; set; }
        public string FileName { get; set; }
    }
}
