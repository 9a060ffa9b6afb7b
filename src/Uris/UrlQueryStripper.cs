using System.Web;

namespace Dalrotix.Common.Uris;

/// <summary>
/// Utility for stripping query parameters from URLs to create base URLs for deduplication and clustering
/// 
/// High Performance Implementation:
/// - StripResourceQuerySpan() is the main method - handles images, scripts, styles, dynamics
/// - Other methods remain for specific use cases but StripResourceQuerySpan covers most scenarios
/// 
/// Key Features:
/// - Extension-based routing: Images, scripts, stylesheets, and dynamic resources
/// - Font detection from URL patterns (Google Fonts, font files) preserved completely
/// - Optimal balance between rule accuracy and deduplication effectiveness
/// 
/// Quick Usage: UrlQueryStripper.StripResourceQuerySpan(url.AsSpan())
/// </summary>
public static class UrlQueryStripper
{
    // Font provider domains for detection from URLs
    private static readonly HashSet<string> FontProviderDomains = new(StringComparer.OrdinalIgnoreCase)
    {
        "fonts.googleapis.com", "fonts.gstatic.com", "use.typekit.net", 
        "use.fontawesome.com", "kit.fontawesome.com", "fonts.adobe.com",
        "cloud.typography.com", "webfonts.creativecloud.com", "fast.fonts.net",
        "use.edgefonts.net"
    };
    
    // Common query parameters that are typically noise and should be stripped
    private static readonly HashSet<string> CommonStripParameters = new(StringComparer.OrdinalIgnoreCase)
    {
        // Size and dimension parameters
        "width", "w", "height", "h", "size", "sz",
        // Cache busters and versioning
        "v", "ver", "version", "t", "time", "timestamp", "ts", "cache", "nocache", "_",
    };
    
    // Only include parameters that are truly essential for resource identity/function
    // All other parameters (bust, cb, auto, etc.) will be stripped for better deduplication
    
    // Image-specific essential parameters (resource identity and format-critical)
    private static readonly HashSet<string> ImageEssentialParameters = new(StringComparer.OrdinalIgnoreCase)
    {
        // CDN and CMS identity (critical for different images)
        "id", "itemid", "resourceid", "assetid", "fileid", "imageid", "photoid",
        
        // Content identity
        "hash", "etag", "checksum", "fingerprint",
        
        // Format and encoding (critical for image path type)
        "format", "fmt", "fm", "ext", "dpr", "devicepixelratio",
        
        // Language and localization (different language = different image)
        "lang", "language", "locale", "region", "country",
        
        // Theme and brand (different theme/brand = different image)
        "theme", "skin", "brand", "tenant", "site",
        
        // Authentication (different auth = potentially different resource)
        "token", "auth", "key", "apikey", "signature", "sig",
        
        // Variant type (different variant = different resource)
        "variant", "variation", "type"
    };
    
    // Identity and authentication parameters for dynamic resources (API endpoints) only
    private static readonly HashSet<string> IdentityAndAuthParameters = new(StringComparer.OrdinalIgnoreCase)
    {
        // Resource identity (dynamic resources only)
        "id", "itemid", "resourceid", "assetid", "fileid", "imageid", "photoid",
        "documentid", "mediaid", "contentid", "objectid",
        
        // Content identity
        "hash", "etag", "checksum", "fingerprint",
        
        // Authentication and security
        "token", "auth", "key", "apikey", "api_key", "signature", "sig",
        "access_token", "accesstoken", "bearer", "session", "sessionid", "sid"
    };
    
