/*
 * Returns the length of the byte order mark at the start of a stream: 3, 4 or 2, or 0 if none
 * matches.
 */
using System.IO;
using System.Linq;

namespace Dalrotix.Common.IO
{
	public static class BomReader
	{
		/// <summary>
		/// UTF-32 LE is tested before UTF-16 LE because FF FE is a prefix of FF FE 00 00.
		/// </summary>
		public static int GetCursor(Stream stream)
		{
			// UTF-8
			if (IsMatch(stream, [0xEF, 0xBB, 0xBF]))
				return 3;

			// UTF-32 big endian
			if (IsMatch(stream, [0, 0, 0xFE, 0xFF]))
				return 4;

			// UTF-32 little endian
			if (IsMatch(stream, [0xFF, 0xFE, 0, 0]))
				return 4;

			// UTF-16 big endian
			if (IsMatch(stream, [0xFE, 0xFF]))
				return 2;

			// UTF-16 little endian
			if (IsMatch(stream, [0xFF, 0xFE]))
				return 2;

			return 0;
		}

		static bool IsMatch(Stream stream, byte[] match)
		{
			// Each check rewinds to 0, so the stream ends just past the last pattern read.
			stream.Position = 0;
			if (stream.Length < match.Length) return false;
			var buffer = new byte[match.Length];
			stream.ReadExactly(buffer, 0, buffer.Length);
			return !buffer.Where((t, i) => t != match[i]).Any();
		}
	}
}
