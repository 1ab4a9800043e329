using System;
using System.Text;
using System.Collections.Generic;

namespace GoGearManager
{
	/// <summary>
	/// Reads the frames of an ID3v2.3 or ID3v2.4 tag. Frame sizes are a plain 32-bit number in
	/// 2.3 and synchsafe in 2.4; only the first frame of each id is kept.
	/// </summary>
	class ID3v23 : ID3v2, ID3Tag
	{
		private Dictionary<string, byte[]> m_frames;

		public ID3v23(ID3v2Container container)
			: base(container)
		{
			m_frames = new Dictionary<string, byte[]>();
			byte[] content = m_container.Content;
			bool v24 = (m_container.TagVersion >> 8) == 4;
			int pos = 0;
			if (m_container.ExtendedHeader && content.Length >= 4)
			{
				// En 2.3 la taille ne se compte pas elle-même, en 2.4 si
				pos = v24 ? ReadSize(content, 0, true) : ReadSize(content, 0, false) + 4;
			}
			// A zero byte where a frame id should start is padding: no frame follows.
			while (pos + 10 <= content.Length && content[pos] != 0)
			{
				string id = Encoding.ASCII.GetString(content, pos, 4);
				int size = ReadSize(content, pos + 4, v24);
				pos += 10;
				if (size < 0 || pos + size > content.Length)
					break;
				if (!m_frames.ContainsKey(id))
				{
					byte[] data = new byte[size];
					Array.Copy(content, pos, data, 0, size);
					m_frames.Add(id, data);
				}
				pos += size;
			}
		}

		private static int ReadSize(byte[] bytes, int pos, bool synchsafe)
		{
			int shift = synchsafe ? 7 : 8;
			int size = 0;
			for (int i = 0; i < 4; i++)
				size = (size << shift) | bytes[pos + i];
			return size;
		}

		/// <summary>
		/// Decodes text in the encoding named by its first byte: 0 ISO-8859-1, 1 UTF-16 with BOM,
		/// 2 UTF-16BE, 3 UTF-8. The result holds the strings split at their terminators.
		/// </summary>
		private static string[] DecodeText(byte encoding, byte[] data, int start)
		{
			Encoding enc;
			switch (encoding)
			{
				case 1:
					enc = (start + 1 < data.Length && data[start] == 0xFE && data[start + 1] == 0xFF) ? Encoding.BigEndianUnicode : Encoding.Unicode;
					break;
				case 2:
					enc = Encoding.BigEndianUnicode;
					break;
				case 3:
					enc = Encoding.UTF8;
					break;
				default:
					enc = Encoding.GetEncoding(28591);
					break;
			}
			string[] parts = enc.GetString(data, start, data.Length - start).Split('\0');
			for (int i = 0; i < parts.Length; i++)
				parts[i] = parts[i].TrimStart('\uFEFF');
			return parts;
		}

		private string TextFrame(string id)
		{
			byte[] data;
			if (!m_frames.TryGetValue(id, out data) || data.Length < 2)
				return null;
			return DecodeText(data[0], data, 1)[0];
		}

		/// <summary>
		/// The leading number of a text frame: "3/12" gives 3, "2004-05-01" gives 2004.
		/// </summary>
		private ValueType NumberFrame(string id)
		{
			string text = TextFrame(id);
			if (text == null)
				return null;
			int len = 0;
			while (len < text.Length && char.IsDigit(text[len]))
				len++;
			int number;
			if (!int.TryParse(text.Substring(0, len), out number))
				return null;
			return number;
		}

		#region ID3Tag Members

		public virtual short Version
		{
			get { return m_container.TagVersion; }
		}

		public virtual ValueType TrackNumber
		{
			get { return NumberFrame("TRCK"); }
		}

		public virtual string Artist
		{
			get { return TextFrame("TPE1"); }
		}

		public virtual string Title
		{
			get { return TextFrame("TIT2"); }
		}

		public virtual string Album
		{
			get { return TextFrame("TALB"); }
		}

		public virtual string Genre
		{
			get { return TextFrame("TCON"); }
		}

		public virtual ValueType Year
		{
			get { return NumberFrame(m_frames.ContainsKey("TYER") ? "TYER" : "TDRC"); }
		}

		/// <summary>
		/// COMM holds its encoding, a 3-letter language, a short description and then the text.
		/// </summary>
		public virtual string Comment
		{
			get
			{
				byte[] data;
				if (!m_frames.TryGetValue("COMM", out data) || data.Length < 5)
					return null;
				string[] parts = DecodeText(data[0], data, 4);
				return parts.Length > 1 ? parts[1] : null;
			}
		}

		#endregion
	}
}
