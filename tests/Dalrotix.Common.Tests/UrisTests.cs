/*
 * Checks the URI helpers. QueryStringBuilder turns objects into query strings,
 * SchemelessUriDetector tells bare host names from relative paths, and TldLookup maps hosts to
 * suffixes and root URLs. UriHelper creates, classifies and hashes URLs and parses meta-refresh
 * values, UriMimeTyperMapper maps extensions to MIME types, and UrlQueryStripper prunes query
 * parameters per resource type. The helpers Absolute and Hashed reduce tuple results to comparable
 * values, and the tests share no state.
 */
using Dalrotix.Common.Hashing;
using Dalrotix.Common.Uris;

namespace Dalrotix.Common.Tests;

public class UrisTests
{
    /// <summary>
    /// The defaults cover the cases the builder must handle: a space to percent-encode, an array
    /// with a null entry, a bool, a whitespace-only string and a two-word property name.
    /// </summary>
    private sealed class Search
    {
        public string Name { get; set; } = "x y";
        public string[] Tags { get; set; } = ["a", null, "b"];
        public bool Active { get; set; } = true;
        public string Empty { get; set; } = " ";
        public int PageSize { get; set; } = 20;
    }

    private sealed class LongQuery
    {
        public string Text { get; set; } = new('q', 300);
        public string Other { get; set; } = "a&b=c";
    }

    [Fact]
    public void QueryStringBuilder_writes_camel_and_snake_case_pairs()
    {
        // Array items get indexed keys counted over non-null items only, so the null tag is
        // dropped and "b" becomes tags[1]. The whitespace-only Empty property is left out, and
        // booleans are written in lowercase.
        Assert.Equal("?name=x%20y&tags[0]=a&tags[1]=b&active=true&pageSize=20", new Search().ToCamelCaseQueryString("?"));
        // Snake case turns PageSize into page_size. With no prefix argument, nothing is put before
        // the first pair.
        Assert.Equal("name=x%20y&tags[0]=a&tags[1]=b&active=true&page_size=20", new Search().ToSnakeCaseQueryString());
        // A prefix that already holds a pair gets "&" before the new pairs, while a bare "?" is
        // followed directly by the first pair.
        Assert.StartsWith("?a=1&name=", new Search().ToSnakeCaseQueryString("?a=1"));
        // A null object yields an empty string, and the prefix is dropped as well.
        Assert.Equal(string.Empty, ((object)null).ToCamelCaseQueryString("?"));
    }

    [Fact]
    public void QueryStringBuilder_grows_past_its_stack_buffer()
    {
        // The letters q need no encoding, while "&" and "=" inside a value are written as %26 and
        // %3D.
        var expected = $"text={new string('q', 300)}&other=a%26b%3Dc";

        Assert.Equal(expected, new LongQuery().ToCamelCaseQueryString());
    }

    [Theory]
    [InlineData("example.xyz/p", true)]
    [InlineData("foo.md/x", true)]
    [InlineData("www.foo.md", true)]
    [InlineData("example.com", true)]
    [InlineData("example.com:8080/a", true)]
    [InlineData("192.168.0.1/a", true)]
    [InlineData("readme.md", false)]
    [InlineData("index.php", false)]
    [InlineData("user@example.com", false)]
    [InlineData("example.com:80a/", false)]
    [InlineData("exämple.com", false)]
    [InlineData("example.notatld/x", false)]
    [InlineData("/a.com", false)]
    [InlineData("foo.com..", false)]
    public void SchemelessUriDetector_tells_schemeless_hosts_from_relative_paths(string href, bool expected)
    {
        Assert.Equal(expected, SchemelessUriDetector.Default.IsSchemelessAbsolute(href));
    }

    [Fact]
    public void SchemelessUriDetector_resolves_hosts_and_relative_paths()
    {
        var page = new Uri("https://site.test/docs/page.html");

        // Leading whitespace is trimmed, and https is the scheme unless another is passed. Text
        // that is not a schemeless host resolves against the page's directory.
        Assert.Equal("https://www.example.com/a", SchemelessUriDetector.Default.Resolve(page, " www.example.com/a").AbsoluteUri);
        Assert.Equal("http://example.org/", SchemelessUriDetector.Default.Resolve(page, "example.org", "http").AbsoluteUri);
        Assert.Equal("https://site.test/docs/readme.md", SchemelessUriDetector.Default.Resolve(page, "readme.md").AbsoluteUri);
        // A detector built from its own list accepts a host ending in zz.
        Assert.True(new SchemelessUriDetector(["# list", "zz"]).IsSchemelessAbsolute("shop.zz"));
    }

