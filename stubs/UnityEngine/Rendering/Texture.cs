// Stand-in for the Unity engine's Texture, Texture2D, RenderTexture and TextureFormat (engine API used by src/; not the engine's code).
// Textures are blank placeholders of a size: ReadPixels reads nothing, EncodeToPNG gives a real PNG of that size, all black.
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	public class Texture : Object
	{
		public int width { get; internal set; }
		public int height { get; internal set; }
	}

	public class Texture2D : Texture
	{
		/// <summary>
		/// mipChain is ignored in this stub, whereas Unity uses it to decide whether the texture
		/// gets mipmaps.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat textureFormat = TextureFormat.RGBA32, bool mipChain = true)
		{
			this.width = width;
			this.height = height;
			format = textureFormat;
		}

		public TextureFormat format { get; private set; }

		public void ReadPixels(Rect source, int destX, int destY)
		{
		}

		public byte[] EncodeToPNG()
		{
			int channels = format == TextureFormat.RGB24 ? 3 : 4;
			byte[] pixels = new byte[(width * channels + 1) * height];

			MemoryStream compressed = new MemoryStream();
			using (ZLibStream zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true))
			{
				zlib.Write(pixels, 0, pixels.Length);
			}

			byte[] header = new byte[13];
			WriteBigEndian(header, 0, (uint)width);
			WriteBigEndian(header, 4, (uint)height);
			header[8] = 8;
			header[9] = (byte)(channels == 3 ? 2 : 6);

			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
			WriteChunk(png, "IHDR", header);
			WriteChunk(png, "IDAT", compressed.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void WriteChunk(MemoryStream png, string type, byte[] data)
		{
			byte[] typeAndData = new byte[4 + data.Length];
			Encoding.ASCII.GetBytes(type, 0, 4, typeAndData, 0);
			data.CopyTo(typeAndData, 4);

			byte[] number = new byte[4];
			WriteBigEndian(number, 0, (uint)data.Length);
			png.Write(number, 0, 4);
			png.Write(typeAndData, 0, typeAndData.Length);
			WriteBigEndian(number, 0, Crc32.Compute(typeAndData));
			png.Write(number, 0, 4);
		}

		static void WriteBigEndian(byte[] buffer, int offset, uint value)
		{
			buffer[offset] = (byte)(value >> 24);
			buffer[offset + 1] = (byte)(value >> 16);
			buffer[offset + 2] = (byte)(value >> 8);
			buffer[offset + 3] = (byte)value;
		}
	}

	public class RenderTexture : Texture
	{
	}

	public enum TextureFormat
	{
		RGB24 = 3,
		RGBA32 = 4
	}
}
