// Stands in for Unity's TextAsset: a text file from the Resources folder.
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] m_bytes;

		internal TextAsset(byte[] bytes) { m_bytes = bytes; }

		public byte[] bytes { get { return m_bytes; } }
		public string text
		{
			get
			{
				int bom = m_bytes.Length >= 3 && m_bytes[0] == 0xEF && m_bytes[1] == 0xBB && m_bytes[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(m_bytes, bom, m_bytes.Length - bom);
			}
		}

		public override string ToString() { return text; }
	}
}