    // Script-specific essential parameters (for .js, .ts bundling and module identity)
    private static readonly HashSet<string> ScriptEssentialParameters = new(StringComparer.OrdinalIgnoreCase)
    {
        // Bundle and module identity (critical for different bundles)
        "id", "bundleid", "bundle_id", "resourceid", "scriptid", "moduleid",
        
        // Content identity
        "hash", "etag", "checksum", "fingerprint",
        
        // Module format and bundling (critical for different builds)
        "module", "esm", "type", "bundle",
        
        // Language and localization (different language = different bundle)
        "lang", "language", "locale", "region", "country",
        
        // Browser and platform compatibility (different target = different bundle)
        "platform", "os", "browser", "target",
        
        // Feature flags and A/B testing (different flags = different bundle)
        "feature", "features", "flags", "flag", "experiment", "experiments",
        
        // Theme and skin (different theme = different bundle)
        "theme", "skin", "brand", "tenant", "site",
        
        // Authentication (different auth = potentially different bundle)
        "token", "auth", "key", "apikey", "api_key", "signature", "sig",
        
        // Build mode (different mode = different bundle)
        "mode", "env", "environment"
    };
    
    // Style-specific essential parameters (for .css, .scss, .sass, .less stylesheets)
    private static readonly HashSet<string> StyleEssentialParameters = new(StringComparer.OrdinalIgnoreCase)
    {
        // Stylesheet identity (critical for different stylesheets)
        "id", "bundleid", "resourceid", "styleid", "sheetid",
        
        // Content identity
        "hash", "etag", "checksum", "fingerprint",
        
        // Theme and skin (critical for different themes)
        "theme", "skin", "style", "mode", "colorscheme",
        
        // Language and localization (different language = different styling)
        "lang", "language", "locale", "region", "country", "dir", "direction",
        
        // Brand and tenant (different brand = different styling)
        "brand", "tenant", "site",
        
        // Platform and device (different platform = different styling)
        "media", "display",
        
        // Feature flags and A/B testing (different flags = different styling)
        "feature", "features", "flags", "experiment", "experiments",
        
        // Authentication (different auth = potentially different styling)
        "token", "auth", "key", "apikey", "signature", "sig",
        
        // Font and typography identity (critical for different fonts)
        "family", "weight", "subset"
    };
    
    /// <summary>
    /// Strips query parameters from image resources (.jpg, .png, .svg, etc.)
    /// Preserves only image-specific essential parameters - strips format/size/cache busters
    /// Use for: image URLs with content negotiation, format conversion, size optimization
    /// </summary>
    public static string StripImageQuery(string url) => StripImageQuerySpan(url.AsSpan());
    
    /// <summary>
    /// Strips query parameters from image resources (.jpg, .png, .svg, etc.)
    /// Preserves only image-specific essential parameters - strips format/size/cache busters
    /// Use for: image URLs with content negotiation, format conversion, size optimization
    /// </summary>
    public static string StripImageQuerySpan(ReadOnlySpan<char> url) => StripQueryByWhitelist(url, ImageEssentialParameters);
    
    /// <summary>
    /// Strips query parameters from script/bundle resources (.js, .ts, .jsx, .tsx, etc.)
    /// Preserves only script-specific essential parameters - strips cache busters and format negotiation
    /// Use for: JavaScript files, bundles, modules, TypeScript compilation
    /// </summary>
    public static string StripScriptQuery(string url) => StripScriptQuerySpan(url.AsSpan());
    
    /// <summary>
    /// Strips query parameters from script/bundle resources (.js, .ts, .jsx, .tsx, etc.)
    /// Preserves only script-specific essential parameters - strips cache busters and format negotiation
    /// Use for: JavaScript files, bundles, modules, TypeScript compilation
    /// </summary>
    public static string StripScriptQuerySpan(ReadOnlySpan<char> url) => StripQueryByWhitelist(url, ScriptEssentialParameters);
    
    /// <summary>
    /// Strips query parameters from stylesheet resources (.css, .scss, .sass, .less, etc.)
    /// Preserves only style-specific essential parameters - strips cache busters and size parameters
    /// Use for: CSS files, preprocessor sources, themes, responsive styles
    /// </summary>
    public static string StripStyleQuery(string url) => StripStyleQuerySpan(url.AsSpan());
    
    /// <summary>
    /// Strips query parameters from stylesheet resources (.css, .scss, .sass, .less, etc.)
    /// Preserves only style-specific essential parameters - strips cache busters and size parameters
    /// Use for: CSS files, preprocessor sources, themes, responsive styles
    /// </summary>
    public static string StripStyleQuerySpan(ReadOnlySpan<char> url) => StripQueryByWhitelist(url, StyleEssentialParameters);
    
