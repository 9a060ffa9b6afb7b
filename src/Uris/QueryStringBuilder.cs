/*
 * Turns an object's readable public properties into a URL query string, with names in camel or
 * snake case, appended to an optional prefix. Both public methods walk the properties in the order
 * GetProperties returns them and read each one through the getter dictionary from FastReflection.
 * They skip any property with no getter entry, a null value or a blank string form. Non-string
 * sequences become one name[index]=item pair per non-null item, and everything else becomes a
 * single name=value pair. Names and values are percent-escaped, while brackets, index, '=' and '&'
 * are written raw.
 */
using Dalrotix.Common.Strings;
using Dalrotix.Common.Utilities;
using System.Buffers;

namespace Dalrotix.Common.Uris;

public static class QueryStringBuilder
{
    /// <summary>
    /// Example: an object with Name "x y", Tags {"a", null, "b"} and Active true, with prefix "?",
    /// gives ?name=x%20y&amp;tags[0]=a&amp;tags[1]=b&amp;active=true, in that property order; a
    /// null object gives an empty string and the prefix is not written.
    /// </summary>
    public static string ToCamelCaseQueryString(this object obj, string prefix = "")
    {
        if (obj == null)
            return string.Empty;

        var sb = new ValueStringBuilder(stackalloc char[256]);
        if (!string.IsNullOrEmpty(prefix))
            sb.Append(prefix);

        // No leading '&' is written when there is no prefix or it ends in '?'; a prefix such as
        // "?a=1" makes the first pair start with '&'.
        bool isFirst = string.IsNullOrEmpty(prefix) || prefix.EndsWith('?');

        var objType = obj.GetType();
        var properties = objType.GetProperties();
        var getters = FastReflection.GetAllPropertyGetters(objType);

        // Use a rented buffer for property name manipulation to avoid allocations
        char[] nameBuffer = null;
        try
        {
            foreach (var property in properties)
            {
                if (getters.TryGetValue(property.Name, out var getter))
                {
                    var value = getter(obj);
                    if (value == null)
                        continue;

                    // Booleans become lowercase true or false, and other values use their own
                    // ToString; for a sequence this string only gates the blank check, because the
                    // items are formatted separately below.
                    string strValue = value is bool ? value.ToString()?.ToLower() : value.ToString();
                    if (string.IsNullOrWhiteSpace(strValue))
                        continue;

                    // Use rented buffer for string manipulation
                    var propName = property.Name;
                    var requiredLength = propName.Length;

                    // Ensure buffer is large enough
                    if (nameBuffer == null || nameBuffer.Length < requiredLength)
                    {
                        if (nameBuffer != null)
                            ArrayPool<char>.Shared.Return(nameBuffer);
                        nameBuffer = ArrayPool<char>.Shared.Rent(requiredLength + 16);
                    }

                    // Copy and modify in place
                    propName.AsSpan().CopyTo(nameBuffer);
                    var nameSpan = new Span<char>(nameBuffer, 0, requiredLength);
                    // Only the first character is lowered, so "URLPath" becomes "uRLPath".
                    nameSpan[0] = char.ToLowerInvariant(nameSpan[0]);

                    // Strings are enumerable as characters, hence the exclusion; an empty or
                    // all-null sequence writes nothing at all.
                    if (value is System.Collections.IEnumerable enumerable && value is not string)
                    {
                        // The index counts only written items, so a null item leaves no gap in the
                        // numbering.
                        int index = 0;
                        foreach (var item in enumerable)
                        {
                            if (item == null)
                                continue;

                            if (!isFirst)
                                sb.Append('&');
                            else
                                isFirst = false;

                            AppendEscaped(ref sb, nameSpan);
                            sb.Append('[');
                            sb.Append(index.ToString());
                            sb.Append(']');
                            sb.Append('=');

                            var itemStr = item.ToString();
                            AppendEscapedString(ref sb, itemStr);
                            index++;
                        }
                    }
                    else
                    {
                        if (!isFirst)
                            sb.Append('&');
                        else
                            isFirst = false;

                        AppendEscaped(ref sb, nameSpan);
                        sb.Append('=');
                        AppendEscapedString(ref sb, strValue);
                    }
                }
            }
        }
        finally
        {
            if (nameBuffer != null)
                ArrayPool<char>.Shared.Return(nameBuffer);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Same walk as the camel-case version, differing only in how the name is built:
    /// ConvertToSnakeCase writes it into a rented buffer.
    /// </summary>
    public static string ToSnakeCaseQueryString(this object obj, string prefix = "")
    {
        if (obj == null)
            return string.Empty;

        var sb = new ValueStringBuilder(stackalloc char[256]);
        if (!string.IsNullOrEmpty(prefix))
            sb.Append(prefix);

        bool isFirst = string.IsNullOrEmpty(prefix) || prefix.EndsWith('?');

        var objType = obj.GetType();
        var properties = objType.GetProperties();
        var getters = FastReflection.GetAllPropertyGetters(objType);

        // Use rented buffer for string transformation
        char[] snakeBuffer = null;
        try
        {
            foreach (var property in properties)
            {
                if (getters.TryGetValue(property.Name, out var getter))

                {
                    var value = getter(obj);
                    if (value == null)
                        continue;

                    string strValue = value is bool ? value.ToString()?.ToLower() : value.ToString();
                    if (string.IsNullOrWhiteSpace(strValue))
                        continue;

                    // Use rented buffer for snake case conversion
                    var propName = property.Name;
                    // ConvertToSnakeCase writes at most 2n-1 characters for an n-character name,
                    // so 2n always fits.
                    var maxRequiredLength = propName.Length * 2; // Worst case: every char becomes snake

                    // Ensure buffer is large enough
                    if (snakeBuffer == null || snakeBuffer.Length < maxRequiredLength)
                    {
                        if (snakeBuffer != null)
                            ArrayPool<char>.Shared.Return(snakeBuffer);
                        snakeBuffer = ArrayPool<char>.Shared.Rent(maxRequiredLength + 16);
                    }

                    var snakeLength = ConvertToSnakeCase(propName, snakeBuffer);
                    var snakeSpan = new Span<char>(snakeBuffer, 0, snakeLength);
                    snakeSpan[0] = char.ToLowerInvariant(snakeSpan[0]);

                    if (value is System.Collections.IEnumerable enumerable && value is not string)
                    {
                        int index = 0;
                        foreach (var item in enumerable)
                        {
                            if (item == null)
                                continue;

                            if (!isFirst)
                                sb.Append('&');
                            else
                                isFirst = false;

                            AppendEscaped(ref sb, snakeSpan);
                            sb.Append('[');
                            sb.Append(index.ToString());
                            sb.Append(']');
                            sb.Append('=');

                            var itemStr = item.ToString();
                            AppendEscapedString(ref sb, itemStr);
                            index++;
                        }
                    }
                    else
                    {
                        if (!isFirst)
                            sb.Append('&');
                        else
                            isFirst = false;

                        AppendEscaped(ref sb, snakeSpan);
                        sb.Append('=');
                        AppendEscapedString(ref sb, strValue);
                    }
                }
            }
        }
        finally
        {
            if (snakeBuffer != null)
                ArrayPool<char>.Shared.Return(snakeBuffer);
        }

        return sb.ToString();
    }

    // Zero-allocation snake case conversion
    private static int ConvertToSnakeCase(string input, char[] buffer)
    {
        // Lowers the first character, then puts '_' before each later uppercase letter and lowers
        // it, returning the count written; "UserID" gives "user_i_d" and "Page2Size" gives
        // "page2_size", since digits are not uppercase.
        if (string.IsNullOrEmpty(input)) return 0;

        var result = 0;
        buffer[result++] = char.ToLowerInvariant(input[0]);

        for (int i = 1; i < input.Length; i++)
        {
            char c = input[i];
            if (char.IsUpper(c))
            {
                buffer[result++] = '_';
                buffer[result++] = char.ToLowerInvariant(c);
            }
            else
            {
                buffer[result++] = c;
            }
        }

        return result;
    }

    /// <summary>
    /// Spaces become %20 and reserved characters such as '&amp;', '=' and '[' are percent-encoded,
    /// so a name or value cannot break the pair structure.
    /// </summary>
    private static void AppendEscaped(ref ValueStringBuilder sb, ReadOnlySpan<char> text)
    {
        sb.Append(Uri.EscapeDataString(text.ToString()));
    }

    private static void AppendEscapedString(ref ValueStringBuilder sb, string text)
    {
        sb.Append(Uri.EscapeDataString(text));
    }


}
