// Stand-in for the "Improved C# LZF Compressor" script (CLZF2): Deflate through System.IO.Compression, so what Compress writes Decompress reads back.
using System.IO;
using System.IO.Compression;

public static class CLZF2
{
	public static byte[] Compress(byte[] inputBytes)
	{
		MemoryStream output = new MemoryStream();
		using (DeflateStream deflate = new DeflateStream(output, CompressionMode.Compress))
			deflate.Write(inputBytes, 0, inputBytes.Length);
		return output.ToArray();
	}

	public static byte[] Decompress(byte[] inputBytes)
	{
		MemoryStream output = new MemoryStream();
		using (DeflateStream inflate = new DeflateStream(new MemoryStream(inputBytes), CompressionMode.Decompress))
			inflate.CopyTo(output);
		return output.ToArray();
	}
}