    [Fact]
    public void Tld_lookup_and_root_urls_come_from_the_embedded_list()
    {
        var uri = new Uri("https://www.example.co.uk/a");

        Assert.Equal(".co.uk", uri.Tld());
        Assert.Equal("example.co.uk", uri.ToRootUrl());
        Assert.Equal("company.com", new Uri("https://www.company.com/a").ToRootUrl());
        Assert.Equal("https://example.co.uk/", uri.ToRootUri()!.AbsoluteUri);
        Assert.Equal(".com", new TldLookup().Lookup(new Uri("https://a.b.example.com/")));
        Assert.Equal(".zz", new TldLookup().Lookup(new Uri("https://a.zz/")));
        // A host with no dot gets an empty suffix, yet ToRootUrl and ToRootUri still keep
        // localhost with its port.
        Assert.Equal("", new TldLookup().Lookup(new Uri("https://intranet/")));
        Assert.Equal("localhost:8080", new Uri("http://localhost:8080/x").ToRootUrl());
        Assert.Equal("http://localhost:8080/", new Uri("http://localhost:8080/x").ToRootUri()!.AbsoluteUri);
        Assert.Contains(".com", TldLookup.List());
        Assert.Contains(".co.uk", TldLookup.List());
        // A null Uri gives null from Tld rather than throwing.
        Assert.Null(((Uri)null).Tld());
    }

    [Fact]
    public void UriHelper_creates_and_classifies_urls()
    {
        var baseUri = new Uri("https://example.com/dir/page");
        // TryCreate returns null instead of throwing when the text is not a URI or, when a base is
        // given, when the text is empty.
        Assert.Equal("https://example.com/a", UriHelper.TryCreate("https://example.com/a")!.AbsoluteUri);
        Assert.Null(UriHelper.TryCreate("not a url"));
        Assert.Equal("https://example.com/dir/b", UriHelper.TryCreate("b", baseUri)!.AbsoluteUri);
        Assert.Null(UriHelper.TryCreate("", baseUri));
        // The tuple overload drops the fragment unless includeFragment is set. Even then it keeps
        // the fragment only on the base's host, so the other.com link loses #top.
        Assert.Equal((true, "https://example.com/dir/b"), Absolute(UriHelper.TryCreate(baseUri, "b#top")));
        Assert.Equal((true, "https://example.com/dir/b#top"), Absolute(UriHelper.TryCreate(baseUri, "b#top", includeFragment: true)));
        Assert.Equal((true, "https://example.com/x#top"), Absolute(UriHelper.TryCreate(baseUri, "https://example.com/x#top", includeFragment: true)));
        Assert.Equal((true, "https://other.com/x"), Absolute(UriHelper.TryCreate(baseUri, "https://other.com/x#top", includeFragment: true)));
        Assert.Equal((false, null), Absolute(UriHelper.TryCreate(baseUri, "")));

        // ExtractHost trims whitespace and works with or without a scheme, and null input gives
        // null.
        Assert.Equal("example.com", " https://example.com/a ".ExtractHost());
        Assert.Equal("example.com", "example.com/a".ExtractHost());
        Assert.Equal("example.net", "  example.net  ".ExtractHost());
        Assert.Null(((string)null).ExtractHost());

        Assert.True("HTTPS://x".IsHttpProtocol());
        Assert.False("ftp://x".IsHttpProtocol());
        Assert.True(new Uri("https://x").IsHttpProtocol());
        Assert.True(new Uri("https://x").IsHttps());
        Assert.False(new Uri("https://x").IsHttp());
        Assert.True(new Uri("http://x").IsHttp());

        var withFragment = new Uri("https://example.com:8443/a?q=1#f");
        Assert.Equal("https://example.com:8443/a?q=1#f", withFragment.ToAbsoluteUrl());
        Assert.Equal("https://example.com:8443/a?q=1", withFragment.ToAbsoluteUrl(removeFragment: true));
        Assert.Equal("https://example.com:8443", withFragment.ToDomainUrl());
        Assert.Equal("https://example.com/", new Uri("https://example.com:443/a").ToDomainUri()!.AbsoluteUri);
        Assert.Equal("://example.com:8443/a?q=1#f", withFragment.ToUrlWithoutProtocol());
        // RemoveFragment also trims the space before the #.
        Assert.Equal("https://x/a", "https://x/a #f".RemoveFragment());
        Assert.Equal("https://x/a", "https://x/a".RemoveFragment());

        Assert.True(new Uri("https://x/a%20b/cd").ContainsEncodedCharacters());
        Assert.True(new Uri("https://x/a b").ContainsSpace());
        Assert.True(new Uri("https://x/Abc").ContainsUpperCase());
        Assert.False(new Uri("https://x/abc").ContainsUpperCase());
        Assert.True(new Uri("https://x/a//b").ContainsDoubleSlash());
        // A repeated segment counts even when it is not adjacent, so a/b/a repeats a.
        Assert.True(new Uri("https://x/a/b/a/").ContainsRepetitiveSegments());
        Assert.False(new Uri("https://x/a/b/c/").ContainsRepetitiveSegments());
        Assert.True(new Uri("https://x/café").ContainsNonAsciiCharacters());

        // A lone # is not crawlable, and the non-navigating schemes are rejected regardless of
        // case, as JavaScript shows.
        Assert.True(UriHelper.IsCrawlableUrl("/about".AsSpan()));
        Assert.False(UriHelper.IsCrawlableUrl("#".AsSpan()));
        Assert.All(new[] { "mailto:a@b.c", "JavaScript:void(0)", "tel:1", "data:x", "whatsapp:x" }, u => Assert.False(UriHelper.IsValidSrcOrHref(u)));
        Assert.False(UriHelper.IsValidSrcOrHref(null));

        // A path without an extension counts as HTML, as does .php, and a trailing slash carries
        // no resource extension.
        Assert.True(new Uri("https://x/about").IsHtmlExtension());
        Assert.True(new Uri("https://x/a.php").IsHtmlExtension());
        Assert.False(new Uri("https://x/a.pdf").IsHtmlExtension());
        Assert.True(new Uri("https://x/a.pdf").HasResourceExtension());
        Assert.False(new Uri("https://x/dir/").HasResourceExtension());
        Assert.True(new Uri("https://x/a.webp").HasImageExtension());
        Assert.False(new Uri("https://x/a.css").HasImageExtension());
        Assert.Equal("application/pdf", new Uri("https://x/a.pdf").MimeType());
        // For an extensionless path, the value passed in is returned.
        Assert.Equal("text/html", new Uri("https://x/about").MimeType("text/html"));
    }

