using System;
using System.Collections.Generic;
using UnityEngine;

namespace FENVEVEX
{
	/// <summary>
	/// Helper class that reads lines and key/value pairs from a byte buffer.
	/// </summary>

	public class ByteReader
	{
		private byte[] mBuffer;
		private int mOffset = 0;

		public ByteReader(byte[] bytes)
		{
			mBuffer = bytes;
		}

		public ByteReader(TextAsset asset)
		{
			mBuffer = asset.bytes;
		}

		public bool canRead { get { return (mBuffer != null && mOffset < mBuffer.Length); } }
	  
		private static string ReadLine (byte[] buffer, int start, int count) {
		
			return System.Text.Encoding.UTF8.GetString(buffer, start, count);
		}
		
		/// <summary>
		/// Returns the next non-empty line without its line break, or null once the buffer is used
		/// up.
		/// </summary>
		public string ReadLine ()
		{
			int max = mBuffer.Length;

			// Skip empty characters
			while (mOffset < max && mBuffer[mOffset] < 32) ++mOffset;

			// Beginning of the line
			int start = mOffset;

			if (start < max)
			{
				for (; ; )
				{
					if (mOffset < max)
					{
						// End of the line -- exit
						int ch = mBuffer[mOffset++];
						if (ch == '\n' || ch == '\r') break;
					}
					else
					{
						// Steps one past the end so that the "- 1" below still keeps the last
						// character of a line that has no line break.
						++mOffset;
						break;
					}
				}

				return ReadLine(mBuffer, start, mOffset - start - 1);
			}
			mOffset = max;
			return null;
		}

		public Dictionary<string, string> ReadDictionary ()
		{
			Dictionary<string, string> dict = new Dictionary<string, string>();
			char[] separator = new char[] { '=' };

			while (canRead)
			{
				string line = ReadLine();
				if (line == null) break;

				// Comment line
				if (line.StartsWith("//")) continue;

				// Split the line using the = character
				string[] split = line.Split(separator, 2, StringSplitOptions.RemoveEmptyEntries);
				// Lines with no '=' or with an empty side are dropped; splitting into 2 keeps any
				// further '=' inside the value.
				if (split.Length != 2) continue;

				string key = split[0].Trim();
				// The two-character sequence backslash-n in the text turns into a real newline.
				string val = split[1].Trim().Replace("\\n", "\n");

				// Assign the key and value
				dict[key] = val;
			}
			return dict;
		}
	}
}
