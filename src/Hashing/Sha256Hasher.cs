/*
 * Computes SHA-256 digests of UTF-8 text or bytes, their hex and Base64 forms, HMAC-SHA256 tags
 * and salted PBKDF2 password hashes, and the Verify methods recompute the value and compare it in
 * fixed time. Each call creates and disposes its own algorithm object.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Dalrotix.Common.Hashing;

public static class Sha256Hasher
{
	public static byte[] Hash(string input)
	{
		var inputBytes = Encoding.UTF8.GetBytes(input);
		using var sha256 = SHA256.Create();
		return sha256.ComputeHash(inputBytes);
	}
	
	
	/// <summary>
	/// Compute SHA256 hash from bytes into provided output buffer
	/// </summary>
	public static void Hash(ReadOnlySpan<byte> input, Span<byte> output)
	{
		if (output.Length < SHA256.HashSizeInBytes) // SHA256 requires at least 32 bytes.
			throw new ArgumentException("Output buffer must be at least 32 bytes.", nameof(output));

		using var sha256 = SHA256.Create();
		var buffer = input.ToArray();
		var hashBytes = sha256.ComputeHash(buffer);
		// The length check above makes writeLen always 32, so a larger buffer keeps its own bytes
		// after the digest.
		var writeLen = Math.Min(hashBytes.Length, output.Length);
		hashBytes.AsSpan(0, writeLen).CopyTo(output);
	}

	public static bool Verify(string input, byte[] expectedHash)
	{
		var actualHash = Hash(input);
		// FixedTimeEquals returns false when the lengths differ, so a truncated expected hash
		// never matches.
		return CryptographicOperations.FixedTimeEquals(actualHash, expectedHash);
	}

	public static string HashHex(string input)
	{
		using var sha256 = SHA256.Create();
		var bytes = Encoding.UTF8.GetBytes(input);
		return Convert.ToHexString(sha256.ComputeHash(bytes));
	}

	public static bool VerifyHex(string input, string expectedHex)
	{
		var actual = HashHex(input);
		// HashHex produces uppercase hex and the bytes are compared exactly, so a lowercase
		// expectedHex of the same digest does not match.
		return CryptographicOperations.FixedTimeEquals(
			Encoding.UTF8.GetBytes(actual),
			Encoding.UTF8.GetBytes(expectedHex)
		);
	}

	public static string HmacHex(string message, byte[] key)
	{
		using var hmac = new HMACSHA256(key);
		var bytes = Encoding.UTF8.GetBytes(message);
		return Convert.ToHexString(hmac.ComputeHash(bytes));
	}

	public static bool VerifyHmac(string message, byte[] key, string expectedHex)
	{
		var actual = HmacHex(message, key);
		return CryptographicOperations.FixedTimeEquals(
			Encoding.UTF8.GetBytes(actual),
			Encoding.UTF8.GetBytes(expectedHex)
		);
	}

	public static void CreatePasswordHash(
		string password,
		out byte[] salt,
		out byte[] hash,
		int iterations = 100_000,
		int hashLength = 32)
	{
		// A new 16-byte salt on each call makes equal passwords hash differently, so the caller
		// must store the salt and iteration count for VerifyPassword.
		salt = RandomNumberGenerator.GetBytes(16);

		using var pbkdf2 = new Rfc2898DeriveBytes(
			password,
			salt,
			iterations,
			HashAlgorithmName.SHA256
		);

		hash = pbkdf2.GetBytes(hashLength);
	}

	public static bool VerifyPassword(
		string password,
		byte[] salt,
		byte[] expectedHash,
		int iterations = 100_000)
	{
		using var pbkdf2 = new Rfc2898DeriveBytes(
			password,
			salt,
			iterations,
			HashAlgorithmName.SHA256
		);

		// Derives as many bytes as the stored hash holds, so a 64-byte hash is checked at 64
		// bytes.
		var actualHash = pbkdf2.GetBytes(expectedHash.Length);
		return CryptographicOperations.FixedTimeEquals(actualHash, expectedHash);
	}

	public static string HashBase64(string input)
	{
		var hash = Hash(input);
		return Base64Encoder.ToBase64(hash);
	}

	public static string HashBase64Url(string input)
	{
		var hash = Hash(input);
		return Base64Encoder.ToBase64Url(hash);
	}
}
