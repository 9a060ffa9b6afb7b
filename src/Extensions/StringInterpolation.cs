/*
 * Concatenates a sequence of objects into one string using a pooled StringBuilder, skipping null
 * items. Interpolate is a plain static entry point that forwards to the Interpolation extension
 * method.
 */
using static Dalrotix.Common.Utilities.ObjectPools;

namespace Dalrotix.Common.Extensions;

/// <summary>
/// Static class for interpolating multiple string sources into one.
/// </summary>
public static class StringInterpolation
{
    /// <summary>
    /// Interpolate multiple string sources into one.
    /// </summary>
    /// <param name="source">The source string collection.</param>
    /// <returns>Interpolated string.</returns>
    public static string? Interpolate(IEnumerable<object> source)
    {
        return Interpolation(source);
    }

    /// <summary>
    /// Interpolate multiple string sources into one.
    /// </summary>
    /// <param name="source">The source string collection.</param>
    /// <returns>Interpolated string.</returns>
    public static string? Interpolation(this IEnumerable<object>? source)
    {
        // A null sequence gives null, while an empty or all-null sequence gives an empty string.
        if (source is null)
        {
            return default;
        }

        // Use a StringBuilder pool instead of using StringBuilder and .ToString() as
        // it will use more memory from the heap and will put pressure on the garbage collector.
        // Once the source is generated the StringBuilder will be returned back to the pool
        // and the raw string will be returned, significantly lowering memory usage.
        var content = StringBuilderPool.Get();

        try
        {
            foreach (var item in source)
            {
                if (item is not null)
                {
                    // Append(object) writes each item's ToString text, so numbers and other
                    // objects are formatted by their own ToString.
                    content.Append(item);
                }
            }

            // The string is built before the finally block returns the builder to the pool, so
            // later reuse of the builder cannot change it.
            return content.ToString();
        }
        finally
        {
            // Return pooled StringBuilder, this will clear the string contained within memory.
            StringBuilderPool.Return(content);
        }
    }
}
