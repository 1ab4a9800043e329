/*
 * Wraps a drive whose root holds the folder _system\media\audio with a SQLite database file MyDb
 * inside it, opened over ODBC when the driver is built and held until Dispose. The public actions
 * pair a file operation in a device folder, found from an integer directory id through GetFolder,
 * with a matching change to SongTable. When the database step fails they undo the file step. Each
 * returns an ActionReport whose Add and Remove entries tell callers which song ids changed.
 * AvailableDrives finds drives with this layout, and LoadTreeview and AddSongToListView fill
 * WinForms controls through the same shared connection.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Data.Odbc;
using System.Data;

namespace GoGearManager
{
    partial class SA260Driver : IDisposable
    {

        #region interface with the driver
        private DriveInfo m_drive;
        /// <summary>
        /// Folder that holds MyDb; the database path and every folder check in the constructor are
        /// based on it.
        /// </summary>
        private DirectoryInfo m_audioFolder;
        /// <summary>
        /// Opened in the constructor and set to null by Close, so no database method can run on an
        /// instance after Dispose.
        /// </summary>
        private OdbcConnection m_connection;
        /// <summary>
        /// Keys compare without regard to case under the current culture, so "MP3" finds the same
        /// entry as "mp3"; the constructor fills it with two entries.
        /// </summary>
        private Dictionary<string, int> m_mediaTypes;
        #region constructor and so on

        /// <summary>
        /// Throws FormatException unless the search finds exactly one audio folder and the
        /// connection reports Open afterwards; exceptions from GetDirectories or Open propagate
        /// unchanged.
        /// </summary>
        public SA260Driver(DriveInfo drive)
        {
            m_drive = drive;
            m_connection = null;
            m_mediaTypes = new Dictionary<string, int>( StringComparer.CurrentCultureIgnoreCase );

            // GetDirectories returns an array, so the length test is what rejects both a missing
            // folder and more than one match.
            DirectoryInfo[] di = drive.RootDirectory.GetDirectories(@"_system\media\audio");

            if (di == null || di.Length != 1)
            {
                throw new FormatException();
            }
            m_audioFolder = di[0];


            // The doubled braces in the format string produce the literal braces the ODBC driver
            // name needs; Database points at the MyDb file inside the audio folder.
            m_connection = new OdbcConnection(string.Format("Driver={{SQLite3 ODBC Driver}};Database={0}\\MyDb;StepAPI=1", m_audioFolder.FullName ));
            m_connection.Open();


            // Second guard after Open: a connection left in any state other than Open is treated
            // like a bad layout.
            if (m_connection.State != ConnectionState.Open)
            {
                throw new FormatException();
            }


            m_mediaTypes.Add("mp3", 1);
            m_mediaTypes.Add("wma", 3);

        }
        
        /// <summary>
        /// Called from Dispose(true); it leaves the connection field null, so a second call would
        /// find nothing to close.
        /// </summary>
        private void Close()
        {
            m_connection.Close();
            m_connection = null;
        }

        #endregion 
        /// <summary>
        /// Clears the control, then hands ViewLoader one command made from the shared connection,
        /// the value 1 and the root node collection; the command is disposed right after, so
        /// ViewLoader must finish with it before returning.
        /// </summary>
        public void LoadTreeview( TreeView tv )
        {
            OdbcCommand cmd = null;
            tv.Nodes.Clear();
            cmd = m_connection.CreateCommand();
            ViewLoader.LoadTreeview(tv, cmd, 1, tv.Nodes);
            cmd.Dispose();
        }
        /// <summary>
        /// Builds a KeySong from the open connection and the given id, then lets ViewLoader add it
        /// to the list.
        /// </summary>
        public void AddSongToListView(ListView lv, int songId)
        {
            KeySong song = new KeySong( m_connection, songId );
            ViewLoader.AddSongToListView(lv, song);
        }

        #endregion
        #region action with the driver

        public enum ActionType { Add,Remove }
        public enum DiskResult { Ok, Failed, AlreadyExist }
        /// <summary>
        /// One change to a SongTable row that callers should mirror in their views: which kind and
        /// which song id.
        /// </summary>
        public struct Action
        {
            public ActionType actionType;
            public int songId;
        }

        /// <summary>
        /// Starts with result Ok and an empty action list; the actions only grow when a database
        /// row is added, moved or removed.
        /// </summary>
        public class ActionReport
        {

            public DiskResult result;
            public List<Action> actions;

            public ActionReport()
            {
                result = DiskResult.Ok;
                actions = new List<Action>();
            }


        }

        /// <summary>
        /// Copies the file from a folder on disk into the device folder for id "to", then adds its
        /// row. If the row cannot be added the copied file is deleted again, so disk and database
        /// agree. On success the report holds one Add action with the id DBAdd produced.
        /// </summary>
        public ActionReport CopyFromDisk(ISong song,  DirectoryInfo from, int to )
        {
            ActionReport report = null;
            DiskResult diskRes = DiskResult.Ok;
            report = new ActionReport();

            DirectoryInfo toFolder = GetFolder(to);
            // A null folder means the id did not resolve; nothing has been touched yet, so
            // returning Failed needs no cleanup.
            if (toFolder == null)
            {
                report.result = DiskResult.Failed;
                return report;
            }

            // File.Copy does not overwrite, so a file that already exists in the target folder
            // ends up here as Failed after a message box.
            diskRes = DiskCopy(song,from, toFolder);

            if (diskRes != DiskResult.Ok)
            {
                report.result = diskRes;
                return report;
            }



            Action act;
            int newSongId = 0;
            // DBAdd gets the directory id and writes the id of the new row into newSongId, which
            // the Add action then carries.
            diskRes = DBAdd(song, to, ref newSongId);
            if (diskRes != DiskResult.Ok)
            {
                DiskRemove(song, toFolder);
                report.result = diskRes;
                return report;
            }
            act = new Action();
            act.actionType = ActionType.Add;
            act.songId = newSongId;
            report.actions.Add(act);
            report.result = DiskResult.Ok;
            return report;



        }
        /// <summary>
        /// Copies a device file out to a folder on disk; the database is not touched, so the report
        /// never holds actions, only the copy result.
        /// </summary>
        public ActionReport CopyToDisk(ISong song, int from, DirectoryInfo to)
        {
            ActionReport report = null;
            DirectoryInfo fromFolder = null;
            report = new ActionReport();

            fromFolder = GetFolder(from);
            if (fromFolder == null)
            {
                report.result = DiskResult.Failed;
                return report;
            }

            report.result = DiskCopy(song, fromFolder, to);

           return report;
        }

        /// <summary>
        /// Moves a song between two device folders in three ordered steps: copy the file into the
        /// target, point the row at the target, then delete the source. Copying first means a
        /// failure at any early step leaves the source file and row as they were; a failed row
        /// update deletes the new copy.
        /// </summary>
        public ActionReport Move(KeySong song, int from, int to)
        {
            ActionReport report = null;
            DiskResult dr = DiskResult.Ok;
            report = new ActionReport();

            DirectoryInfo fromFolder = GetFolder(from);
            if (fromFolder == null)
            {
                report.result = DiskResult.Failed;
                return report;
            }
            DirectoryInfo toFolder = GetFolder(to);

            if (toFolder == null)
            {
                report.result = DiskResult.Failed;
                return report;
            }

            dr = DiskCopy(song, fromFolder, toFolder);

            if (dr != DiskResult.Ok)
            {
                report.result = dr;
                return report;
            }

            // DBMove updates the existing row in place, which is why both actions below carry the
            // same SongId.
            dr = DBMove(song, from, to);
            if (dr != DiskResult.Ok)
            {
                DiskRemove(song, toFolder);
                report.result = dr;
                return report;
            }
            // A Remove followed by an Add of the same id lets a view drop the song from the old
            // folder and show it in the new one.
            Action act = new Action();
            act.actionType = ActionType.Remove;
            act.songId = song.SongId;

            Action act2 = new Action();
            act2.actionType = ActionType.Add;
            act2.songId = song.SongId;

            report.actions.Add(act);
            report.actions.Add(act2);

            // The source file is deleted last. If that fails, the row now points at "to", so a row
            // is added back for "from" and, when that add succeeds, a third Add action carries its
            // id. The report then keeps the failure result even though actions were recorded.
            dr = DiskRemove(song, fromFolder);
            if (dr != DiskResult.Ok)
            {
                report.result = dr;
                int nid = 0;
                dr = DBAdd(song, from, ref nid);
                if (dr != DiskResult.Ok)
                {
                    return report;
                }
                Action act3 = new Action();
                act3.actionType = ActionType.Add;
                act3.songId = nid;
                report.actions.Add(act3);
                return report;
            }
            return report;
        }
        
        /// <summary>
        /// Deletes the row first and the file second. If the file cannot be deleted, the row is
        /// added back through DBAdd so the song stays listed; the report is then Failed with no
        /// actions, whatever that re-add returns.
        /// </summary>
        public ActionReport Remove(KeySong song, int from)
        {
            ActionReport report = null;
            DiskResult dr = DiskResult.Ok;
            report = new ActionReport();

            DirectoryInfo fromFolder = GetFolder(from);
            if (fromFolder == null)
            {
                report.result = DiskResult.Failed;
                return report;
            }


            // Any database failure is reported as Failed here, even if DBRemove returned another
            // value.
            dr = DBRemove(song, from);
            if (dr != DiskResult.Ok)
            {
                report.result = DiskResult.Failed;
                return report;
            }

            dr = DiskRemove(song, fromFolder);
            if (dr != DiskResult.Ok)
            {
                // The new row's id starts at the old SongId; whether DBAdd keeps the incoming
                // value is up to DBAdd.
                int nid = song.SongId;
                DBAdd(song, from, ref nid);
                report.result = DiskResult.Failed;
                return report;
            }
            Action act = new Action();
            act.actionType = ActionType.Remove;
            act.songId = song.SongId;

            report.actions.Add(act);
            report.result = DiskResult.Ok;
            return report;
        }
        #region primitive actions

        /// <summary>
        /// Uses the song's FileName unchanged in both folders; any exception, such as a missing
        /// source or an existing target, is shown to the user and turned into Failed.
        /// </summary>
        private DiskResult DiskCopy(ISong song, DirectoryInfo from, DirectoryInfo to)
        {
            try
            {
                File.Copy(Path.Combine(from.FullName, song.FileName), Path.Combine(to.FullName, song.FileName));
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                return DiskResult.Failed;
            }
            return DiskResult.Ok;
        }

        /// <summary>
        /// A missing file gives Failed without raising an exception; unlike DiskCopy, errors here
        /// are not shown to the user.
        /// </summary>
        private DiskResult DiskRemove(ISong song, DirectoryInfo from)
        {
            try
            {
                if (!File.Exists(Path.Combine(from.FullName, song.FileName)))
                {
                    return DiskResult.Failed;
                }
                File.Delete(Path.Combine(from.FullName, song.FileName));
            }
            catch (Exception)
            {
                return DiskResult.Failed;
            }
            return DiskResult.Ok;


        }
        /// <summary>
        /// Resolves the song's artist, album and genre ids without creating any, so a name with no
        /// row ends the move at once. It then finds the row by title, artist, album and file name,
        /// checks that its stored directory matches "from", and sets iDirId to "to" for the song's
        /// id.
        /// </summary>
        private DiskResult DBMove(KeySong song, int from, int to)
        {
            OdbcDataReader r = null;

            int oldArtistId = 0;
            int oldAlbumId = 0;
            int oldGenreId = 0;

            if( !GetSongIds(song, ref oldArtistId, ref oldAlbumId, ref oldGenreId, false ))
            {
                return DiskResult.Failed;
            }

            OdbcCommand cmd = m_connection.CreateCommand();
            try
            {
                // The ODBC provider binds ? placeholders by position, not by name, so the
                // AddWithValue calls must follow the order of the question marks; the ids are
                // formatted into the text.
                string req = "select * from SongTable where cSongTitle=? and iArtistId={0} and iAlbumId={1} and cFileName=?";
                cmd.CommandText = string.Format(req, oldArtistId, oldAlbumId);
                cmd.Parameters.AddWithValue("@title", song.Title ?? string.Empty);
                cmd.Parameters.AddWithValue("@fileName", song.FileName ?? string.Empty);
                r = cmd.ExecuteReader();
                if (!r.HasRows)
                {
                    return DiskResult.Failed;

                }
                // Only the first matching row is checked when several rows share title, artist,
                // album and file name.
                r.Read();
                // Column 8 is read by position from select *, so this check depends on the column
                // order of SongTable.
                if (r.GetInt32(8) != from)
                {
                    return DiskResult.Failed;
                }
                // The reader is closed and the two parameters cleared before the command is
                // reused, because the update text has no placeholders.
                r.Close();
                cmd.Parameters.Clear();

                req = "Update SongTable set iDirId = {0} where iSongId={1} ";
                cmd.CommandText = string.Format(req, to, song.SongId);
                // Zero affected rows, e.g. when no row has this SongId, counts as Failed.
                if (cmd.ExecuteNonQuery() == 0)
                {
                    return DiskResult.Failed;
                }



                return DiskResult.Ok;


            }
            catch (Exception)
            {
                return DiskResult.Failed;
            }
            finally
            {
                // Early returns inside try can leave the reader open; this closes and disposes it
                // before the command is disposed.
                if (r != null)
                {
                    if (!r.IsClosed)
                    {
                        r.Close();
                    }
                    r.Dispose();
                    r = null;
                }
                cmd.Dispose();
            }

        }
        /// <summary>
        /// Deletes the row by SongId alone; zero deleted rows or any exception gives Failed.
        /// </summary>
        private DiskResult DBRemove(KeySong song, int from)
        {


            OdbcCommand cmd = m_connection.CreateCommand();
            try
            {
                string req = "delete from SongTable where iSongId={0}";
                cmd.CommandText = string.Format(req, song.SongId);
                if (cmd.ExecuteNonQuery() == 0)
                {
                    return DiskResult.Failed;
                }



            }
            catch (Exception)
            {
                return DiskResult.Failed;
            }
            finally
            {
                cmd.Dispose();
            }
            return DiskResult.Ok;

        }
        /// <summary>
        /// Resolves the artist, album and genre names of a song to their ids, looked up in that
        /// order. With createIfNotExist set, a missing name gets a new row with id Max+1. Returns
        /// false at the first step that fails; ids set before that point stay in the ref arguments.
        /// </summary>
        private bool GetSongIds(ISong song, ref int artistId, ref int albumID, ref int genreId, bool createIfNotExist)
        {
            OdbcDataReader r = null;

            // One command serves all three lookups; its parameters are cleared before each new
            // statement because ? placeholders are positional.
            OdbcCommand cmd = m_connection.CreateCommand();
            if (cmd == null)
            {
                MessageBox.Show("impossible de créer une commande");
                return false;
            }


            object res = null;
            try
            {
                cmd.Parameters.Clear();
                cmd.CommandText = @"select iArtistId from ArtistTable where cArtistName = ?";
                cmd.Parameters.AddWithValue("@name", song.Artist ?? string.Empty);
                r = cmd.ExecuteReader();

                if (r == null)
                {
                    MessageBox.Show("Artist: pas d'objet reader");
                    return false;
                }
                if (!r.HasRows)
                {
                    r.Close();
                    // on a rien trouver et aucune création demandé, on abandonne
                    if (!createIfNotExist)
                    {
                        return false;
                    }

                    // on essaie d'obtenir le plus grand id ...
                    cmd.Parameters.Clear();
                    cmd.CommandText = "select Max(iArtistId) from ArtistTable";
                    // On an empty ArtistTable, Max returns DBNull, whose text is empty, so
                    // TryParse fails and the method returns false after a message box.
                    res = cmd.ExecuteScalar();

                    if (res == null)
                    {
                        MessageBox.Show("Artist: pas d'id max, retour null");
                        return false;
                    }
                    // ... dans un int sinon c'est mort ...
                    else if (!int.TryParse(res.ToString(), out artistId))
                    {
                        MessageBox.Show("Artist: pas d'id max, type de retour " + res.GetType().Name + "(" + res.ToString() + ")");
                        return false;
                    }
                    // ... sinon on essaie de créer l'auteur
                    artistId++;
                    cmd.CommandText = @"insert into ArtistTable(iArtistId, cArtistName) " +
                        @"values (" + Convert.ToString(artistId) + ", ?)";
                    cmd.Parameters.AddWithValue("@name", song.Artist ?? string.Empty);
                    try
                    {
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            MessageBox.Show("Artist: insertion a échoué");
                            return false;
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.Message);
                        return false;
                    }
                    // à ce stade tout va bien, on aurai dû obtenir le bon id



                }
                else
                {
                    r.Read();
                    // When several artists share the name, the first row returned supplies the id.
                    artistId = r.GetInt32(0);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                return false;
            }
            finally
            {
                if (r != null)
                {
                    if (!r.IsClosed)
                    {
                        r.Close();
                    }
                    r.Dispose();
                    r = null;
                }
            }
            // ########## Album
            // cf artist pour plus de détail
            try
            {
                cmd.Parameters.Clear();
                cmd.CommandText = @"select iAlbumId from AlbumTable where cAlbumTitle = ?";
                cmd.Parameters.AddWithValue("@title", song.Album ?? string.Empty);
                // Same steps as the artist lookup; unlike it, an exception in this block returns
                // false without a message box.
                r = cmd.ExecuteReader();
                if (r == null)
                {
                    MessageBox.Show("album: pas d'objet reader");
                    return false;
                }
                if (!r.HasRows)
                {
                    r.Close();
                    if (!createIfNotExist)
                    {
                        return false;
                    }
                    cmd.Parameters.Clear();
                    cmd.CommandText = "select Max(iAlbumId) from AlbumTable";
                    res = cmd.ExecuteScalar();

                    if (res == null)
                    {
                        MessageBox.Show("Album: pas d'id max, retour null");
                        return false;
                    }
                    else if (!int.TryParse(res.ToString(), out albumID))
                    {
                        MessageBox.Show("Album: pas d'id max, type de retour " + res.GetType().Name + "(" + res.ToString() + ")");
                        return false;
                    }
                    albumID++;
                    cmd.CommandText = @"insert into AlbumTable(iAlbumId, cAlbumTitle) " +
                        @"values (" + Convert.ToString(albumID) + ", ?)";
                    cmd.Parameters.AddWithValue("@title", song.Album ?? string.Empty);
                    try
                    {
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            MessageBox.Show("Album: insertion a échoué");
                            return false;
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.Message);
                        return false;
                    }


                }
                else
                {
                    r.Read();
                    albumID = r.GetInt32(0);
                }
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (r != null)
                {
                    if (!r.IsClosed)
                    {
                        r.Close();
                    }
                    r.Dispose();
                    r = null;
                }
            }

            // ########## Genre
            // cf artist pour plus de détail
            try
            {
                cmd.Parameters.Clear();
                cmd.CommandText = @"select iGenreId from GenreTable where cGenreName = ?";
                cmd.Parameters.AddWithValue("@name", song.Genre ?? string.Empty);
                r = cmd.ExecuteReader();
                if (r == null)
                {
                    MessageBox.Show("Genre: pas d'objet reader");
                    return false;
                }
                if (!r.HasRows)
                {
                    r.Close();
                    if (!createIfNotExist)
                    {
                        return false;
                    }
                    cmd.Parameters.Clear();
                    // As above, an empty GenreTable gives DBNull and a false result; with Max 7
                    // the new genre gets id 8.
                    cmd.CommandText = "select Max(iGenreId) from GenreTable";
                    res = cmd.ExecuteScalar();

                    if (res == null)
                    {
                        MessageBox.Show("Genre: pas d'id max, retour null");
                        return false;
                    }
                    else if (!int.TryParse(res.ToString(), out genreId))
                    {
                        MessageBox.Show("Genre: pas d'id max, type de retour " + res.GetType().Name + "(" + res.ToString() + ")");
                        return false;
                    }
                    genreId++;
                    cmd.CommandText = @"insert into GenreTable(iGenreId, cGenreName) " +
                        @"values (" + Convert.ToString(genreId) + ", ?)";
                    cmd.Parameters.AddWithValue("@name", song.Genre ?? string.Empty);
                    try
                    {
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            MessageBox.Show("Genre: insertion a échoué");
                            return false;
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.Message);
                        return false;
                    }


                }
                else
                {
                    r.Read();
                    genreId = r.GetInt32(0);
                }
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (r != null)
                {
                    if (!r.IsClosed)
                    {
                        r.Close();
                    }
                    r.Dispose();
                    r = null;
                }
            }
            // Reached only when all three ids were found or created.
            return true;

        }
        #endregion

        #endregion


        /// <summary>
        /// Each read scans every drive again. It skips A: and B:, drives that are not ready, drives
        /// without the audio folder and folders without a MyDb file; any exception during these
        /// checks also skips the drive. The result can be an empty array.
        /// </summary>
        static public DriveWrapper[] AvailableDrives
        {
            get
            {
                List<DriveWrapper> drives = new List<DriveWrapper>();
                DriveInfo[] all = DriveInfo.GetDrives();
                foreach (DriveInfo di in all)
                {
                    try
                    {
                        // dont use floppy drive
                        if (di.Name == "A:\\" || di.Name == "B:\\")
                        {
                            continue;
                        }
                        // dont use drive that is not ready
                        if (!di.IsReady)
                        {
                            continue;
                        }
                        // try to find require directory
                        if (!Directory.Exists(di.Name + @"_system\media\audio"))
                        {
                            continue;
                        }

                        // The Directory.Exists test above already passed, so this search should
                        // return that folder; the length test still guards an empty result.
                        DirectoryInfo[] df = di.RootDirectory.GetDirectories(@"_system\media\audio");

                        // non found
                        if (df.Length == 0)
                        {
                            continue;
                        }

                        FileInfo[] fi = df[0].GetFiles("MyDb");

                        //  found but empty ?
                        if (fi.Length == 0)
                        {
                            continue;
                        }

                        // ok
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    DriveWrapper dw = new DriveWrapper(di);
                    drives.Add(dw);


                }
                return drives.ToArray();
            }
        }



        #region IDisposable Members

        /// <summary>
        /// With disposing false nothing is released; only a call from Dispose() closes the
        /// connection.
        /// </summary>
        protected virtual void Dispose( bool disposing )
        {
            if (disposing)
            {
                Close();
            }
        }

        /// <summary>
        /// Closes the connection through Dispose(true); after this the instance cannot be used for
        /// database actions.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // to respect the design guideline of IDisposable
            GC.SuppressFinalize( this );
        }
        #endregion
    }
}
