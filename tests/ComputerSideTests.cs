/*
 * Checks the rows DiskDriver lists for mp3 files written to a fresh folder for each test, which
 * TearDown deletes with its contents. Each test builds a file from a tag and frame bytes and
 * compares the cells in the list's column order.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NUnit.Framework;

namespace GoGearManager.Tests
{
    [TestFixture]
    public class ComputerSideTests
    {
        private string m_folder;

        [SetUp]
        public void SetUp()
        {
            m_folder = Mp3.NewFolder();
        }

        [TearDown]
        public void TearDown()
        {
            Directory.Delete(m_folder, true);
        }

        /// <summary>The cells of the row that DiskDriver lists for the file.</summary>
        private string[] Row(string name)
        {
            ListView list = new ListView();
            // Only the folder matters here; Row finds the file's item by its text, so other files
            // in the listing do not disturb it.
            new DiskDriver(new DriveInfo("/")).LoadListview(list, new DirectoryInfo(m_folder));
            ListViewItem item = list.Items.Cast<ListViewItem>().Single(i => i.Text == name);
            Assert.AreEqual(name, (item.Tag as Song).FileName);
            return item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray();
        }

        [Test]
        public void ListsAnMp3WithItsTagAndFrameValues()
        {
            Mp3.Write(m_folder, "song.mp3", Mp3.Tag(3, "TIT2", "First Song", "TPE1", "The Testers", "TALB", "Demo",
                "TCON", "Rock", "TYER", "2001", "TRCK", "3/12"), Mp3.Frames(960));
            File.WriteAllText(Path.Combine(m_folder, "notes.txt"), "not a song");

            // 0:25 is the audio bytes after the first header, times 8, divided by 128000; 25 s
            // means between 400000 and 415999 bytes.
            CollectionAssert.AreEqual(new[] { "song.mp3", "3", "The Testers", "First Song", "Demo", "0:25", "2001", "128", "44100", "mp3", "Rock" }, Row("song.mp3"));
        }

        [Test]
        public void ReadsA24TagWithSynchsafeSizesAndUtf16Text()
        {
            // a frame over 127 bytes: its synchsafe size differs from the plain number
            string title = new string('é', 100);
            Mp3.Write(m_folder, "v24.mp3", Mp3.Tag(4, "TIT2", title, "TPE1", "Bänd", "TDRC", "2004-05-01"), Mp3.Frames(2));

            string[] row = Row("v24.mp3");
            Assert.AreEqual(new[] { "Bänd", title }, row.Skip(2).Take(2).ToArray());
            // With no TYER the year comes from TDRC, and only its leading digits count.
            Assert.AreEqual("2004", row[6]);
        }

        [Test]
        public void AFileWithoutTagIsNamedAfterItsFile()
        {
            Mp3.Write(m_folder, "bare.mp3", Mp3.Frames(2));

            string[] row = Row("bare.mp3");
            Assert.AreEqual(new[] { "No Artist Found", "bare.mp3" }, row.Skip(2).Take(2).ToArray());
            Assert.AreEqual("128", row[7]);
        }

        [Test]
        public void AFileWithoutFrameHasNoBitRate()
        {
            // 500 zero bytes hold no sync byte, so the frame search runs to the stream's end.
            // Time, bit rate and sampling rate stay 0 and show as empty cells.
            Mp3.Write(m_folder, "silent.mp3", Mp3.Tag(3, "TIT2", "Silence"), new byte[500]);

            string[] row = Row("silent.mp3");
            Assert.AreEqual("Silence", row[3]);
            Assert.AreEqual(new[] { "", "", "" }, new[] { row[5], row[7], row[8] });
        }
    }
}
