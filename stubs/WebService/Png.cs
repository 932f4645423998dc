// Stand-in server's blank cover images: writes a plain white PNG.
using System;
using System.IO;
using System.IO.Compression;

namespace WebService
{
	public static class Png
	{
		public static byte[] Blank(int w, int h)
		{
			var raw = new byte[(w * 3 + 1) * h];
			for (int y = 0; y < h; y++) for (int x = 0; x < w * 3; x++) raw[y * (w * 3 + 1) + 1 + x] = 0xFF;
			var ms = new MemoryStream();
			ms.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			var ihdr = new byte[13];
			Be(ihdr, 0, w); Be(ihdr, 4, h); ihdr[8] = 8; ihdr[9] = 2;
			Chunk(ms, "IHDR", ihdr);
			var z = new MemoryStream();
			using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw);
			Chunk(ms, "IDAT", z.ToArray());
			Chunk(ms, "IEND", new byte[0]);
			return ms.ToArray();
		}

		static void Be(byte[] b, int o, int v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }

		static void Chunk(Stream s, string type, byte[] data)
		{
			var len = new byte[4]; Be(len, 0, data.Length); s.Write(len);
			var td = new byte[4 + data.Length];
			for (int i = 0; i < 4; i++) td[i] = (byte)type[i];
			Array.Copy(data, 0, td, 4, data.Length);
			s.Write(td);
			uint c = 0xFFFFFFFF;
			foreach (var b in td) { c ^= b; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1; }
			var cb = new byte[4]; Be(cb, 0, (int)~c); s.Write(cb);
		}
	}
}
