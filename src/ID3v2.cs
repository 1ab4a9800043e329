/*
 * Base for ID3v2 tag readers, which hold a parsed container and report its total size.
 */
using System.Windows.Forms;

namespace GoGearManager
{
	abstract class ID3v2
	{
		protected ID3v2Container m_container;

		public ID3v2(ID3v2Container container)
		{
			m_container = container;
		}
		public virtual int Size
		{
			get
			{
				return m_container.Size;
			}
		}
	}
}
