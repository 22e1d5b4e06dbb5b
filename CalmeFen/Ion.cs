/*
 * Catalog entry built by Core.ReadHive. It holds the display name, the theme folder name, the
 * download and preview-image URLs, and whether the preview is cached locally, a flag that
 * Core.DownloadIonImages sets.
 */
namespace CalmeFen
{
    public class Ion
    {
        public string name { get; set; }
        public string directory { get; set; }
        public string url { get; set; }
        public string imageurl { get; set; }
        public bool downloaded { get; set; }
        public bool assigned { get; set; }
        

        public Ion()
        {
            name = null;
            directory = null;
            url = null;
            imageurl = null;
            downloaded = false;
            assigned = false;
        }

        public Ion(string n, string dir, string u, string i, bool d = false)
        {
            name = n;
            directory = dir;
            url = u;
            imageurl = i;
            downloaded = d;
        }
    }
}
