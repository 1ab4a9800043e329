/*
 * Drives the main window through reflection: private fields are read by name, and the private
 * event handlers are invoked with a null sender and built event arguments. SetUp calls Player.Make
 * before each test, and TearDown disposes any window that was opened before calling Player.Remove.
 * Open must come before reading any control that the window fills when it is shown.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NUnit.Framework;

namespace GoGearManager.Tests
{
    /// <summary>
    /// The window as the program opens it; drags reach the drop handlers as Mono would call them.
    /// </summary>
    [TestFixture]
    public class MainFormTests
    {
        private MainForm m_form;

        [SetUp]
        public void SetUp()
        {
            Player.Make();
        }

        [TearDown]
        public void TearDown()
        {
            if (m_form != null)
                m_form.Dispose();
            // Cleared so that a test which never calls Open finds no window left over from an
            // earlier test.
            m_form = null;
            Player.Remove();
        }

        private void Open()
        {
            m_form = new MainForm();
            // as Application.Run does: the trees raise AfterSelect once their window exists
            m_form.Show();
        }

        private T Field<T>(string name)
        {
            // Throws when the name matches no non-public instance field, so a renamed control
            // fails the test at once.
            return (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_form);
        }

        private void Call(string handler, EventArgs e)
        {
            typeof(MainForm).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(m_form, new object[] { null, e });
        }

        private TreeNode Folder(string name)
        {
            // The tree's nodes are keyed by folder name, as LoadTreeview adds them. Each indexer
            // looks up a child by that name and gives null if it is missing.
            return Field<TreeView>("tvKeyTree").Nodes["_system"].Nodes["media"].Nodes["audio"].Nodes[name];
        }

        private string[] Files(ListView list)
        {
            return list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
        }

        private void Drop(string handler, object song, DragDropEffects effect)
        {
            // Key state 0 means no modifier key is pressed. The last argument, the effect, is what
            // tells a copy from a move, with Copy and Move both allowed.
            Call(handler, new DragEventArgs(new DataObject(song), 0, 0, 0, DragDropEffects.Copy | DragDropEffects.Move, effect));
        }

        [Test]
        public void OpensWithTheDrivesAndThePlayer()
        {
            Open();

            ComboBox disks = Field<ComboBox>("cmdDiskDrives");
            // The computer list must include "/", while the player list holds exactly one drive,
            // "/".
            Assert.That(disks.Items.Cast<DriveWrapper>().Select(d => d.Drive.Name), Has.Member("/"));
            Assert.AreEqual("/", Field<ComboBox>("cmbKeyDrives").Items.Cast<DriveWrapper>().Single().Drive.Name);
            // Showing the window selects the player's audio folder.
            Assert.AreEqual("audio", Field<TreeView>("tvKeyTree").SelectedNode.Text);
            // the form is disposed with a computer drive chosen too
            disks.SelectedIndex = disks.Items.Cast<DriveWrapper>().ToList().FindIndex(d => d.Drive.Name == "/");
        }

        [Test]
        public void SelectingAPlayerFolderListsItsSongs()
        {
            Player.AddSong(1, "The Testers", "First Song");
            Player.AddSong(2, "Others", "Second Song");
            Open();

            // Jazz must exist in the tree even though no song is put in it.
            Assert.IsNotNull(Folder("Jazz"));
            // Setting SelectedNode raises AfterSelect, and the list is read right after it.
            Field<TreeView>("tvKeyTree").SelectedNode = Folder("Rock");
            ListView list = Field<ListView>("lvKeyList");
            Assert.AreEqual(new[] { "First Song.mp3", "Second Song.mp3" }, Files(list));
            // Sub-items 2 and 3 are the Artist and Title columns, in the order ViewLoader adds
            // them.
            Assert.AreEqual(new[] { "Others", "Second Song" }, new[] { list.Items[1].SubItems[2].Text, list.Items[1].SubItems[3].Text });
        }

        [Test]
        public void DropsCopySongsToThePlayerListAndBackToTheComputerList()
        {
            string music = Mp3.NewFolder();
            string other = Mp3.NewFolder();
            try
            {
                Mp3.Write(music, "song.mp3", Mp3.Tag(3, "TIT2", "First Song"), Mp3.Frames(4));
                Open();
                Field<TreeView>("tvKeyTree").SelectedNode = Folder("Rock");
                ListView keyList = Field<ListView>("lvKeyList");
                ListView diskList = Field<ListView>("lvDiskList");
                // The first computer drive is chosen before m_diskDriver is read and used to fill
                // the disk list from the music folder.
                Field<ComboBox>("cmdDiskDrives").SelectedIndex = 0;
                Field<DiskDriver>("m_diskDriver").LoadListview(diskList, new DirectoryInfo(music));

                // The dropped object is the Song held in the disk row's Tag, as a drag would carry
                // it.
                Drop("lvKeyList_DragDrop", diskList.Items[0].Tag, DragDropEffects.Copy);
                Assert.AreEqual(new[] { "song.mp3" }, Files(keyList));
                Assert.IsTrue(File.Exists(Player.Audio + "/Rock/song.mp3"));

                // The disk list's drop handler takes its target folder from the DirectoryInfo in
                // the Tag of the node that the list's Tag holds.
                diskList.Tag = new TreeNode { Tag = new DirectoryInfo(other) };
                Drop("lvDiskList_DragDrop", keyList.Items[0].Tag, DragDropEffects.Copy);
                Assert.AreEqual(new[] { "song.mp3" }, Files(diskList));
                Assert.IsTrue(File.Exists(Path.Combine(other, "song.mp3")));
            }
            finally
            {
                Directory.Delete(music, true);
                Directory.Delete(other, true);
            }
        }

        [Test]
        public void DropsWithinThePlayerMoveOrCopyWithCtrlAndDeleteRemoves()
        {
            string music = Mp3.NewFolder();
            try
            {
                Mp3.Write(music, "song.mp3", Mp3.Tag(3, "TIT2", "First Song"), Mp3.Frames(4));
                Open();
                ListView keyList = Field<ListView>("lvKeyList");
                Field<TreeView>("tvKeyTree").SelectedNode = Folder("Rock");
                // A Song built straight from the file is dropped, with no computer list involved.
                Drop("lvKeyList_DragDrop", new Song(new FileInfo(Path.Combine(music, "song.mp3"))), DragDropEffects.Copy);
                // m_currentKeyDropNode is set by hand to name the tree folder that
                // tvKeyTree_DragDrop drops on.
                FieldInfo dropNode = typeof(MainForm).GetField("m_currentKeyDropNode", BindingFlags.NonPublic | BindingFlags.Instance);

                // Ctrl: copied to Jazz, still listed in Rock
                dropNode.SetValue(m_form, Folder("Jazz"));
                Drop("tvKeyTree_DragDrop", keyList.Items[0].Tag, DragDropEffects.Copy);
                Assert.AreEqual(new[] { "song.mp3" }, Files(keyList));
                Assert.IsTrue(File.Exists(Player.Audio + "/Jazz/song.mp3"));

                // Delete key on the selected row
                keyList.Items[0].Selected = true;
                Call("lvKeyList_KeyDown", new KeyEventArgs(Keys.Delete));
                Assert.IsEmpty(Files(keyList));
                Assert.IsFalse(File.Exists(Player.Audio + "/Rock/song.mp3"));

                // plain drop from Jazz back to Rock: moved, gone from the Jazz list
                Field<TreeView>("tvKeyTree").SelectedNode = Folder("Jazz");
                dropNode.SetValue(m_form, Folder("Rock"));
                Drop("tvKeyTree_DragDrop", keyList.Items[0].Tag, DragDropEffects.Move);
                Assert.IsEmpty(Files(keyList));
                Assert.IsTrue(File.Exists(Player.Audio + "/Rock/song.mp3"));
                Assert.IsFalse(File.Exists(Player.Audio + "/Jazz/song.mp3"));
            }
            finally
            {
                Directory.Delete(music, true);
            }
        }
    }
}
