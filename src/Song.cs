/*
 * Represents one MP3 file: the constructor reads its ID3 tags with ID3TagFactory, then passes the
 * same open stream to InfoFromMp3Stream before closing it. The last tag found becomes the active
 * tag. When there is no tag or a field is empty, the tag getters fall back to fixed text, the file
 * name, 0 or null. Bit rate, sampling rate and duration come from m_techData, which stays all
 * zeros unless it is set during construction. A static constructor fills three lookup tables
 * shared by all instances.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;

namespace GoGearManager
{
    internal partial class Song : ISong
    {
        private enum MP3AnalysisResult
        {
            NotSupported = 2, Unknown = 1, Ok = 0,
        }

        private IList<ID3Tag> m_tags;
        /// <summary>
        /// Null when the file has no tag; every tag getter checks it first.
        /// </summary>
        private ID3Tag m_activeTag;
        private FileInfo m_file;
        private TechnicalData m_techData;

        /// <summary>
        /// As a struct field it starts zeroed, so BitRate, SamplingRate and duration read 0 until
        /// its fields are assigned.
        /// </summary>
        private struct TechnicalData
        {
            public int m_bitRate;
            public int m_samplingRate;
            public int m_duration;
        }

        #region Mp3 Engine Variables - DO NOT MODIFY
        // static class data

        static sbyte[,] m_bitrateList;     // acceptable bitrates vs. version or layer
        static int[,] m_bitrates;     // bitrates vs. version,layer & bitrate
        static int[,] m_samplingRates;     // samplingRates vs. version, sampling-rate

        #endregion

        public Song(FileInfo file)
        {
            m_file = file;
            // FileShare.ReadWrite lets other handles read and write the file while this one is
            // open.
            Stream sm = file.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            try
            {
                m_tags = ID3TagFactory.TagsFromStream(sm);
                if (m_tags != null && m_tags.Count > 0)
                {
                    // With several tags the last one in the list wins; with three tags, for
                    // example, m_tags[2] is used.
                    m_activeTag = m_tags[m_tags.Count - 1];
                }
                // The same stream is reused, so each file is opened once for both tag and
                // technical data.
                InfoFromMp3Stream(sm);
            }
            finally
            {
                // Closing in finally releases the file even when tag parsing throws; the exception
                // still reaches the caller.
                sm.Close();
            }
        }

        // ISong Properties
        public virtual short Version
        {
            get
            {
                if (m_activeTag == null)
                    return 0;
                else
                    return m_activeTag.Version;
            }
        }
        public virtual ValueType TrackNumber
        {
            get
            {
                // Returns the boxed value from the tag, or null when there is no tag, so callers
                // must test for null before unboxing.
                if (m_activeTag == null)
                    return null;
                else
                    return m_activeTag.TrackNumber;
            }
        }

        // Tags
        public virtual string Artist
        {
            get
            {
                if (m_activeTag == null)
                    return "No Artist Found";
                else if (string.IsNullOrEmpty(m_activeTag.Artist))
                    return "No Artist Found";
                else
                    return m_activeTag.Artist;
            }
        }

        public virtual string Title
        {
            get
            {
                // Falls back to the file name with its extension, such as "track01.mp3", when
                // there is no tag or it has no title.
                if (m_activeTag == null)
                    return m_file.Name;
                else if (string.IsNullOrEmpty(m_activeTag.Title))
                    return m_file.Name;
                else
                    return m_activeTag.Title;
            }
        }
        public virtual string Album
        {
            get
            {
                if (m_activeTag == null)
                    return "No Album Found";
                else if (string.IsNullOrEmpty(m_activeTag.Album))
                    return "No Album Found";
                else
                    return m_activeTag.Album;
            }
        }
        public virtual string Genre
        {
            get
            {
                if (m_activeTag == null)
                    return "No Genre Found";
                else if (string.IsNullOrEmpty(m_activeTag.Genre))
                    return "No Genre Found";
                else
                    return m_activeTag.Genre;
            }
        }

        public virtual ValueType Year
        {
            get
            {
                if (m_activeTag == null)
                    return null;
                else
                    return m_activeTag.Year;
            }
        }

        public virtual string Comment
        {
            get
            {
                // Unlike Artist or Album, an empty comment is returned as is, with no placeholder
                // text.
                if (m_activeTag == null)
                    return null;
                else
                    return m_activeTag.Comment;
            }
        }

        public virtual int Size
        {
            get
            {
                return 0;
            }
        }

        public string FilePath
        {
            get
            {
                if (m_file == null)
                    return null;
                else
                    return m_file.FullName;
            }
        }

        public virtual string FileName
        {
            get
            {
                if (m_file == null)
                    return null;
                else
                    return m_file.Name;
            }
        }

        public virtual long FileSize
        {
            get
            {
                return m_file.Length;
            }
        }

        public virtual string FileFormat
        {
            get
            {
                if (m_file == null)
                    return null;
                else
                    return m_file.Extension.Substring(1);
            }
        }

        public virtual int BitRate
        {
            get
            {
                return m_techData.m_bitRate;
            }
        }

        public virtual int SamplingRate
        {
            get
            {
                return m_techData.m_samplingRate;
            }
        }
        public virtual int duration
        {
            get
            {
                return m_techData.m_duration;
            }
        }

        /// <summary>
        /// Runs once before the first Song is created, so the tables are ready for every instance.
        /// </summary>
        static Song()
        {
            // Two rows of four signed bytes, with -1 in the first column of each row.
            m_bitrateList = new sbyte[2, 4] { 
                { -1, 2, 1, 0 }, // V1 - L(3,2,1,free) 
                { -1, 4, 4, 3 }  // V2 - L(3,2,1,free) 
            };

            // Sixteen rows of five columns, so any row index from 0 to 15 is in range; row 0 is
            // all zeros and row 15 is all -1.
            m_bitrates = new int[16, 5] { 
                // L3 - V1, V2, V2.5 -- L2 - V1 -- L1 -- unofficial
                { 0, 0, 0, 0, 0 },
                { 32, 32, 32, 32, 8 },
                { 64, 48, 40, 48, 16 },
                { 96, 56, 48, 56, 24 },
                { 128, 64, 56, 64, 32 },
                { 160, 80, 64, 80, 40 },
                { 192, 96, 80, 96, 48 },
                { 224, 112, 96, 112, 56 },
                { 256, 128, 112, 128, 64 },
                { 288, 160, 128, 144, 80 },
                { 320, 192, 160, 160, 96 },
                { 352, 224, 192, 176, 112 },
                { 384, 256, 224, 192, 128 },
                { 416, 320, 256, 224, 144 },
                { 448, 384, 320, 256, 160 },
                { -1, -1, -1, -1, -1 }
            };

            // Four rows of four columns; the last row is all -1 and column 1 is 0 in every other
            // row.
            m_samplingRates = new int[4, 4] {
                { 11025, 0, 22050, 44100 },
                { 12000, 0, 24000, 48000 },
                { 8000, 0, 16000, 32000 },
                { -1, -1, -1, -1 }
            };
        }
    }
}
