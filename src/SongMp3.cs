using System;
using System.IO;

namespace GoGearManager
{
    internal partial class Song
    {
        /// <summary>
        /// Finds the first MPEG audio frame header from the stream's position (11 sync bits) and
        /// fills m_techData from it: bit rate in kbit/s, sampling rate in Hz, and the duration of
        /// the audio bytes after that header at that bit rate. A -1 in a table, or no frame, leaves
        /// the values 0.
        /// </summary>
        private MP3AnalysisResult InfoFromMp3Stream(Stream stream)
        {
            m_techData = new TechnicalData();
            int previous = stream.ReadByte();
            int current = stream.ReadByte();
            while (current != -1 && !(previous == 0xFF && (current & 0xE0) == 0xE0))
            {
                previous = current;
                current = stream.ReadByte();
            }
            if (current == -1)
            {
                return MP3AnalysisResult.Unknown;
            }
            // A header cut short reads as bit-rate index 15, which the table refuses
            int third = stream.ReadByte();
            stream.ReadByte();

            int versionBits = (current >> 3) & 0x03;
            int layerBits = (current >> 1) & 0x03;
            int bitrateBits = (third >> 4) & 0x0F;
            int samplingBits = (third >> 2) & 0x03;

            // 3 est MPEG-1 ; 2 MPEG-2, 0 MPEG-2.5
            int column = m_bitrateList[versionBits == 3 ? 0 : 1, layerBits];
            if (column < 0)
            {
                return MP3AnalysisResult.NotSupported;
            }
            int bitRate = m_bitrates[bitrateBits, column];
            int samplingRate = m_samplingRates[samplingBits, versionBits];
            if (bitRate < 0 || samplingRate < 0)
            {
                return MP3AnalysisResult.NotSupported;
            }
            m_techData.m_bitRate = bitRate;
            m_techData.m_samplingRate = samplingRate;
            if (bitRate > 0)
            {
                m_techData.m_duration = (int)((stream.Length - stream.Position) * 8 / (bitRate * 1000L));
            }
            return MP3AnalysisResult.Ok;
        }
    }
}
