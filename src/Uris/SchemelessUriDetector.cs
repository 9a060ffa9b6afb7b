using Dalrotix.Common.Extensions;
using Dalrotix.Common.IO;
using System.Buffers;
using System.Collections.Frozen;

namespace Dalrotix.Common.Uris;

public sealed class SchemelessUriDetector
{
    private static readonly SearchValues<char> AuthorityEnd = SearchValues.Create("/?#");

    private static readonly SearchValues<char> UserinfoOrPort = SearchValues.Create("@:");

    /// <summary>
    /// Only ASCII letters, digits, '-' and '.' may appear in a host, so Unicode names are rejected.
    /// </summary>
    private static readonly SearchValues<char> HostChars =
        SearchValues.Create("abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789-.");

    private static readonly SearchValues<char> Digits = SearchValues.Create("0123456789");

    private const int MaxDomainLength = 260;

    private readonly FrozenSet<string>.AlternateLookup<ReadOnlySpan<char>> _tlds;

    // Often-file-extensions that overlap IANA TLDs
    private readonly FrozenSet<string>.AlternateLookup<ReadOnlySpan<char>> _ambiguous;

    /// <summary>
    /// Built on first use of Default from the embedded list with the default ambiguous set; Lazy's
    /// default mode builds it only once, even under concurrent access.
    /// </summary>
    private static readonly Lazy<SchemelessUriDetector> DefaultInstance =
        new Lazy<SchemelessUriDetector>(FromIanaFile);

    public static SchemelessUriDetector Default => DefaultInstance.Value;

    private static readonly string[] DefaultAmbiguousTlds =
    [
        "md", "py", "sh", "pl", "rs", "ps", "so", "ai", "tf", "cc", "am", "zip", "mov", "java", "map", "pub"
    ];

    public SchemelessUriDetector(IEnumerable<string> tlds, IEnumerable<string>? ambiguousTlds = null)
    {
        // Entries are trimmed, and blank and '#' comment lines are dropped before the set is
        // frozen.
        _tlds = tlds.Select(t => t.Trim()).Where(t => t.Length > 0 && t[0] != '#')
            .ToFrozenSet(StringComparer.OrdinalIgnoreCase).GetAlternateLookup<ReadOnlySpan<char>>();
        _ambiguous = (ambiguousTlds ?? DefaultAmbiguousTlds).ToFrozenSet(StringComparer.OrdinalIgnoreCase)
            .GetAlternateLookup<ReadOnlySpan<char>>();
    }

    public static SchemelessUriDetector FromIanaFile() => new(GetTlds());

