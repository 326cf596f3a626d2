// Stands in for CLZF2, the LZF compressor that StateManagerBase packs the save files with. The work is handed on to
// System.IO.Compression's DeflateStream: Decompress turns Compress's output back into the same bytes.
using System.IO;
using System.IO.Compression;

public static class CLZF2
{
	public static byte[] Compress(byte[] inputBytes)
	{
		MemoryStream output = new MemoryStream();
		using (DeflateStream deflate = new DeflateStream(output, CompressionLevel.Optimal))
		{
			deflate.Write(inputBytes, 0, inputBytes.Length);
		}
		return output.ToArray();
	}

	public static byte[] Decompress(byte[] inputBytes)
	{
		MemoryStream output = new MemoryStream();
		using (DeflateStream inflate = new DeflateStream(new MemoryStream(inputBytes), CompressionMode.Decompress))
		{
			inflate.CopyTo(output);
		}
		return output.ToArray();
	}
}