    /// <summary>
    /// HIGH PERFORMANCE: Strips query parameters using ReadOnlySpan&lt;char&gt; with minimal allocations
    /// Routes to appropriate resource-specific whitelist based on file extension
    /// </summary>
    public static string StripResourceQuerySpan(ReadOnlySpan<char> url)
    {
        // Find the '?' position without converting to string first
        var queryIndex = url.IndexOf('?');
        if (queryIndex == -1)
        {
            return url.ToString(); // Need to convert to return type
        }
        
        // Check for font provider URLs first (preserve completely)
        if (IsFontProviderUrl(url))
        {
            return url.ToString(); // Preserve query params for font providers
        }
        
        // Get the path portion (before '?')
        var pathSpan = url[..queryIndex];
        
        // Extract the filename (after last '/'); a host with no path, whose last '/' ends "//", has none
        var lastSlashIndex = pathSpan.LastIndexOf('/');
        var filenameSpan = lastSlashIndex == -1 ? pathSpan
            : lastSlashIndex > 0 && pathSpan.IndexOf("//") == lastSlashIndex - 1 ? ReadOnlySpan<char>.Empty
            : pathSpan[(lastSlashIndex + 1)..];
        
        // Extract extension (after last '.')
        var lastDotIndex = filenameSpan.LastIndexOf('.');
        if (lastDotIndex != -1)
        {
            var extensionSpan = filenameSpan[(lastDotIndex + 1)..];
            
            // Check for image extensions (case-insensitive)
            if (IsImageExtension(extensionSpan))
            {
                return StripImageQuerySpan(url);
            }
            
            // Check for script extensions (case-insensitive)
            if (IsScriptExtension(extensionSpan))
            {
                return StripScriptQuerySpan(url);
            }
            
            // Check for style extensions (case-insensitive)
            if (IsStyleExtension(extensionSpan))
            {
                return StripStyleQuerySpan(url);
            }
            
            // Check for font extensions (case-insensitive)
            if (IsFontExtension(extensionSpan))
            {
                // Preserve font query parameters - they may affect rendering/caching
                return url.ToString();
            }
            
            // Check for dynamic resource extensions that should be stripped comprehensively
            if (IsDynamicExtension(extensionSpan))
            {
                return StripCommonParameters(url);
            }
        }
        else
        {
            // No extension = dynamic resource (route to document handling)
            return StripCommonParameters(url);
        }
        
        // For other extensions (.htm, .xml, etc.), preserve the URL as is
        return url.ToString();
    }
    
    // High-performance extension detection methods
    private static bool IsImageExtension(ReadOnlySpan<char> extension)
    {
        return extension.Equals("jpg", StringComparison.OrdinalIgnoreCase) ||
               extension.Equals("jpeg", StringComparison.OrdinalIgnoreCase) ||
               extension.Equals("png", StringComparison.OrdinalIgnoreCase) ||
               extension.Equals("gif", StringComparison.OrdinalIgnoreCase) ||
               extension.Equals("webp", StringComparison.OrdinalIgnoreCase) ||
               extension.Equals("avif", StringComparison.OrdinalIgnoreCase) ||
               extension.Equals("svg", StringComparison.OrdinalIgnoreCase) ||
               extension.Equals("bmp", StringComparison.OrdinalIgnoreCase) ||
               extension.Equals("ico", StringComparison.OrdinalIgnoreCase) ||
               extension.Equals("tiff", StringComparison.OrdinalIgnoreCase) ||
               extension.Equals("tif", StringComparison.OrdinalIgnoreCase);
    }
    
    private static bool IsScriptExtension(ReadOnlySpan<char> extension)
    {
        return extension.Equals("js", StringComparison.OrdinalIgnoreCase) ||
               extension.Equals("mjs", StringComparison.OrdinalIgnoreCase) ||
               extension.Equals("cjs", StringComparison.OrdinalIgnoreCase) ||
               extension.Equals("jsx", StringComparison.OrdinalIgnoreCase) ||
               extension.Equals("ts", StringComparison.OrdinalIgnoreCase) ||
               extension.Equals("tsx", StringComparison.OrdinalIgnoreCase);
    }
    
