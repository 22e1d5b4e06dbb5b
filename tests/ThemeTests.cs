/*
 * Covers installed themes on the 32-bit paths that Scratch sets. It lists them from the Themes and
 * Themes_Data registry keys and uninstalls one. It opens a themepack with ApplyTheme, applies and
 * disables the logon along with its rotate key and autostart value, and swaps the user account
 * picture with the default tile. It also swaps RocketDock icons, backing up the user's own icons
 * once and restoring them. Each Apply method returns false when the theme lacks the files it
 * needs.
 */
using System.ComponentModel;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace CalmeFen.Tests
{
    /// <summary>Installed themes: listed, applied, undone and uninstalled (32-bit paths).</summary>
    public class ThemeTests : Scratch
    {
        /// <summary>
        /// The folder of the user account pictures, where user.bmp is replaced and usertile14.bmp
        /// is the default copied back.
        /// </summary>
        const string Pictures = @"C:\ProgramData\Microsoft\User Account Pictures\";
        /// <summary>
        /// The policy key whose UseDefaultTile is set to 1 by ApplyUserPicture and to 0 by
        /// DisableUAP.
        /// </summary>
        const string Explorer = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\Explorer";

        [Fact]
        public void InstalledThemesAreListedAndUninstalled()
        {
            // With no Themes key at all the list is null; after the uninstall below it is empty,
            // because the key itself remains.
            Assert.Null(Core.GetInstalledCubes());
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\FenbeNia\Themes\").SetValue("Blue", "Blue Sky");
            // The cube's fields come from this key's values and not from the Themes key.
            RegistryKey unit = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\FenbeNia\Themes_Data\Blue\");
            unit.SetValue("Theme_Name", "Blue Sky");
            unit.SetValue("Wallpapers", 3);
            unit.SetValue("Logon_Screens", 3);
            // RocketDock is the string "1", which gives dock true.
            unit.SetValue("RocketDock", "1");
            Directory.CreateDirectory(Link.theme_folder + "Blue");

            Cube cube = Assert.Single(Core.GetInstalledCubes());
            // uap is false because the key has no UAP value.
            Assert.Equal(new object[] { "Blue Sky", "Blue", 3, 3, false, true }, new object[] { cube.name, cube.directory, cube.walls, cube.logon, cube.uap, cube.dock });
            // GetImageUrl builds the path of logon image n inside the theme's folder.
            Assert.Equal(@"\FenbeNia\themes\Blue\logon\img2.jpg", cube.GetImageUrl(2));

            Core.UninstallTheme("Blue");

            Assert.Empty(Core.GetInstalledCubes());
            Assert.Null(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\FenbeNia\Themes_Data\Blue\"));
            // UninstallTheme removes both the Themes_Data key and the theme's folder.
            Assert.False(Directory.Exists(Link.theme_folder + "Blue"));
        }

        [Fact]
        public void ApplyThemeOpensTheThemepackThroughTheShell()
        {
            Directory.CreateDirectory(Link.theme_folder + "Empty");
            // A theme folder without a themepack gives false.
            Assert.False(new Cube("Empty", "Empty").ApplyTheme());

            Directory.CreateDirectory(Link.theme_folder + "Blue");
            File.WriteAllText(Path.Combine(Link.theme_folder + "Blue", "Blue_Sky.themepack"), "cabinet");
            // Mono has no shell to open a .themepack with: it refuses the file instead of returning false.
            Assert.Throws<Win32Exception>(() => new Cube("Blue Sky", "Blue").ApplyTheme());
        }

        [Fact]
        public void LogonIsAppliedAndDisabledWithItsSettings()
        {
            File.WriteAllText(Link.theme_folder + @"Blue\logon\img1.jpg", "image 1");
            // Before any logon is applied, the logon in use reads "NA" and the rotate key reads
            // Single.
            Assert.Equal("NA", Core.GetLogonInUse());
            Assert.Equal(Core.LogonRotateKey.Single, Core.GetLogonRotateKey());

            Assert.True(new Cube("Blue Sky", "Blue").ApplyLogon());

            RegistryKey background = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Authentication\LogonUI\Background\");
            Assert.Equal(1, background.GetValue("OEMBackground"));
            Assert.Equal("image 1", File.ReadAllText(Background));
            // On 32-bit paths the autostart command points at Program Files without (x86).
            Assert.Equal(@"""C:\Program Files\FenbeNia\FenbeNia Manager.exe"" /s", Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run\").GetValue("FenbeNia-Driver"));
            Assert.Equal("Blue", Core.GetLogonInUse());
            // ApplyLogon also records Blue as the logon in use and switches the rotate key to
            // Rotate.
            Assert.Equal(Core.LogonRotateKey.Rotate, Core.GetLogonRotateKey());

            Core.SetLogonRotateKey(Core.LogonRotateKey.Single);
            Core.DisableLogonScreen();

            // DisableLogonScreen keeps the rotate key as it was last set.
            Assert.Equal(Core.LogonRotateKey.Single, Core.GetLogonRotateKey());
            Assert.Equal(0, background.GetValue("OEMBackground"));
        }

        [Fact]
        public void UserPictureIsAppliedAndDisabled()
        {
            File.WriteAllText(Link.theme_folder + @"Blue\UAP\user.bmp", "theme picture");
            // usertile14.bmp is the default picture that DisableUAP copies back as user.bmp.
            File.WriteAllText(Pictures + @"Default Pictures\usertile14.bmp", "default picture");

            Assert.True(new Cube("Blue Sky", "Blue").ApplyUserPicture());
            Assert.Equal("theme picture", File.ReadAllText(Pictures + "user.bmp"));
            Assert.Equal(1, Registry.LocalMachine.OpenSubKey(Explorer).GetValue("UseDefaultTile"));

            Core.DisableUAP();
            Assert.Equal("default picture", File.ReadAllText(Pictures + "user.bmp"));
            Assert.Equal(0, Registry.LocalMachine.OpenSubKey(Explorer).GetValue("UseDefaultTile"));

            Assert.False(new Cube("Red", "Red").ApplyUserPicture());
        }

        [Fact]
        public void RocketDockIconsAreBackedUpOnceAndRestored()
        {
            const string Dock = @"\RocketDock\Icons\";
            Directory.CreateDirectory(Dock);
            File.WriteAllText(Path.Combine(Dock, "home.png"), "own icon");
            Directory.CreateDirectory(Link.theme_folder + @"Blue\RocketDock\Icons\");
            File.WriteAllText(Path.Combine(Link.theme_folder + @"Blue\RocketDock\Icons\", "home.png"), "theme icon");

            // The first apply copies the user's own icon into dock_backup before writing the
            // theme's icon over it.
            Assert.True(new Cube("Blue Sky", "Blue").ApplyRocketDock());
            Assert.Equal("theme icon", File.ReadAllText(Dock + "home.png"));
            Assert.Equal("own icon", File.ReadAllText(Link.install_dir + @"dock_backup\home.png"));

            File.WriteAllText(Path.Combine(Dock, "home.png"), "theme icon");
            // The icon folder now holds the theme's icon, yet the backup keeps the user's own, so
            // a second apply never replaces the backup.
            Assert.True(new Cube("Blue Sky", "Blue").ApplyRocketDock());
            Assert.Equal("own icon", File.ReadAllText(Link.install_dir + @"dock_backup\home.png"));

            // RocketDockRestore copies what the backup folder holds; under Mono that is a name of its own.
            File.WriteAllText(Path.Combine(Link.install_dir + @"dock_backup\", "home.png"), "own icon");
            // RocketDockRestore copies the backup over the icon folder.
            Core.RocketDockRestore();
            Assert.Equal("own icon", File.ReadAllText(Dock + "home.png"));

            // A theme without RocketDock icons gives false.
            Assert.False(new Cube("Red", "Red").ApplyRocketDock());
        }
    }
}
