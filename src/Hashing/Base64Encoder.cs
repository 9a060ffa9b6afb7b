using System;

namespace Dalrotix.Common.Hashing;

/// <summary>
/// Shared Base64 and Base64-URL encoding helpers - no hashing, just encoding of raw byte arrays.
/// </summary>
public static class Base64Encoder
{
	/// <summary>Encodes a byte array as a standard Base64 string.</summary>
	public static string ToBase64(byte[] bytes) => Convert.ToBase64String(bytes);

	/// <summary>
	/// Encodes a byte array as a URL-safe Base64 string: + replaced with -, / replaced with _,
	/// and trailing = padding stripped. Safe to include as a URL path segment or query value
	/// without percent-encoding.
	/// </summary>
	public static string ToBase64Url(byte[] bytes) =>
		Convert.ToBase64String(bytes).Replace('+', '-').Replace('/', '_').TrimEnd('=');

	/// <summary>Encodes a span of bytes as a standard Base64 string.</summary>
	public static string ToBase64(ReadOnlySpan<byte> bytes) =>
		Convert.ToBase64String(bytes, Base64FormattingOptions.None);

	/// <summary>
	/// Encodes a span of bytes as a URL-safe Base64 string: + replaced with -, / replaced with _,
	/// and trailing = padding stripped.
	/// </summary>
	public static string ToBase64Url(ReadOnlySpan<byte> bytes) =>
		Convert.ToBase64String(bytes, Base64FormattingOptions.None)
			.Replace('+', '-')
			.Replace('/', '_')
			.TrimEnd('=');
}