    private static bool IsStyleExtension(ReadOnlySpan<char> extension)
    {
        return extension.Equals("css", StringComparison.OrdinalIgnoreCase) ||
               extension.Equals("scss", StringComparison.OrdinalIgnoreCase) ||
               extension.Equals("sass", StringComparison.OrdinalIgnoreCase) ||
               extension.Equals("less", StringComparison.OrdinalIgnoreCase);
    }
    
    /// <summary>
    /// Dynamic resource entry point - strips common noise parameters and keeps all others
    /// </summary>
    private static string StripCommonParameters(ReadOnlySpan<char> url)
    {
        // Find query string
        var queryIndex = url.IndexOf('?');
        if (queryIndex == -1)
        {
            return url.ToString();
        }
        
        var baseUrl = url[..queryIndex];
        var queryString = url[(queryIndex + 1)..];
        
        if (queryString.IsEmpty)
        {
            return baseUrl.ToString();
        }
        
        // Parse and filter parameters
        var filteredParams = new List<string>();
        var remainingQuery = queryString;
        
        while (!remainingQuery.IsEmpty)
        {
            var ampIndex = remainingQuery.IndexOf('&');
            ReadOnlySpan<char> paramSpan;
            
            if (ampIndex == -1)
            {
                paramSpan = remainingQuery;
                remainingQuery = ReadOnlySpan<char>.Empty;
            }
            else
            {
                paramSpan = remainingQuery[..ampIndex];
                remainingQuery = remainingQuery[(ampIndex + 1)..];
            }
            
            if (paramSpan.IsEmpty || paramSpan.IsWhiteSpace())
                continue;
                
            var equalsIndex = paramSpan.IndexOf('=');
            var paramName = equalsIndex == -1 ? paramSpan : paramSpan[..equalsIndex];
            
            if (!CommonStripParameters.Contains(paramName.ToString()))
            {
                filteredParams.Add(paramSpan.ToString());
            }
        }
        
        // Build result
        if (filteredParams.Count == 0)
        {
            return baseUrl.ToString();
        }
        
        return baseUrl.ToString() + "?" + string.Join("&", filteredParams);
    }
    
    // Check if URL contains identity or auth parameters
    private static bool HasIdentityOrAuthParameter(ReadOnlySpan<char> queryString)
    {
        if (queryString.IsEmpty)
            return false;

        var remaining = queryString;
        while (!remaining.IsEmpty)
        {
            var ampIndex = remaining.IndexOf('&');
            ReadOnlySpan<char> paramSpan;

            if (ampIndex == -1)
            {
                paramSpan = remaining;
                remaining = ReadOnlySpan<char>.Empty;
            }
            else
            {
                paramSpan = remaining[..ampIndex];
                remaining = remaining[(ampIndex + 1)..];
            }

            if (paramSpan.IsEmpty)
                continue;

            var equalsIndex = paramSpan.IndexOf('=');
            var paramName = equalsIndex == -1 ? paramSpan : paramSpan[..equalsIndex];

            if (IdentityAndAuthParameters.Contains(paramName.ToString()))
            {
                return true;
            }
        }

        return false;
    }
    
