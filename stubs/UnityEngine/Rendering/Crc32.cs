// CRC-32 (the IEEE polynomial) for the stand-in's PNG chunks and Animator.StringToHash; not engine API.

namespace UnityEngine
{
	internal static class Crc32
	{
		public static uint Compute(byte[] data)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in data)
			{
				crc ^= b;
				for (int bit = 0; bit < 8; bit++)
				{
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
				}
			}
			return ~crc;
		}
	}
}
