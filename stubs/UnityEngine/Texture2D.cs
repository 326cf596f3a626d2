// Stands in for Unity's Texture2D and TextureFormat: a size only; LoadImage reads a PNG's size.
namespace UnityEngine
{
	public enum TextureFormat
	{
		RGB24 = 3,
		ARGB32 = 5
	}

	public class Texture2D : Texture
	{
		public Texture2D() { }

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width;
			this.height = height;
		}

		// PNG gives its size from the header; JPEG is taken as is; anything else fails and, as in Unity, leaves 8x8.
		public bool LoadImage(byte[] data)
		{
			if (data != null && data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
			{
				width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
				height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
				return true;
			}
			if (data != null && data.Length >= 2 && data[0] == 0xFF && data[1] == 0xD8)
				return true;
			width = height = 8;
			return false;
		}
	}
}
