/*
 * Runs ExCore_7.exe directly with one switch at a time and checks what it leaves behind: the logon
 * image copied to Background, the OEMBackground flag, and the FenbeNia-Driver autostart value that
 * starts the Manager with /s. The constructor writes three logon images for theme Blue under the
 * (x86) themes folder. The last test reaches ExCore through Core instead, after switching Link to
 * its 64-bit layout.
 */
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace CalmeFen.Tests
{
    /// <summary>ExCore_7.exe run as CalmeFen runs it on 64-bit Windows, with its switch in args[0].</summary>
    public class EcoreTests : Scratch
    {
        const string Themes = @"C:\Program Files (x86)\FenbeNia\themes\";
        const string LogonUI = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Authentication\LogonUI\Background";
        const string Autostart = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        const string Manager = @"""C:\Program Files (x86)\FenbeNia\FenbeNia Manager.exe"" /s";

        public EcoreTests()
        {
            // Each image holds "image n", so an assert can tell which of the three was copied.
            for (int n = 1; n <= 3; n++)
                File.WriteAllText(Themes + @"Blue\logon\img" + n + ".jpg", "image " + n);
        }

        [Fact]
        public void SetLogonShowsTheThemesImageUntilDisableLogon()
        {
            // The switch is followed by the theme folder and the image number, so "Blue 2" copies
            // img2.
            Run("ExCore_7.exe", "/set_logon Blue 2");
            Assert.Equal("image 2", File.ReadAllText(Background));
            Assert.Equal(1, Registry.LocalMachine.OpenSubKey(LogonUI).GetValue("OEMBackground"));
            Assert.Equal(Manager, Registry.LocalMachine.OpenSubKey(Autostart).GetValue("FenbeNia-Driver"));

            // set_logon_if_open acts while the logon is enabled, so it replaces image 2 with image
            // 3.
            Run("ExCore_7.exe", "/set_logon_if_open Blue 3");
            Assert.Equal("image 3", File.ReadAllText(Background));

            Run("ExCore_7.exe", "/disable_logon");
            Assert.Equal(0, Registry.LocalMachine.OpenSubKey(LogonUI).GetValue("OEMBackground"));
            Assert.False(File.Exists(Background));

            // After disable_logon the same switch leaves Background absent.
            Run("ExCore_7.exe", "/set_logon_if_open Blue 1");
            Assert.False(File.Exists(Background));
        }

        [Fact]
        public void ThemeOutsideTheThemesFolderIsRefused()
        {
            // Where "/../x" leads once the themes folder is left.
            File.WriteAllText(@"x\logon\img1.jpg", "outside");

            // "/../x" would leave the themes folder for x in the working folder, so nothing may be
            // copied.
            Run("ExCore_7.exe", "/set_logon /../x 1");

            Assert.False(File.Exists(Background));
        }

        [Fact]
        public void StartupSwitchesAddAndRemoveTheAutostartValue()
        {
            Run("ExCore_7.exe", "/set_startup");
            Assert.Equal(Manager, Registry.LocalMachine.OpenSubKey(Autostart).GetValue("FenbeNia-Driver"));

            // An unknown switch and an empty argument list must both leave the autostart value in
            // place.
            Run("ExCore_7.exe", "/unknown");
            Run("ExCore_7.exe", "");
            Assert.NotNull(Registry.LocalMachine.OpenSubKey(Autostart).GetValue("FenbeNia-Driver"));

            Run("ExCore_7.exe", "/disable_startup");
            Assert.Null(Registry.LocalMachine.OpenSubKey(Autostart).GetValue("FenbeNia-Driver"));
        }

        [Fact]
        public void CalmeFenOn64BitAppliesAndDisablesTheLogonThroughExCore()
        {
            // Creating SysWOW64 before Link.Initialise switches Link to the 64-bit layout, which
            // is why ExCore is installed under Program Files (x86); Scratch resets Link to 32-bit
            // for the next test.
            Directory.CreateDirectory(@"C:\Windows\SysWOW64");
            Link.Initialise();
            Install("ExCore_7.exe", @"C:\Program Files (x86)\FenbeNia\");

            Assert.True(new Cube("Blue Sky", "Blue").ApplyLogon());
            Assert.True(Eventually(() => File.Exists(Background)));
            Assert.Equal("image 1", File.ReadAllText(Background));

            Core.DisableLogonScreen();
            Assert.True(Eventually(() => !File.Exists(Background)));
        }
    }
}
