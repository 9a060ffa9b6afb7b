/*
 * Looks up the argument after the first exact "--key" token in a copy of the given array and
 * returns it as a string, bool, int or Serilog level. Every getter returns null when the key is
 * absent or is the final argument, and the bool and int getters also return null on unparsable
 * text.
 */
namespace Dalrotix.Common.Utilities;

using System.Collections.Generic;
using System.Linq;
using Serilog.Events;

public sealed class CommandLineParser
{
    private readonly List<string> _args;

    public CommandLineParser(string[] args)
    {
        _args = [..args];
    }

    public string? GetAsString(string key)
    {
        var index = _args.IndexOf($"--{key}");
        return index >= 0 && _args.Count > index + 1 ? _args[index + 1] : null;
    }

    public bool? GetAsBool(string key)
    {
        var index = _args.IndexOf($"--{key}");
        return index >= 0 && _args.Count > index + 1 && bool.TryParse(_args[index + 1], out var result) ? result : null;
    }

    public int? GetAsInt(string key)
    {
        var index = _args.IndexOf($"--{key}");
        return index >= 0 && _args.Count > index + 1 && int.TryParse(_args[index + 1], out var result) ? result : null;
    }

    public LogEventLevel? GetAsLogLevel(string key)
    {
        var index = _args.IndexOf($"--{key}");
        if (index < 0 || _args.Count <= index + 1)
        {
            return default;
        }

        var result = _args[index + 1];
        if (string.IsNullOrEmpty(result))
        {
            return default;
        }
        
        // Any other non-empty value falls back to Information, so "warning" gives Information
        // rather than null.
        return result.ToLower() switch
        {
            "verbose" => LogEventLevel.Verbose,
            "debug" => LogEventLevel.Debug,
            _ => LogEventLevel.Information
        };
    }
}
