/*
 * Finds the public suffix a host ends with, from three static lists shared by all instances and
 * filled once from an embedded tlds.txt. Entries are split by whether they have zero, one or two
 * dots and are stored with a leading dot. Lookup loads the lists on first need and tries two-dot
 * entries, then one-dot entries, then single labels, so the longest matching suffix wins.
 * Otherwise it falls back to the host's last label.
 */
using Serilog;
using Dalrotix.Common.Extensions;
using System.Reflection;
using System.Text;

namespace Dalrotix.Common.Uris;

public sealed class TldLookup
{
	private readonly ILogger _logger;

	// First-level Top Level Domains, like .com
	private static readonly List<string> FirstLevelTlds = [];

	// Second-level Top Level domains, usually country specific for specificity, like .co.uk
	private static readonly List<string> SecondLevelTlds = [];

	// Third-level Top Level domains, usually country specific for specificity, like .org.au
	private static readonly List<string> ThirdLevelTlds = [];

	public TldLookup(ILogger logger)
	{
		_logger = logger.ForContext(GetType());
	}

	public TldLookup()
	{
		LoadStatic();
	}

	/// <summary>
	/// Returns a new list, single labels first; it is empty until some instance has loaded the
	/// lists.
	/// </summary>
	public static List<string> List()
	{
		List<string> returnVal = new List<string>();
		returnVal.AddRange(FirstLevelTlds);
		returnVal.AddRange(SecondLevelTlds);
		returnVal.AddRange(ThirdLevelTlds);

		return returnVal;
	}

	/// <summary>
	/// Example: host shop.example.co.uk returns .co.uk when that entry is listed, host localhost
	/// returns an empty string, and a.zz with zz unlisted returns .zz from the fallback.
	/// </summary>
	public string Lookup(Uri url)
	{
		if (string.IsNullOrEmpty(url.Host) || !url.Host.Contains('.'))
		{
			return string.Empty;
		}

		var hostAsSpan = url.Host.AsSpan();

		// Invoke the private method that gets the tlds.txt file (if not cached)
        try
        {
            // Instances from the logging constructor load here on first use; the parameterless
            // constructor has already loaded and leaves _logger null, so its errors go unlogged.
            if (!_initialized)
            {
                LoadTlds();
            }

            if (FirstLevelTlds is { Count: > 0 })
            {
                foreach (var t in ThirdLevelTlds)
                {
                    if (hostAsSpan.EndsWith(t, StringComparison.OrdinalIgnoreCase))
                        return t;
                }

                foreach (var t in SecondLevelTlds)
                {
                    if (hostAsSpan.EndsWith(t, StringComparison.OrdinalIgnoreCase))
                        return t;
                }

                foreach (var t in FirstLevelTlds)
                {
                    if (hostAsSpan.EndsWith(t, StringComparison.OrdinalIgnoreCase))
                        return t;
                }
            }
        }
        catch (Exception e)
        {
            _logger?.Error(e, "An error occurred whilst adding up TLD for {Url}", url);
        }

        var lastDot = hostAsSpan.LastIndexOf('.');
        return hostAsSpan.Slice(lastDot, hostAsSpan.Length - lastDot).ToString();
    }

    private static readonly object InitLock = new object();
    private static volatile bool _initialized = false;

    private void LoadTlds()
    {
        LoadStatic();
    }

    private void LoadStatic()
    {
        if (_initialized)
        {
            return;
        }

        // The flag is checked again under the lock so that threads which waited do not load a
        // second time; it is volatile so the unlocked check sees the write.
        lock (InitLock)
        {
            if (_initialized)
            {
                return;
            }

            AddTlds(EmbeddedResourceToString(@"Dalrotix.Common.Uris.Resources.tlds.txt")
                .Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries)
                .ToList());
            
            _initialized = true;
        }
    }

    /// <summary>
    /// Entries with three or more dots are dropped; the dot count is taken before trimming.
    /// </summary>
    private static void AddTlds(List<string> tlds)
    {
        try
        {
            // Clear the lists
            FirstLevelTlds.Clear();
            SecondLevelTlds.Clear();
            ThirdLevelTlds.Clear();

            for (var i = 0; i < tlds.Count; i++)
            {
                var t = tlds[i];
                var countOfDots = t.Count(c => c == '.');

                switch (countOfDots)
                {
                case 0 when t.Length > 0:
                {
                    FirstLevelTlds.Add("." + t.Trim());

                    break;
                }
                case 1 when t.Length > 0:
                {
                    SecondLevelTlds.Add("." + t.Trim());

                    break;
                }
                case 2 when t.Length > 0:
                {
                    ThirdLevelTlds.Add("." + t.Trim());

                    break;
                }
                }
            }
        }
        catch
        {
        }
    }

	/// <summary>
	/// With no assembly given, the calling assembly is used, which for LoadStatic's call is this
	/// class's assembly. A missing resource throws: Lookup catches it, logs it and uses the
	/// fallback, while the parameterless constructor lets it propagate.
	/// </summary>
	public string EmbeddedResourceToString(string resourceName, Assembly assembly = null)
	{
		if (assembly is null)
		{
			assembly = Assembly.GetCallingAssembly();
		}

		using var stream = assembly.GetManifestResourceStream(resourceName);
		if (stream == null)
		{
			throw new Exception($"There was no resource found by the name {resourceName}. Assembly {assembly.FullName}");
		}

		using var reader = new StreamReader(stream, Encoding.UTF8);
		return reader.ReadToEnd();
	}
}
