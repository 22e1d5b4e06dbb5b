using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;
using Xunit;

// The tests share the working folder and the registry of one process: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalmeFen.Tests
{
    /// <summary>
    /// Each test runs in a new scratch working folder, where under Mono a Windows path of the code,
    /// such as \FenbeNia\themes\Blue, is one name; the registry is a scratch MONO_REGISTRY_PATH,
    /// emptied before each test and shared with the programs that the test starts.
    /// </summary>
    public abstract class Scratch : IDisposable
    {
        /// <summary>The logon screen's image, under System32 (here "").</summary>
        protected const string Background = @"\oobe\info\backgrounds\backgroundDefault.jpg";
        static readonly string Root = Path.Combine(Path.GetTempPath(), "fenbenia-tests-" + Process.GetCurrentProcess().Id);
        static readonly string RegistryPath = Path.Combine(Root, "registry");
        static readonly string[] Link32 = { Link.install_dir, Link.theme_folder, Link.hive_local };
        readonly string previous = Environment.CurrentDirectory;
        protected readonly string Folder = Path.Combine(Root, Guid.NewGuid().ToString("N"));

        static Scratch()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", RegistryPath);
        }

        protected Scratch()
        {
            Directory.CreateDirectory(Folder);
            Environment.CurrentDirectory = Folder;
            SyncRegistry();
            if (Directory.Exists(RegistryPath))
                Directory.Delete(RegistryPath, true);
            Link.install_dir = Link32[0];
            Link.theme_folder = Link32[1];
            Link.hive_local = Link32[2];
            Link.Is32 = true;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = previous;
            Directory.Delete(Folder, true);
        }

        protected static string Built(string file)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);
        }

        /// <summary>
        /// Puts a built program where the code starts it from: Process.Start drops the drive letter
        /// and reads backslashes as slashes, then Mono loads the program by the name as given,
        /// which with a drive letter is one name in the working folder.
        /// </summary>
        protected static void Install(string program, string windowsFolder)
        {
            string mapped = windowsFolder.Substring(windowsFolder.IndexOf('\\')).Replace('\\', '/');
            Directory.CreateDirectory(mapped);
            File.Copy(Built(program), mapped + program, true);
            if (windowsFolder.Contains(":"))
                File.Copy(Built(program), windowsFolder + program, true);
        }

        /// <summary>
        /// Puts opener.exe where the code starts it (\FenbeNia\), behind a script that first waits a
        /// second, as an unpacking that takes longer than half a second.
        /// </summary>
        protected static void InstallSlowOpener()
        {
            Directory.CreateDirectory("/FenbeNia");
            File.WriteAllText("/FenbeNia/opener.exe", "#!/bin/sh\nsleep 1\nexec mono \"" + Built("opener.exe") + "\" \"$@\"\n");
            using (Process chmod = Process.Start(new ProcessStartInfo("chmod", "+x /FenbeNia/opener.exe") { UseShellExecute = false }))
                chmod.WaitForExit();
        }

        /// <summary>A real .themepack, a cabinet made with gcab, with wallpapers in DesktopBackground.</summary>
        protected void ThemePack(string dir, params Color[] wallpapers)
        {
            string parts = Path.Combine(Folder, "parts-" + dir);
            Directory.CreateDirectory(Path.Combine(parts, "DesktopBackground"));
            string names = "";
            for (int n = 0; n < wallpapers.Length; n++)
            {
                names += " DesktopBackground/wall" + n + ".jpg";
                Picture(Path.Combine(parts, "DesktopBackground", "wall" + n + ".jpg"), wallpapers[n], ImageFormat.Jpeg, 800, 600);
            }
            Directory.CreateDirectory(Link.theme_folder + dir);
            string pack = Path.Combine(Folder, Link.theme_folder + dir, dir + ".themepack");
            using (Process gcab = Process.Start(new ProcessStartInfo("gcab", "-c \"" + pack + "\"" + names) { WorkingDirectory = parts, UseShellExecute = false }))
                gcab.WaitForExit();
        }

        /// <summary>Runs a built program in the working folder, waits for it and gives its exit code.</summary>
        protected static int Run(string program, string args)
        {
            SyncRegistry();
            using (Process p = Process.Start(new ProcessStartInfo(Built(program), args) { UseShellExecute = false }))
            {
                p.WaitForExit();
                SyncRegistry();
                return p.ExitCode;
            }
        }

        /// <summary>Waits up to 20 s for what a program that the code started does.</summary>
        protected static bool Eventually(Func<bool> done)
        {
            for (int i = 0; i < 200 && !done(); i++)
                Thread.Sleep(100);
            return done();
        }

        /// <summary>
        /// Under Mono this process keeps each registry key that it opened in memory, under the name
        /// it was opened by (with or without a last backslash), and writes it out seconds later.
        /// This writes them all out and forgets them, so that the registry is read again from disk,
        /// where the programs that a test starts find it and leave it.
        /// </summary>
        protected static void SyncRegistry()
        {
            Type handler = typeof(RegistryKey).Assembly.GetType("Microsoft.Win32.KeyHandler");
            lock (handler)
            {
                Hashtable keys = (Hashtable)handler.GetField("dir_to_handler", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                foreach (object key in keys.Values)
                    handler.GetMethod("Flush").Invoke(key, null);
                keys.Clear();
                ((Hashtable)handler.GetField("key_to_handler", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
            }
        }

        protected static void Picture(string file, Color color, ImageFormat format, int width = 64, int height = 48)
        {
            using (Bitmap image = new Bitmap(width, height))
            {
                Graphics.FromImage(image).Clear(color);
                image.Save(file, format);
            }
        }
    }
}