    /// <summary>
    /// Reduces a (success, Uri) result to the flag and AbsoluteUri so that the tuples compare by
    /// value. A null Uri maps to null.
    /// </summary>
    private static (bool, string) Absolute((bool IsSuccessNoThrow, Uri Uri) result) => (result.IsSuccessNoThrow, result.Uri?.AbsoluteUri);

    [Fact]
    public void UriHelper_hashes_through_StringHasher()
    {
        var uri = new Uri("https://example.com/a?b=2&a=1#frag");
        // HashText equals the FNV-1a hash of the text cast unchecked to long, so the two hash
        // paths must agree.
        var withoutFragment = StringHasher.HashText("https://example.com/a?b=2&a=1");

        Assert.Equal(unchecked((long)Fnv1AHasher.Hash("https://example.com/a?b=2&a=1")), withoutFragment);
        // UriHash hashes the absolute URL without its fragment unless shouldIncludeFragment is
        // true.
        Assert.Equal(withoutFragment, uri.UriHash());
        Assert.Equal(StringHasher.HashText("https://example.com/a?b=2&a=1#frag"), uri.UriHash(shouldIncludeFragment: true));
        Assert.Equal(withoutFragment, "https://example.com/a?b=2&a=1#frag".UriHash());
        // Text that is only a fragment, or that does not parse as a URI, hashes to 0.
        Assert.Equal(0, "#frag".UriHash());
        Assert.Equal(0, "not a url".UriHash());
        // With a base URI, relative text is resolved first, and the resolved URI is returned with
        // its hash. Null text gives (0, null).
        Assert.Equal((withoutFragment, "https://example.com/a?b=2&a=1"), Hashed("a?b=2&a=1#frag".UriHash(new Uri("https://example.com/x"))));
        Assert.Equal((0L, null), Hashed(((string)null).UriHash(new Uri("https://example.com/"))));

        Assert.Equal(withoutFragment, "https://example.com/a?b=2&a=1#frag".RawUrlUriHash());
        Assert.Equal(StringHasher.HashText("https://example.com/a#frag"), "https://example.com/a#frag".RawUrlUriHash(shouldIncludeFragment: true));
        // RawUrlUriHash does not resolve relative text, so a relative path gives 0.
        Assert.Equal(0, "/relative".RawUrlUriHash());

        Assert.Equal(StringHasher.HashText("example.com"), uri.HostHash());
        // Query pairs count regardless of order but with their values. A URL without a query
        // returns the number passed in, as 7 shows.
        Assert.Equal(new Uri("https://example.com/a?a=1&b=2").NormalizeHash(1), uri.NormalizeHash(2));
        Assert.NotEqual(new Uri("https://example.com/a?a=1&b=2").NormalizeHash(1), new Uri("https://example.com/a?a=2&b=1").NormalizeHash(1));
        Assert.Equal(7, new Uri("https://example.com/a").NormalizeHash(7));
        // WithoutProtocolHash ignores both the scheme and the fragment.
        Assert.Equal(new Uri("http://example.com/a").WithoutProtocolHash(), new Uri("https://example.com/a#x").WithoutProtocolHash());
        Assert.Equal(0, ((Uri)null).UriHash());
    }

