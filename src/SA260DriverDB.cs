using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Data.Odbc;

namespace GoGearManager
{
    partial class SA260Driver
    {
        /// <summary>
        /// The player's twin of DiskDriver.LoadListview: one row for each song of folder dirId.
        /// </summary>
        public void LoadListview(ListView lv, int dirId)
        {
            List<int> ids = new List<int>();
            lv.Items.Clear();
            OdbcCommand cmd = m_connection.CreateCommand();
            try
            {
                cmd.CommandText = string.Format("select iSongId from SongTable where iDirId={0}", dirId);
                OdbcDataReader r = cmd.ExecuteReader();
                while (r.Read())
                {
                    ids.Add(r.GetInt32(0));
                }
                r.Close();
            }
            finally
            {
                cmd.Dispose();
            }
            foreach (int id in ids)
            {
                AddSongToListView(lv, id);
            }
        }

        /// <summary>
        /// The folder of a DirTable row on the drive, its path built from the names up to row 1,
        /// the drive's root. Null when the id is unknown or the folder is not on the drive.
        /// </summary>
        public DirectoryInfo GetFolder(int dirId)
        {
            string path = string.Empty;
            OdbcCommand cmd = m_connection.CreateCommand();
            try
            {
                while (dirId != 1)
                {
                    cmd.CommandText = string.Format("select cDirName, iParentDirId from DirTable where iDirId={0}", dirId);
                    OdbcDataReader r = cmd.ExecuteReader();
                    if (!r.Read())
                    {
                        r.Close();
                        return null;
                    }
                    path = Path.Combine(r.GetString(0), path);
                    dirId = r.GetInt32(1);
                    r.Close();
                }
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                cmd.Dispose();
            }
            DirectoryInfo dir = new DirectoryInfo(Path.Combine(m_drive.RootDirectory.FullName, path));
            return dir.Exists ? dir : null;
        }

        /// <summary>
        /// Adds the song's row in folder "to", creating its artist, album and genre rows where the
        /// names are new. The id is Max+1 when newSongId is 0, else the one given; newSongId then
        /// holds the row's id.
        /// </summary>
        private DiskResult DBAdd(ISong song, int to, ref int newSongId)
        {
            int artistId = 0;
            int albumId = 0;
            int genreId = 0;

            if (!GetSongIds(song, ref artistId, ref albumId, ref genreId, true))
            {
                return DiskResult.Failed;
            }

            OdbcCommand cmd = m_connection.CreateCommand();
            try
            {
                int songId = newSongId;
                if (songId == 0)
                {
                    // Max vaut DBNull sur une table vide : le premier id est alors 1
                    cmd.CommandText = "select Max(iSongId) from SongTable";
                    object res = cmd.ExecuteScalar();
                    int maxId = 0;
                    if (!(res is DBNull) && !int.TryParse(Convert.ToString(res), out maxId))
                    {
                        return DiskResult.Failed;
                    }
                    songId = maxId + 1;
                }
                string req = "insert into SongTable(iSongId, cSongTitle, iArtistId, iAlbumId, iTrackNr, iTrackLength, iNrPlayed, " +
                    "cFileName, iDirId, iYear, iGenreId, iBitRate, iSampleRate, iFileSize, iMediaType) " +
                    "values ({0}, ?, {1}, {2}, {3}, {4}, 0, ?, {5}, {6}, {7}, {8}, {9}, {10}, {11})";
                cmd.CommandText = string.Format(req, songId, artistId, albumId, Convert.ToInt32(song.TrackNumber), song.duration,
                    to, Convert.ToInt32(song.Year), genreId, song.BitRate, song.SamplingRate, song.FileSize, m_mediaTypes[song.FileFormat]);
                cmd.Parameters.AddWithValue("@title", song.Title ?? string.Empty);
                cmd.Parameters.AddWithValue("@fileName", song.FileName ?? string.Empty);
                if (cmd.ExecuteNonQuery() == 0)
                {
                    return DiskResult.Failed;
                }
                newSongId = songId;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                return DiskResult.Failed;
            }
            finally
            {
                cmd.Dispose();
            }
            return DiskResult.Ok;
        }
    }
}
