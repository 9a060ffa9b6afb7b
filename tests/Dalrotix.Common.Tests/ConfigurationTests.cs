/*
 * Checks WebsiteAuditCrawlSettings and its search items: SyncSettings moving deprecated limits,
 * the defaults of a new object, bulk terms expanded into single items, ignored hint ids split from
 * text, and the keys and hashes the items build from their fields. Each test builds its own
 * settings object, so the tests share no state.
 */
using Dalrotix.Common.Configuration;

namespace Dalrotix.Common.Tests;

public class ConfigurationTests
{
    [Fact]
    public void SyncSettings_moves_deprecated_limits_fills_block_flags_and_lowers_the_timeout()
    {
        // Deprecated limits are set, both block flags are null and the timeout is above 10, so
        // SyncSettings has values to move, fill and lower.
        var settings = new WebsiteAuditCrawlSettings
        {
            MaximumThreads = 20,
            MaximumUrlsPerSecond = 50,
            MaximumNumberUrlsPerSecond = 1,
            BlockThirdPartyTrackingScripts = null,
            BlockHubspotPlatform = null,
            HttpResponseTimeout = 20,
        };

        settings.SyncSettings();

        Assert.True(settings.LimitUrlsPerSecond);
        // The 20 deprecated threads are not copied; the value is capped at the processor count and
        // at 5, so 8 processors give 5 and 2 processors give 2.
        Assert.Equal(Math.Min(Environment.ProcessorCount, 5), settings.MaximumNumberThreads);
        // The deprecated 50 does not carry over either: the current 1 becomes 5, and
        // LimitUrlsPerSecond turns on only when deprecated limits were present, as the next test
        // shows.
        Assert.Equal(5, settings.MaximumNumberUrlsPerSecond);
        Assert.Equal(0, settings.MaximumThreads);
        Assert.Equal(0, settings.MaximumUrlsPerSecond);
        Assert.True(settings.BlockThirdPartyTrackingScripts);
        Assert.True(settings.BlockHubspotPlatform);
        // A timeout of 20 comes back as 10, but the next test keeps 30, so the lowering is not a
        // plain upper bound.
        Assert.Equal(10, settings.HttpResponseTimeout);
    }

    [Fact]
    public void SyncSettings_without_deprecated_limits_keeps_the_current_ones()
    {
        var settings = new WebsiteAuditCrawlSettings { MaximumNumberUrlsPerSecond = 2, HttpResponseTimeout = 30 };

        settings.SyncSettings();

        Assert.False(settings.LimitUrlsPerSecond);
        Assert.Equal(2, settings.MaximumNumberUrlsPerSecond);
        Assert.Equal(30, settings.HttpResponseTimeout);
    }

    [Fact]
    public void New_settings_have_their_defaults()
    {
        var settings = new WebsiteAuditCrawlSettings();

        Assert.Equal(CrawlerType.Bot, settings.CrawlerType);
        Assert.Equal(500000, settings.MaximumPagesToCrawl);
        // The default depends on the machine's processor count, so only the range is checked.
        Assert.InRange(settings.MaximumNumberThreads, 1, 5);
        Assert.Equal(10, settings.HttpResponseTimeout);
        Assert.Equal(30, settings.GoogleAnalyticsSettings.Days);
        // The default date span is 30 days, the same as GoogleAnalyticsSettings.Days.
        Assert.Equal(settings.GoogleFromDate.AddDays(30), settings.GoogleToDate);
        Assert.Empty(settings.ContentSearchItems);
    }

    [Fact]
    public void GetContentSearchItems_splits_bulk_terms_into_one_item_a_line_without_repeats()
    {
        // The list mixes a bulk item with a repeated term, a single-term item, an item whose Name
        // repeats a bulk term, and a bulk item with empty Terms.
        var settings = new WebsiteAuditCrawlSettings
        {
            ContentSearchItems =
            [
                new ContentSearchItem { Name = "bulk", Bulk = true, Terms = "alpha\nbeta\nalpha\n", CssSelector = "main" },
                new ContentSearchItem { Name = "single", Term = "gamma" },
                new ContentSearchItem { Name = "beta" },
                new ContentSearchItem { Name = "no terms", Bulk = true, Terms = "" },
            ]
        };

        var items = settings.GetContentSearchItems();

        // "alpha\nbeta\nalpha\n" yields alpha and beta once each, with no item for the trailing
        // newline; the plain item named beta is dropped as a repeat, while the empty bulk item is
        // kept as it is.
        Assert.Equal(["alpha", "beta", "single", "no terms"], items.Select(i => i.Name));
        // Each expanded item takes its line as Term, copies the bulk item's CssSelector and has
        // Terms cleared.
        Assert.Equal("alpha", items[0].Term);
        Assert.Equal("main", items[0].CssSelector);
        Assert.Null(items[0].Terms);
        // The result is cached: a second call returns the same list, and create: true builds a new
        // one.
        Assert.Same(items, settings.GetContentSearchItems());
        Assert.NotSame(items, settings.GetContentSearchItems(create: true));
    }

    [Fact]
    public void IgnoredHintIds_splits_by_line_and_trims()
    {
        // Both \n and \r\n split the text, each id is trimmed and the duplicate a1 is dropped; the
        // ids are sorted before comparing, so their order is not part of the rule.
        var settings = new WebsiteAuditCrawlSettings { IgnoredHints = " a1 \nb2\r\n a1" };

        Assert.Equal(["a1", "b2"], settings.IgnoredHintIds.Order());
        Assert.Empty(new WebsiteAuditCrawlSettings { IgnoredHints = " " }.IgnoredHintIds);
    }

    [Fact]
    public void Item_keys_strip_special_characters_and_follow_their_fields()
    {
        var item = new ContentSearchItem { Name = "Crawl – Test!", Advanced = false, CssSelector = "#c", UrlPatterns = "/a" };
        var other = new ContentSearchItem { Name = "Crawl Test", Advanced = false, CssSelector = "#c", UrlPatterns = "/b" };

        // The en dash and '!' are removed and the spaces collapse. The last field is 2 for both
        // "/a" and "/b" and 0 when UrlPatterns is unset, so these two items share a key and a
        // KeyHash.
        Assert.Equal("Crawl Test|False|True|#c|2", item.Key);
        Assert.Equal(item.KeyHash, other.KeyHash);
        // JoinAlias is KeyHash as text with any minus sign turned into '0'.
        Assert.Equal(item.KeyHash.ToString().Replace("-", "0"), item.JoinAlias());
        Assert.DoesNotContain("-", item.JoinAlias());
        // Non-ASCII letters and digits survive cleaning and a tab counts as a space; with nothing
        // set, both flags read True.
        Assert.Equal("Café 2|True|True||0", new ContentSearchItem { Name = "Café 2" }.Key);
        Assert.Equal("Stock Level|True|True||0", new ContentSearchItem { Name = "Stock\tLevel" }.Key);
        // DisplayName HTML-encodes the name instead of stripping its symbols.
        Assert.Equal("a &lt;b&gt;", new ContentSearchItem { Name = "a <b>" }.DisplayName());

        var extraction = new ContentExtractionItem { Name = "price", Path = ".p", UrlPaths = "/x" };
        // Extraction items build their own longer key, where unset fields show their default
        // values.
        Assert.Equal("price|CssPath|.p|Text|2|First||Text||False|1", extraction.Key);
    }
}
