using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;

namespace CalmeFen
{
    public static class Core
    {
        public static List<Cube> GetInstalledCubes()
        {
            List<Cube> AllCubes = new List<Cube>();

            string[] themelist;

            RegistryKey themekeys;

            // try to read the values
            try
            {
                // read any installed themes, stored in the registry
                themekeys = Registry.LocalMachine.OpenSubKey(Link.regkeyloc + @"Themes\");
                themelist = themekeys.GetValueNames();
            }
            catch(Exception)
            {
                return null;
            }

            foreach (string theme in themelist)
            {

                RegistryKey themereader;

                string name;

                try
                {
                    themereader = Registry.LocalMachine.OpenSubKey(Link.regkeyloc + @"Themes_Data\" + theme + @"\");
                    name = (string)themereader.GetValue("Theme_Name", "Error fetching name");
                }
                catch(Exception)
                {
                    continue;
                }

                bool uap;
                bool dock;

                uap = false;
                dock = false;

                int walls;
                int logon;

                walls = Convert.ToInt32(themereader.GetValue("Wallpapers", "0"));
                logon = Convert.ToInt32(themereader.GetValue("Logon_Screens", "0"));

                // does the pack support uaps
                if (Convert.ToInt32(themereader.GetValue("UAP", "0")) == 1)
                {
                    uap = true;
                }

                // does the pack support docks
                if (Convert.ToInt32(themereader.GetValue("RocketDock", "0")) == 1)
                {
                    dock = true;
                }

                // 30 Dec 2013, updated to include 3 more values
                // adding them to the list
                AllCubes.Add(new Cube(name, theme, walls, logon, uap, dock));
            }

            return AllCubes;
        }

        /// <summary>
        /// this function will restore any backed up images in the rocket
        /// dock theme pack and remove the directory available
        /// </summary>
        public static void RocketDockRestore()
        {
            try
            {
                string[] dock_backup_files;

                if (Directory.Exists(Link.install_dir + @"dock_backup\"))
                {
                    dock_backup_files = Directory.GetFiles(Link.install_dir + @"dock_backup\");

                    foreach (string s in dock_backup_files)
                    {
                        File.Copy(s, Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\RocketDock\Icons\" + Path.GetFileName(s), true);
                    }
                }

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// this function will disable the logon screens by calling
        /// ecore (ExCore_7.exe) with its /disable_logon switch
        /// </summary>
        public static void DisableLogonScreen()
        {
            Process.Start(Link.install_dir + @"ExCore_7.exe", "/disable_logon");
        }

        /// <summary>
        /// Disables the current user picture
        /// 02 Jan 2014 - patch update
        /// </summary>
        public static void DisableUAP()
        {
            // pretty simple, just write a single registry key
            RegistryKey cubereg = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\Explorer");
            cubereg.SetValue("UseDefaultTile", 0);
        }

        /// <summary>
        /// this function takes in a theme directory as the theme name and the ui, with this it
        /// iterates through the registry and deletes what refers to this theme
        /// </summary>
        /// <param name="directory"></param>
        public static void UninstallTheme(string directory)
        {
            if (!IsThemeDirectoryName(directory))
            {
                return;
            }

            // delete our entry in the list of installed cubes
            RegistryKey installedcubes = Registry.LocalMachine.OpenSubKey(Link.regkeyloc + @"Themes\", true);
            installedcubes.DeleteValue(directory, false);

            // delete our data entry for the cube
            Registry.LocalMachine.DeleteSubKey(Link.regkeyloc + @"Themes_Data\" + directory + @"\", false);

            // delete the directory
            Directory.Delete(Link.theme_folder + directory, true);
        }

        /// <summary>
        /// this function will download a file from the contents
        /// of a url string
        /// </summary>
        /// <param name="url">the url to download from</param>
        /// <param name="destination">where to put the file</param>
        public static bool DownloadFile(string url, string destination)
        {
            // instance of the webclient class
            WebClient webclient = new WebClient();

            // create a uri object by the url
            Uri uridownload = new Uri(url);

            // try downloading the contents
            try
            {
                // download the files
                webclient.DownloadFile(uridownload, destination);

                // dispose of the instance
                webclient.Dispose();

                return true;
            }
            catch (Exception)
            {
                // dispose of the webclient
                webclient.Dispose();
                return false;
            }
        }

        /// <summary>
        /// this function takes in a url string, pointing to the
        /// version.xml for this programme from my website, it
        /// will open this file and read the attribute containing
        /// the version number (it contains nothing else), it then
        /// returns true if the version number is larger than ours,
        /// and false otherwise
        /// </summary>
        /// <param name="url">version url</param>
        public static bool CheckIfUpdated(string oldxml, string newxml)
        {
            // revision numbers to record programme and webrevision
            int liverevision = 0;
            int webrevision = 0;

            // try checking if we have an update
            try
            {
                // open two xml readers
                XmlReader readfreshLive = XmlReader.Create(oldxml);
                XmlReader readfreshWeb = XmlReader.Create(newxml);

                // read the next node
                readfreshLive.Read();
                readfreshWeb.Read();

                // if its within an element, and its name is the version node, get the version attribute
                if (readfreshLive.NodeType == XmlNodeType.Element && readfreshLive.Name == "CalmeFen")
                {
                    // get the live rev as an int
                    liverevision = Convert.ToInt32(readfreshLive.GetAttribute(0));
                }

                // do the same for the web
                if (readfreshWeb.NodeType == XmlNodeType.Element && readfreshWeb.Name == "CalmeFen")
                {
                    // get the live rev as an int
                    webrevision = Convert.ToInt32(readfreshWeb.GetAttribute(0));
                }

                // if the web revision is larger, return true
                if (webrevision > liverevision)
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }

            // default return
            return false;
        }

        /// <summary>
        /// this function checks if the system has an internet
        /// connection
        /// </summary>
        public static bool CheckForInternetConnection()
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    using (client.OpenRead("http://www.packhub.example"))
                    {
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// this function takes in a string, being the path to our xml file,
        /// then reads from this file, we can then create a list of all the
        /// ions which are read in and then return this list
        /// </summary>
        /// <param name="hivefile">the path to the hive.xml file</param>
        /// <returns>a list of ions, possibly null</returns>
        public static List<Ion> ReadHive(string hivefile)
        {
            // make sure the format is right
            int count = 0;

            // create the list
            List<Ion> AllIons = new List<Ion>();

            // create an xml readre
            XmlReader hivereader = null;

            // surround with a try here
            try
            {
                // create an xml reader object
                hivereader = XmlReader.Create(hivefile);

                // read in until we get our main xml element
                while (hivereader.Name != "CalmeFen" && !hivereader.EOF)
                {
                    hivereader.Read();
                }

                // get the revision number of our file
                Convert.ToInt32(hivereader.GetAttribute(0));

                // get the count as an integer, if this is 0, return
                count = Convert.ToInt32(hivereader.GetAttribute(1));

                // go through this until the end of the file
                for (int i = 0; i < count; i++)
                {
                    // inner details of our ion
                    string name;
                    string dir;
                    string url;
                    string image;

                    // for now, assume its not downloaded
                    bool downloaded = false;

                    // whilst we havnt found the next node
                    while (hivereader.Name != "Cell" && !hivereader.EOF)
                    {
                        hivereader.Read();
                    }

                    // read the next element
                    hivereader.Read();

                    // our name of our ion
                    while (hivereader.Name != "Name" && !hivereader.EOF)
                    {
                        hivereader.Read();
                    }

                    // read once more
                    hivereader.Read();

                    // save our name
                    name = hivereader.Value;

                    // get the directory element
                    while (hivereader.Name != "Dir" && !hivereader.EOF)
                    {
                        hivereader.Read();
                    }

                    // read once more
                    hivereader.Read();

                    // save our dir
                    dir = hivereader.Value;

                    // the dir must be a single folder name inside the theme folder
                    if (!IsThemeDirectoryName(dir)) continue;

                    // check if this ion is installed or not
                    // dont cut off this code because it will screw everything up
                    if (Directory.Exists(Link.theme_folder + dir)) continue;

                    // get the url element
                    while (hivereader.Name != "URL" && !hivereader.EOF)
                    {
                        hivereader.Read();
                    }

                    // read once more
                    hivereader.Read();

                    // save our dir
                    url = hivereader.Value;

                    // get the image element
                    while (hivereader.Name != "Image" && !hivereader.EOF)
                    {
                        hivereader.Read();
                    }

                    // read once more
                    hivereader.Read();

                    // save our dir
                    image = hivereader.Value;

                    // 08 FEB 2014 UPDATE
                    // check if we have the images downloaded or not
                    if (File.Exists(Link.install_dir + @"data\images\" + Path.GetFileName(image)))
                    {
                        downloaded = true;
                    }

                    // add in this ion
                    AllIons.Add(new Ion(name, dir, url, image, downloaded));

                    // read until we go into the next section
                    while(hivereader.Name != "Cell" && !hivereader.EOF)
                    {
                        hivereader.Read();
                    }

                    // read once more into the next cell
                    hivereader.Read();
                }

                // only close on success
                hivereader.Close();

                // return this list
                return AllIons;
            }
            catch (Exception)
            {
                if (hivereader != null)
                {
                    hivereader.Close();
                }
                return AllIons;
            }
        }

        /// <summary>
        /// this function takes in a list of ions, called by reference
        /// and it downloads all these ions to the images folder
        /// </summary>
        public static void DownloadIonImages(ref List<Ion> AllIons)
        {
            // keep count
            int count = 0;

            // create the directory
            string dir = Link.install_dir + @"data\images\";
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            for (int i = 0; i < AllIons.Count; i++)
            {
                // if its not downloaded already
                if (!AllIons[i].downloaded)
                {
                    // initialize a web client object
                    WebClient wc = new System.Net.WebClient();

                    // download in a try catch - we want to fail silently
                    // well. we just want to exit this thread
                    try
                    {
                        // download this image file to our temp directory
                        wc.DownloadFile(AllIons[i].imageurl, Path.GetTempPath() + @"\" + Path.GetFileName(AllIons[i].imageurl));

                        // if this is excecuted, it was a success, so move the file
                        // to the images directory
                        File.Move(Path.GetTempPath() + @"\" + Path.GetFileName(AllIons[i].imageurl), dir + Path.GetFileName(AllIons[i].imageurl));

                        // successful
                        AllIons[i].downloaded = true;
                    }
                    catch (Exception)
                    {
                        // fail 5 times and we exit this thread
                        if (count == 5)
                        {
                            Thread.CurrentThread.Abort();
                        }

                        count += 1;

                        // give it another chance
                        continue;
                    }
                }
            }

            // end this thread
            Thread.CurrentThread.Abort();
        }

        /// <summary>
        /// this function will install a theme into the system
        /// assuming its already been put in the themes folder
        /// at the root of the application
        /// </summary>
        /// <param name="dir">the directory name of the theme</param>
        public static void InstallTheme(string dir)
        {
            if (!IsThemeDirectoryName(dir))
            {
                return;
            }

            RegistryKey userdata = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\FenbeNia\Themes_Data\" + dir);
            RegistryKey cubesdata = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\FenbeNia\Themes");

            string filetounzip = null;

            string[] filesinthedir = Directory.GetFiles(Link.theme_folder + dir);

            foreach (string s in filesinthedir)
            {
                if (Path.GetExtension(s) == ".themepack" || Path.GetExtension(s) == ".deskthemepack")
                {
                    filetounzip = s;
                    break;
                }
            }

            if (filetounzip == null)
            {
                return;
            }

            String name = Path.GetFileNameWithoutExtension(filetounzip).Replace("_", " ");

            Random random = new Random();

            string target = @"C:\temp\expo\" + Convert.ToString(random.Next(1000));

            Directory.CreateDirectory(target);

            File.Copy(filetounzip, target + @"\" + Path.GetFileName(filetounzip), true);

            // build a cmd string
            string cmdstring = "x \"" + target + @"\" + Path.GetFileName(filetounzip) + "\" -o" + target + " -y";

            Process opener = Process.Start(Link.install_dir + "opener.exe", cmdstring);

            // 02 January 2014 Update
            // had to wait for the extraction to end here
            // there was an error where the zip wouldnt extract with winrar
            // when we get the backgrounds folder
            opener.WaitForExit();

            string[] allfiles = Directory.GetFiles(target + @"\DesktopBackground");

            // delete our logon screens if they dir exists (shouldnt
            // usually cos the directory should be cleared anyway)
            if (Directory.Exists(Link.install_dir + @"Themes\" + dir + @"\logon"))
            {
                Directory.Delete(Link.install_dir + @"Themes\" + dir + @"\logon", true);
            }

            Directory.CreateDirectory(Link.install_dir + @"Themes\" + dir + @"\logon");

            int count = 1;

            foreach(string s in allfiles)
            {
                string added;

                using (Bitmap wallpaper = (Bitmap)Image.FromFile(s))
                {
                    added = CreateLogonImage(wallpaper);
                }

                File.Copy(added, Link.install_dir + @"Themes\" + dir + @"\logon\img" + count + @".jpg", true);

                count++;
            }

            // update our list of installed cubes in the registry
            cubesdata.SetValue(dir, name);

            // 05 FEB - Added the thumbnail from the '1' wallpaper as the cube thumbnail image
            userdata.SetValue("Theme_Name", name);
            userdata.SetValue("Wallpapers", Convert.ToString(allfiles.Length));
            userdata.SetValue("Logon_Screens", Convert.ToSingle(allfiles.Length));

            // does this theme support uaps
            if (File.Exists(Link.install_dir + @"Themes\" + dir + @"\UAP\user.png"))
            {
                userdata.SetValue("UAP", "1");
            }
            else
            {
                userdata.SetValue("UAP", "0");
            }

            // does this theme support a rocket dock theme
            if (Directory.Exists(Link.install_dir + @"Themes\" + dir + @"\rocketdock\"))
            {
                userdata.SetValue("RocketDock", "1");
            }
            else
            {
                userdata.SetValue("RocketDock", "0");
            }

            if (!Directory.Exists(Link.install_dir + @"Themes\" + dir + @"\images"))
            {
                Directory.CreateDirectory(Link.install_dir + @"Themes\" + dir + @"\images");
            }

            // copy the file
            File.Copy(Link.install_dir + @"Themes\" + dir + @"\logon\img1.jpg", Link.install_dir + @"Themes\" + dir + @"\images\1.jpg", true);
        }

        /// <summary>
        /// this function loops through every directory in the themes
        /// directory and checks if they have a logon folder, and if
        /// they have logon screens. if they dont, it installs them
        /// </summary>
        // IMPLEMENTED TO ELIMINATE BUGS - 20/02/2014
        public static void RunThemeIntegrity()
        {
            foreach(string s in Directory.GetDirectories(Link.install_dir + "Themes"))
            {
                // if the logon folder doesnt exist
                // or, if it has no logon files
                if(Directory.Exists(s + @"\logon") && Directory.GetFiles(s + @"\logon").Length != 0)
                {
                    continue;
                }
                else
                {
                    InstallTheme(Path.GetFileName(s));
                }
            }
        }
        
        /// <summary>
        /// This function will detete the C:\temp\expo from
        /// the installation process for uninstalling 
        /// </summary>
        public static void DeleteTempFlies()
        {
            try
            {
                // delete the temp files
                if (Directory.Exists(@"C:\temp\expo"))
                {
                    Directory.Delete(@"C:\temp\expo\", true);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// this function converts an image into a logon
        /// screen image. i.e. creates an image which will
        /// fit all screens from its original image
        /// </summary>
        /// <param name="image">the bitmap to edit</param>
        /// <returns>A string filepath to the image</returns>
        private static string CreateLogonImage(Bitmap image)
        {
            Rectangle screenbounds = Screen.PrimaryScreen.Bounds;

            // calculate the scaling factor
            double ratio_x = ((double)screenbounds.Width / image.Width);
            double ratio_y = ((double)screenbounds.Height / image.Height);

            // take the bigger factor of the two, this will guarantee that
            // no part of the image is left uncovered
            double factor = Math.Max(ratio_x, ratio_y);

            // calculate new width and height
            int new_width = (int)(image.Width * factor);
            int new_height = (int)(image.Height * factor);

            // create a new image object to be drawn into from the source
            Bitmap new_image = new Bitmap(new_width, new_height);

            // draw the image into the object
            using (Graphics graphics = Graphics.FromImage(new_image))
            {
                graphics.DrawImage(image, 0, 0, new_width, new_height);
            }

            // now we want to save this image as a jpeg file which is less
            // than 255kb in size, we must convert in this manner as we.
            // cant specify a new filesize
            ImageCodecInfo imagequalityinfo = null;

            // this fetches all codecs on the machine
            ImageCodecInfo[] availablecodecs = ImageCodecInfo.GetImageEncoders();

            // go through them to find the jpg extension
            foreach (ImageCodecInfo imac in availablecodecs)
            {
                if (imac.FormatID == ImageFormat.Jpeg.Guid)
                {
                    imagequalityinfo = imac;
                    break;
                }
            }

            // create an encoder parameter object to bypass it. qaulity of a jpeg bitmap
            // is an integer between 0 and 100
            Encoder encoderobject = Encoder.Quality;

            // create some encoder params
            EncoderParameters encoderparams = new EncoderParameters(1);

            // always create folders before files

            string tempfilename = @"C:\temp\img.jpg";

            // make sure the location is there
            if (!Directory.Exists(@"C\temp"))
            {
                Directory.CreateDirectory(@"C:\temp");
            }

            // start with 80, which seems to sit well with most images
            int qualitynumber = 80;
            EncoderParameter encoder = new EncoderParameter(encoderobject, qualitynumber);
            encoderparams.Param[0] = encoder;

            // save the file
            new_image.Save(tempfilename, imagequalityinfo, encoderparams);

            // check the size of the created file
            FileInfo saved_file = new FileInfo(tempfilename);

            while (saved_file.Length > 261120)
            {
                // decrement the quality factor
                if(qualitynumber > 50)
                { 
                    qualitynumber -= 5;
                }
                else
                {
                    qualitynumber--;
                }
                
                // save the file again
                encoder = new EncoderParameter(encoderobject, qualitynumber);
                encoderparams.Param[0] = encoder;

                new_image.Save(tempfilename, imagequalityinfo, encoderparams);

                // recheck the size
                saved_file = new FileInfo(tempfilename);
            }

            new_image.Dispose();

            // return the location
            return tempfilename;
        }

        // overloaded version of the above function, takes
        // in a string path to an image
        private static string CreateLogonImage(string image)
        {
            using (Bitmap loaded = (Bitmap)Image.FromFile(image))
            {
                return Core.CreateLogonImage(loaded);
            }
        }

        // a theme directory is a single folder name directly inside the theme folder
        private static bool IsThemeDirectoryName(string dir)
        {
            return !string.IsNullOrEmpty(dir)
                && dir.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && dir != "." && dir != "..";
        }
    }
}
