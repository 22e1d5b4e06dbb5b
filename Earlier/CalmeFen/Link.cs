/*
 * Holds the shared paths, registry location and update source that the theme code builds its file
 * and key names from. Initialise moves the install, theme and hive paths to Program Files (x86)
 * when SysWOW64 exists.
 */
using System;
using System.IO;

namespace CalmeFen
{
    public static class Link
    {
        // initalise link
        public static void Initialise()
        {
            // Only these three paths and SystemType32 change here; regkeyloc, uapfile and
            // DockImage keep their initial values.
            if (Directory.Exists(@"C:\Windows\SysWOW64"))
            {
                install_dir = @"C:\Program Files (x86)\FenbeNia\";
                theme_folder = @"C:\Program Files (x86)\FenbeNia\themes\";
                hive_local = @"C:\Program Files (x86)\FenbeNia\data\hive.xml";
                SystemType32 = false;
            }
        }

        /// <summary>
        /// Static initializers run before Initialise can be called, so these are defaults it may
        /// overwrite. The folder paths end in a backslash because callers append names directly, as
        /// in theme_folder + dir.
        /// </summary>
        public static string install_dir = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\FenbeNia\";
        public static string theme_folder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\FenbeNia\themes\";
        public static string regkeyloc = @"SOFTWARE\FenbeNia\";
        public static string uapfile = @"\UAP\user.png";
        public static string hive_local = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\FenbeNia\data\hive.xml";
        public static string hive_source = @"http://www.packhub.example/data/hive.xml";
        public static bool SystemType32 = true;
        public static string DockImage = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + @"\FenbeNia\images\" + "default_mock.jpg";
    }
}
