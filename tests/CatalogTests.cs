/*
 * Tests Core's theme catalog. ReadHive turns a hive XML file of Cell entries into Ion items,
 * dropping themes already installed and any Dir that is not one folder name. DownloadIonImages
 * saves the missing images, DownloadFile reports whether a copy succeeded, and CheckIfUpdated
 * compares the rev attributes of two hives. Every file is written into the scratch working folder
 * that Scratch sets up for each test. The Earlier alias lets one test run the same short hive
 * through a second ReadHive.
 */
extern alias Earlier;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace CalmeFen.Tests
{
    /// <summary>The catalog of themes to download (hive.xml) and the update check.</summary>
    public class CatalogTests : Scratch
    {
        static string Cell(string name, string dir, string image)
        {
            // Joins the parts as plain strings with no escaping, so name, dir and image must not
            // contain XML markup characters.
            return "<Cell><Name>" + name + "</Name><Dir>" + dir + "</Dir><URL>http://themes/" + dir + "</URL><Image>" + image + "</Image></Cell>";
        }

        [Fact]
        public void HiveGivesTheThemesNotInstalledAndTheirImagesAreDownloaded()
        {
            // The served folder holds red.jpg, reached below through a file URI, so Red can be
            // downloaded without a web server.
            string images = Path.Combine(Folder, "served");
            Directory.CreateDirectory(images);
            File.WriteAllText(Path.Combine(images, "red.jpg"), "red");
            // blue.jpg already sits in data\images, so Blue is read as downloaded without fetching
            // anything.
            File.WriteAllText(Link.install_dir + @"data\images\blue.jpg", "blue");
            // A Green folder in theme_folder makes Green count as installed, which keeps it out of
            // the result.
            Directory.CreateDirectory(Link.theme_folder + "Green");
            File.WriteAllText("hive.xml", "<CalmeFen rev=\"3\" count=\"4\">"
                + Cell("Blue Sky", "Blue", "http://themes/blue.jpg")
                + Cell("Green Hill", "Green", "http://themes/green.jpg")
                + Cell("Escape", "/../x", "http://themes/x.jpg")
                + Cell("Red Rock", "Red", new Uri(Path.Combine(images, "red.jpg")).AbsoluteUri)
                + "</CalmeFen>");

            List<Ion> ions = Core.ReadHive("hive.xml");

            // Of the four cells, Green is dropped as installed and "/../x" is dropped as not one
            // folder name, leaving Blue and Red in the hive's order.
            Assert.Equal(new[] { "Blue", "Red" }, ions.Select(i => i.directory));
            Assert.Equal(new[] { true, false }, ions.Select(i => i.downloaded));
            Assert.Equal("Red Rock", ions[1].name);

            // DownloadIonImages takes the list by ref; Join waits for it, so the asserts below see
            // its result.
            Thread download = new Thread(() => Core.DownloadIonImages(ref ions));
            download.Start();
            download.Join();

            Assert.True(ions[1].downloaded);
            Assert.Equal("red", File.ReadAllText(Link.install_dir + @"data\images\red.jpg"));
            // A fresh read now marks every Ion as downloaded, so the flag follows the image files
            // on disk.
            Assert.All(Core.ReadHive("hive.xml"), i => Assert.True(i.downloaded));
        }

        [Fact]
        public void HiveThatEndsEarlyGivesTheCellsItHolds()
        {
            // count says 3 but only one Cell follows, so ReadHive must stop at the end of the file
            // and not wait for more cells.
            File.WriteAllText("short.xml", "<CalmeFen rev=\"3\" count=\"3\">" + Cell("Blue Sky", "Blue", "blue.jpg") + "</CalmeFen>");
            File.WriteAllText("other.xml", "<Catalog />");

            // Both ReadHive methods must meet the same expectations.
            foreach (Func<string, IEnumerable<string>> read in new Func<string, IEnumerable<string>>[] {
                file => Core.ReadHive(file).Select(i => i.directory),
                file => Earlier::CalmeFen.Core.ReadHive(file).Select(i => i.directory) })
            {
                Assert.Equal(new[] { "Blue" }, Directories(read, "short.xml"));
                Assert.Empty(Directories(read, "other.xml"));
            }
        }

        /// <summary>Reads a hive on a thread of its own, which must end within 5 s.</summary>
        static string[] Directories(Func<string, IEnumerable<string>> read, string hive)
        {
            string[] directories = null;
            // The thread is a background thread, so a read that never ends cannot keep the test
            // process alive.
            Thread reading = new Thread(() => directories = read(hive).ToArray()) { IsBackground = true };
            reading.Start();
            Assert.True(reading.Join(5000), "ReadHive is still reading " + hive);
            return directories;
        }

        [Fact]
        public void DownloadFileSaysWhetherItGotTheFile()
        {
            File.WriteAllText("source.xml", "<CalmeFen rev=\"4\" count=\"0\" />");

            Assert.True(Core.DownloadFile(new Uri(Path.Combine(Folder, "source.xml")).AbsoluteUri, "copy.xml"));
            Assert.Equal("<CalmeFen rev=\"4\" count=\"0\" />", File.ReadAllText("copy.xml"));
            // Port 1 on localhost is expected to refuse the connection; DownloadFile must return
            // false instead of throwing.
            Assert.False(Core.DownloadFile("http://localhost:1/hive.xml", "none.xml"));
        }

        [Fact]
        public void UpdatedOnlyWhenTheNewRevisionIsHigher()
        {
            File.WriteAllText("rev3.xml", "<CalmeFen rev=\"3\" count=\"0\" />");
            File.WriteAllText("rev4.xml", "<CalmeFen rev=\"4\" count=\"0\" />");

            // Only a strictly higher rev counts as an update: 4 after 3 is true, while 3 after 4,
            // or 4 after 4, is false.
            Assert.True(Core.CheckIfUpdated("rev3.xml", "rev4.xml"));
            Assert.False(Core.CheckIfUpdated("rev4.xml", "rev3.xml"));
            Assert.False(Core.CheckIfUpdated("rev4.xml", "rev4.xml"));
            // A missing new file gives false rather than an exception.
            Assert.False(Core.CheckIfUpdated("rev3.xml", "missing.xml"));
        }
    }
}
