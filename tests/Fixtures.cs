/*
 * Builds test inputs and controls the test environment: byte-level MP3 files for the tag and frame
 * readers, a player folder tree with its SQLite database driven through external processes, and a
 * guard that closes modal dialogs. Tag output ends in zero padding, which the tag reader treats as
 * the end of its frames.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace GoGearManager.Tests
{
    /// <summary>
    /// Small MP3 files made byte by byte: ID3v2 tags and MPEG-1 Layer III frames.
    /// </summary>
    static class Mp3
    {
        /// <summary>Frames of 417 bytes at 128 kbit/s and 44.1 kHz.</summary>
        public static byte[] Frames(int count)
        {
            // Only the first three bytes of each 417-byte frame are set; the fourth header byte
            // and the whole body stay zero.
            byte[] bytes = new byte[417 * count];
            for (int i = 0; i < count; i++)
            {
                bytes[i * 417] = 0xFF;
                bytes[i * 417 + 1] = 0xFB;
                bytes[i * 417 + 2] = 0x90;
            }
            return bytes;
        }

        /// <summary>
        /// A tag of version 2.3 (ISO-8859-1 text, plain frame sizes) or 2.4 (UTF-16 text,
        /// synchsafe sizes), from frame id and text pairs.
        /// </summary>
        public static byte[] Tag(int version, params string[] frames)
        {
            List<byte> body = new List<byte>();
            for (int i = 0; i < frames.Length; i += 2)
            {
                // Version 4 text starts with the bytes FF FE, so DecodeText picks little-endian
                // UTF-16 for its encoding byte 1.
                byte[] text = version == 3 ? Encoding.GetEncoding(28591).GetBytes(frames[i + 1])
                    : new byte[] { 0xFF, 0xFE }.Concat(Encoding.Unicode.GetBytes(frames[i + 1])).ToArray();
                body.AddRange(Encoding.ASCII.GetBytes(frames[i]));
                // The frame size counts the text plus the one encoding byte written after the two
                // flag bytes.
                body.AddRange(Size(text.Length + 1, version == 4));
                body.AddRange(new byte[] { 0, 0, (byte)(version == 3 ? 0 : 1) });
                body.AddRange(text);
            }
            // Ten zero bytes of padding: the tag reader stops at a zero byte where a frame id
            // should start.
            body.AddRange(new byte[10]);
            // Header: "ID3", the major version, a zero revision and zero flags, then the body
            // size, which is synchsafe for both versions.
            return Encoding.ASCII.GetBytes("ID3").Concat(new byte[] { (byte)version, 0, 0 })
                .Concat(Size(body.Count, true)).Concat(body).ToArray();
        }

        private static byte[] Size(int size, bool synchsafe)
        {
            int shift = synchsafe ? 7 : 8;
            int mask = (1 << shift) - 1;
            // Splits size into four digits of 7 or 8 bits, high first; for example 300 synchsafe
            // gives 0, 0, 2, 44, because 2*128+44 = 300.
            return new byte[] { (byte)((size >> 3 * shift) & mask), (byte)((size >> 2 * shift) & mask), (byte)((size >> shift) & mask), (byte)(size & mask) };
        }

        public static string Write(string folder, string name, params byte[][] parts)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllBytes(path, parts.SelectMany(p => p).ToArray());
            return path;
        }

        public static string NewFolder()
        {
            // A random name under the temp folder, so each call gets a folder of its own.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }
    }

    /// <summary>
    /// The stand-in player at the root of drive /, made by stubs/player/make-player.
    /// </summary>
    static class Player
    {
        public const string Audio = "/_system/media/audio";
        // make-player numbers the folders after audio (4) in the order given
        public const int Rock = 5;
        public const int Jazz = 6;

        public static void Make()
        {
            string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../stubs/player/make-player");
            Run(script, "/ Rock Jazz");
        }

        public static void Remove()
        {
            Directory.Delete("/_system", true);
        }

        public static string Sql(string sql)
        {
            // The SQL is passed to sqlite3 inside double quotes, against the database file in the
            // audio folder.
            return Run("sqlite3", Audio + "/MyDb \"" + sql + "\"");
        }

        /// <summary>Adds a song row in Rock, with a new artist.</summary>
        public static void AddSong(int id, string artist, string title)
        {
            // {0} is id+1, used as both the song id and the new artist id; album and genre are 1,
            // and the title also names the file.
            Sql(string.Format("insert into ArtistTable values ({0}, '{1}'); insert into SongTable(iSongId, cSongTitle, iArtistId, iAlbumId, iGenreId, cFileName, iDirId) values ({0}, '{2}', {0}, 1, 1, '{2}.mp3', {3})", id + 1, artist, title, Rock));
        }

        private static string Run(string file, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(file, arguments);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            using (Process process = Process.Start(info))
            {
                // Output is read to the end before waiting, so a full output pipe cannot block the
                // child process.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException(file + " failed");
                return output.Trim();
            }
        }
    }

    /// <summary>
    /// Closes each message box the code shows while it runs, and counts them.
    /// </summary>
    class MessageBoxes : IDisposable
    {
        private Timer m_timer = new Timer();
        public int Shown;

        public MessageBoxes()
        {
            m_timer.Interval = 100;
            // A Windows Forms timer ticks on the UI thread, so it runs while a modal dialog's
            // message loop is running.
            m_timer.Tick += delegate
            {
                // ToList copies the open forms first, because closing one changes
                // Application.OpenForms.
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    Shown++;
                    form.Close();
                }
            };
            m_timer.Start();
        }

        public void Dispose()
        {
            m_timer.Dispose();
        }
    }
}
