/*
 * Manages installed theme bundles. It unpacks a theme pack into a per-theme logon folder of
 * resized JPEGs, records each theme under the Themes and Themes_Data registry keys, and reads
 * those keys back as Cube objects. Logon state lives under the data key (Logon_folder,
 * Logon_Count, LogonRotateKey): Cube.ApplyLogon sets it and RotateLogon advances it on each call.
 * A downloaded catalog XML is parsed by ReadHive into Ion entries, and DownloadIonImages fetches
 * their preview images on its own thread. Paths and the 32/64-bit branch come from Link, so
 * Link.Initialise must run before these methods.
 */
using System;
using System.Drawing;
using System.Net;
using System.Threading;
using System.Xml;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Collections.Generic;
using Microsoft.Win32;

namespace CalmeFen
{
    public static class Core
    {

        /// <summary>
        /// Builds one Cube per value name under the Themes key, reading its counts and flags from
        /// the matching Themes_Data subkey. Returns null when the Themes key cannot be read,
        /// because OpenSubKey gives null for a missing key and GetValueNames then throws into the
        /// catch. Any theme whose data subkey cannot be opened is skipped.
        /// </summary>
        public static List<Cube> GetInstalledCubes()
        {
            List<Cube> cubes = new List<Cube>();
            string[] allThemes;

            try
            {
                RegistryKey rkey = Registry.LocalMachine.OpenSubKey(Link.regkeyloc + @"Themes\");
                allThemes = rkey.GetValueNames();
            }
            catch (Exception)
            {
                return null; //Return null
            }

            foreach (string theme in allThemes)
            {
                RegistryKey gcunit;
                string thname;
                try
                {
                    gcunit = Registry.LocalMachine.OpenSubKey(Link.regkeyloc + @"Themes_Data\" + theme + @"\");
                    thname = (string)gcunit.GetValue("Theme_Name", "Error fetching name");
                }
                catch (Exception)
                {
                    continue; //Theme can't be opened
                }

                // InstallTheme stores the flags as the strings "1" or "0" and the counts as
                // integers. Convert.ToInt32 accepts both, so "1" gives true and a missing value
                // falls back to "0".
                bool u = false, r = false;
                int b = Convert.ToInt32(gcunit.GetValue("Wallpapers", "0"));
                int l = Convert.ToInt32(gcunit.GetValue("Logon_Screens", "0"));
                if (Convert.ToInt32(gcunit.GetValue("UAP", "0")) == 1)
                    u = true;
                if (Convert.ToInt32(gcunit.GetValue("RocketDock", "0")) == 1)
                    r = true;
                cubes.Add(new Cube(thname, theme, b, l, u, r));
            }
            return cubes;
        }

        /// <summary>
        /// `dir` is the theme's folder name, used both as the registry key name and as the folder
        /// under the themes directory. The method unpacks the first .themepack or .deskthemepack
        /// found and turns each desktop background into logon\imgN.jpg. It then records the name,
        /// counts and UAP/dock flags in the registry, and calling it again for the same folder
        /// rebuilds the logon images.
        /// </summary>
        public static void InstallTheme(string dir)
        {

            RegistryKey unit = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\FenbeNia\Themes_Data\" + dir);
            RegistryKey allkeys = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\FenbeNia\Themes");
            string theme = null;
            string[] tcontents = Directory.GetFiles(Link.theme_folder + dir);

            foreach (string item in tcontents)
            {
                if (Path.GetExtension(item) == ".themepack" || Path.GetExtension(item) == ".deskthemepack")
                {
                    theme = item;
                    break;
                }
            }

            if (theme == null)
                return; //Quit

            // Underscores in the pack name become spaces, so "Calm_Lake.themepack" is listed as
            // "Calm Lake".
            string name = Path.GetFileNameWithoutExtension(theme).Replace("_", " ");
            Random ran = new Random();

            // Unpacks into C:\temp\expo\N with N from 0 to 999, so repeated installs usually get
            // separate folders. DeleteTempFlies later removes the whole expo tree.
            string tempDir = @"C:\temp\expo\" + Convert.ToString(ran.Next(1000));
            Directory.CreateDirectory(tempDir);
            File.Copy(theme, tempDir + @"\" + Path.GetFileName(theme), true);
            string args = "x " + tempDir + @"\" + Path.GetFileName(theme) + " -o" + tempDir + " -y";
            // opener.exe gets "x <pack> -o<folder> -y" and is waited on, because the
            // DesktopBackground folder read next exists only after extraction finishes.
            Process.Start(Link.install_dir + "opener.exe", args).WaitForExit(); //Unpacking wait

            
            //Get everything inside the DesktopBackground folder
            string[] desk_images = Directory.GetFiles(tempDir + @"\DesktopBackground");

            // Deleting the folder first means images from an earlier install with more wallpapers
            // cannot stay behind as extra imgN files.
            if (Directory.Exists(Link.install_dir + @"Themes\" + dir + @"\logon"))
                Directory.Delete(Link.install_dir + @"Themes\" + dir + @"\logon", true);


            Directory.CreateDirectory(Link.install_dir + @"Themes\" + dir + @"\logon");

            // Images are numbered from 1 in the order GetFiles returns them. RotateLogon and
            // Cube.GetImageUrl rely on this 1-based img1..imgN naming.
            int y = 1;
            foreach (string item in desk_images)
            {
                string n;
                // CreateLogonImage always writes to the same scratch file, so each result must be
                // copied out before the next wallpaper overwrites it.
                using (Bitmap wallpaper = (Bitmap)Image.FromFile(item))
                    n = CreateLogonImage(wallpaper);
                File.Copy(n, Link.install_dir + @"Themes\" + dir + @"\logon\img" + y + ".jpg", true);
                y++;
            }

            allkeys.SetValue(dir, name);
            unit.SetValue("Theme_Name", name);
            // Both counts equal the number of background files, and RotateLogon wraps its counter
            // at Logon_Screens.
            unit.SetValue("Wallpapers", desk_images.Length);
            unit.SetValue("Logon_Screens", desk_images.Length);
            // A user.png is redrawn onto a 128 by 128 white canvas and saved as user.bmp, which
            // ApplyUserPicture later copies. The white shows through any transparent pixels.
            if (File.Exists(Link.install_dir + @"Themes\" + dir + @"\UAP\user.bmp") || File.Exists(Link.install_dir + @"Themes\" + dir + @"\UAP\user.png"))
            {
                unit.SetValue("UAP", "1");
                //Put into bmp

                if (File.Exists(Link.install_dir + @"Themes\" + dir + @"\UAP\user.png"))
                {
                    Bitmap pngfile = (Bitmap)Image.FromFile(Link.install_dir + @"Themes\" + dir + @"\UAP\user.png");
                    Bitmap b = new Bitmap(128, 128, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                    Graphics g = Graphics.FromImage(b);
                    g.Clear(Color.White);
                    g.DrawImage(pngfile, 0, 0, 128, 128);

                    System.Drawing.Imaging.ImageCodecInfo[] codecs = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
                    System.Drawing.Imaging.ImageCodecInfo ici = null;
                    foreach (System.Drawing.Imaging.ImageCodecInfo codec in codecs)
                    {
                        if (codec.FormatID == System.Drawing.Imaging.ImageFormat.Bmp.Guid)
                        {
                            ici = codec;
                            break;
                        }
                    }

                    System.Drawing.Imaging.Encoder enc = System.Drawing.Imaging.Encoder.Quality;
                    System.Drawing.Imaging.EncoderParameters eps = new System.Drawing.Imaging.EncoderParameters(1);
                    int Qual = 80;
                    System.Drawing.Imaging.EncoderParameter ep = new System.Drawing.Imaging.EncoderParameter(enc, Qual);
                    eps.Param[0] = ep;
                    b.Save(Link.install_dir + @"Themes\" + dir + @"\UAP\user.bmp", ici, eps);
                    g.Dispose();
                    b.Dispose();
                    pngfile.Dispose();
                }

            }
            else
                unit.SetValue("UAP", "0");
            
            // The dock flag is set when the theme folder has a rocketdock subfolder;
            // ApplyRocketDock reads its icons from RocketDock\Icons in that same theme folder.
            if (Directory.Exists(Link.install_dir + @"Themes\" + dir + @"\rocketdock\"))
            {
                unit.SetValue("RocketDock", "1");
            }
            else
            {
                unit.SetValue("RocketDock", "0");
            }


            if (!Directory.Exists(Link.install_dir + @"Themes\" + dir + @"\images"))
                Directory.CreateDirectory(Link.install_dir + @"Themes\" + dir + @"\images");
            // Copies the first logon image as images\1.jpg. This step expects at least one desktop
            // background, since img1.jpg only exists then.
            File.Copy(Link.install_dir + @"Themes\" + dir + @"\logon\img1.jpg", Link.install_dir + @"Themes\" + dir + @"\images\1.jpg", true);

        }
        
        /// <summary>
        /// Reinstalls every theme folder whose logon folder is missing or empty, so a folder copied
        /// in by hand gets its images and registry entries on the next run.
        /// </summary>
        public static void RunThemeIntegrity()
        {
            string[] tdirs = Directory.GetDirectories(Link.install_dir + @"Themes");
            foreach (string d in tdirs)
            {
                if (Directory.Exists(d + @"\logon") && Directory.GetFiles(d + @"\logon").Length != 0)
                    continue;
                InstallTheme(Path.GetFileName(d));
            }

        }

        /// <summary>
        /// Removes the extraction folders made by InstallTheme and ignores any error, such as a
        /// file still in use.
        /// </summary>
        public static void DeleteTempFlies()
        {
            try
            {
                if (Directory.Exists(@"C:\temp\expo"))
                    Directory.Delete(@"C:\temp\expo\", true);
            }
            catch (Exception)
            { 
            }
        }

        /// <summary>
        /// Scales the image to cover the primary screen, writes it as a JPEG to the fixed path
        /// C:\temp\img.jpg, and lowers the quality until the file is at most 249,500 bytes. Returns
        /// that path.
        /// </summary>
        private static string CreateLogonImage(Bitmap image)
        {
            // Find the ratio that is used to scale the image
            Rectangle rsize = Screen.PrimaryScreen.Bounds;
            double ratioX = (double)rsize.Width / image.Width;
            double ratioY = (double)rsize.Height / image.Height;
            // The larger ratio makes the image cover the whole screen in both directions. For a
            // 1920x1080 screen and a 1600x1200 image, ratioX is 1.2 and ratioY is 0.9, so the
            // result is 1920x1440.
            double ratio = Math.Max(ratioY, ratioX);

            // Create new dimensions based on the ratio
            int newWidth = (int)(image.Width * ratio);
            int newHeight = (int)(image.Height * ratio);

            // Draw a resized version of the existing bitmap
            Bitmap img = new Bitmap(newWidth, newHeight);
            using (Graphics g = Graphics.FromImage(img))
                g.DrawImage(image, 0, 0, newWidth, newHeight);

            // First, save the standard JPEG.
            System.Drawing.Imaging.ImageCodecInfo[] codecs = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
            System.Drawing.Imaging.ImageCodecInfo ici = null;
            foreach (System.Drawing.Imaging.ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == System.Drawing.Imaging.ImageFormat.Jpeg.Guid)
                {
                    ici = codec;
                    break;
                }
            }

            System.Drawing.Imaging.Encoder enc = System.Drawing.Imaging.Encoder.Quality;
            System.Drawing.Imaging.EncoderParameters eps = new System.Drawing.Imaging.EncoderParameters(1);
           
            string fileName = @"C:\temp\img.jpg";

            if (!Directory.Exists(@"C\temp"))
                Directory.CreateDirectory(@"C:\temp");

            int Qual = 80;
            // To know the size we have to save it in a file first !
            System.Drawing.Imaging.EncoderParameter ep = new System.Drawing.Imaging.EncoderParameter(enc, Qual);
            eps.Param[0] = ep;
            img.Save(fileName, ici, eps);
            FileInfo f = new FileInfo(fileName);
            // Quality drops by 5 while above 50 and by 1 after that (80, 75, ..., 50, 49, 48,
            // ...), with the file re-saved and re-measured after each step.
            while (f.Length > 249500)
            {
                if (Qual > 50)
                    Qual = Qual - 5;
                else
                    Qual--;
                ep = new System.Drawing.Imaging.EncoderParameter(enc, Qual);
                eps.Param[0] = ep;
                img.Save(fileName, ici, eps);
                f = new FileInfo(fileName);
            }
            img.Dispose();

            return fileName;
        }

        /// <summary>
        /// Loads an image file, scales it through the Bitmap overload, and releases the file once
        /// done.
        /// </summary>
        private static string CreateLogonImage(string image)
        {
            using (Bitmap loaded = (Bitmap)Image.FromFile(image))
                return CreateLogonImage(loaded);
        }

        /// <summary>
        /// Returns the theme folder last chosen by Cube.ApplyLogon, or "NA" when none is stored or
        /// the key cannot be opened.
        /// </summary>
        public static string GetLogonInUse()
        {
            try
            {
                RegistryKey rkey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\FenbeNia\data");
                return Convert.ToString(rkey.GetValue("Logon_folder", "NA"));
            }
            catch
            {
                return "NA";
            }
        }

        /// <summary>
        /// Copies the icons saved by Cube.ApplyRocketDock back into the dock's Icons folder under
        /// Program Files. That backup is taken only the first time, so this restores the icons seen
        /// then; errors are ignored.
        /// </summary>
        public static void RocketDockRestore()
        {
            try
            {
                if (Directory.Exists(Link.install_dir + @"dock_backup\"))
                {
                    string[] dock_backup_files = Directory.GetFiles(Link.install_dir + @"dock_backup\");
                    foreach (string d in dock_backup_files)
                    {
                        File.Copy(d, Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\RocketDock\Icons\" + Path.GetFileName(d), true);
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// On 32-bit systems this clears the OEMBackground flag that ApplyLogon sets. Otherwise it
        /// starts ExCore_7.exe with /disable_logon and does not wait for it.
        /// </summary>
        public static void DisableLogonScreen()
        {
            if (Link.Is32)
            {
                RegistryKey bkey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Authentication\LogonUI\Background\");
                bkey.SetValue("OEMBackground", 0);
                
            }
            else
            {
                Process.Start(Link.install_dir + @"ExCore_7.exe", "/disable_logon");
            }
        }

        /// <summary>
        /// Reverses ApplyUserPicture: copies a stock Windows tile over user.bmp and sets
        /// UseDefaultTile back to 0.
        /// </summary>
        public static void DisableUAP()
        {
            File.Copy(@"C:\ProgramData\Microsoft\User Account Pictures\Default Pictures\usertile14.bmp", @"C:\ProgramData\Microsoft\User Account Pictures\user.bmp", true);
            
            RegistryKey kkey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\Explorer");
            kkey.SetValue("UseDefaultTile", 0);
        }

        /// <summary>
        /// Removes the theme's name value and its Themes_Data subkey, ignoring a missing value or
        /// key, then deletes the folder. Directory.Delete throws if that folder does not exist.
        /// </summary>
        public static void UninstallTheme(string directory)
        {
            RegistryKey rkey = Registry.LocalMachine.OpenSubKey(Link.regkeyloc + @"Themes\", true);
            rkey.DeleteValue(directory, false);
            Registry.LocalMachine.DeleteSubKey(Link.regkeyloc + @"Themes_Data\" + directory + "\\", false);
            Directory.Delete(Link.theme_folder + directory, true);

        }

        /// <summary>
        /// Returns true when the file was saved and false on a download error. A malformed url
        /// throws from the Uri constructor, which sits before the try.
        /// </summary>
        public static bool DownloadFile(string url, string destination)
        {
            WebClient wb;

            wb = new WebClient();
            Uri uri = new Uri(url);

            try
            {
                wb.DownloadFile(uri, destination);
                wb.Dispose();
                return true;
            }
            catch (Exception)
            {
                wb.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Compares the first attribute of the root CalmeFen element in two XML files and returns
        /// true only when the new number is larger. Only the first node of each file is examined,
        /// so a file whose first node is not that element counts as version 0. Any parse or
        /// conversion error returns false.
        /// </summary>
        public static bool CheckIfUpdated(string oldxml, string newxml)
        {
            int old_version = 0, new_version = 0;
            try
            {
                XmlReader oldreader = XmlReader.Create(oldxml);
                XmlReader newreader = XmlReader.Create(newxml);
                oldreader.Read();
                newreader.Read();
                if (oldreader.NodeType == XmlNodeType.Element)
                {
                    if (oldreader.Name == "CalmeFen")
                    {
                        old_version = Convert.ToInt32(oldreader.GetAttribute(0));
                    }
                }
                if (newreader.NodeType == XmlNodeType.Element)
                {
                    if (newreader.Name == "CalmeFen")
                    {
                        new_version = Convert.ToInt32(newreader.GetAttribute(0));
                    }
                }
                if (new_version > old_version)
                    return true;
                else
                    return false;

            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Any response from the catalog site counts as online; any exception, including a timeout,
        /// gives false.
        /// </summary>
        public static bool CheckForInternetConnection()
        {
            try
            {
                using (var client = new WebClient())
                using (client.OpenRead("http://www.theme-catalog.example"))
                    return true;
            }
            catch
            {
                return false;
            }
        }
        
        /// <summary>
        /// Advances to the next logon image of the current theme. With Logon_Screens 3 and
        /// Logon_Count 3, count becomes 4, exceeds 3 and wraps to 1. The new count is stored before
        /// it is applied, so the next call continues from it.
        /// </summary>
        public static void RotateLogon()
        {
            string thfolder;
            int count = 1;
            try
            {
                RegistryKey rkey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\FenbeNia\data");
                // A missing Logon_Count or theme key makes the cast or a later lookup throw. The
                // catch logs it, and nothing has been written at that point.
                count = (int)rkey.GetValue("Logon_Count") + 1;
                thfolder = (string)rkey.GetValue("Logon_folder");

                RegistryKey fkey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\FenbeNia\Themes_Data\" + thfolder + @"\");

                if (count > (int)fkey.GetValue("Logon_Screens", 0))
                    count = 1;

                rkey.SetValue("Logon_Count", count);

                if (!Link.Is32)//64bit code
                {
                    // Hands the folder and the new image number to the helper with
                    // /set_logon_if_open and does not wait for it.
                    Process.Start(Link.install_dir + @"ExCore_7.exe", "/set_logon_if_open \"" + thfolder + "\" " + count);
                }
                else
                {
                    RegistryKey bkey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Authentication\LogonUI\Background\");
                    // Stops when the logon background is off, for example after DisableLogonScreen
                    // has set OEMBackground to 0.
                    if ((int)bkey.GetValue("OEMBackground", 0) != 1)
                        return;
                    string settodir = Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\oobe\info\backgrounds";
                    if (!Directory.Exists(settodir))
                            Directory.CreateDirectory(settodir);
                    File.Copy(Link.theme_folder + thfolder + @"\logon\img" + Convert.ToString(count) + ".jpg", settodir + @"\backgroundDefault.jpg", true);

                    // Writes the same Run entry that ApplyLogon does, starting the manager with
                    // /s.
                    RegistryKey autostart = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run\");
                    autostart.SetValue("FenbeNia-Driver", @"""C:\Program Files\FenbeNia\FenbeNia Manager.exe"" /s");
                }
            }
            catch(Exception e)
            {
                Logger.Instance.WriteLog("RotateLogon(): " + e.Message);
            }
        }

        /// <summary>
        /// The value is stored as the enum's name text, such as "Rotate", because
        /// RegistryKey.SetValue writes a non-integer object as a string.
        /// </summary>
        public static void SetLogonRotateKey(LogonRotateKey key)
        {
            try
            {
                RegistryKey rkey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\FenbeNia\data");
                rkey.SetValue("LogonRotateKey", key);
            }
            catch
            { 
            }
        }

        /// <summary>
        /// Only "Rotate" is recognised. A stored "Disable", a missing value or an error all give
        /// Single.
        /// </summary>
        public static LogonRotateKey GetLogonRotateKey()
        {
            try
            {
                RegistryKey rkey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\FenbeNia\data");
                if (Convert.ToString(rkey.GetValue("LogonRotateKey", LogonRotateKey.Single)) == "Rotate")
                    return LogonRotateKey.Rotate;
            }
            catch
            {
                return LogonRotateKey.Single;
            }

            return LogonRotateKey.Single;
        }
      

        public enum LogonRotateKey
        {
            Disable,
            Single,
            Rotate
        }

        /// <summary>
        /// Walks the catalog XML by element name. The second attribute of the root CalmeFen element
        /// gives the number of Cell entries, and each cell supplies Name, Dir, URL and Image in
        /// that order. Cells whose Dir leaves the themes folder or is already installed are
        /// skipped. On any error, the entries read so far are returned.
        /// </summary>
        public static List<Ion> ReadHive(string hivefile)
        {
            //Returns a list of ions

            int count = 0;
            List<Ion> cells = new List<Ion>();
            XmlReader reader = null;

            try
            {
                reader = XmlReader.Create(hivefile);

                while (reader.Name != "CalmeFen" && !reader.EOF)
                    reader.Read();

                // The first attribute is only converted, so a non-numeric value throws and ends
                // parsing with an empty list.
                Convert.ToInt32(reader.GetAttribute(0));
                count = Convert.ToInt32(reader.GetAttribute(1));

                for (int j = 0; j < count; j++)
                {
                    while (reader.Name != "Cell" && !reader.EOF)
                        reader.Read();
                    //cell
                    reader.Read();

                    while (reader.Name != "Name" && !reader.EOF)
                        reader.Read();
                    // Read moves from the start tag to its text node, whose Value holds the
                    // content.
                    reader.Read();

                    string name = reader.Value;


                    while (reader.Name != "Dir" && !reader.EOF)
                        reader.Read();
                    reader.Read();
                    string dir = reader.Value;

                    if (!IsWithinFolder(Link.theme_folder, dir))
                    {
                        //Skip to next theme
                        continue;
                    }

                    if (Directory.Exists(Link.theme_folder + dir))
                    { 
                        //Skip to next theme
                        continue;
                    }

                    //Pass url
                    while (reader.Name != "URL" && !reader.EOF)
                       reader.Read();
                    reader.Read();
                  
                    string url = reader.Value;

                    while (reader.Name != "Image" && !reader.EOF)
                        reader.Read();
                    reader.Read();

                    string imgurl = reader.Value;


                    bool downloaded = false;

                    // An image already cached under data\images with the same file name marks the
                    // entry as downloaded, so DownloadIonImages skips it.
                    if (File.Exists(Link.install_dir + @"data\images\" + Path.GetFileName(imgurl)))
                        downloaded = true;

                    cells.Add(new Ion(name, dir, url, imgurl, downloaded));

                    while (reader.Name != "Cell" && !reader.EOF)
                        reader.Read();
                    reader.Read();
                }

                reader.Close();
                return cells;
            }
            catch (Exception)
            {
                if (reader != null)
                    reader.Close();
                return cells;
            }
        }

        /// <summary>
        /// True only when `name` resolves to a path strictly inside baseDir. With base C:\X\themes,
        /// "Calm" gives C:\X\themes\Calm and passes, while "..\data" resolves to C:\X\data and
        /// fails. "." resolves to the root itself and fails the length check, and an empty name or
        /// an invalid path also fails.
        /// </summary>
        private static bool IsWithinFolder(string baseDir, string name)
        {
            if (string.IsNullOrEmpty(name))
                return false;
            try
            {
                string root = Path.GetFullPath(baseDir).TrimEnd('\\', '/') + @"\";
                string full = Path.GetFullPath(Path.Combine(root, name));
                return full.Length > root.Length && full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Must run on its own thread, because it ends by aborting the current thread. Each missing
        /// image is downloaded to the temp folder, moved into data\images, and marked downloaded on
        /// the shared Ion objects. Failures are counted, and the sixth one aborts the thread;
        /// moving onto an existing file also counts as a failure.
        /// </summary>
        public static void DownloadIonImages(ref List<Ion> AllIons)
        {

            int count = 0;
            string path = Link.install_dir + @"data\images\";
            if(!Directory.Exists(path))
                Directory.CreateDirectory(path);

            for (int i = 0; i < AllIons.Count; i++)
            {
                if (!AllIons[i].downloaded)
                {
                    WebClient wc = new WebClient();
                    try
                    {
                        wc.DownloadFile(AllIons[i].imageurl, Path.GetTempPath() + @"\" + Path.GetFileName(AllIons[i].imageurl));
                        File.Move(Path.GetTempPath() + @"\" + Path.GetFileName(AllIons[i].imageurl), path + Path.GetFileName(AllIons[i].imageurl));
                        AllIons[i].downloaded = true;
                    }
                    catch (Exception)
                    {
                        if (count == 5)
                        {
                            Thread.CurrentThread.Abort();//quit
                        }
                        count++;
                    }
                }
            }
            Thread.CurrentThread.Abort(); //We are done
        }
    }
}
