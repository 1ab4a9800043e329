/*
 * Reads one ID3v2 tag from the current stream position: a 10-byte header, then the tag body. The
 * header's flag byte, version bytes and size bytes are decoded on demand by the properties.
 * Content returns a fresh copy of the body and reverses unsynchronisation when the flag is set.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;

namespace GoGearManager
{
	class ID3v2Container
	{
		protected byte[] m_header;
		protected byte[] m_content;
		public ID3v2Container(Stream stream)
		{
			long lStart = stream.Position;
			m_header = new byte[10];
			stream.Read(m_header, 0, 10);
			// A stream that does not start with the three tag signature bytes is rewound to where
			// it was and rejected.
			if (m_header[0] != 0x49 || m_header[1] != 0x44 || m_header[2] != 0x33)
			{
				stream.Seek(lStart, SeekOrigin.Begin);
				m_header = null;
				throw new FormatException();
			}
			try
			{
				// Size counts the header too, so the body is Size minus 10 bytes; any read error
				// is shown to the user and rethrown as FormatException.
				m_content = new byte[Size - 10];
				stream.Read(m_content, 0, m_content.Length);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
				throw new FormatException();
			}
		}

		public bool Compressed
		{
			get { return (m_header[5] & 0x40) != 0; }
		}

		public bool ExtendedHeader
		{
			get { return (m_header[5] & 0x40) != 0; }
		}

		public bool ExperimentalIndicator
		{
			get { return (m_header[5] & 0x20) != 0; }
		}

		public short TagVersion
		{
			get { return (short)(m_header[3] << 8 | m_header[4]); }
		}

		public byte[] Content
		{
			get {
				int i;
				List<byte> list = null;
				byte[] retBytes = null;
				if (Unsynchronised)
				{
					list = new List<byte>();
					for (i = 0; i < m_content.Length; i = i + 1)
					{
						// Unsynchronisation inserted a zero after each 0xFF byte; the zero is
						// dropped, so FF 00 E0 becomes FF E0, and a trailing lone FF is kept.
						if (i + 1 < m_content.Length && m_content[i] == 0xFF && m_content[i + 1] == 0)
						{
							list.Add(0xFF);
							i = i + 1;
						}
						else
						{
							list.Add(m_content[i]);
						}
					}
					retBytes = list.ToArray();
				}
				else
				{
					retBytes = m_content.Clone() as byte[];
				}
				return retBytes;
			}
		}

		public int Size
		{
			// Each size byte carries 7 bits: bytes 00 00 02 01 give 2<<7 | 1 = 257 body bytes,
			// plus 10 for the header gives 267.
			get { return (m_header[6] << 21 | m_header[7] << 14 | m_header[8] << 7 | m_header[9]) + 10; }
		}

		protected bool Unsynchronised
		{
			get { return (m_header[5] & 0x80) != 0; }
		}
	}
}