    /// <summary>
    /// Splitting on both CR and LF handles either line-ending style; the constructor trims and
    /// filters the result again.
    /// </summary>
    private static FrozenSet<string> GetTlds()
    {
        return
            typeof(SchemelessUriDetector).Assembly.GetManifestResourceString(
                    "Dalrotix.Common.Uris.Resources.tlds-alpha-by-domain.txt")
                .Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries)
                .Where(l => l.Length > 0 && l[0] != '#')
                .ToFrozenSet(StringComparer.OrdinalIgnoreCase);
    }

    public bool IsSchemelessAbsolute(ReadOnlySpan<char> href)
    {
        href = href.Trim();

        // Four characters is the shortest host accepted, such as a.io; a leading '/', '?', '#',
        // '-' or '.' cannot start a host.
        if (href.Length < 4 ||
            href[0] is '/' or '?' or '#' or '-' or '.')
        {
            return false;
        }

        var authorityEnd = href.IndexOfAny(AuthorityEnd);
        var authority = authorityEnd < 0 ? href : href[..authorityEnd];

        // Foo.com/notTld.md MUST NOT BE interpreted as https://notTld.md
        var hasBoundary = authorityEnd >= 0;

        var lastDot = authority.LastIndexOf('.');
        if (lastDot <= 0 || authority.Length > MaxDomainLength)
        {
            return false;
        }

        ReadOnlySpan<char> host = authority;

        var at = authority.IndexOfAny(UserinfoOrPort);
        if (at >= 0)
        {
            // Disallow embedded credentials, but also support port number
            if (authority[at] == '@')
            {
                return false;
            }

            var port = authority[(at + 1)..];
            if (port.Length is 0 or > 5 || port.ContainsAnyExcept(Digits))
            {
                return false;
            }

            host = authority[..at];
        }

        if (host.Length is < 4 or > 253 || host.ContainsAnyExcept(HostChars))
        {
            return false;
        }

        // Trailing dot is a valid FQDN root, `foo.com.` ~= `foo.com`
        if (host[^1] == '.')
        {
            host = host[..^1];
            lastDot = host.LastIndexOf('.');
            if (lastDot <= 0)
            {
                return false;
            }
        }

        // Reached only when a second trailing dot remains, as in foo.com.., which leaves an empty
        // last label.
        if (lastDot == host.Length - 1)
        {
            return false;
        }

        var tld = host[(lastDot + 1)..];

        // Frequent endings are settled before the set lookup: well-known domains return true at
        // once, and common file extensions return false whatever the list holds, so index.php or
        // logo.png stay relative. Each inner switch branches on a character that tells its
        // candidates apart. The comparisons are case-sensitive, so INDEX.PHP falls through to the
        // lookup.
        switch (tld.Length)
        {
            case 3:
                switch (tld[1])
                {
                    case 'd':
                        if (tld.SequenceEqual("edu")) return true;
                        if (tld.SequenceEqual("pdf")) return false;
                        break;
                    case 'e':
                        if (tld.SequenceEqual("net")) return true;
                        break;
                    case 'h':
                        if (tld.SequenceEqual("php")) return false;
                        break;
                    case 'i':
                        if (tld.SequenceEqual("gif")) return false;
                        break;
                    case 'm':
                        if (tld.SequenceEqual("xml")) return false;
                        break;
                    case 'n':
                        if (tld.SequenceEqual("png")) return false;
                        break;
                    case 'o':
                        if (tld.SequenceEqual("com") || tld.SequenceEqual("gov")) return true;
                        break;
                    case 'p':
                        if (tld.SequenceEqual("jpg")) return false;
                        break;
                    case 'r':
                        if (tld.SequenceEqual("org")) return true;
                        break;
                    case 's':
                        if (tld.SequenceEqual("jsp") || tld.SequenceEqual("css")) return false;
                        break;
                    case 't':
                        if (tld.SequenceEqual("htm")) return false;
                        break;
                    case 'v':
                        if (tld.SequenceEqual("svg")) return false;
                        break;
                    case 'x':
                        if (tld.SequenceEqual("txt")) return false;
                        break;
                }

                break;
            case 2:
                switch (tld[0])
                {
                    case 'c':
                        if (tld.SequenceEqual("co")) return true;
                        break;
                    case 'd':
                        if (tld.SequenceEqual("de")) return true;
                        break;
                    case 'i':
                        if (tld.SequenceEqual("io")) return true;
                        break;
                    case 'j':
                        if (tld.SequenceEqual("js")) return false;
                        break;
                    case 'u':
                        if (tld.SequenceEqual("us") || tld.SequenceEqual("uk")) return true;
                        break;
                }

                break;
            case 4:
                switch (tld[2])
                {
                    case 'b':
                        if (tld.SequenceEqual("webp")) return false;
                        break;
                    case 'e':
                        if (tld.SequenceEqual("jpeg")) return false;
                        break;
                    case 'm':
                        if (tld.SequenceEqual("html")) return false;
                        break;
                    case 'n':
                        break;
                    case 'o':
                        if (tld.SequenceEqual("json")) return false;
                        break;
                    case 'p':
                        if (tld.SequenceEqual("aspx")) return false;
                        break;
                }

                break;
        }

        if (!_tlds.Contains(tld))
        {
            return host.Count('.') == 3 && System.Net.IPAddress.TryParse(host, out _); // IPv4. IPv6 colons already gone.
        }

        return hasBoundary || !_ambiguous.Contains(tld) || host.StartsWith("www.", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Resolves a schemeless absolute URL ("www.example.com", "example.com") or any other href to an absolute URI.
    /// Page-relative values are resolved against <paramref name="baseUri" />
    /// </summary>
    public Uri Resolve(Uri baseUri, string href, string defaultScheme = "https")
    {
        if (IsSchemelessAbsolute(href.AsSpan()) &&
            Uri.TryCreate($"{defaultScheme}://{href.Trim()}", UriKind.Absolute, out var absolute))
        {
            return absolute;
        }

        return new Uri(baseUri, href);
    }
}
