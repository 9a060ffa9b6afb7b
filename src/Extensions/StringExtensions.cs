/*
 * Converts and tests text for the rest of the library. It covers null-or-blank checks, camel-case
 * and letter/digit splitting, whitespace normalising, tolerant parsing of strings and StringValues
 * into numbers and flags, and small file-system and stream helpers. The To... parsing methods
 * never throw on bad input; they fall back to the type's default, so 0, 0m or false can mean
 * either a real value or a failed parse. The private span helpers write into a caller-supplied
 * destination at least as long as the input and return a new string when characters were dropped.
 */
using System.Buffers;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Primitives;

namespace Dalrotix.Common.Extensions;

/// <summary>
/// Utility class that provides useful extension methods for <see cref="System.String"/> objects.
/// </summary>
public static partial class StringExtensions
{
    /// <summary>
    /// Regular expression model for detecting camel-cased strings.
    /// <para>In this case splitting consecutive capital letters from next non-capital letter.</para>
    /// </summary>
    private static readonly Regex SplitCamelCaseRegexOuter = SplitCamelCaseRegexOuterGen();

    /// <summary>
    /// Regular expression model for detecting camel-cased strings.
    /// <para>In this case splitting a non-capital letter from the next capital letter.</para>
    /// </summary>
    private static readonly Regex SplitCamelCaseRegexInner = SplitCamelCaseRegexInnerGen();

    /// <summary>
    /// Search values for that contains ASCII whitespace but NOT space (0x20).
    /// </summary>
    private static readonly SearchValues<char> NonSpaceAsciiWhitespace = SearchValues.Create("\t\n\r".AsSpan());

    /// <summary>
    /// The pattern captures a lowercase letter followed by any character that is not a lowercase
    /// letter, such as "oW" in "helloWorld".
    /// </summary>
    [GeneratedRegex("(\\p{Ll})(\\P{Ll})", RegexOptions.Compiled)]
    private static partial Regex SplitCamelCaseRegexInnerGen();

    /// <summary>
    /// The pattern captures a non-lowercase character followed by a non-lowercase then a lowercase
    /// character, such as "LPa" in "HTMLParser", where the boundary falls between L and P.
    /// </summary>
    [GeneratedRegex("(\\P{Ll})(\\P{Ll}\\p{Ll})", RegexOptions.Compiled)]
    private static partial Regex SplitCamelCaseRegexOuterGen();

    /// <summary>
    /// Returns true if the string is null or empty.
    /// </summary>
    /// <param name="str">The string to test for empty or null.</param>
    /// <returns>True if string is null or empty.</returns>
    public static bool IsNullOrEmpty([NotNullWhen(false)] this string? str)
    {
        // AsSpan on a null string gives an empty span, so null, "" and whitespace-only strings
        // such as " \t" all return true, the same result as IsNullOrWhiteSpace.
        return str.AsSpan().Trim().IsEmpty;
    }

    /// <summary>
    /// Returns true if the string is not null and not empty.
    /// </summary>
    /// <param name="str">The string to test for empty or null.</param>
    /// <returns>True if string is not null and not empty.</returns>
    public static bool IsNotNullOrEmpty(this string str)
    {
        // Whitespace-only strings count as empty here too, so " " returns false.
        return !str.AsSpan().Trim().IsEmpty;
    }

    /// <summary>
    /// Returns true if the string or trimmed version of the string is empty.
    /// </summary>
    /// <param name="str">The string to test for empty or null.</param>
    /// <returns>True if string or trimmed version of the string is empty.</returns>
    // ReSharper disable once SimplifyStringEmptyCheck
    public static bool IsNullOrWhiteSpace(this string? str)
    {
        return str.AsSpan().Trim().IsEmpty;
    }

    /// <summary>
    /// Splits camel case input.
    /// </summary>
    /// <param name="input">The input to convert.</param>
    /// <returns>A spaced string (or if <paramref name="input"/> was less than a single character) the input itself.</returns>
    public static string ToSpacedString(this string input)
    {
        // Strings of length 0 or 1 come back as the same instance without allocating.
        return input.Length <= 1 ? input : ToSpacedString(input.AsSpan());
    }

