/*
 * Edits a StringBuilder in place. The methods remove one trailing separator (a given character, a
 * comma, an ampersand or a trailing " AND "), lowercase the text, or compact its whitespace. The
 * trim methods remove at most one occurrence and do nothing when the builder is too short to hold
 * it, which suits clearing the last separator after a join loop. ToLower returns the same builder
 * so calls can chain, while ConvertWhitespaceToSpaces returns a new string.
 */
using System.Globalization;
using System.Text;

namespace Dalrotix.Common.Extensions;

/// <summary>
/// Utility class that provides useful extension methods for <see cref="StringBuilder"/> objects.
/// </summary>
public static class StringBuilderExtensions
{
    /// <summary>
    /// Removes the <paramref name="c"/> character at the end of the <paramref name="source"/> string.
    /// </summary>
    /// <param name="source">The <see cref="StringBuilder"/> object to trim the <paramref name="c"/> character off the end of.</param>
    /// <param name="c">The character to trim (if it exists).</param>
    public static void TrimEnd(this StringBuilder source, char c)
    {
        if (source.Length == 0)
        {
            return;
        }

        // Only one character is removed, so "a,," with ',' becomes "a,".
        if (source[source.Length - 1] == c)
        {
            source.Remove(source.Length - 1, 1);
        }
    }

    /// <summary>
    /// Removes the comma (,) character at the end of the <paramref name="source"/> string.
    /// </summary>
    /// <param name="source">The <see cref="StringBuilder"/> object to trim the comma character off the end of.</param>
    public static void TrimComma(this StringBuilder source)
    {
        if (source.Length == 0)
        {
            return;
        }

        if (source[source.Length - 1] == ',')
        {
            source.Remove(source.Length - 1, 1);
        }
    }

    /// <summary>
    /// Removes the ampersand (&amp;) character at the end of the <paramref name="source"/> string.
    /// </summary>
    /// <param name="source">The <see cref="StringBuilder"/> object to trim the ampersand character off the end of.</param>
    public static void TrimAmpersand(this StringBuilder source)
    {
        if (source.Length == 0)
        {
            return;
        }

        if (source[source.Length - 1] == '&')
        {
            source.Remove(source.Length - 1, 1);
        }
    }

    /// <summary>
    /// Removes the 'AND' word (with spaces) at the end of the <paramref name="source"/> string.
    /// </summary>
    /// <param name="source">The <see cref="StringBuilder"/> object to trim the ' AND ' characters off the end of.</param>
    /// <param name="keepFinalSpace">If ' AND' ends with a space, should we keep that? Default: true.</param>
    public static void TrimAndWithSpaces(this StringBuilder source, bool keepFinalSpace = true)
    {
        // No point trying to trim if nothing in the string.
        if (source.Length < 5)
        {
            return;
        }

        // The match is case-sensitive and needs a space on both sides, so "x and " and "xAND " are
        // left alone.
        if (source[source.Length - 5] == ' '
            && source[source.Length - 4] == 'A'
            && source[source.Length - 3] == 'N'
            && source[source.Length - 2] == 'D'
            && source[source.Length - 1] == ' ')
        {
            // Trace for "a AND ": removing 4 drops "AND " and leaves "a ", keeping the space
            // before AND. Removing 5 leaves "a".
            var removeCount = keepFinalSpace ? 4 : 5;
            source.Remove(source.Length - removeCount, removeCount);
        }
    }

    /// <summary>
    /// Fast way to convert string to lower case.
    /// </summary>
    /// <param name="source">The <see cref="StringBuilder"/> object to convert to lower case.</param>
    /// <returns>Converted string.</returns>
    public static StringBuilder ToLower(this StringBuilder source)
    {
        if (source.Length == 0)
        {
            return source;
        }

        // Iterate through a string char-by-char, if that char is uppercase - convert it.

        for (var i = 0; i < source.Length; i++)
        {
            // Lowercasing uses the invariant culture, so results do not vary with the current
            // culture. The builder itself is changed and returned, not a copy.
            if (char.IsUpper(source[i]))
            {
                source[i] = char.ToLower(source[i], CultureInfo.InvariantCulture);
            }
        }

        return source;
    }    

    /// <summary>
    /// Convert white space characters in string to spaces, collapse multiple sequential whitespace to one.
    /// (don't use newlines, if you are actually interested in the content of the newlines). And remove whitespace at start and end.
    /// </summary>
    /// <param name="source">The <see cref="StringBuilder"/> object to resize.</param>
    /// <returns>Final string after whitespace resizing.</returns>
    public static string ConvertWhitespaceToSpaces(this StringBuilder source)
    {
        // The builder's Length is never changed, so after a call it holds the compacted text
        // followed by leftover input characters. Use the return value for the tidied text.
        if (source.Length == 0)
        {
            return "";
        }
        
        // Iterate over the source and shift non-whitespace characters left
        // and convert whitespace to spaces, but only if the previous written
        // character is not already a space. Leading whitespace is dropped.
        var index = 0;
        // The write index never passes the read index, so writing to source[index] never
        // overwrites a character that has not been read yet.
        for (var i = 0; i < source.Length; i++)
        {
            // Trace for "  a\t\n b ": the leading spaces are skipped and the tab becomes one
            // space. The newline and the space after it are skipped, and the final space is
            // written and then removed below, giving "a b".
            var c = source[i];
            
            if (!char.IsWhiteSpace(c))
            {
                source[index++] = c;
            }
            else if(index > 0 && source[index - 1] != ' ')
            {
                source[index++] = ' ';
            }
        }
        
        // Remove trailing whitespace if it exists.
        if (index > 0 && source[index - 1] == ' ')
        {
            // At most one trailing space can be left here, since runs were already collapsed to
            // one.
            index--;
        }

        // Remove the rest so that we don't end in a string with millions of empty chars.
        if (index < 1)
        {
            // An input made only of whitespace reaches this point with index 0.
            return "";
        }

        // Return the substring from the start of the StringBuilder to the next index.
        return source.Length == index ? source.ToString() : source.ToString(0, index);
    }
}
