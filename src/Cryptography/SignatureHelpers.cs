/*
 * Reads the created= and expires= fields of a semicolon-separated signature header as Unix seconds
 * and turns each into a DateTime, leaving a field null when it is absent or cannot be parsed.
 */
using System;

namespace Dalrotix.Common.Cryptography
{
    public static class SignatureHelpers
    {
        /// <summary>
        /// Parses created= and expires= Unix timestamps from a signature-header value.
        /// Never throws — returns (null, null) for any input that cannot be parsed.
        /// </summary>
        public static (DateTime? createdAt, DateTime? expiresAt) ExtractDateTimes(string signatureHeader)
        {
            if (string.IsNullOrWhiteSpace(signatureHeader))
                return (null, null);

            DateTime? createdAt  = null;
            DateTime? expiresAt  = null;

            try
            {
                // Each segment is trimmed and its prefix matched case-insensitively, so
                // "created=100; EXPIRES=200" fills both fields; if a key appears twice, the later
                // segment wins.
                foreach (var part in signatureHeader.Split(';'))
                {
                    var trimmed = part.Trim();
                    if (trimmed.StartsWith("created=", StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            // TryParse skips non-numeric text. FromUnixTimeSeconds throws for
                            // seconds outside the DateTime range, and the catch skips only that
                            // field. The .DateTime result carries the UTC clock time with Kind
                            // Unspecified.
                            if (long.TryParse(trimmed.Substring("created=".Length), out var ts))
                                createdAt = DateTimeOffset.FromUnixTimeSeconds(ts).DateTime;
                        }
                        catch (ArgumentOutOfRangeException) { /* malformed — skip */ }
                    }
                    else if (trimmed.StartsWith("expires=", StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            if (long.TryParse(trimmed.Substring("expires=".Length), out var ts))
                                expiresAt = DateTimeOffset.FromUnixTimeSeconds(ts).DateTime;
                        }
                        catch (ArgumentOutOfRangeException) { /* malformed — skip */ }
                    }
                }
            }
            catch (Exception)
            {
                // Any other failure throws away fields already parsed.
                return (null, null);
            }

            return (createdAt, expiresAt);
        }
    }
}   
