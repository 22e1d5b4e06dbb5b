// Stand-in for opener.exe, the archive tool that ships beside CalmeFen: not this product's code.
// It takes 7-Zip's syntax, x "<archive>" -o<dir> -y, and hands the unpacking on to Debian's 7z.
// Under Mono a Windows path such as C:\temp\expo\1\DesktopBackground is one name in the working
// folder, so each unpacked folder is laid out under that single name, where CalmeFen looks for it.
// Mono also parses a program's arguments as a shell would, dropping each backslash outside quotes
// (C:\temp\expo\1 arrives as C:tempexpo1): such a name is found again in the working folder.
using System.Diagnostics;
using System.IO;

namespace Opener
{
    class Program
    {
        static int Main(string[] args)
        {
            string archive = InWorkingFolder(args[1]);
            string target = InWorkingFolder(args[2].Substring(2));
            string scratch = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Process unpack = Process.Start(new ProcessStartInfo("7z", "x \"" + archive + "\" -o\"" + scratch + "\" -y") { UseShellExecute = false, RedirectStandardOutput = true });
            unpack.StandardOutput.ReadToEnd();
            unpack.WaitForExit();
            if (!Directory.Exists(scratch)) return unpack.ExitCode;

            foreach (string file in Directory.GetFiles(scratch, "*", SearchOption.AllDirectories))
            {
                string folder = target + Path.GetDirectoryName(file).Substring(scratch.Length).Replace('/', '\\');
                Directory.CreateDirectory(folder);
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)), true);
            }
            Directory.Delete(scratch, true);
            return unpack.ExitCode;
        }

        static string InWorkingFolder(string name)
        {
            foreach (string entry in Directory.GetFileSystemEntries("."))
            {
                if (Path.GetFileName(entry).Replace("\\", "") == name.Replace("\\", ""))
                    return Path.GetFileName(entry);
            }
            return name;
        }
    }
}