    /// <summary>
    /// Splits camelcase, separate letters and digits, and separate digits and letters.
    /// </summary>
    /// <param name="input">The input to convert.</param>
    /// <returns>A spaced string (or if <paramref name="input"/> was less than a single character) the input itself.</returns>
    public static string ToSpacedString(this ReadOnlySpan<char> input)
    {
        if (input.Length <= 1)
        {
            return input.ToString();
        }

        // At most one space is inserted before each character after the first, so 2n-1 characters
        // always fit. For example "a1b2" becomes "a 1 b 2", exactly 7 characters.
        var expectedMaxSize = input.Length * 2 - 1;

        char[]? charBuffer = null;
        // Up to 256 characters live on the stack. Larger outputs rent a pooled array, which may be
        // longer than asked for, so it is sliced to the exact size and handed back in the finally
        // block.
        Span<char> buffer = expectedMaxSize <= 256
            ? stackalloc char[expectedMaxSize]
            : (charBuffer = ArrayPool<char>.Shared.Rent(expectedMaxSize)).AsSpan(0, expectedMaxSize);

        try
        {
            var writeIndex = 0;
            for (var i = 0; i < input.Length; i++)
            {
                var currentChar = input[i];

                if (i > 0)
                {
                    var previousChar = input[i - 1];

                    // The four rules are tried in order and add at most one space: lower to upper,
                    // the last capital of an acronym before a lowercase letter, letter to digit,
                    // and digit to letter.
                    if (char.IsUpper(currentChar) && char.IsLower(previousChar))
                    {
                        buffer[writeIndex++] = ' ';
                    }
                    else if (i + 1 < input.Length && char.IsUpper(currentChar) && char.IsUpper(previousChar) &&
                             char.IsLower(input[i + 1]))
                    {
                        // Trace for "HTMLParser2x": at P the previous L is upper and the next a is
                        // lower, so a space goes in. Then 2 follows a letter and x follows a
                        // digit, giving "HTML Parser 2 x".
                        buffer[writeIndex++] = ' ';
                    }
                    else if (char.IsDigit(currentChar) && char.IsLetter(previousChar))
                    {
                        buffer[writeIndex++] = ' ';
                    }
                    else if (char.IsLetter(currentChar) && char.IsDigit(previousChar))
                    {
                        buffer[writeIndex++] = ' ';
                    }
                }

                buffer[writeIndex++] = currentChar;
            }

            // Slicing to writeIndex drops the unused tail of the buffer, which for a pooled array
            // may hold data from earlier renters.
            return new string(buffer[..writeIndex]);
        }
        finally
        {
            if (charBuffer is not null)
            {
                ArrayPool<char>.Shared.Return(charBuffer);
            }
        }
    }

    /// <summary>
    /// Gets a string representation of the <see cref="HttpStatusCode" /> name that is camel or pascal
    /// cased split by spaces.
    /// </summary>
    /// <param name="statusCode">The status code enum.</param>
    /// <returns>String representation of a <see cref="HttpStatusCode" /> name.</returns>
    public static string SplitCamelCase(this HttpStatusCode statusCode)
    {
        // Enum.GetName returns null for a value with no named member, such as (HttpStatusCode)499,
        // which then falls back to ToString and yields "499".
        var name = Enum.GetName(statusCode);

        return name != null
            ? SplitCamelCase(name.AsSpan())
            : statusCode.ToString();
    }

    /// <summary>
    /// Split a camel or pascal cased string into words.
    /// </summary>
    /// <param name="str">The <see cref="string"/> to split.</param>
    /// <returns>The split <see cref="string"/></returns>
    public static string SplitCamelCase(this string str)
    {
        return SplitCamelCase(str.AsSpan());
    }   

