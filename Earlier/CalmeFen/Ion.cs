using System.Linq;
using Microsoft.Win32;

namespace CalmeFen
{
    public class Ion
    {
        /// <summary>
        /// the name of the ion to be downloaded
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// the directory in the theme folder to download to
        /// </summary>
        public string directory { get; set; }

        /// <summary>
        /// The url to read the download urls from
        /// </summary>
        public string url { get; set; }

        /// <summary>
        /// the url to download the image from
        /// </summary>
        public string imageurl { get; set; }

        /// <summary>
        /// is the ion downloaded
        /// </summary>
        public bool downloaded { get; set; }

        public bool assigned { get; set; }

        /// <summary>
        /// default constructor
        /// </summary>
        public Ion()
        {
            // These match the defaults a new object already has, so both constructors leave
            // assigned as false.
            name = null;
            directory = null;
            url = null;
            imageurl = null;

            downloaded = false;
            assigned = false;
        }

        /// <summary>
        /// overloaded constructor
        /// </summary>
        /// <param name="n">name of ion</param>
        /// <param name="dir">directory in theme folder to download to</param>
        /// <param name="u">the url to read the download urls from</param>
        /// <param name="i">the url of the image to download</param>
        public Ion(string n, string dir, string u, string i, bool d = false)
        {
            // Arguments are stored as given, with no null or format check on any of them.
            name = n;
            directory = dir;
            url = u;
            imageurl = i;
            // assigned is not set here, so it keeps the bool default of false; downloaded is false
            // unless d is passed.
            downloaded = d;
        }
    }
}
