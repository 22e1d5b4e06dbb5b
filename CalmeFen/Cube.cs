/*
 * Holds one installed theme as read by Core.GetInstalledCubes and applies its parts to the
 * machine: the desktop theme pack, the logon background, the user account picture and the dock
 * icons. Each Apply method reports success as a bool and catches its own errors, except
 * ApplyTheme, which lets file errors propagate.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using Microsoft.Win32;


namespace CalmeFen
{
    public class Cube
    {
        public string name { get; set; }
        public string directory { get; set; }
        /// <summary>
        /// Number of desktop backgrounds and logon images recorded at install; Core.InstallTheme
        /// makes the two equal.
        /// </summary>
        public int walls { get; set; }
        public int logon { get; set; }
        public bool uap { get; set; }
        public bool dock { get; set; }

        public Cube()
        {
            name = @"";
            directory = @"notset";
            walls = 0;
            logon = 0;
            uap = false;
            dock = false;
        }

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
        /// Path of the 1-based logon image N, matching the img1..imgN files written by
        /// Core.InstallTheme.
        /// </summary>
        public string GetImageUrl(int image = 1)
        {
            return Link.theme_folder + directory + @"\logon\img" + Convert.ToString(image) + ".jpg";
        }

        public bool ApplyTheme()//Apply to user
        {
            //Find the themepack in the theme folder
            string[] tcontents = Directory.GetFiles(Link.theme_folder + directory);

            foreach (string item in tcontents)
            {
                if (Path.GetExtension(item) == ".themepack" || Path.GetExtension(item) == ".deskthemepack")
                {
                    // Opens the pack through the shell's file association, which applies it as a
                    // Windows theme. Only the first matching file is used.
                    Process.Start(item);
                    return true;
                }
            }

            return false; //Didn't install
        }//End ApplyTheme

        /// <summary>
        /// Switches the logon mode to Rotate and resets Logon_Count to 1, so the next
        /// Core.RotateLogon moves to image 2. On 32-bit systems it copies img1 as the logon
        /// background and adds a Run entry. On 64-bit systems it passes the folder and image 1 to
        /// ExCore_7.exe.
        /// </summary>
        public bool ApplyLogon()
        {
            try
            {
                Core.SetLogonRotateKey(Core.LogonRotateKey.Rotate);
                RegistryKey rkey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\FenbeNia\data");

                RegistryKey bkey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Authentication\LogonUI\Background\");
                rkey.SetValue("Logon_folder", directory);

                rkey.SetValue("Logon_Count", 1);
                if (Link.Is32)//32bit code
                {
                    bkey.SetValue("OEMBackground", 1);
                    string settodir = Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\oobe\info\backgrounds";
                    if (!Directory.Exists(settodir))
                        Directory.CreateDirectory(settodir);
                    File.Copy(Link.theme_folder + directory + @"\logon\img1.jpg", settodir + @"\backgroundDefault.jpg", true);

                    RegistryKey autostart = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run\");
                    autostart.SetValue("FenbeNia-Driver", @"""C:\Program Files\FenbeNia\FenbeNia Manager.exe"" /s");

                }
                else
                {
                    Process.Start(Link.install_dir + @"ExCore_7.exe", "/set_logon \"" + directory + "\" 1");
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool ApplyUserPicture()
        {
            try
            {
                File.Copy(Link.theme_folder + directory + Link.uapfile, @"C:\ProgramData\Microsoft\User Account Pictures\user.bmp", true);

                RegistryKey kkey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\Explorer");
                kkey.SetValue("UseDefaultTile", 1);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool ApplyRocketDock()
        {
            try
            {

                // The current icons are backed up only when no backup folder exists yet. Later
                // themes therefore never overwrite the first backup, which Core.RocketDockRestore
                // restores.
                if (!Directory.Exists(Link.install_dir + @"dock_backup\"))
                {
                    Directory.CreateDirectory(Link.install_dir + @"dock_backup\");
                    string[] currenticons = Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)+@"\RocketDock\Icons\");
                    foreach (string d in currenticons)
                    {
                        File.Copy(d, Link.install_dir + @"dock_backup\" + Path.GetFileName(d));
                    }
                }
                string[] newicons = Directory.GetFiles(Link.theme_folder + directory + @"\RocketDock\Icons\");
                foreach (string d in newicons)
                {
                    File.Copy(d, Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\RocketDock\Icons\" + Path.GetFileName(d), true);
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