    /// <summary>
    /// Split a camel or pascal cased span into words, never leaving two spaces in a row.
    /// </summary>
    /// <param name="input">The <see cref="ReadOnlySpan{T}"/> to split.</param>
    /// <returns>The split <see cref="string"/></returns>
    public static string SplitCamelCase(this ReadOnlySpan<char> input)
    {
        // The outer pass splits an acronym from the next word ("HTMLParser"), the inner one a
        // lowercase letter from what follows ("helloWorld"); both also match next to an existing
        // space, so runs of spaces are joined into one.
        var split = SplitCamelCaseRegexInner.Replace(SplitCamelCaseRegexOuter.Replace(input.ToString(), "$1 $2"), "$1 $2");
        return string.Join(' ', split.Split(' ', StringSplitOptions.RemoveEmptyEntries));
    }

    /// <summary>
    /// Returns a datetime that represents a unix timestamp.
    /// </summary>
    /// <param name="unixTimeStamp">A timestamp in unixtime.</param>
    /// <returns>The <see cref="DateTime"/> that represent the <paramref name="unixTimeStamp"/>.</returns>
    public static DateTime ConvertUnixTimeStamp(this string unixTimeStamp)
    {
        var unixStart = new DateTime(1970, 1, 1, 0, 0, 0);
        return unixStart.AddMilliseconds(Convert.ToDouble(unixTimeStamp));
    }

    /// <summary>
    /// Checks path to make sure it exists and creates it if necessary.
    /// </summary>
    /// <param name="path">The path to check, or create.</param>
    /// <param name="text">Text to be filled into the file if it does not exists.</param>
    public static void EnsureFileExists(this string path, string text)
    {
        // An empty path is also rejected with ArgumentNullException, not only null.
        if (string.IsNullOrEmpty(path))
        {
            throw new ArgumentNullException(nameof(path));
        }

        // An existing file is never touched, so text is written only when the file is first
        // created.
        if (File.Exists(path))
        {
            return;
        }

        using var sw = new StreamWriter(path);
        sw.Write(text);
        sw.Close();
    }

    /// <summary>
    /// Checks path to make sure it exists and creates it if necessary.
    /// </summary>
    /// <param name="path">The path to check, or create.</param>
    public static void EnsureDirectoryExists(this string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            throw new ArgumentNullException(nameof(path));
        }

