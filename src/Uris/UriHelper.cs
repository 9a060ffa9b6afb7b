using System.Buffers;
using System.Collections.Immutable;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Dalrotix.Common.Extensions;
using Dalrotix.Common.Extensions.SpanSplitter;
using Dalrotix.Common.Hashing;
using Dalrotix.Common.Statics.MemoryReducers;
using Dalrotix.Common.Utilities;
using Char = Dalrotix.Common.Statics.MemoryReducers.Char;

namespace Dalrotix.Common.Uris;

public static class UriHelper
{
	/// <summary>
	/// Prefixes rejected by IsCrawlableUrl; each property wraps a string literal, so reading it
	/// allocates nothing.
	/// </summary>
	private static ReadOnlySpan<char> JavaScriptChars => "javascript:".AsSpan();
	private static ReadOnlySpan<char> MailtoChars => "mailto:".AsSpan();
	private static ReadOnlySpan<char> AboutChars => "about:".AsSpan();
	private static ReadOnlySpan<char> TelChars => "tel:".AsSpan();
	private static ReadOnlySpan<char> BeginChars => "begin:".AsSpan();
	private static ReadOnlySpan<char> SkypeChars => "skype:".AsSpan();
	private static ReadOnlySpan<char> DataChars => "data:".AsSpan();
	private static ReadOnlySpan<char> SmsChars => "sms:".AsSpan();
	private static ReadOnlySpan<char> NntpChars => "nntp:".AsSpan();
	private static ReadOnlySpan<char> NewsChars => "news:".AsSpan();
	private static ReadOnlySpan<char> BlobChars => "blob:".AsSpan();
	private static ReadOnlySpan<char> WhatsappChars => "whatsapp:".AsSpan();
	/// <summary>
	/// Holds only the 26 ASCII capitals, so ContainsUpperCase ignores non-ASCII uppercase letters.
	/// </summary>
	private static readonly SearchValues<char> UpperCaseSearchValues = SearchValues.Create("ABCDEFGHIJKLMNOPQRSTUVWXYZ".AsSpan());

	/// <summary>
	/// The prefix forms include the colon so that raw strings such as "httpfoo" do not count; the
	/// equality forms omit it because Uri.Scheme carries no colon.
	/// </summary>
	private static readonly char[] StartsWithHttpChars = { 'h', 't', 't', 'p', ':' };
	private static readonly char[] StartsWithHttpsChars = { 'h', 't', 't', 'p', 's', ':' };
	private static readonly char[] EqualsHttpChars = { 'h', 't', 't', 'p' };
	private static readonly char[] EqualsHttpsChars = { 'h', 't', 't', 'p', 's' };

	/// <summary>
	/// Built once by the static initializer and shared by Tld and ToRootUrl.
	/// </summary>
	private static readonly TldLookup TldLookup = InitTldLookup();

	/// <summary>
	/// Accepts absolute URLs only; null, empty or anything Uri.TryCreate rejects as absolute gives
	/// null.
	/// </summary>
	public static Uri? TryCreate(string url)
	{
		if (string.IsNullOrEmpty(url))
		{
			return null;
		}

		if (!Uri.TryCreate(url, UriKind.Absolute, out Uri? result))
		{
			return null;
		}

		return result;
	}

	/// <summary>
	/// Resolves url against baseUri; an absolute url replaces the base under the usual Uri
	/// resolution rules.
	/// </summary>
	public static Uri? TryCreate(string url, Uri baseUri)
	{
		if (string.IsNullOrEmpty(url))
		{
			return null;
		}

		if (!Uri.TryCreate(baseUri, url, out Uri? result))
		{
			return null;
		}

		return result;
	}

