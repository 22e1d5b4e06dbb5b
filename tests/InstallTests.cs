/*
 * Installs a gcab-built themepack with Core.InstallTheme and checks the result: the theme's name
 * under Themes, its counts and UAP flag under Themes_Data, logon JPEGs at least as large as the
 * primary screen but under about 250 KB, wallpapers in images and a user picture converted to bmp.
 * It also covers RunThemeIntegrity and DeleteTempFlies. The constructor installs the slow opener,
 * so each install waits on an unpacking that takes a second.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace CalmeFen.Tests
{
    /// <summary>Installing a theme from the .themepack in its folder, through opener.exe (stubs/opener).</summary>
    public class InstallTests : Scratch
    {
        public InstallTests()
        {
            InstallSlowOpener();
        }

        [Fact]
        public void InstallMakesScreenSizedLogonImagesAndRegistersTheTheme()
        {
            // Two 800x600 wallpapers make the counts of 2 expected below.
            ThemePack("Blue_Sky", Color.Blue, Color.Navy);
            // A red PNG in UAP is what turns into user.bmp and sets UAP to "1".
            Picture(Link.install_dir + @"Themes\Blue_Sky\UAP\user.png", Color.Red, ImageFormat.Png);

            Core.InstallTheme("Blue_Sky");

            Assert.Equal("Blue Sky", Registry.LocalMachine.OpenSubKey(@"SOFTWARE\FenbeNia\Themes").GetValue("Blue_Sky"));
            RegistryKey unit = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\FenbeNia\Themes_Data\Blue_Sky");
            // Both counts equal the number of wallpapers, with one logon image made for each
            // wallpaper.
            Assert.Equal(2, unit.GetValue("Wallpapers"));
            Assert.Equal(2, unit.GetValue("Logon_Screens"));
            Assert.Equal("1", unit.GetValue("UAP"));
            Rectangle screen = Screen.PrimaryScreen.Bounds;
            foreach (string n in new[] { "1", "2" })
            {
                string logon = Link.install_dir + @"Themes\Blue_Sky\logon\img" + n + ".jpg";
                // Each logon image must be between 1 and 249500 bytes.
                Assert.InRange(new FileInfo(logon).Length, 1, 249500);
                using (Image image = Image.FromFile(logon))
                {
                    Assert.Equal(ImageFormat.Jpeg, image.RawFormat);
                    // Logon images are scaled to at least the primary screen's width and height,
                    // even though the wallpapers are 800x600.
                    Assert.True(image.Width >= screen.Width && image.Height >= screen.Height);
                }
            }
            Assert.True(File.Exists(Link.install_dir + @"Themes\Blue_Sky\images\1.jpg"));
            Assert.True(File.Exists(Link.install_dir + @"Themes\Blue_Sky\UAP\user.bmp"));

            // InstallTheme wrote "Themes", GetInstalledCubes reads "Themes\": two keys in Mono's memory.
            SyncRegistry();
            Cube cube = Assert.Single(Core.GetInstalledCubes());
            // dock is false because the install writes no RocketDock value.
            Assert.Equal(new object[] { "Blue Sky", "Blue_Sky", 2, 2, true, false }, new object[] { cube.name, cube.directory, cube.walls, cube.logon, cube.uap, cube.dock });
        }

        [Fact]
        public void IntegrityReinstallsEveryThemeWithoutLogonImages()
        {
            // RunThemeIntegrity lists install_dir + "Themes"; the first theme it meets has its logon images.
            string themes = Link.install_dir + "Themes";
            Directory.CreateDirectory(Path.Combine(themes, "One"));
            Directory.CreateDirectory(Path.Combine(themes, "Two"));
            // The test takes GetDirectories' order as it comes, so it matches the order
            // RunThemeIntegrity meets.
            string[] order = Directory.GetDirectories(themes);
            string complete = order[0], missing = Path.GetFileName(order[1]);
            Directory.CreateDirectory(complete + @"\logon");
            File.WriteAllText(Path.Combine(complete + @"\logon", "img1.jpg"), "done");
            // Under Mono that logon folder is one more name beside the themes, listed as a theme with no themepack.
            Directory.CreateDirectory(Link.theme_folder + Path.GetFileName(complete) + @"\logon");
            // Only the theme without logon images gets a themepack, so only its reinstall can
            // succeed.
            ThemePack(missing, Color.Green);

            Core.RunThemeIntegrity();

            Assert.True(File.Exists(Link.install_dir + @"Themes\" + missing + @"\logon\img1.jpg"));
            // A green single-wallpaper pack gives Logon_Screens 1.
            Assert.Equal(1, Registry.LocalMachine.OpenSubKey(@"SOFTWARE\FenbeNia\Themes_Data\" + missing).GetValue("Logon_Screens"));
        }

        [Fact]
        public void TempFilesAreDeleted()
        {
            Directory.CreateDirectory(@"C:\temp\expo");
            // What it deletes: under Mono a name of its own.
            Directory.CreateDirectory(@"C:\temp\expo\");

            Core.DeleteTempFlies();

            // The temp folder must be gone after DeleteTempFlies.
            Assert.False(Directory.Exists(@"C:\temp\expo\"));
        }
    }
}
