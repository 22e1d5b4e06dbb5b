/*
 * Starts FenbeNia Manager.exe /s the way sign-in does. While the rotate key is Rotate, each run
 * moves Logon_Count on within the theme's Logon_Screens, wrapping from 3 back to 1, and copies
 * that image to Background. Under Single the run leaves both the count and the image as they were.
 * A failed rotation is still logged with exit code 0.
 */
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace CalmeFen.Tests
{
    /// <summary>FenbeNia Manager.exe /s, as Windows starts it at each sign-in (32-bit paths).</summary>
    public class ManagerTests : Scratch
    {
        const string Data = @"SOFTWARE\FenbeNia\data";

        [Fact]
        public void EachSignInShowsTheNextLogonImageWhileTheKeyIsRotate()
        {
            for (int n = 1; n <= 3; n++)
                File.WriteAllText(Link.theme_folder + @"Blue\logon\img" + n + ".jpg", "image " + n);
            // Logon_Screens 3 sets where the count wraps.
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\FenbeNia\Themes_Data\Blue").SetValue("Logon_Screens", 3);
            // ApplyLogon shows img1 and sets the rotate key to Rotate, so the first sign-in moves
            // on to 2.
            Assert.True(new Cube("Blue Sky", "Blue").ApplyLogon());

            // 2, 3, 1: the count starts at 1 after ApplyLogon and wraps once it passes 3.
            foreach (int n in new[] { 2, 3, 1 })
            {
                Assert.Equal(0, Run("FenbeNia Manager.exe", "/s"));
                Assert.Equal(n, Registry.LocalMachine.OpenSubKey(Data).GetValue("Logon_Count"));
                Assert.Equal("image " + n, File.ReadAllText(Background));
            }

            Core.SetLogonRotateKey(Core.LogonRotateKey.Single);
            Run("FenbeNia Manager.exe", "/s");
            Assert.Equal(1, Registry.LocalMachine.OpenSubKey(Data).GetValue("Logon_Count"));
            Assert.Equal("image 1", File.ReadAllText(Background));
        }

        [Fact]
        public void WithoutALogonThemeTheFailureIsLogged()
        {
            // Rotate is set with no theme applied, so RotateLogon has nothing to show.
            Core.SetLogonRotateKey(Core.LogonRotateKey.Rotate);

            // The Manager still exits with 0; the failure only appears in the log.
            Assert.Equal(0, Run("FenbeNia Manager.exe", "/s"));

            // The log is named from the working folder with a Windows separator.
            Assert.Contains("RotateLogon(): ", File.ReadAllText(Folder + @"\logs.log"));
        }
    }
}