	/// <summary>
	/// Any exception from Uri construction becomes (false, null). The fragment survives only when
	/// includeFragment is true and the url is either relative or starts with the base's scheme and
	/// host.
	/// </summary>
	public static (bool IsSuccessNoThrow, Uri? Uri) TryCreate(Uri baseUri, string url, bool includeFragment = false)
	{
		if (string.IsNullOrEmpty(url))
		{
			return (false, null);
		}

		try
		{
			ReadOnlySpan<char> urlAsSpan = url.AsSpan();
			// Only http: and https: prefixes count as absolute here; any other string goes through
			// new Uri(baseUri, url).
			bool isAbsoluteUrl = urlAsSpan.StartsWith(StartsWithHttpsChars, StringComparison.OrdinalIgnoreCase)
				|| urlAsSpan.StartsWith(StartsWithHttpChars, StringComparison.OrdinalIgnoreCase);

			// Check if it includes a hash!
			int indexOfHash = urlAsSpan.IndexOf(Char.Hash);
			if (includeFragment && isAbsoluteUrl && indexOfHash > -1)
			{
				int baseUriSchemeHostLength = baseUri.Scheme.Length + "://".Length + baseUri.Host.Length;

				char[] rentedBuffer = ArrayPool<char>.Shared.Rent(baseUriSchemeHostLength);
				try
				{
					// Write the value into rented array
					Span<char> span = rentedBuffer.AsSpan();
					int index = 0;

					// Scheme
					int length = baseUri.Scheme.Length;
					baseUri.Scheme.AsSpan().CopyTo(span.Slice(index, length));
					index = length;

					// Hardcoded length - 3
					length = index + "://".Length;
					"://".AsSpan().CopyTo(span.Slice(index, 3));
					index = length;

					// Host
					length = index + baseUri.Host.Length;
					baseUri.Host.AsSpan().CopyTo(span.Slice(index, baseUri.Host.Length));
					ReadOnlySpan<char> schemeHost = span[..baseUriSchemeHostLength];

					// A url pointing at another site loses its fragment just as if includeFragment
					// were false.
					if (!urlAsSpan.StartsWith(schemeHost, StringComparison.OrdinalIgnoreCase))
					{
						includeFragment = false;
					}
				}
				finally
				{
					// Returned in finally so the buffer goes back to the pool even if a copy
					// throws.
					ArrayPool<char>.Shared.Return(rentedBuffer);
				}
			}

			// Cuts at the first '#': "page.html#top" becomes "page.html", resolved against
			// baseUri.
			if (!includeFragment && indexOfHash > -1)
			{
				string urlTrimmed = urlAsSpan[..indexOfHash].ToString();

				if (isAbsoluteUrl)
				{
					return (true, new Uri(urlTrimmed, UriKind.Absolute));
				}

				return (true, new Uri(baseUri, urlTrimmed));
			}

			// If it does not have hash or hash is not relevant for this URL
			if (isAbsoluteUrl)
			{
				// Here the fragment, if any, is kept as written.
				return (true, new Uri(url));
			}

			// If False, with throw an exception
			return (true, new Uri(baseUri, url));
		}
		catch
		{
			// Covers UriFormatException and any failure while building the scheme-host prefix.
			return (false, null);
		}
	}