    // Strip dynamic resources to essential identity and auth parameters only
    private static string StripToDynamicResourceParams(ReadOnlySpan<char> url)
    {
        // Find query string
        var queryIndex = url.IndexOf('?');
        if (queryIndex == -1)
        {
            return url.ToString();
        }
        
        var baseUrl = url[..queryIndex];
        var queryString = url[(queryIndex + 1)..];
        
        if (queryString.IsEmpty)
        {
            return baseUrl.ToString();
        }
        
        // Parse and filter parameters - keep only essential identity and auth parameters
        var filteredParams = new List<string>();
        var remainingQuery = queryString;
        
        while (!remainingQuery.IsEmpty)
        {
            var ampIndex = remainingQuery.IndexOf('&');
            ReadOnlySpan<char> paramSpan;
            
            if (ampIndex == -1)
            {
                paramSpan = remainingQuery;
                remainingQuery = ReadOnlySpan<char>.Empty;
            }
            else
            {
                paramSpan = remainingQuery[..ampIndex];
                remainingQuery = remainingQuery[(ampIndex + 1)..];
            }
            
            if (paramSpan.IsEmpty || paramSpan.IsWhiteSpace())
                continue;
                
            var equalsIndex = paramSpan.IndexOf('=');
            var paramName = equalsIndex == -1 ? paramSpan : paramSpan[..equalsIndex];
            
            // Only keep identity and auth parameters - strip everything else
            if (IdentityAndAuthParameters.Contains(paramName.ToString()))
            {
                filteredParams.Add(paramSpan.ToString());
            }
        }
        
        // Build result
        if (filteredParams.Count == 0)
        {
            return baseUrl.ToString(); // No essential parameters found - return clean URL
        }
        
        return baseUrl.ToString() + "?" + string.Join("&", filteredParams);
    }
    
    // Detect if URL is from a font provider domain
    private static bool IsFontProviderUrl(ReadOnlySpan<char> url)
    {
        var urlSpan = url;
        
        // Find the domain portion
        var domainStart = urlSpan.IndexOf("://");
        if (domainStart == -1) return false;
        
        urlSpan = urlSpan[(domainStart + 3)..];
        
        // Find the end of the domain (before first '/' or '?' or end of string)
        var pathStart = urlSpan.IndexOf('/');
        if (pathStart == -1) pathStart = urlSpan.IndexOf('?');
        if (pathStart == -1) pathStart = urlSpan.Length;
        
        var domain = urlSpan[..pathStart];
        
        // Remove port if present
        var portStart = domain.IndexOf(':');
        if (portStart != -1)
            domain = domain[..portStart];
            
        // Check against font provider domains
        return FontProviderDomains.Contains(domain.ToString());
    }
    
    // Detect if extension is a font extension
    private static bool IsFontExtension(ReadOnlySpan<char> extension)
    {
        return extension.Equals("woff", StringComparison.OrdinalIgnoreCase) ||
               extension.Equals("woff2", StringComparison.OrdinalIgnoreCase) ||
               extension.Equals("ttf", StringComparison.OrdinalIgnoreCase) ||
               extension.Equals("otf", StringComparison.OrdinalIgnoreCase) ||
               extension.Equals("eot", StringComparison.OrdinalIgnoreCase);
    }
    
