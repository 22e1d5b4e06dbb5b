/*
 * Reads one command-line switch and uses it to turn the Windows logon background override and a
 * Run-key startup entry under HKLM on or off. When a background is set, it copies a theme image
 * into the oobe backgrounds folder under the system directory. ThemeImagePath builds the image
 * path from the theme and image arguments and rejects any path that falls outside the themes
 * folder. Every exception is caught and ignored, so missing arguments or missing admin rights end
 * the run silently.
 */
using System;
using Microsoft.Win32;
using System.IO;

namespace Ecore
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                // With no switch given, no key is opened and nothing changes.
                if (args.Length == 0) return;

                // CreateSubKey opens both keys for writing, creating them if absent, before the
                // switch runs, so every branch needs write access to HKLM.
                RegistryKey RegStart = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run\\");
                RegistryKey RegLogon = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Authentication\\LogonUI\\Background\\");
                switch (args[0]) {
                    case "/disable_logon":
                        RegLogon.SetValue("OEMBackground", 0);
                        // File.Delete does not throw when the file is already gone.
                        File.Delete(Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\oobe\info\backgrounds\backgroundDefault.jpg");
                        break;
                    case "/set_logon":
                        RegLogon.SetValue("OEMBackground", 1);
                        RegStart.SetValue("FenbeNia-Driver", @"""C:\Program Files (x86)\FenbeNia\FenbeNia Manager.exe"" /s");
                        string path = Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\oobe\info\backgrounds";
                        if (Directory.Exists(path) == false)
                        {
                            Directory.CreateDirectory(path);
                        }
                        // Overwrite is true, so an earlier background is replaced. Missing args[1]
                        // or args[2] throws, and the catch below ends the run.
                        File.Copy(ThemeImagePath(args[1], args[2]), path + @"\backgroundDefault.jpg", true);
                        break;
                    case "/disable_startup":
                        // Passing false means a missing value is not an error.
                        RegStart.DeleteValue("FenbeNia-Driver", false);
                        break;
                    case "/set_startup":
                        RegStart.SetValue("FenbeNia-Driver", @"""C:\Program Files (x86)\FenbeNia\FenbeNia Manager.exe"" /s");
                        break;
                    case "/set_logon_if_open":
                        // The image is copied only when the override is already on. A missing
                        // value defaults to 0, so nothing changes.
                        if (Convert.ToInt32(RegLogon.GetValue("OEMBackground", 0)) == 1)
                        {
                            RegStart.SetValue("FenbeNia-Driver", @"""C:\Program Files (x86)\FenbeNia\FenbeNia Manager.exe"" /s");
                            string path2 = Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\oobe\info\backgrounds";
                            if (Directory.Exists(path2) == false)
                            {
                                Directory.CreateDirectory(path2);
                            }
                            File.Copy(ThemeImagePath(args[1], args[2]), path2 + @"\backgroundDefault.jpg", true);
                        }
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        private static string ThemeImagePath(string theme, string image)
        {
            // GetFullPath keeps the trailing separator. Because of that, the StartsWith check
            // below fails for a theme such as "..\x" that resolves to a sibling folder.
            string baseDir = Path.GetFullPath(@"C:\Program Files (x86)\FenbeNia\themes\");
            // Theme "Blue" and image "3" give themes\Blue\logon\img3.jpg.
            string full = Path.GetFullPath(baseDir + theme + @"\logon\img" + image + ".jpg");
            if (!full.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
            {
                // Main's catch swallows this, so no file is copied.
                throw new UnauthorizedAccessException();
            }
            return full;
        }
    }
}
