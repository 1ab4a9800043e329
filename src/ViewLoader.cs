using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Windows.Forms;

namespace GoGearManager
{
    static class ViewLoader
    {
        /// <summary>
        /// Adds one row for a song of the computer or of the player; the song goes in the item's
        /// Tag, which the drag handlers send. Columns in the order of the list headers: File,
        /// Track, Artist, Title, Album, Time, Year, Bit rate, Sampling rate, Encoding, Genre. A
        /// null or 0 value gives an empty cell.
        /// </summary>
        public static void AddSongToListView(ListView lv, ISong song)
        {
            ListViewItem item = new ListViewItem(song.FileName);
            item.SubItems.Add(Cell(song.TrackNumber));
            item.SubItems.Add(song.Artist);
            item.SubItems.Add(song.Title);
            item.SubItems.Add(song.Album);
            item.SubItems.Add(song.duration == 0 ? string.Empty : string.Format("{0}:{1:00}", song.duration / 60, song.duration % 60));
            item.SubItems.Add(Cell(song.Year));
            item.SubItems.Add(Cell(song.BitRate));
            item.SubItems.Add(Cell(song.SamplingRate));
            item.SubItems.Add(song.FileFormat);
            item.SubItems.Add(song.Genre);
            item.Tag = song;
            lv.Items.Add(item);
        }

        private static string Cell(ValueType value)
        {
            if (value == null || Convert.ToInt64(value) == 0)
            {
                return string.Empty;
            }
            return value.ToString();
        }

        /// <summary>
        /// Adds a node for each DirTable row under parentDirId, named after the folder and tagged
        /// with its iDirId, then its children. A level's rows are read before going down, since
        /// the command has one open reader.
        /// </summary>
        public static void LoadTreeview(TreeView tv, OdbcCommand cmd, int parentDirId, TreeNodeCollection nodes)
        {
            List<int> ids = new List<int>();
            List<string> names = new List<string>();
            cmd.CommandText = string.Format("select iDirId, cDirName from DirTable where iParentDirId={0}", parentDirId);
            OdbcDataReader r = cmd.ExecuteReader();
            while (r.Read())
            {
                ids.Add(r.GetInt32(0));
                names.Add(r.GetString(1));
            }
            r.Close();
            for (int i = 0; i < ids.Count; i++)
            {
                TreeNode node = nodes.Add(names[i], names[i]);
                node.Tag = ids[i];
                LoadTreeview(tv, cmd, ids[i], node.Nodes);
            }
        }
    }
}
