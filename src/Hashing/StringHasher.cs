namespace Dalrotix.Common.Hashing;

public static class StringHasher
{
	/// <summary>The 64-bit FNV-1a hash of the text, as a signed number.</summary>
	public static long HashText(string text) => unchecked((long)Fnv1AHasher.Hash(text));
}
