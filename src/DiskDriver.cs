/*
 * Lists the machine's drives and fills WinForms views for one drive: a folder TreeView loaded
 * lazily and a ListView of MP3 files. Each tree node keeps its DirectoryInfo in Tag and starts
 * with a DummyChild placeholder, which LoadTreeSubItems replaces with the real subfolders the
 * first time it is called for that node.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;

namespace GoGearManager
{
    class DiskDriver : IDisposable
    {
        private DriveInfo m_drive;
        public DiskDriver(DriveInfo drive)
        {
            m_drive = drive;
        }

        // Rien à libérer : MainForm le libère comme le pilote du lecteur
        void IDisposable.Dispose()
        {
        }


        /// <summary>
        /// Builds a new array on each read, with one DriveWrapper per drive returned by
        /// DriveInfo.GetDrives, whether the drive is ready or not.
        /// </summary>
        static public DriveWrapper[] Drives
        {
            get
            {
                List<DriveWrapper> listOfDrives = new List<DriveWrapper>();
                DriveInfo[] theDrives = DriveInfo.GetDrives();

                foreach (DriveInfo drive in theDrives)
                {
                    DriveWrapper wrapper = new DriveWrapper(drive);
                    listOfDrives.Add(wrapper);
                }

                return listOfDrives.ToArray();
            }
        }
        public void LoadTreeview(TreeView tv)
        {
            tv.Nodes.Clear();
            TreeNode rootNode = tv.Nodes.Add(m_drive.RootDirectory.Name);
            rootNode.Tag = m_drive.RootDirectory; // Mise en cache du répertoire racine
            rootNode.Nodes.Add("DummyChild");
            LoadTreeSubItems(rootNode);
            rootNode.Expand();
        }

        public void LoadTreeSubItems(TreeNode rootNode)
        {
            // Only a node whose single child is the untagged placeholder is filled, so later calls
            // on it do nothing, and a real folder named DummyChild is never mistaken for the
            // placeholder because its Tag is set.
            if (rootNode.Nodes.Count == 1 && rootNode.Nodes[0].Tag == null && rootNode.Nodes[0].Text == "DummyChild")
            {
                rootNode.Nodes.Clear();
                // Tag must hold a DirectoryInfo, or dir is null and GetDirectories throws.
                DirectoryInfo dir = rootNode.Tag as DirectoryInfo; // Récupération du répertoire en cache
                DirectoryInfo[] children = dir.GetDirectories();
                foreach (DirectoryInfo child in children)
                {
                    if ((child.Attributes & FileAttributes.System) == FileAttributes.System)
                    {
                        // On ne fait rien car le dossier est trop restrictif
                        continue;
                    }
                    TreeNode node = rootNode.Nodes.Add(child.Name);
                    node.Tag = child; // Mise en cache
                    node.Nodes.Add("DummyChild");
                }
            }
        }
        public void LoadListview(ListView lv, DirectoryInfo dir)
        {
            lv.Items.Clear();
            // Only *.mp3 files directly in dir are listed, and each one is opened and parsed by
            // the Song constructor.
            FileInfo[] files = dir.GetFiles("*.mp3");

            foreach (FileInfo file in files)
            {
                Song mp3File = new Song(file);
                ViewLoader.AddSongToListView(lv, mp3File);
            }
        }
    }
}
