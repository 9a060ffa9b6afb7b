/*
 * Covers the utility helpers: CommandLineParser reading typed values from --name pairs,
 * FastReflection building property getters, ObjectPools handing out StringBuilders, and
 * RegexCleaner rewriting slashes. FastReflection keeps a static cache, which the reflection test
 * clears and warms again before its last check.
 */
using System.Reflection;
using System.Text;
using Dalrotix.Common.Utilities;
using Serilog.Events;

namespace Dalrotix.Common.Tests;

public class UtilitiesTests
{
    private sealed class Page
    {
        public string Title { get; set; } = "Home";
        public int Depth { get; set; } = 2;
        /// <summary>
        /// A property with no getter, which FastReflection must skip.
        /// </summary>
        public string WriteOnly { set { } }
    }

    [Fact]
    public void CommandLineParser_reads_values_and_gives_null_for_missing_or_bad_ones()
    {
        // Each --name takes the next argument as its value. --last has none, so every typed read
        // of it is null.
        var parser = new CommandLineParser(["--url", "https://example.com", "--deep", "true", "--threads", "4", "--log", "Debug", "--bad", "x", "--last"]);

        Assert.Equal("https://example.com", parser.GetAsString("url"));
        Assert.True(parser.GetAsBool("deep"));
        Assert.Equal(4, parser.GetAsInt("threads"));
        Assert.Equal(LogEventLevel.Debug, parser.GetAsLogLevel("log"));
        // A value that names no level gives Information, but a flag with no value, or a missing
        // flag, gives null.
        Assert.Equal(LogEventLevel.Information, parser.GetAsLogLevel("bad"));

        Assert.Null(parser.GetAsString("missing"));
        Assert.Null(parser.GetAsString("last"));
        Assert.Null(parser.GetAsBool("bad"));
        Assert.Null(parser.GetAsInt("bad"));
        Assert.Null(parser.GetAsLogLevel("last"));
        Assert.Null(parser.GetAsLogLevel("missing"));
    }

    [Fact]
    public void FastReflection_reads_properties_through_cached_getters()
    {
        var page = new Page();
        var title = typeof(Page).GetProperty(nameof(Page.Title))!;
        var depth = typeof(Page).GetProperty(nameof(Page.Depth))!;

        Assert.Equal("Home", FastReflection.GetPropertyValue((object)page, title));
        Assert.Equal(2, FastReflection.GetPropertyValue((object)page, "Depth"));
        Assert.Equal("Home", FastReflection.GetPropertyValue(page, title));
        Assert.Equal(2, FastReflection.GetPropertyValue(page, "Depth"));
        Assert.Null(FastReflection.GetPropertyValue(page, "Missing"));
        Assert.Null(FastReflection.GetPropertyValue((object)null, title));

        var getters = FastReflection.GetAllPropertyGetters<Page>();
        // The write-only property is skipped, so only the two readable properties get getters.
        Assert.Equal(["Depth", "Title"], getters.Keys.Order());
        Assert.Equal("Home", getters["Title"](page));
        // Getters also work on framework generic types, reading Count as 3.
        Assert.Equal(3, FastReflection.GetAllPropertyGetters<List<int>>()["Count"](new List<int> { 1, 2, 3 }));

        var bulk = FastReflection.GetPropertyGetters([depth, title]);
        Assert.Equal([2, "Home"], bulk.Select(g => g(page)));
        var accessors = FastReflection.CreatePropertyAccessors([title]);
        Assert.Equal((title, "Home"), (accessors[0].Property, accessors[0].GetValue(page)));

        // Title changes before the cache is cleared and warmed, and the getter still reads
        // "About", so getters read the object on each call.
        page.Title = "About";
        FastReflection.ClearCache();
        FastReflection.WarmupCache<Page>();
        Assert.Equal("About", FastReflection.GetAllPropertyGetters(typeof(Page))["Title"](page));
    }

    [Fact]
    public void ObjectPools_hands_out_builders_and_Return_clears_them()
    {
        var builder = ObjectPools.StringBuilderPool.Get();
        builder.Append("used");

        // Return empties the builder before giving it back, and passing null to ObjectPools.Return
        // must not throw.
        builder.Return();
        ObjectPools.Return(null);

        Assert.Equal(0, builder.Length);
        Assert.Equal(0, ObjectPools.StringBuilderPool.Get().Length);
    }

    /// <summary>
    /// Each lone / becomes \, but a / that follows a backslash is kept.
    /// </summary>
    [Theory]
    [InlineData("a/b", "a\\b")]
    [InlineData("a\\/b/c", "a\\/b\\c")]
    [InlineData(" ", " ")]
    public void RegexCleaner_replaces_single_forward_slashes(string input, string expected)
    {
        Assert.Equal(expected, RegexCleaner.ReplaceInvalidSingleForwardSlash(input));
    }
}
