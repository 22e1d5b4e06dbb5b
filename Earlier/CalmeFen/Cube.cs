using System;
using System.Diagnostics;
using System.Linq;
using System.IO;
using Microsoft.Win32;

namespace CalmeFen
{
    public class Cube
    {
        /// <summary>
        /// THE NAME PROPERTY WILL BE TAKEN FROM THE REGISTRY
        /// </summary>
        /// <value>The name.</value>
        public string name { get; set; }

        /// <summary>
        /// The directory of the cube, installed in themes folder
        /// </summary>
        /// <value>The directory.</value>
        public string directory { get; set; }

        /// <summary>
        /// The amount of wallpapers in the extracted folder
        /// </summary>
        /// <value>The walls.</value>
        public int walls { get; set; }

        /// <summary>
        /// The amount of logon screens
        /// </summary>
        /// <value>The logon.</value>
        public int logon { get; set; }

        /// <summary>
        /// Does this pack support a user account picture
        /// </summary>
        /// <value><c>true</c> if uap; otherwise, <c>false</c>.</value>
        public bool uap { get; set; }

        /// <summary>
        /// Does this pack support a rocket dock theme?
        /// </summary>
        /// <value><c>true</c> if dock; otherwise, <c>false</c>.</value>
        public bool dock { get; set; }

        /// <summary>
        /// default constructor
        /// </summary>
        public Cube()
        {
            name = "";
            directory = "notset";
            walls = 0;
            logon = 0;
            uap = false;
            dock = false;
        }

        /// <summary>
        /// overloaded constructor
        /// </summary>
        /// <param name="n">name of cube</param>
        /// <param name="d">directory of cube</param>
        /// <param name="w">wallpapers</param>
        /// <param name="l">logons</param>
        /// <param name="u">uap</param>
        /// <param name="r">rockedocks</param>
        public Cube(string n, string d, int w = 0, int l = 0, bool u = false, bool r = false)
        {
            name = n;
            directory = d;
            walls = w;
            logon = l;
            uap = u;
            dock = r;
        }

        /// <summary>
        /// retrieves a threadprint image from the current cube
        /// 5 Dec 2013
        /// </summary>
        /// <value>The image URL.</value>
        public string GetImageUrl(int image = 1)
        {
            return Link.theme_folder + directory + @"\logon\img" + Convert.ToString(image) + @".jpg";
        }

        /// <summary>
        /// this function will create and open one of the .themepack
        /// files inside the themes folder, allowing the user to
        /// select it (it *could* decompile them)
        /// <returns></returns>
        /// 17 Dec 2013 - upadte - now returns true if it could find a themepack
        /// </summary>
        public bool ApplyTheme()
        {
            // get the files
            string[] filesin = Directory.GetFiles(Link.theme_folder + directory);

            foreach (string s in filesin)
            {
                // if this is a themepack or a deskthemepack
                if (Path.GetExtension(s) == ".themepack" || Path.GetExtension(s) == ".deskthemepack")
                {
                    // then open this
                    Process.Start(s);
                    return true;
                }
            }

            return false;

        }

        /// <summary>
        /// this function will execute ecore (ExCore_7.exe) with its
        /// /set_logon switch, the current theme directory name
        /// variable and the first logon image, 1
        /// <returns>success boolean</returns>
        /// </summary>
        public bool ApplyLogon()
        {
            // if the key is null, we were unable to create our subkesey
            RegistryKey logon_key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\FenbeNia\data");

            if (logon_key == null)
            {
                return false;
            }

            // set our registry entries
            logon_key.SetValue("Logon_folder", directory);
            logon_key.SetValue("Logon_Count", 1);

            Process.Start(Link.install_dir + @"ExCore_7.exe", "/set_logon \"" + directory + "\" 1");

            return true;
        }

        /// <summary>
        /// simple enough. takes the png file which is inside the theme fold
        /// and copies it over top of the defaul one
        /// <returns></returns>
        /// 17 Dec 2013 - now returns true if it was successful
        /// </summary>
        public bool ApplyUserPicture()
        {
            try
            {
                // copy the image over - we dont need to save it, we just replace it at this
                // point
                File.Copy(Link.theme_folder + directory + Link.uapfile, @"C:\ProgramData\Microsoft\User Account Pictures\user.png", true);

                // write this version into our registry
                RegistryKey cubereg = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\Explorer");
                cubereg.SetValue("UseDefaultTile", 1);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// this function will 
        /// 1) backup existing dock icons
        /// 2) overwriting existing dock icons
        /// 17 Dec 2013 - now returns true if it was successful
        /// </summary>
        /// <returns>true on success</returns>
        public bool ApplyRocketDock()
        {
            // open a try bracket - dont want to go off a rail here
            try
            {
                // if the directory doesnt exist, then simply create it and copy the images over
                if (!Directory.Exists(Link.install_dir + @"dock_backup\"))
                {
                    // create the directory
                    Directory.CreateDirectory(Link.install_dir + @"dock_backup\");

                    // get an array of the current rocket dock icons
                    string[] currenticons = Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\RocketDock\Icons\");

                    // for each one, backup the image
                    foreach (string s in currenticons)
                    {
                        // copy
                        File.Copy(s, Link.install_dir + @"dock_backup\" + Path.GetFileName(s));
                    }
                }

                // repeat the process - this time for the icons inside the theme pack
                string[] newicons = Directory.GetFiles(Link.theme_folder + directory + @"\RocketDock\Icons\");

                // for each one, backup the image
                foreach (string s in newicons)
                {
                    // copy, overwriting instead
                    File.Copy(s, Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\RocketDock\Icons\" + Path.GetFileName(s), true);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
