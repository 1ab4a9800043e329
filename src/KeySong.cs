/*
 * Loads one player song by its SongTable id in a single query and keeps its values in fields, so
 * later reads need no connection. The constructor fills every field or throws; the ISong
 * properties only return them, with numbers boxed as ValueType and a missing number read as 0.
 */
using System;
using System.IO;
using System.Data.Odbc;

namespace GoGearManager
{
    /// <summary>
    /// A song on the player, read from its SongTable row with the names of its artist, album
    /// and genre. The text values stay as the database holds them, since DBMove looks the row up
    /// again with them.
    /// </summary>
    class KeySong : ISong
    {
        private int m_songId;
        private string m_title;
        private string m_artist;
        private string m_album;
        private string m_genre;
        private string m_fileName;
        private int m_trackNumber;
        private int m_duration;
        private int m_year;
        private int m_bitRate;
        private int m_samplingRate;
        private long m_fileSize;

        /// <summary>
        /// Needs an open connection. An id with no SongTable row throws ArgumentException; the
        /// reader is closed and the command disposed in finally, whether the row was read or not.
        /// </summary>
        public KeySong(OdbcConnection connection, int songId)
        {
            OdbcCommand cmd = connection.CreateCommand();
            OdbcDataReader r = null;
            try
            {
                // Left joins keep the song when its artist, album or genre id has no row, and that
                // name then reads as null. songId is an int, so only its digits enter the text.
                cmd.CommandText = string.Format("select s.cSongTitle, a.cArtistName, b.cAlbumTitle, g.cGenreName, s.cFileName, " +
                    "s.iTrackNr, s.iTrackLength, s.iYear, s.iBitRate, s.iSampleRate, s.iFileSize " +
                    "from SongTable s left join ArtistTable a on a.iArtistId = s.iArtistId " +
                    "left join AlbumTable b on b.iAlbumId = s.iAlbumId " +
                    "left join GenreTable g on g.iGenreId = s.iGenreId where s.iSongId={0}", songId);
                r = cmd.ExecuteReader();
                if (!r.Read())
                {
                    throw new ArgumentException("song " + songId + " not found");
                }
                m_songId = songId;
                // The indexes follow the select list: 0 to 4 are text columns, 5 to 10 are
                // numbers.
                m_title = Text(r, 0);
                m_artist = Text(r, 1);
                m_album = Text(r, 2);
                m_genre = Text(r, 3);
                m_fileName = Text(r, 4);
                m_trackNumber = Number(r, 5);
                m_duration = Number(r, 6);
                m_year = Number(r, 7);
                m_bitRate = Number(r, 8);
                m_samplingRate = Number(r, 9);
                // iFileSize is read as a 32-bit int and widened to long.
                m_fileSize = Number(r, 10);
            }
            finally
            {
                if (r != null)
                {
                    r.Close();
                }
                cmd.Dispose();
            }
        }

        private static string Text(OdbcDataReader r, int i)
        {
            return r.IsDBNull(i) ? null : r.GetString(i);
        }

        /// <summary>
        /// A null column gives 0, which ViewLoader.Cell shows as an empty cell.
        /// </summary>
        private static int Number(OdbcDataReader r, int i)
        {
            return r.IsDBNull(i) ? 0 : r.GetInt32(i);
        }

        public int SongId
        {
            get { return m_songId; }
        }

        // ISong Properties
        public string FileName
        {
            get { return m_fileName; }
        }

        public string Title
        {
            get { return m_title; }
        }

        public string Artist
        {
            get { return m_artist; }
        }

        public string Album
        {
            get { return m_album; }
        }

        public string Genre
        {
            get { return m_genre; }
        }

        /// <summary>
        /// Never null here, unlike an ID3Tag: a track number missing in the database comes back as
        /// 0.
        /// </summary>
        public ValueType TrackNumber
        {
            get { return m_trackNumber; }
        }

        public ValueType Year
        {
            get { return m_year; }
        }

        public int duration
        {
            get { return m_duration; }
        }

        public int BitRate
        {
            get { return m_bitRate; }
        }

        public int SamplingRate
        {
            get { return m_samplingRate; }
        }

        public long FileSize
        {
            get { return m_fileSize; }
        }

        /// <summary>
        /// The extension of the file name without its dot, as Song gives it.
        /// </summary>
        public string FileFormat
        {
            get { return Path.GetExtension(m_fileName).TrimStart('.'); }
        }
    }
}
