/*
 * A placeholder tag: it shares the ID3v2 container and size logic but answers every ID3Tag query
 * with zero or null.
 */
using System;

namespace GoGearManager
{
	class ID3Dummy : ID3v2, ID3Tag
	{
		public ID3Dummy(ID3v2Container container)
			: base(container)
		{
			// Fails construction when no container was given, so the inherited Size never
			// dereferences null.
			if (m_container == null)
				throw new FormatException();
		}

		#region ID3Tag Members

		public virtual short Version
		{
			get { return 0; }
		}

		public virtual ValueType TrackNumber
		{
			get { return null; }
		}

		public virtual string Artist
		{
			get { return null; }
		}

		public virtual string Title
		{
			get { return null; }
		}

		public virtual string Album
		{
			get { return null; }
		}

		public virtual string Genre
		{
			get { return null; }
		}

		public virtual ValueType Year
		{
			get { return null; }
		}

		public virtual string Comment
		{
			get { return null; }
		}

		#endregion
	}
}