        // CreateDirectory also creates any missing parent directories.
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
    }

    /// <summary>
    /// Convert string to <see cref="Stream"/>.
    /// </summary>
    /// <param name="source">The string to convert.</param>
    /// <param name="encoding">
    /// Specify encoding to use, if not specified we will instantiate UTF8 encoding here.
    /// </param>
    /// <returns>
    /// MemoryStream holding the encoded bytes of the string, or null if the conversion fails.
    /// </returns>
    public static Stream? ConvertToStream(this string source, Encoding? encoding = null)
    {
        try
        {
            encoding ??= Encoding.UTF8;

            var bytes = encoding.GetBytes(source);

            // The MemoryStream wraps the byte array at position 0, ready to be read, and the
            // caller owns and disposes it.
            return new MemoryStream(bytes);
        }
        catch (Exception)
        {
            // Any exception, for example from a null source, becomes a null result, so callers
            // must check for null.
            return null;
        }
    }

    /// <summary>
    /// Remove ALL whitespace characters.
    /// </summary>
    /// <param name="source">The input to remove whitespace from.</param>
    /// <param name="dest">The destination to write to, then convert to a string.</param>
    /// <returns>The string without whitespace.</returns>
    private static string RemoveWhitespacesSpanHelper(ReadOnlySpan<char> source, Span<char> dest)
    {
        // dest must hold at least as many characters as the trimmed source, since in the worst
        // case nothing is dropped.
        var index = 0;

        source = source.Trim();

        foreach (var c in source)
        {
            if (!char.IsWhiteSpace(c))
            {
                dest[index++] = c;
            }
        }

        // If no character was dropped, the trimmed text is returned as is. For example " a b "
        // trims to "a b", writes "ab" and returns "ab".
        return source.Length != index ? new string(dest[..index]) : source.ToString();
    }

    /// <summary>
    /// Convert white space characters in string to spaces, collapse multiple sequential whitespace to one.
    /// (don't use newlines, if you are actually interested in the content of the newlines). And remove whitespace at start and end.
    /// </summary>
    /// <param name="source">The input to resize.</param>
    /// <param name="dest">The destination to write to, then convert to a string.</param>
    /// <returns>Final string after whitespace resizing.</returns>
    private static string ConvertWhiteSpaceToSpaces(ReadOnlySpan<char> source, Span<char> dest)
    {
        // Finding the first and last non-whitespace indexes first means dest needs room only for
        // the span between them.
        var start = 0;

        while (start < source.Length && char.IsWhiteSpace(source[start]))
        {
            start++;
        }

        // If all characters are whitespace, return an empty string
        if (start == source.Length)
        {
            return string.Empty;
        }

        var end = source.Length - 1;
        while (end > start && char.IsWhiteSpace(source[end]))
        {
            end--;
        }

        var writeIndex = 0;
        // Trace for "a \t\n b": a is copied and the space becomes one space. The tab, newline and
        // second space are skipped because a space was just written, and b is copied, giving "a
        // b".
        for (var i = start; i <= end; i++)
        {
            var current = source[i];

            if (!char.IsWhiteSpace(current))
            {
                dest[writeIndex++] = current;
            }
            else if (writeIndex > 0 && dest[writeIndex - 1] != ' ')
            {
                dest[writeIndex++] = ' ';
            }
        }

        // Remove trailing whitespace if any (will apply only if the source char after the loop above was whitespace).
        if (writeIndex > 0 && dest[writeIndex - 1] == ' ')
        {
            writeIndex--;
        }

        // Return final output as a string.
        return writeIndex >= 1 ? new string(dest[..writeIndex]) : string.Empty;
    }

    /// <summary>
    /// Returns true if the <see cref="ReadOnlySpan{T}"/> contains any whitespace characters excluding single consecutive spaces.
    /// </summary>
    /// <param name="source">The source <see cref="ReadOnlySpan{T}"/> to check</param>
    /// <returns>True if the span contains any whitespace characters excluding single consecutive spaces.</returns>
    public static bool ContainsReplaceableWhiteSpace(this ReadOnlySpan<char> source)
    {
        // Returns true when the text is not already in the form the whitespace-collapsing helpers
        // produce. For example "a b" is false, while " a", "a\tb" and "a  b" are true.
        if (source.IsEmpty)
        {
            return false;
        }

        // Leading/trailing are noteworthy.
        if (char.IsWhiteSpace(source[0]) || char.IsWhiteSpace(source[source.Length - 1]))
        {
            return true;
        }

        // Vectorized search for tab, line feed and carriage return.
        if (source.ContainsAny(NonSpaceAsciiWhitespace))
        {
            return true;
        }

        // Other whitespace and consecutive spaces are checked here.
        var previousCharWasSpace = false;
        // By here tab, LF and CR are ruled out. This loop catches other Unicode whitespace, such
        // as a non-breaking space or a form feed, and any pair of adjacent spaces.
        foreach (var ch in source)
        {
            if (char.IsWhiteSpace(ch) && ch is not ' ')
            {
                return true;
            }

            if (ch is ' ')
            {
                if (previousCharWasSpace)
                {
                    return true;
                }

                previousCharWasSpace = true;
                continue;
            }

            previousCharWasSpace = false;
        }

        return false;
    }

    /// <summary>
    /// Returns true if the <see cref="string"/> contains any whitespace characters excluding single consecutive spaces.
    /// </summary>
    /// <param name="value">The source <see cref="string"/> object to check.</param>
    /// <returns>True if the span contains any whitespace characters excluding single consecutive spaces.</returns>
    public static bool ContainsReplaceableWhiteSpace(this string value)
    {
        return value.AsSpan().ContainsReplaceableWhiteSpace();
    }

    /// <summary>
    /// Checks if the <see cref="ReadOnlySpan{T}"/> contains any whitespace characters.
    /// </summary>
    /// <param name="source">The source <see cref="ReadOnlySpan{T}"/> to check.</param>
    /// <returns>True if the span contains any whitespace characters.</returns>
    public static bool ContainsAnyWhiteSpace(this ReadOnlySpan<char> source)
    {
        // Any char.IsWhiteSpace character counts, including a single ordinary space, unlike
        // ContainsReplaceableWhiteSpace.
        if (source.IsEmpty)
        {
            return false;
        }

        foreach (var ch in source)
        {
            if (char.IsWhiteSpace(ch))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Checks if the <see cref="string"/> contains any whitespace characters.
    /// </summary>
    /// <param name="value">The source <see cref="string"/> object to check.</param>
    /// <returns>True if the span contains any whitespace characters.</returns>
    public static bool ContainsAnyWhiteSpace(this string value)
    {
        return value.AsSpan().ContainsAnyWhiteSpace();
    }

    /// <summary>
    /// Convert a string to only contain letters, numbers, and spaces.
    /// </summary>
    /// <param name="source">The input to remove all special characters from.</param>
    /// <param name="dest">The destination to write to, then convert to a string.</param>
    /// <returns>The final string without special characters.</returns>
    private static string RemoveSpecialCharacters(ReadOnlySpan<char> source, Span<char> dest)
    {
        // Letters and digits are kept, whitespace runs become one space, and all other characters
        // are dropped without leaving a space. For example "a - b!" keeps a, one space, then b,
        // giving "a b".
        var index = 0;

        source = source.Trim();

        foreach (var c in source)
        {
            if (char.IsLetterOrDigit(c))
            {
                dest[index++] = c;
            }
            else if (char.IsWhiteSpace(c) && index > 0 && dest[index - 1] != ' ')
            {
                dest[index++] = ' ';
            }
        }

        // A trailing space can remain when the text ended in whitespace followed by dropped
        // symbols, as in "a !", which becomes "a".
        if (index > 0 && dest[index - 1] == ' ')
        {
            index--;
        }

        return source.SequenceEqual(dest[..index]) ? source.ToString() : new string(dest[..index]);
    }

    /// <summary>
    /// Convert a string to only contain Unicode letters, numbers, and single spaces.
    /// </summary>
    /// <param name="input">The input to remove all special characters from.</param>
    /// <returns>The final string without special characters.</returns>
    public static string RemoveSpecialCharactersFromUnicodeText(this string input)
    {
        char[]? charBuffer = null;
        // The result is never longer than the input: up to 256 characters live on the stack,
        // larger inputs rent a pooled array that is handed back in the finally block.
        Span<char> buffer = input.Length <= 256
            ? stackalloc char[input.Length]
            : (charBuffer = ArrayPool<char>.Shared.Rent(input.Length)).AsSpan(0, input.Length);

        try
        {
            return RemoveSpecialCharacters(input.AsSpan(), buffer);
        }
        finally
        {
            if (charBuffer is not null)
            {
                ArrayPool<char>.Shared.Return(charBuffer);
            }
        }
    }

    /// <summary>
    /// Convert string to integer.
    /// </summary>
    /// <param name="value">The String to convert.</param>
    /// <returns>Integer.</returns>
    public static int ToInt(this string value)
    {
        // A failed parse leaves result at 0, so null, "abc" and out-of-range text all give 0.
        // Parsing uses the current culture.
        int.TryParse(value, out var result);
        return result;
    }

    /// <summary>
    /// Convert <see cref="StringValues" /> to integer.
    /// </summary>
    /// <param name="values">The <see cref="StringValues" /> to convert.</param>
    /// <returns>Integer.</returns>
    public static int ToInt(this StringValues values)
    {
        // A StringValues with several entries is joined with commas by ToString, so ["1","2"]
        // becomes "1,2", which fails int parsing and yields 0.
        return values.Count == 0 ? 0 : values.ToString().ToInt();
    }  

    /// <summary>
    /// Convert <see cref="StringValues" /> to decimal, using <see cref="decimal.Zero" /> if there is no convertible   
    /// entry.
    /// </summary>
    /// <param name="values">The <see cref="StringValues" /> to convert.</param>
    public static decimal ToDecimal(this StringValues values)
    {
        return values.Count != 0 ? values.ToString().ToDecimal() : decimal.Zero;
    }

    /// <summary>
    /// Convert string to decimal.
    /// </summary>
    /// <param name="value">The string to convert.</param>
    /// <returns>Decimal.</returns>
    public static decimal ToDecimal(this string value)
    {
        // A failed parse leaves result at 0m. The current culture decides which character is the
        // decimal separator.
        decimal.TryParse(value, out var result);
        return result;
    }

    /// <summary>
    /// Convert <see cref="StringValues" /> to bool.
    /// </summary>
    /// <param name="values">The <see cref="StringValues" /> to convert.</param>
    public static bool ToBool(this StringValues values)
    {
        // An empty StringValues gives false without parsing.
        return values.Count != 0 && values.ToString().ToBool();
    }

    /// <summary>
    /// Convert value to boolean.
    /// </summary>
    /// <param name="value">The value to convert.</param>
    /// <returns>Boolean.</returns>
    public static bool ToBool(this string? value)
    {
        // Only "1" and the words "true" and "yes" in any letter case give true. Everything else
        // gives false, including "on", "2" or " true" with spaces.
        if (string.IsNullOrEmpty(value))
        {
            return false;
        }

        // Since this is a super-common task we need to ensure this is fast.

        if (value.Equals("1", StringComparison.Ordinal))
        {
            return true;
        }

        if (value.Equals("0", StringComparison.Ordinal))
        {
            return false;
        }

        if (value.Equals("true", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        if (value.Equals("false", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        if (value.Equals("yes", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Convert string to long.
    /// </summary>
    /// <param name="value">The value to convert.</param>
    /// <returns>Long.</returns>
    public static long ToLong(this string value)
    {
        // Same fallback as ToInt: any failed parse returns 0.
        long.TryParse(value, out var result);
        return result;
    }

    /// <summary>
    /// Convert <see cref="StringValues" /> to long.
    /// </summary>
    /// <param name="values">The <see cref="StringValues" /> to convert.</param>
    public static long ToLong(this StringValues values)
    {
        return values.Count == 0 ? 0 : values.ToString().ToLong();
    }

    /// <summary>
    /// Ignore cultural issues around converting string to decimal. Be within reason though, only deals with formatting issues
    /// around decimals, not thousands.
    /// </summary>
    /// <param name="value">The value to convert.</param>
    /// <returns>Decimal.</returns>
    public static decimal ToInvariantCultureDecimal(this string? value)
    {
        // Bits 16 to 23 of the decimal's flags word hold its scale. BitConverter.GetBytes puts
        // them at index 2 on little-endian hardware, so the second condition tests for a result
        // with no decimal places.
        decimal result;

        // Re-parse with commas treated as decimal points when the first parse succeeded
        // or when its result has no decimal places.
        if (decimal.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out result)
            || BitConverter.GetBytes(decimal.GetBits(result)[3])[2] == 0)
        {
            // With NumberStyles.Any, the invariant parse reads "1,5" as 15 because the comma is a
            // thousands separator. Replacing commas gives "1.5", and so 1.5.
            decimal.TryParse(value?.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out result);
        }

        return result;
    }

    /// <summary>
    /// Works by creating a new instance of <see cref="Uri"/> and returning <see cref="Uri.TryCreate(string?,UriKind,out Uri?)"/>.
    /// </summary>
    /// <param name="value">The string to check.</param>
    /// <returns>True if the string is a valid absolute HTTP URL, false if it is not.</returns>
    public static bool IsHttpUrl(this string value)
    {
        // Uri lowercases the scheme, so upper-case schemes such as HTTPS pass, while relative
        // paths and other schemes such as ftp fail.
        return Uri.TryCreate(value, UriKind.Absolute, out var uri) && uri.Scheme is "http" or "https";
    }

    /// <summary>
    /// Truncate the string to at most <paramref name="maxLength"/> characters.
    /// </summary>
    /// <param name="value">The value to truncate.</param>
    /// <param name="maxLength">The maximum length of the returned string.</param>
    public static string Truncate(this string value, int maxLength)
    {
        // Null and empty strings are returned unchanged. A negative maxLength makes Substring
        // throw ArgumentOutOfRangeException for a non-empty value.
        if (string.IsNullOrEmpty(value) || value.Length <= maxLength)
        {
            return value;
        }

        // The guard above guarantees Length exceeds maxLength, so "abcdef" with 3 gives "abc".
        return value.Length > maxLength ? value.Substring(0, maxLength) : value;
    }    
}
