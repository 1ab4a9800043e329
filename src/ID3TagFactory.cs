using System;
using System.IO;
using System.Collections.Generic;

namespace GoGearManager
{
	static class ID3TagFactory
	{
		/// <summary>
		/// Reads the ID3v2 tags that follow one another from the stream's position and leaves the
		/// stream just after the last one. Versions 2.3 and 2.4 get a real reader, any other a
		/// dummy.
		/// </summary>
		public static IList<ID3Tag> TagsFromStream(Stream stream)
		{
			List<ID3Tag> tags = new List<ID3Tag>();
			while (true)
			{
				ID3v2Container container = null;
				try
				{
					container = new ID3v2Container(stream);
				}
				catch (FormatException)
				{
					// No tag starts here: the container has rewound the stream.
					break;
				}
				int major = container.TagVersion >> 8;
				if (major == 3 || major == 4)
					tags.Add(new ID3v23(container));
				else
					tags.Add(new ID3Dummy(container));
			}
			return tags;
		}
	}
}