	public static string? ExtractHost(this string? rawUrl)
	{
		try
		{
			if (string.IsNullOrEmpty(rawUrl))
			{
				return null;
			}

			string url = rawUrl.Trim();
			if (url.StartsWith("https://", StringComparison.OrdinalIgnoreCase)
			    || url.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
			{
				if (Uri.TryCreate(url, UriKind.Absolute, out Uri? uriResult))
				{
					return uriResult.Host;
				}
			}
			else
			{
				if (Uri.TryCreate("https://" + url, UriKind.Absolute, out Uri? defaultHttps))
				{
					return defaultHttps.Host;
				}
			}
		}
		catch
		{
			// Do nothing with this exception, we are concerned with non-crawlable not pretty URLS
		}

		return null;
	}

	/// <summary>
	/// The string form tests a prefix, while the Uri form compares the parsed scheme exactly.
	/// </summary>
	public static bool IsHttpProtocol(this string? url)
	{
		if (string.IsNullOrEmpty(url))
		{
			return false;
		}

		return IsHttpProtocol(url.AsSpan());
	}

	public static bool IsHttpProtocol(this Uri? uri)
	{
		if (uri is null)
		{
			return false;
		}

		ReadOnlySpan<char> uriScheme = uri.Scheme.AsSpan();
		return uriScheme.Equals(EqualsHttpsChars.AsSpan(), StringComparison.OrdinalIgnoreCase)
		       || uriScheme.Equals(EqualsHttpChars.AsSpan(), StringComparison.OrdinalIgnoreCase);
	}

	public static bool IsHttpProtocol(ReadOnlySpan<char> urlAsSpan)
	{
		return urlAsSpan.StartsWith(StartsWithHttpsChars.AsSpan(), StringComparison.OrdinalIgnoreCase) ||
		       urlAsSpan.StartsWith(StartsWithHttpChars.AsSpan(), StringComparison.OrdinalIgnoreCase);
	}

	public static bool IsHttps(this Uri? uri)
	{
		if (uri is null)
		{
			return false;
		}

		ReadOnlySpan<char> urlAsSpan = uri.Scheme.AsSpan();
		return urlAsSpan.Equals(EqualsHttpsChars.AsSpan(), StringComparison.OrdinalIgnoreCase);
	}

	public static bool IsHttp(this Uri? uri)
	{
		if (uri is null)
		{
			return false;
		}

		ReadOnlySpan<char> urlAsSpan = uri.Scheme.AsSpan();
		return urlAsSpan.Equals(EqualsHttpChars.AsSpan(), StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// Removes: [PROTOCOL]
	/// </summary>
	public static string? ToUrlWithoutProtocol(this Uri? uri)
	{
		if (uri is null)
		{
			return null;
		}

		ReadOnlySpan<char> absoluteUriAsSpan = uri.AbsoluteUri.AsSpan();
		int indexColon = absoluteUriAsSpan.IndexOf(':');
		return absoluteUriAsSpan.Slice(indexColon, absoluteUriAsSpan.Length - indexColon).ToString();
	}

	/// <summary>
	/// Returns AbsoluteUri, cut at its first '#' and trimmed only when removeFragment is true and
	/// Fragment is non-empty.
	/// </summary>
	public static string? ToAbsoluteUrl(this Uri? uri, bool removeFragment = false)
	{
		if (uri is null)
		{
			return null;
		}

		if (!removeFragment || uri.Fragment.Length == 0)
		{
			return uri.AbsoluteUri;
		}

		ReadOnlySpan<char> absoluteUriAsSpan = uri.AbsoluteUri.AsSpan();
		int indexOfHash = absoluteUriAsSpan.IndexOf(Char.Hash);
		if (indexOfHash > -1)
		{
			return absoluteUriAsSpan[..indexOfHash].Trim().ToString();
		}

		return uri.AbsoluteUri;
	}

	public static bool ContainsEncodedCharacters(this Uri? uri)
	{
		// Data is "true" if it contains encoded chars
		if (uri is null || uri.AbsolutePath.Length < 4)
		{
			return false;
		}

		if (uri.OriginalString.AsSpan().IndexOf(Char.Percent) > -1)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// This determines if the URI is percent encoded in some way, but does NOT mean that is _already_ encoded.
	/// 
	/// Example <see cref="Uri.OriginalString"/> with encoded chars: https://domain.com/path/two%3Cbucks
	/// Example <see cref="Uri.AbsoluteUri"/> with encoded chars: https://domain.com/path/two%3Cbucks
	/// 
	/// For example, a URI with a single space:
	/// 
	/// Example <see cref="Uri.OriginalString"/> with encoded chars: https://domain.com/path/two bucks
	/// Example <see cref="Uri.AbsoluteUri"/> with encoded chars: https://domain.com/path/two%20bucks
	/// 
	/// Which means, that we have to encoded it upon each request, essentially reversing this logic making it a
	/// true/false.
	/// </summary>
	public static bool IsOriginalEncoded(this Uri? uri)
	{
		if (uri is null)
		{
			return false;
		}

		// This _seems_ to be enough to evaluate if it is Encoded but we have tests for real use-cases
		return uri.OriginalString.Length > uri.AbsoluteUri.Length;
	}

	public static string? HtmlSafe(this Uri? uri)
	{
		if (uri is null)
		{
			return null;
		}

		// Encodes the whole OriginalString, including ':' and '/', so the result is fit to embed
		// as a value, not to navigate to.
		return System.Web.HttpUtility.UrlEncode(uri.OriginalString);
	}

	public static string? ExportSafe(this Uri? uri)
	{
		if (uri is null)
		{
			return null;
		}

		return uri.OriginalString;
	}

	/// <summary>
	/// NOTE: Returns the raw URL, which should be encoded when building URI
	/// </summary>
	public static string? OriginalUrl(this Uri? uri)
	{
		if (uri is null)
		{
			return null;
		}

		// CleanOriginalString trims both ends only when the first or last char is whitespace.
		return uri.OriginalString.CleanOriginalString();
	}

	public static string? FileName(this Uri? uri)
	{
		if (uri is null)
		{
			return null;
		}

		// Last path segment with any trailing slash: "/d/f.pdf" gives "f.pdf", "/d/" gives "d/",
		// the root gives "/".
		return uri.Segments.Last();
	}

	public static bool HasFragment(this string? url)
	{
		// A null string becomes an empty span, so null gives false.
		return url.AsSpan().IndexOf(Char.Hash) > -1;
	}

	/// <summary>
	/// Null and fragment-free strings come back unchanged; otherwise text before the first '#' is
	/// returned with whitespace trimmed.
	/// </summary>
	public static string? RemoveFragment(this string? url)
	{
		if (!url.HasFragment())
		{
			return url;
		}

		ReadOnlySpan<char> urlChars = url.AsSpan();
		int indexOfHash = urlChars.IndexOf(Char.Hash);
		return urlChars[..indexOfHash].Trim().ToString();
	}

	/// <summary>
	/// NOTE: Really should not use this anymore, not reliable, but retained for legacy hash/ID retrieval
	/// of AbsoluteUri without protocol.
	/// Removes: [PROTOCOL]
	/// </summary>
	public static long WithoutProtocolHash(this Uri? uri)
	{
		if (uri is null)
		{
			return 0;
		}

		// The fragment is removed before slicing, so the hash covers "://host/path?query" as in
		// ToUrlWithoutProtocol.
		ReadOnlySpan<char> absoluteUriAsSpan = uri.AbsoluteUri.RemoveFragment().AsSpan();
		int indexColon = absoluteUriAsSpan.IndexOf(':');
		return StringHasher.HashText(
			absoluteUriAsSpan.Slice(indexColon, absoluteUriAsSpan.Length - indexColon).ToString());
	}

	public static long NormalizeHash(this Uri? uri, long uriHash)
	{
		if (uri is null)
		{
			return 0;
		}

		if (uri.Query.Length > 0)
		{
			// The builder comes from a shared pool and must go back in finally, after ToString has
			// copied its text.
			StringBuilder sb = ObjectPools.StringBuilderPool.Get();
			try
			{
				sb.Append(uri.Scheme);
				sb.Append(uri.Authority);
				sb.Append(uri.AbsolutePath);
				// Split keeps empty pieces, so "?a=1&&b=2" adds an empty parameter that still
				// contributes one '&'.
				foreach (string q in uri.Query.TrimStart('?').Split('&').Order(StringComparer.Ordinal))
				{
					sb.Append('&').Append(q);
				}

				return StringHasher.HashText(sb.ToString());
			}
			finally
			{
				ObjectPools.Return(sb);
			}
		}

		return uriHash;
	}

	public static long HostHash(this Uri? uri)
	{
		if (uri is null)
		{
			return 0;
		}

		// Hashes the host alone, so port, path and query do not affect the result.
		return StringHasher.HashText(uri.Host);
	}

	public static long UriHash(this Uri? uri, bool shouldIncludeFragment = false)
	{
		if (uri is null)
		{
			return 0;
		}

		// Exclude the entire fragment if False
		if (!shouldIncludeFragment
		    && uri.Fragment.Length > 0)
		{
			// AbsoluteUri is cut at its first '#' before hashing unless the fragment is wanted.
			return StringHasher.HashText(uri.AbsoluteUri.RemoveFragment()!);
		}

		return StringHasher.HashText(uri.AbsoluteUri);
	}

	public static long UriHash(this string? rawAbsoluteUrl, bool shouldIncludeFragment = false)
	{
		// Fragment-only strings such as "#top" give 0 without parsing.
		if (string.IsNullOrEmpty(rawAbsoluteUrl)
		    || rawAbsoluteUrl.StartsWith('#'))
		{
			return 0;
		}

		try
		{
			// new Uri throws for relative or malformed strings, which ends in 0 below.
			return UriHash(new Uri(rawAbsoluteUrl), shouldIncludeFragment);
		}
		catch
		{
			// Do nothing, these URLs will NOT have a URI hash
		}

		return 0;
	}

	/// <summary>
	/// Resolves through TryCreate(baseUri, ...) so relative links hash as absolute URLs, and
	/// returns the Uri with its hash; empty input or a failed parse gives (0, null).
	/// </summary>
	public static (long Hash, Uri? Uri) UriHash(this string? rawAbsoluteUrl, Uri? baseUri,
		bool shouldIncludeFragment = false)
	{
		try
		{
			if (!string.IsNullOrEmpty(rawAbsoluteUrl))
			{
				(bool isSuccess, Uri? uri) = TryCreate(baseUri, rawAbsoluteUrl, shouldIncludeFragment);

				if (isSuccess)
				{
					return (uri.UriHash(shouldIncludeFragment), uri);
				}
			}
		}
		catch
		{
			// Do nothing, these URLs will NOT have a URI hash
		}

		return (0, null);
	}

	public static long RawUrlUriHash(this string? rawUrl, bool shouldIncludeFragment = false)
	{
		if (string.IsNullOrEmpty(rawUrl))
		{
			return 0;
		}

		try
		{
			if (!IsHttpProtocol(rawUrl))
			{
				return 0;
			}

			bool hasFragment = rawUrl.IndexOf(Char.Hash) > -1;

			// Exclude the entire fragment if False
			if (!shouldIncludeFragment
			    && hasFragment)
			{
				// RemoveFragment also trims whitespace left before the '#'.
				rawUrl = rawUrl.RemoveFragment();
			}

			return StringHasher.HashText(rawUrl);
		}
		catch
		{
			// Do nothing, these URLs will NOT have a URI hash
		}

		return 0;
	}

	public static string? ToDomainUrl(this Uri? uri)
	{
		if (uri is null)
		{
			return null;
		}

		StringBuilder sb = new();
		sb.Append(uri.Scheme);
		sb.Append(':');
		sb.Append('/');
		sb.Append('/');
		sb.Append(uri.Host);
		if (uri.Port is > 0 and not 80 and not 443)
		{
			sb.Append(':');
			sb.Append(uri.Port);
		}

		return sb.ToString();
	}

	public static Uri? ToDomainUri(this Uri? uri)
	{
		if (uri is null)
		{
			return null;
		}

		return new Uri(uri.ToDomainUrl());
	}

	public static string? ToRootUrl(this Uri? uri)
	{
		if (uri is null)
		{
			return null;
		}

		try
		{
			// Loopback hosts return Authority, host plus port, with no scheme.
			if (uri.IsLoopback)
			{
				return uri.Authority;
			}

			// Use LastOrDefault to deal with hosts like localhost.local
			var host = uri.Host;
			var tld = uri.Tld();

			return host[..^tld.Length]
			           .Split('.', StringSplitOptions.RemoveEmptyEntries)
			           .LastOrDefault() + tld;
		}
		catch (Exception)
		{
			// In the unlikely event of failure we assume it must be IP address only and default to host
			return uri.Host;
		}
	}

	/// <summary>
	/// Prefixes the scheme; only loopback keeps its port, as ToRootUrl returns host labels alone.
	/// </summary>
	public static Uri? ToRootUri(this Uri? uri)
	{
		if (uri is null)
		{
			return null;
		}

		if (uri.IsLoopback)
		{
			return new Uri(uri.Scheme + "://" + uri.Authority);
		}

		return new Uri(uri.Scheme + "://" + uri.ToRootUrl());
	}

	public static string? Tld(this Uri? uri)
	{
		if (uri is null)
		{
			return null;
		}

		// Delegates to the TldLookup built once at type initialization.
		return TldLookup.Lookup(uri);
	}

	public static bool ContainsNonAsciiCharacters(this Uri? uri)
	{
		if (uri is null)
		{
			return false;
		}

		ReadOnlySpan<char> uriOriginalStringAsSpan = uri.OriginalString.AsSpan();

		// PERF: Loop = 4ms faster for some medium sites
		for (int index = 0; index < uriOriginalStringAsSpan.Length; index++)
		{
			char c = uriOriginalStringAsSpan[index];
			// Non-ASCII digits and non-ASCII whitespace pass the checks, so only other non-ASCII
			// chars, such as 'é', give true.
			if (!char.IsAscii(c) && !char.IsNumber(c) && !char.IsWhiteSpace(c))
			{
				return true;
			}
		}

		return false;
	}

	public static bool ContainsSpace(this Uri? uri)
	{
		if (uri is null)
		{
			return false;
		}

		// Tests OriginalString for a literal space only.
		return uri.OriginalString.AsSpan().Contains(Char.Space);
	}

	public static bool ContainsUpperCase(this Uri? uri)
	{
		if (uri is null)
		{
			return false;
		}

		// E.g. we HAVE to encoded
		if (uri.ContainsEncodedCharacters())
		{
			return false;
		}

		// Check Original String for uppercase characters as this means we will have to encode
		return uri.OriginalString.AsSpan().IndexOfAny(UpperCaseSearchValues) > -1;
	}

	public static bool ContainsDoubleSlash(this Uri? uri)
	{
		if (uri is null)
		{
			return false;
		}

		return uri.PathAndQuery.AsSpan().IndexOf("//".AsSpan(), StringComparison.OrdinalIgnoreCase) > -1;
	}

	/// <summary>
	/// Segments keep trailing slashes, so "/a/b/a/" gives true while "/a/b/a" gives false because
	/// "a/" and "a" differ; fewer than 3 segments cannot repeat once the root is skipped.
	/// </summary>
	public static bool ContainsRepetitiveSegments(this Uri? uri)
	{
		if (uri is null)
		{
			return false;
		}

		// PERF: Skip if no need
		if (uri.Segments.Length < 3)
		{
			return false;
		}

		ReadOnlySpan<char> fwdSlash = "/".AsSpan();
		List<string> segments = new(uri.Segments.Length);
		foreach (string seg in uri.Segments.AsSpan())
		{
			// The root segment "/" is skipped so it never counts as a repeat.
			if (!seg.AsSpan().Equals(fwdSlash, StringComparison.Ordinal))
			{
				if (segments.Contains(seg, StringComparer.Ordinal))
				{
					return true;
				}

				segments.Add(seg);
			}
		}

		return false;
	}

	/// <summary>
	/// Rejects empty input, a lone '#', and the listed pseudo-schemes in any letter case; relative
	/// paths and "#section" pass.
	/// </summary>
	public static bool IsCrawlableUrl(ReadOnlySpan<char> urlAsSpan)
	{
		int urlLength = urlAsSpan.Length;
		if (urlLength == 0 || (urlLength == 1 && urlAsSpan[0] == '#'))
		{
			return false;
		}

		return !urlAsSpan.StartsWith(JavaScriptChars,
						StringComparison.OrdinalIgnoreCase) &&
		       !urlAsSpan.StartsWith(MailtoChars, StringComparison.OrdinalIgnoreCase) &&
		       !urlAsSpan.StartsWith(AboutChars, StringComparison.OrdinalIgnoreCase) &&
		       !urlAsSpan.StartsWith(TelChars, StringComparison.OrdinalIgnoreCase) &&
		       !urlAsSpan.StartsWith(BeginChars, StringComparison.OrdinalIgnoreCase) &&
		       !urlAsSpan.StartsWith(SkypeChars, StringComparison.OrdinalIgnoreCase) &&
		       !urlAsSpan.StartsWith(DataChars, StringComparison.OrdinalIgnoreCase) &&
		       !urlAsSpan.StartsWith(SmsChars, StringComparison.OrdinalIgnoreCase) &&
		       !urlAsSpan.StartsWith(NntpChars, StringComparison.OrdinalIgnoreCase) &&
		       !urlAsSpan.StartsWith(NewsChars, StringComparison.OrdinalIgnoreCase) &&
		       !urlAsSpan.StartsWith(BlobChars, StringComparison.OrdinalIgnoreCase) &&
		       !urlAsSpan.StartsWith(WhatsappChars, StringComparison.OrdinalIgnoreCase);
	}

	public static bool IsValidSrcOrHref(string? url)
	{
		return !string.IsNullOrEmpty(url) && IsCrawlableUrl(url.AsSpan());
	}

	/// <summary>
	/// https://developer.mozilla.org/en-US/docs/Web/HTTP/Headers/Refresh
	/// </summary>
	public static (bool IsValid, string? RawRefreshUrl) ParseMetaRefreshUrl(string? httpHeaderRefreshValue)
	{
		if (string.IsNullOrEmpty(httpHeaderRefreshValue)
		    || !httpHeaderRefreshValue.Contains(Char.Semicolon))
		{
			return (false, null);
		}

		try
		{
			// Get the part after the semicolon, then the text after its '=',
			// E.g. "34; URL=https://example.org/" => " URL=https://example.org/" => "https://example.org/"
			SplitEnumerator enumerator = new(httpHeaderRefreshValue.AsSpan(), Separaters.Semicolon);
			// The first MoveNext yields the delay before ';', the second the text after it.
			_ = enumerator.MoveNext();
			_ = enumerator.MoveNext();
			var currentSlice = enumerator.Current.Characters;
			int indexEquals = currentSlice.IndexOf(Char.Equals);
			return (true, currentSlice[(indexEquals + 1)..].ToString());
		}
		catch
		{
			// Do nothing, these URLs will NOT have a URI hash
		}

		return (false, null);
	}

	private static TldLookup InitTldLookup() => new();

	/// <summary>
	/// Reads the first and last chars, so the string must be non-empty.
	/// </summary>
	internal static string CleanOriginalString(this string originalString)
	{
		// Trim string if it begins with whitespace or ends with whitespace
		if (char.IsWhiteSpace(originalString[0]) || char.IsWhiteSpace(originalString[^1]))
		{
			return originalString.Trim();
		}

		return originalString;
	}

	/// <summary>
	/// Extension length counts the dot, so 3 to 5 spans ".js" to ".html".
	/// </summary>
	private static readonly int MaximumFileExtensionLength = 5;
	private static readonly int MinimumFileExtensionLength = 3;

	internal static ImmutableHashSet<string> ResourceFileExtensions = InitResourceFileExtensions();
	internal static ImmutableHashSet<string> ImageFileExtensions = InitImageFileExtensions();
	internal static ImmutableHashSet<string> HtmlFileExtensions = InitHtmlFileExtensions();
	internal static ImmutableHashSet<string> DocumentFileExtensions = InitDocumentFileExtensions();

	/// <summary>
	/// Defaults to true when no extension can be read: no period, a trailing slash, or a length out
	/// of range. "/v1.2/page" reads ".2/page", 7 chars, and so counts as HTML.
	/// </summary>
	public static bool IsHtmlExtension(this Uri? uri)
	{
		if (uri.LocalPath.Contains(Char.Period) is false
		    || uri.LocalPath.EndsWith(Char.ForwardSlash))
		{
			return true;
		}

		ReadOnlySpan<char> path = uri.LocalPath.AsSpan();
		int indexOfPeriod = path.LastIndexOf(Char.Period);
		int extensionLength = path.Length - indexOfPeriod;
		if (extensionLength < MinimumFileExtensionLength || extensionLength > MaximumFileExtensionLength)
		{
			return true;
		}

		ReadOnlySpan<char> extensionAsSpan = path.Slice(indexOfPeriod, extensionLength);
		return HtmlFileExtensions.Contains(string.Intern(extensionAsSpan.ToString()));
	}

	/// <summary>
	/// Same extension reading as IsHtmlExtension, but an unreadable extension gives false.
	/// </summary>
	public static bool HasResourceExtension(this Uri? uri)
	{
		if (uri.LocalPath.Contains(Char.Period) is false
		    || uri.LocalPath.EndsWith(Char.ForwardSlash))
		{
			return false;
		}

		ReadOnlySpan<char> path = uri.LocalPath.AsSpan();
		int indexOfPeriod = path.LastIndexOf(Char.Period);
		int extensionLength = path.Length - indexOfPeriod;
		if (extensionLength < MinimumFileExtensionLength || extensionLength > MaximumFileExtensionLength)
		{
			return false;
		}

		ReadOnlySpan<char> extensionAsSpan = path.Slice(indexOfPeriod, extensionLength);
		return ResourceFileExtensions.Contains(string.Intern(extensionAsSpan.ToString()));
	}

	/// <summary>
	/// Same reading against the image set; an unreadable extension gives false.
	/// </summary>
	public static bool HasImageExtension(this Uri? uri)
	{
		if (uri.LocalPath.Contains(Char.Period) is false
		    || uri.LocalPath.EndsWith(Char.ForwardSlash))
		{
			return false;
		}

		ReadOnlySpan<char> path = uri.LocalPath.AsSpan();
		int indexOfPeriod = path.LastIndexOf(Char.Period);
		int extensionLength = path.Length - indexOfPeriod;
		if (extensionLength < MinimumFileExtensionLength || extensionLength > MaximumFileExtensionLength)
		{
			return false;
		}

		ReadOnlySpan<char> extensionAsSpan = path.Slice(indexOfPeriod, extensionLength);
		return ImageFileExtensions.Contains(string.Intern(extensionAsSpan.ToString()));
	}

	/// <summary>
	/// Same reading against the document set; an unreadable extension gives false.
	/// </summary>
	internal static bool HasDocumentFileExtension(this Uri? uri)
	{
		if (uri.LocalPath.Contains(Char.Period) is false
		    || uri.LocalPath.EndsWith(Char.ForwardSlash))
		{
			return false;
		}

		ReadOnlySpan<char> path = uri.LocalPath.AsSpan();
		int indexOfPeriod = path.LastIndexOf(Char.Period);
		int extensionLength = path.Length - indexOfPeriod;
		if (extensionLength < MinimumFileExtensionLength || extensionLength > MaximumFileExtensionLength)
		{
			return false;
		}

		ReadOnlySpan<char> extensionAsSpan = path.Slice(indexOfPeriod, extensionLength);
		return DocumentFileExtensions.Contains(string.Intern(extensionAsSpan.ToString()));
	}

	/// <summary>
	/// Paths without a period or ending in '/' get defaultMimeType directly; others go to
	/// UriMimeTyperMapper with the same default.
	/// </summary>
	public static string MimeType(this Uri? uri, string defaultMimeType = "application/octet-stream")
	{
		if (uri.LocalPath.Contains(Char.Period) is false
		    || uri.LocalPath.EndsWith(Char.ForwardSlash))
		{
			return defaultMimeType;
		}

		return UriMimeTyperMapper.GetMimeType(uri.LocalPath, defaultMimeType);
	}

	/// <summary>
	/// Downloadable files such as installers, archives, office files and plain text, used by
	/// HasDocumentFileExtension.
	/// </summary>
	private static ImmutableHashSet<string> InitDocumentFileExtensions() =>
		new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{
			".exe",
			".zip",
			".dmg",
			".pkg",
			".msi",
			".pdf",
			".doc",
			".docx",
			".xls",
			".xlsx",
			".ppt",
			".pptx",
			".txt",
			".csv"
		}.ToImmutableHashSet();

	private static ImmutableHashSet<string> InitImageFileExtensions() =>
		new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{
			// Only for <img src="x"
			".jpg",
			".jpeg",
			".webp",
			".png",
			".bmp",
			".gif",
			".tiff",
			".avif",
			".svg",
		}.ToImmutableHashSet();

	/// <summary>
	/// Broad set of non-page files (media, archives, office files, scripts, styles, images, data
	/// dumps) used by HasResourceExtension.
	/// </summary>
	private static ImmutableHashSet<string> InitResourceFileExtensions() =>
		new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{
			".mov",
			".mxf",
			".m4v",
			".gxf",
			".ts",
			".avi",
			".exe",
			".zip",
			".dmg",
			".pkg",
			".msi",
			".mp4",
			".mp3",
			".flv",
			".pdf",
			".doc",
			".docx",
			".xls",
			".xlsx",
			".key",
			".ppt",
			".pptx",
			".txt",
			".csv",
			".js",
			".json",
			".css",
			".jpg",
			".jpeg",
			".webp",
			".png",
			".bmp",
			".gif",
			".tiff",
			".dat",
			".hex",
			".bak",
			".bak",
			".db",
			".log",
			".sql",
			".tiff",
			".avif",
			".heif",
			".svg",
		}.ToImmutableHashSet();

	/// <summary>
	/// Server and static page extensions used by IsHtmlExtension.
	/// </summary>
	private static ImmutableHashSet<string> InitHtmlFileExtensions() =>
		new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{
			".html",
			".htm",
			".asp",
			".aspx",
			".asa",
			".php",
			".xhtml",
			".jhtml",
			".shtml",
			".jsp",
			".jspx",
			".wss",
			".do",
			".action",
			".pl",
			".php4",
			".php3",
			".phtml",
			".py",
			".rb",
			".rhtml",
			".shtml",
			".cfm",
			".yaws",
			".htmlx",
			".cf",
			".cfml",
			".cgi",
			".dna",
			".uts",
			".wf",
			".mvc",
			".page",
		}.ToImmutableHashSet();
}
