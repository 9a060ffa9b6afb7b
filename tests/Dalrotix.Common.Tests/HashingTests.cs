/*
 * Checks the signature and hashing helpers against fixed values: created and expires times read
 * from a signature parameter string, Base64 and Base64Url encoding, FNV-1a, SHA-256 hashes and
 * HMACs, and salted password hashes. The expected values are literal constants, so any change in
 * the helpers' encoding, letter case or byte order fails a test.
 */
using Dalrotix.Common.Cryptography;
using Dalrotix.Common.Hashing;

namespace Dalrotix.Common.Tests;

public class HashingTests
{
    [Fact]
    public void ExtractDateTimes_reads_created_and_expires()
    {
        // Parameter names match without regard to case, as EXPIRES shows, values are Unix seconds,
        // and other parameters are ignored; the two times are 600 seconds, ten minutes, apart.
        var (created, expires) = SignatureHelpers.ExtractDateTimes("sig1=:abc:; keyid=\"k\"; created=1700000000; EXPIRES=1700000600");

        Assert.Equal(new DateTime(2023, 11, 14, 22, 13, 20), created);
        Assert.Equal(new DateTime(2023, 11, 14, 22, 23, 20), expires);
    }

    [Fact]
    public void ExtractDateTimes_leaves_missing_or_malformed_values_null()
    {
        DateTime? none = null;
        Assert.Equal((none, none), SignatureHelpers.ExtractDateTimes(" "));
        // A non-numeric value and one too large for a DateTime both give null instead of throwing,
        // while 0 is valid and gives the Unix epoch.
        Assert.Equal((none, none), SignatureHelpers.ExtractDateTimes("created=soon; expires=99999999999999999"));
        Assert.Equal((DateTime.UnixEpoch, none), SignatureHelpers.ExtractDateTimes("created=0"));
    }

    [Fact]
    public void Base64Encoder_and_Fnv1AHasher_encode_and_hash()
    {
        byte[] bytes = [0xFB, 0xFF];
        // The two encodings of the same bytes show that Base64Url turns '+' into '-' and '/' into
        // '_' and drops the '=' padding.
        Assert.Equal("+/8=", Base64Encoder.ToBase64(bytes));
        Assert.Equal("-_8", Base64Encoder.ToBase64Url(bytes));
        Assert.Equal("-_8", Base64Encoder.ToBase64Url(bytes.AsSpan()));

        // The published FNV-1a 64-bit values for "" and "a".
        Assert.Equal(14695981039346656037UL, Fnv1AHasher.Hash(""));
        Assert.Equal(0xAF63DC4C8601EC8CUL, Fnv1AHasher.Hash("a"));
        Assert.Equal(0xAF63DC4C8601EC8CUL, Fnv1AHasher.Hash("a"u8));
        Assert.Equal("AF63DC4C8601EC8C", Fnv1AHasher.HashHex("a"));
        // The bytes HashBase64 encodes are laid out as BitConverter.GetBytes lays out the 64-bit
        // hash.
        var littleEndian = BitConverter.GetBytes(0xAF63DC4C8601EC8CUL);
        Assert.Equal(Convert.ToBase64String(littleEndian), Fnv1AHasher.HashBase64("a"));
        Assert.Equal(Convert.ToBase64String(littleEndian).Replace('+', '-').Replace('/', '_').TrimEnd('='), Fnv1AHasher.HashBase64Url("a"));
    }

    [Fact]
    public void Sha256Hasher_hashes_verifies_and_signs()
    {
        const string abcHex = "BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD";
        Assert.Equal(abcHex, Sha256Hasher.HashHex("abc"));
        Assert.Equal(Convert.FromHexString(abcHex), Sha256Hasher.Hash("abc"));
        Assert.True(Sha256Hasher.Verify("abc", Convert.FromHexString(abcHex)));
        Assert.False(Sha256Hasher.Verify("abd", Convert.FromHexString(abcHex)));
        Assert.True(Sha256Hasher.VerifyHex("abc", abcHex));
        // Hex verification is case-sensitive, so the lower-case form of the right hash fails.
        Assert.False(Sha256Hasher.VerifyHex("abc", abcHex.ToLowerInvariant()));
        Assert.Equal(Convert.ToBase64String(Convert.FromHexString(abcHex)), Sha256Hasher.HashBase64("abc"));
        Assert.DoesNotContain("=", Sha256Hasher.HashBase64Url("abc"));

        Span<byte> output = stackalloc byte[32];
        Sha256Hasher.Hash("abc"u8, output);
        Assert.Equal(abcHex, Convert.ToHexString(output));
        // The span overload needs at least 32 bytes of output; 31 throws ArgumentException.
        Assert.Throws<ArgumentException>(() => Sha256Hasher.Hash("abc"u8, new byte[31]));

        var key = "key"u8.ToArray();
        const string foxHmac = "F7BC83F430538424B13298E6AA6FB143EF4D59A14946175997479DBC2D1A3CD8";
        Assert.Equal(foxHmac, Sha256Hasher.HmacHex("The quick brown fox jumps over the lazy dog", key));
        // VerifyHmac compares against a hex string, and changing one word of the message makes it
        // fail.
        Assert.True(Sha256Hasher.VerifyHmac("The quick brown fox jumps over the lazy dog", key, foxHmac));
        Assert.False(Sha256Hasher.VerifyHmac("The quick brown fox jumps over the lazy cat", key, foxHmac));
    }

    [Fact]
    public void Password_hashes_verify_only_the_same_password_salt_and_iterations()
    {
        // The salt is 16 bytes and the hash 32. Verification needs the same password, salt and
        // iteration count, so 1001 iterations fail against a hash made with 1000.
        Sha256Hasher.CreatePasswordHash("s3cret", out var salt, out var hash, iterations: 1000);

        Assert.Equal(16, salt.Length);
        Assert.Equal(32, hash.Length);
        Assert.True(Sha256Hasher.VerifyPassword("s3cret", salt, hash, iterations: 1000));
        Assert.False(Sha256Hasher.VerifyPassword("s3cret!", salt, hash, iterations: 1000));
        Assert.False(Sha256Hasher.VerifyPassword("s3cret", salt, hash, iterations: 1001));

        // A second hash of the same password gets a new salt, so both salt and hash differ.
        Sha256Hasher.CreatePasswordHash("s3cret", out var otherSalt, out var otherHash, iterations: 1000);
        Assert.NotEqual(salt, otherSalt);
        Assert.NotEqual(hash, otherHash);
    }
}
