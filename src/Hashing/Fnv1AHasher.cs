using System;

namespace Dalrotix.Common.Hashing;

/// <summary>
/// FNV-1a 64-bit hash - a fast, non-cryptographic string/byte hash.
///
/// IMPORTANT: Do NOT use this for security-sensitive hashing (passwords, tokens, anything
/// where an attacker can choose the input to force collisions). For security work, use
/// Sha256Hasher (which provides SHA-256, HMAC-SHA256 and slow password hashing) instead.
/// </summary>
public static class Fnv1AHasher
{
	const ulong FnvOffsetBasis = 14695981039346656037UL;
	const ulong FnvPrime = 1099511628211UL;

	/// <summary>Hashes a span of chars, feeding the low byte of each char into FNV-1a.</summary>
	public static ulong Hash(ReadOnlySpan<char> data)
	{
		var hash = FnvOffsetBasis;
		for (var i = 0; i < data.Length; i++)
		{
			hash ^= (byte)data[i];
			hash *= FnvPrime;
		}

		return hash;
	}

	/// <summary>Hashes a string, feeding the low byte of each char into FNV-1a.</summary>
	public static ulong Hash(string input) => Hash(input.AsSpan());

	/// <summary>Hashes a raw byte buffer with FNV-1a.</summary>
	public static ulong Hash(ReadOnlySpan<byte> data)
	{
		var hash = FnvOffsetBasis;
		for (var i = 0; i < data.Length; i++)
		{
			hash ^= data[i];
			hash *= FnvPrime;
		}

		return hash;
	}

	/// <summary>
	/// Hashes a string with FNV-1a and formats the 64-bit result as 16 uppercase hex characters.
	/// </summary>
	public static string HashHex(string input) => Hash(input).ToString("X16");

	/// <summary>
	/// Hashes a string with FNV-1a and formats the 64-bit result as Base64 (standard alphabet, padded).
	/// </summary>
	public static string HashBase64(string input)
	{
		var hash = Hash(input);

		Span<byte> buffer = stackalloc byte[8];
		BitConverter.TryWriteBytes(buffer, hash); // little-endian, fixed 8 bytes
		return Base64Encoder.ToBase64(buffer);
	}

	/// <summary>
	/// Hashes a string with FNV-1a and formats the 64-bit result as Base64URL
	/// (URL/filename-safe - + -> -, / -> _, padding stripped).
	/// </summary>
	public static string HashBase64Url(string input)
	{
		var hash = Hash(input);

		Span<byte> buffer = stackalloc byte[8];
		BitConverter.TryWriteBytes(buffer, hash); // little-endian, fixed 8 bytes
		return Base64Encoder.ToBase64Url(buffer);
	}
}
