/*
 * Replaces each forward slash not already preceded by a backslash with one backslash, so a/b
 * becomes a\b; blank input, and any failure, returns the input unchanged.
 */
using Serilog;
using System.Text.RegularExpressions;

namespace Dalrotix.Common.Utilities;


public static partial class RegexCleaner
{
    /// <summary>
    /// The third argument is a 10 ms match timeout; exceeding it throws, and the catch below
    /// handles that.
    /// </summary>
    [GeneratedRegex(@"(?<!\\)/", RegexOptions.Compiled, 10)]
    private static partial Regex InvalidSingleForwardSlashRegex();

    public static string ReplaceInvalidSingleForwardSlash(string input, ILogger logger = null)
    {
        // Early validation to avoid unnecessary processing
        if (string.IsNullOrWhiteSpace(input))
            return input;

        try
        {
            // Use compiled regex for better performance
            return InvalidSingleForwardSlashRegex().Replace(input, @"\");
        }
        catch (Exception e)
        {
            logger?.Error(e, "Error replacing invalid single forward slashes");
        }

        return input;
    }
}
