/*
 * Runs the Core, Cube and Link of the assembly under the Earlier alias in three cases: applying
 * and disabling the logon through ExCore_7.exe, installing a themepack through the slow opener,
 * and rejecting a theme Dir that leaves the themes folder. The using aliases keep these types
 * apart from the ones the other test classes use.
 */
extern alias Earlier;
using System.Drawing;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace CalmeFen.Tests
{
    using EarlierCore = Earlier::CalmeFen.Core;
    using EarlierCube = Earlier::CalmeFen.Cube;
    using EarlierLink = Earlier::CalmeFen.Link;

    /// <summary>The earlier build (Earlier/CalmeFen), where its code differs from the later one's.</summary>
    public class EarlierBuildTests : Scratch
    {

        [Fact]
        public void LogonIsAppliedAndDisabledThroughExCore()
        {
            Install("ExCore_7.exe", EarlierLink.install_dir);
            // The (x86) themes path used here is where ExCore reads, which under Mono is one name
            // in the working folder.
            File.WriteAllText(@"C:\Program Files (x86)\FenbeNia\themes\Blue\logon\img1.jpg", "image 1");

            Assert.True(new EarlierCube("Blue Sky", "Blue").ApplyLogon());
            // ApplyLogon can return before ExCore has copied the image, so the test polls.
            Assert.True(Eventually(() => File.Exists(Background)));
            Assert.Equal("image 1", File.ReadAllText(Background));

            EarlierCore.DisableLogonScreen();
            Assert.True(Eventually(() => !File.Exists(Background)));
        }

        [Fact]
        public void InstallRegistersTheThemeOnceItsPackIsUnpacked()
        {
            InstallSlowOpener();
            ThemePack("Blue_Sky", Color.Blue, Color.Navy);

            EarlierCore.InstallTheme("Blue_Sky");

            // Here Wallpapers is read as the string "2", where InstallTests reads the number 2.
            Assert.Equal("2", Registry.LocalMachine.OpenSubKey(@"SOFTWARE\FenbeNia\Themes_Data\Blue_Sky").GetValue("Wallpapers"));
            // The opener waits a second, yet the image exists as soon as InstallTheme returns, so
            // the install waits for the unpacking to finish.
            Assert.True(File.Exists(@"\FenbeNia\Themes\Blue_Sky\logon\img2.jpg"));
        }

        [Fact]
        public void ThemeDirectoryMustBeOneFolderName()
        {
            File.WriteAllText("hive.xml", "<CalmeFen rev=\"1\" count=\"2\">"
                + "<Cell><Name>Escape</Name><Dir>/../x</Dir><URL>u</URL><Image>x.jpg</Image></Cell>"
                + "<Cell><Name>Blue Sky</Name><Dir>Blue</Dir><URL>u</URL><Image>blue.jpg</Image></Cell></CalmeFen>");
            Assert.Equal(new[] { "Blue" }, EarlierCore.ReadHive("hive.xml").Select(i => i.directory));

            Directory.CreateDirectory("x");
            EarlierCore.UninstallTheme("/../x");
            // Uninstalling "/../x" must leave the folder x in the working folder untouched.
            Assert.True(Directory.Exists("x"));
        }
    }
}