    private static (long, string) Hashed((long Hash, Uri Uri) result) => (result.Hash, result.Uri?.AbsoluteUri);

    [Theory]
    [InlineData("5; url=https://example.org/", true, "https://example.org/")]
    [InlineData("0;URL=/next", true, "/next")]
    [InlineData("5, url=https://example.org/", false, null)]
    public void ParseMetaRefreshUrl_returns_the_url_after_the_semicolon(string header, bool valid, string url)
    {
        Assert.Equal((valid, url), UriHelper.ParseMetaRefreshUrl(header));
    }

    /// <summary>
    /// Names are matched case-insensitively. Unknown or missing extensions, and empty input, fall
    /// back to application/octet-stream.
    /// </summary>
    [Theory]
    [InlineData("/img/a.PNG", "image/png")]
    [InlineData("/a/report.docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document")]
    [InlineData("/a/clip.mp4", "video/mp4")]
    [InlineData("/a/archive.z", "application/x-compress")]
    [InlineData("/a/manual.texinfo", "application/x-texinfo")]
    [InlineData("/a.notamappedtype", "application/octet-stream")]
    [InlineData("/a.qqq", "application/octet-stream")]
    [InlineData("/noextension", "application/octet-stream")]
    [InlineData("", "application/octet-stream")]
    public void UriMimeTyperMapper_maps_extensions(string path, string mimeType)
    {
        Assert.Equal(mimeType, UriMimeTyperMapper.GetMimeType(path));
    }

    /// <summary>
    /// Each resource keeps only the parameters its type allows: id for images, module for scripts,
    /// theme for styles, and page or q for pages. Size and cache parameters such as w, v, ver, _
    /// and ts are dropped, except that v survives on fonts and feeds and the fonts.googleapis.com
    /// URL is kept whole. When nothing is left, the "?" goes too.
    /// </summary>
    [Theory]
    [InlineData("https://x/a.jpg?w=100&id=7&utm=1", "https://x/a.jpg?id=7")]
    [InlineData("https://x/app.js?v=3&module=esm", "https://x/app.js?module=esm")]
    [InlineData("https://x/site.css?ver=2&theme=dark", "https://x/site.css?theme=dark")]
    [InlineData("https://x/f.woff2?v=1", "https://x/f.woff2?v=1")]
    [InlineData("https://fonts.googleapis.com/css?family=Roboto&v=1", "https://fonts.googleapis.com/css?family=Roboto&v=1")]
    [InlineData("https://x/list.php?page=2&_=123", "https://x/list.php?page=2")]
    [InlineData("https://x/search?q=a&ts=9", "https://x/search?q=a")]
    [InlineData("https://x/feed.xml?v=1", "https://x/feed.xml?v=1")]
    [InlineData("https://x/a.png?w=1", "https://x/a.png")]
    [InlineData("https://x/a.png", "https://x/a.png")]
    public void UrlQueryStripper_keeps_the_parameters_each_resource_needs(string url, string expected)
    {
        Assert.Equal(expected, UrlQueryStripper.StripResourceQuerySpan(url));
    }

    [Fact]
    public void UrlQueryStripper_plain_strips()
    {
        Assert.Equal("https://x/a.png?id=1", UrlQueryStripper.StripImageQuery("https://x/a.png?id=1&w=2"));
        Assert.Equal("https://x/a.js?env=prod", UrlQueryStripper.StripScriptQuery("https://x/a.js?env=prod&cb=1"));
        Assert.Equal("https://x/a.css?media=print", UrlQueryStripper.StripStyleQuery("https://x/a.css?media=print&x=1"));
        Assert.Equal("https://x/a", UrlQueryStripper.StripQueryRange("https://x/a?b=1"));
        // StripQueryUri also removes the fragment.
        Assert.Equal("https://x/a", UrlQueryStripper.StripQueryUri("https://x/a?b=1#c"));
        Assert.Equal("https://x/a", UrlQueryStripper.StripQueryNoAlloc("https://x/a?b=1").ToString());
        // StripAllExceptId keeps id and userId in their original order and drops the "?" when
        // nothing remains.
        Assert.Equal("https://x/a?id=123&userId=4", UrlQueryStripper.StripAllExceptId("https://x/a?id=123&type=file&width=200&userId=4"));
        Assert.Equal("https://x/a", UrlQueryStripper.StripAllExceptId("https://x/a?width=200"));
    }
}
