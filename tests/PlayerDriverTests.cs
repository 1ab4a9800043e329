/*
 * Runs SA260Driver against a player made before each test, with one tagged mp3 in a fresh computer
 * folder. CopySongToRock puts that song in the Rock folder. Songs reads a folder's songs back as
 * the KeySong objects held in the list rows, so each test checks both the files under the audio
 * folder and the database rows.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NUnit.Framework;

namespace GoGearManager.Tests
{
    [TestFixture]
    public class PlayerDriverTests
    {
        private string m_music;
        private SA260Driver m_driver;

        [SetUp]
        public void SetUp()
        {
            Player.Make();
            m_driver = new SA260Driver(new DriveInfo("/"));
            m_music = Mp3.NewFolder();
            Mp3.Write(m_music, "song.mp3", Mp3.Tag(3, "TIT2", "First Song", "TPE1", "The Testers"), Mp3.Frames(4));
        }

        [TearDown]
        public void TearDown()
        {
            // The driver is disposed before Player.Remove runs.
            m_driver.Dispose();
            Player.Remove();
            Directory.Delete(m_music, true);
        }

        private SA260Driver.ActionReport CopySongToRock()
        {
            // The song's folder is passed as the source, and Player.Rock as the id of the target
            // folder.
            return m_driver.CopyFromDisk(new Song(new FileInfo(Path.Combine(m_music, "song.mp3"))), new DirectoryInfo(m_music), Player.Rock);
        }

        private KeySong[] Songs(int dirId)
        {
            ListView list = new ListView();
            m_driver.LoadListview(list, dirId);
            return list.Items.Cast<ListViewItem>().Select(i => i.Tag as KeySong).ToArray();
        }

        [Test]
        public void CopyFromDiskPutsTheFileAndARowOnThePlayer()
        {
            SA260Driver.ActionReport report = CopySongToRock();

            Assert.AreEqual(SA260Driver.DiskResult.Ok, report.result);
            Assert.IsTrue(File.Exists(Player.Audio + "/Rock/song.mp3"));
            KeySong song = Songs(Player.Rock).Single();
            // The id the copy reports is the one the row was stored under.
            Assert.AreEqual(report.actions.Single().songId, song.SongId);
            Assert.AreEqual(new[] { "The Testers", "First Song", "song.mp3" }, new[] { song.Artist, song.Title, song.FileName });
            // Copying created exactly one artist row for the tag's artist name.
            Assert.AreEqual("1", Player.Sql("select count(*) from ArtistTable where cArtistName = 'The Testers'"));
        }

        [Test]
        public void CopyingTheSameSongAgainFailsAndAddsNoRow()
        {
            CopySongToRock();
            using (MessageBoxes boxes = new MessageBoxes())
            {
                // MessageBoxes counts the boxes shown while it lives, so the test can check that
                // the failure shows exactly one.
                Assert.AreEqual(SA260Driver.DiskResult.Failed, CopySongToRock().result);
                Assert.AreEqual(1, boxes.Shown);
            }
            // The failed copy left the table holding the first row only.
            Assert.AreEqual("1", Player.Sql("select count(*) from SongTable"));
        }

        [Test]
        public void CopyToDiskCopiesThePlayersFile()
        {
            CopySongToRock();
            string target = Mp3.NewFolder();
            try
            {
                Assert.AreEqual(SA260Driver.DiskResult.Ok, m_driver.CopyToDisk(Songs(Player.Rock).Single(), Player.Rock, new DirectoryInfo(target)).result);
                Assert.IsTrue(File.Exists(Path.Combine(target, "song.mp3")));
            }
            finally
            {
                Directory.Delete(target, true);
            }
        }

        [Test]
        public void GetFolderFollowsTheDirTableUpToTheRoot()
        {
            Player.Sql("insert into DirTable values (7, 'Live', 5)");
            Directory.CreateDirectory(Player.Audio + "/Rock/Live");

            // Row 7 hangs under row 5. GetFolder climbs from 7 to 5 and on up to row 1, joining
            // the names, and the result must be Rock/Live under the audio folder.
            Assert.AreEqual(Player.Audio + "/Rock/Live", m_driver.GetFolder(7).FullName.TrimEnd('/'));
            // An id with no DirTable row ends the climb with null.
            Assert.IsNull(m_driver.GetFolder(99));
        }

        [Test]
        public void MoveTakesTheFileAndTheRowToTheOtherFolder()
        {
            CopySongToRock();

            Assert.AreEqual(SA260Driver.DiskResult.Ok, m_driver.Move(Songs(Player.Rock).Single(), Player.Rock, Player.Jazz).result);
            Assert.IsEmpty(Songs(Player.Rock));
            Assert.AreEqual("song.mp3", Songs(Player.Jazz).Single().FileName);
            Assert.IsFalse(File.Exists(Player.Audio + "/Rock/song.mp3"));
            Assert.IsTrue(File.Exists(Player.Audio + "/Jazz/song.mp3"));
        }

        [Test]
        public void MoveOntoAFolderHoldingTheFileFailsAndKeepsTheRow()
        {
            CopySongToRock();
            File.WriteAllText(Player.Audio + "/Jazz/song.mp3", "other");

            using (new MessageBoxes())
            {
                // A file of the same name already in Jazz makes the move fail.
                Assert.AreEqual(SA260Driver.DiskResult.Failed, m_driver.Move(Songs(Player.Rock).Single(), Player.Rock, Player.Jazz).result);
            }
            Assert.AreEqual(1, Songs(Player.Rock).Length);
            // The file already in Jazz is left as it was.
            Assert.AreEqual("other", File.ReadAllText(Player.Audio + "/Jazz/song.mp3"));
        }

        [Test]
        public void RemoveDeletesTheFileAndTheRowOnce()
        {
            CopySongToRock();
            KeySong song = Songs(Player.Rock).Single();

            Assert.AreEqual(SA260Driver.DiskResult.Ok, m_driver.Remove(song, Player.Rock).result);
            Assert.IsEmpty(Songs(Player.Rock));
            Assert.IsFalse(File.Exists(Player.Audio + "/Rock/song.mp3"));
            // The same KeySong, removed a second time, no longer has a row or a file, and the call
            // fails.
            Assert.AreEqual(SA260Driver.DiskResult.Failed, m_driver.Remove(song, Player.Rock).result);
        }
    }
}