    // Detect if extension is a dynamic resource that should be stripped comprehensively
    private static bool IsDynamicExtension(ReadOnlySpan<char> extension)
    {
        return extension.Equals("php", StringComparison.OrdinalIgnoreCase) ||
               extension.Equals("aspx", StringComparison.OrdinalIgnoreCase) ||
               extension.Equals("asp", StringComparison.OrdinalIgnoreCase) ||
               extension.Equals("jsp", StringComparison.OrdinalIgnoreCase) ||
               extension.Equals("cfm", StringComparison.OrdinalIgnoreCase) ||
               extension.Equals("cgi", StringComparison.OrdinalIgnoreCase) ||
               extension.Equals("pl", StringComparison.OrdinalIgnoreCase) ||
               extension.Equals("py", StringComparison.OrdinalIgnoreCase) ||
               extension.Equals("rb", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Legacy method: Strips query parameters from a URL string
    /// Use StripResourceQuerySpan() for better performance
    /// </summary>
    public static string StripQueryRange(string url)
    {
        var index = url.IndexOf('?');
        return index == -1 ? url : url[..index];
    }
    
    /// <summary>
    /// Legacy URI method: Strips query parameters using URI parsing
    /// Slower than string manipulation - use only when URI semantics are needed
    /// </summary>
    public static string StripQueryUri(string url)
    {
        var uri = new Uri(url);
        return uri.GetLeftPart(UriPartial.Path);
    }
    
    /// <summary>
    /// Legacy zero-alloc method: Still exists but superseded by StripResourceQuerySpan
    /// Kept for compatibility with existing span-based code
    /// </summary>
    public static ReadOnlySpan<char> StripQueryNoAlloc(ReadOnlySpan<char> url)
    {
        var queryIndex = url.IndexOf('?');
        return queryIndex == -1 ? url : url[..queryIndex];
    }

    /// <summary>
    /// Strips all query parameters except those containing 'id' (case insensitive)
    /// Example: "?id=123&type=file&width=200" becomes "?id=123"
    /// </summary>
    public static string StripAllExceptId(string url)
    {
        return StripAllExceptIdSpan(url.AsSpan());
    }

    /// <summary>
    /// Span-optimized version of StripAllExceptId for better performance
    /// </summary>
    public static string StripAllExceptIdSpan(ReadOnlySpan<char> url)
    {
        var queryIndex = url.IndexOf('?');
        if (queryIndex == -1) return url.ToString(); // No query string
        
        var baseUrl = url[..queryIndex];
        var queryString = url[(queryIndex + 1)..];
        
        // Parse query parameters and collect ONLY ones containing 'id' (case insensitive)
        var keptParams = new List<string>();
        var span = queryString;
        
        while (!span.IsEmpty)
        {
            var ampIndex = span.IndexOf('&');
            ReadOnlySpan<char> param;
            
            if (ampIndex == -1)
            {
                param = span;
                span = ReadOnlySpan<char>.Empty;
            }
            else
            {
                param = span[..ampIndex];
                span = span[(ampIndex + 1)..];
            }
            
            if (param.IsEmpty || param.IsWhiteSpace())
                continue;
                
            var equalsIndex = param.IndexOf('=');
            var paramName = equalsIndex == -1 ? param : param[..equalsIndex];
            
            // Only keep parameters that contain "id" (case insensitive) - BUT exclude width
            if (paramName.Contains("id", StringComparison.OrdinalIgnoreCase) && 
                !paramName.Equals("width", StringComparison.OrdinalIgnoreCase))
            {
                keptParams.Add(param.ToString());
            }
        }
        
        // Rebuild query string
        if (keptParams.Count == 0)
        {
            return baseUrl.ToString(); // No id-containing params, return just the base URL
        }
        
        return baseUrl.ToString() + "?" + string.Join("&", keptParams);
    }
    
    /// <summary>
    /// Whitelist approach: Only keeps parameters that are explicitly allowed for each resource type
    /// This is much safer than blacklist - strips all tracking, analytics, and unknown parameters
    /// </summary>
    private static string StripQueryByWhitelist(ReadOnlySpan<char> url, HashSet<string> whitelist)
    {
        var queryIndex = url.IndexOf('?');
        if (queryIndex == -1) return url.ToString(); // No query string
        
        var baseUrl = url[..queryIndex];
        var queryString = url[(queryIndex + 1)..];
        
        if (queryString.IsEmpty) return baseUrl.ToString();  // No params, return base
        
        // Parse and filter parameters
        var keptParams = new List<string>();
        var remainingQuery = queryString;
        
        while (!remainingQuery.IsEmpty)
        {
            var ampIndex = remainingQuery.IndexOf('&');
            ReadOnlySpan<char> paramSpan;
            
            if (ampIndex == -1)
            {
                paramSpan = remainingQuery;
                remainingQuery = ReadOnlySpan<char>.Empty;
            }
            else
            {
                paramSpan = remainingQuery[..ampIndex];
                remainingQuery = remainingQuery[(ampIndex + 1)..];
            }
            
            if (paramSpan.IsEmpty || paramSpan.IsWhiteSpace())
                continue;
                
            var equalsIndex = paramSpan.IndexOf('=');
            var paramName = equalsIndex == -1 ? paramSpan : paramSpan[..equalsIndex];
            
            // Only keep if whitelisted
            if (whitelist.Contains(paramName.ToString()))
            {
                keptParams.Add(paramSpan.ToString());
            }
        }
        
        // Rebuild query string
        if (keptParams.Count == 0)
        {
            return baseUrl.ToString(); // No whitelisted params, return just the base URL
        }
        
        return baseUrl.ToString() + "?" + string.Join("&", keptParams);
    }
}
