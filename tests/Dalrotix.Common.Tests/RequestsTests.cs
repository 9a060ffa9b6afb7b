/*
 * Checks the request and license models from the feedback, licensing and Google namespaces without
 * touching any network. Each request type's IsValid must reject a missing required field, and
 * LicensedConfigurationRequest must copy its ids from a SubscriptionLicense and join its version
 * parts. SubscriptionLicense must count whole days to expiry, the sitemaps response must
 * deserialize through Newtonsoft.Json, and GoogleAnalyticsSettings must start from fixed defaults.
 * Every test builds its own objects, so the tests share no state and can run in any order.
 */
using Dalrotix.Common.Feedback.Models;
using Dalrotix.Common.Google.GoogleAnalytics;
using Dalrotix.Common.Google.GoogleSearchConsole;
using Dalrotix.Common.Licensing;
using Dalrotix.Common.Licensing.Models.Request;
using Newtonsoft.Json;

namespace Dalrotix.Common.Tests;

public class RequestsTests
{
    [Fact]
    public void Requests_are_valid_only_with_every_required_field()
    {
        // The first line of each group sets every required field and must be valid. Each following
        // line drops exactly one field, so a failure shows which field IsValid does not check.
        Assert.True(new SubmitFeedbackRequest { MachineId = "m", Title = "t", Message = "x" }.IsValid());
        Assert.False(new SubmitFeedbackRequest { Title = "t", Message = "x" }.IsValid());
        Assert.False(new SubmitFeedbackRequest { MachineId = "m", Message = "x" }.IsValid());
        Assert.False(new SubmitFeedbackRequest { MachineId = "m", Title = "t" }.IsValid());

        Assert.True(new AccountLoginRequest { Email = "e", Password = "p", MachineId = "m", MachineName = "n" }.IsValid());
        Assert.False(new AccountLoginRequest { Password = "p", MachineId = "m", MachineName = "n" }.IsValid());
        Assert.False(new AccountLoginRequest { Email = "e", MachineId = "m", MachineName = "n" }.IsValid());
        Assert.False(new AccountLoginRequest { Email = "e", Password = "p", MachineName = "n" }.IsValid());
        Assert.False(new AccountLoginRequest { Email = "e", Password = "p", MachineId = "m" }.IsValid());

        // For the positional requests a zero id counts as missing, and both null and empty strings
        // are rejected, so empty text is treated the same as absent text.
        Assert.True(new AccountMachineRequest(1, "m", "n").IsValid());
        Assert.False(new AccountMachineRequest(0, "m", "n").IsValid());
        Assert.False(new AccountMachineRequest(1, "", "n").IsValid());
        Assert.False(new AccountMachineRequest(1, "m", null).IsValid());

        Assert.True(new AccountSubscriptionLicenseRequest(1, 2, "m", "n").IsValid());
        Assert.False(new AccountSubscriptionLicenseRequest(0, 2, "m", "n").IsValid());
        Assert.False(new AccountSubscriptionLicenseRequest(1, 0, "m", "n").IsValid());
        Assert.False(new AccountSubscriptionLicenseRequest(1, 2, null, "n").IsValid());
        Assert.False(new AccountSubscriptionLicenseRequest(1, 2, "m", "").IsValid());

        Assert.True(new UpdateRootDomainRequest { UserId = 1, RootDomain = "example.com", MachineId = "m" }.IsValid());
        // Omitting UserId leaves its default value, which must count as missing just as an absent
        // string does.
        Assert.False(new UpdateRootDomainRequest { RootDomain = "example.com", MachineId = "m" }.IsValid());
        Assert.False(new UpdateRootDomainRequest { UserId = 1, MachineId = "m" }.IsValid());
        Assert.False(new UpdateRootDomainRequest { UserId = 1, RootDomain = "example.com" }.IsValid());
    }

    [Fact]
    public void LicensedConfigurationRequest_takes_its_ids_from_the_license_and_joins_the_version()
    {
        // The constructor maps the license's AssignedUserId to UserId and its Id to
        // SubscriptionId, and copies MachineId straight across, giving (4, 9, "m") here.
        var request = new LicensedConfigurationRequest(new SubscriptionLicense { Id = 9, AssignedUserId = 4, MachineId = "m" })
        {
            VersionMajor = 1, VersionMinor = 2, VersionBuild = 3,
        };

        Assert.Equal((4, 9, "m"), (request.UserId, request.SubscriptionId, request.MachineId));
        // Version joins the three parts with dots, so 1, 2 and 3 give "1.2.3".
        Assert.Equal("1.2.3", request.Version);
        Assert.True(request.IsValid());
        // Leaving VersionBuild unset yields a null Version rather than a partial "1.2".
        Assert.Null(new LicensedConfigurationRequest { VersionMajor = 1, VersionMinor = 2 }.Version);
        // A license with no AssignedUserId leaves UserId at its default, which makes the request
        // invalid.
        Assert.False(new LicensedConfigurationRequest(new SubscriptionLicense { Id = 9, MachineId = "m" }).IsValid());
        Assert.False(new LicensedConfigurationRequest { UserId = 4, SubscriptionId = 0, MachineId = "m" }.IsValid());
        Assert.False(new LicensedConfigurationRequest { UserId = 4, SubscriptionId = 9 }.IsValid());
    }

    [Fact]
    public void SubscriptionLicense_counts_days_to_expiry()
    {
        // Expiry is counted in whole days from today, so an ExpiryDate ten days ahead gives 10 and
        // is not yet expired.
        var future = new SubscriptionLicense { ExpiryDate = DateTime.Today.AddDays(10) };
        Assert.Equal(10, future.DaysToExpire);
        Assert.False(future.HasExpired);

        // An ExpiryDate equal to today already counts as expired, as does yesterday.
        Assert.True(new SubscriptionLicense { ExpiryDate = DateTime.Today }.HasExpired);
        Assert.True(new SubscriptionLicense { ExpiryDate = DateTime.Today.AddDays(-1) }.HasExpired);

        // A license with no ExpiryDate reports zero days left yet is not expired, so a
        // DaysToExpire of 0 alone does not mean the license has expired.
        var open = new SubscriptionLicense();
        Assert.Equal(0, open.DaysToExpire);
        Assert.False(open.HasExpired);
    }

    [Fact]
    public void Search_console_sitemaps_response_deserializes_with_its_contents()
    {
        // Warnings, errors and counts arrive as JSON strings and must be read into numbers. The
        // second contents entry has no "indexed" key.
        const string json = """
            {
              "sitemap": [
                {
                  "path": "https://example.com/sitemap.xml",
                  "lastSubmitted": "2026-12-01T10:00:00Z",
                  "isPending": false,
                  "isSitemapsIndex": true,
                  "type": "sitemap",
                  "warnings": "1",
                  "errors": "0",
                  "contents": [ { "type": "web", "submitted": "120", "indexed": "95" }, { "type": "image", "submitted": "7" } ]
                }
              ]
            }
            """;

        // The JSON array is named "sitemap" but is read through the Sitemaps property. Single
        // fails the test unless exactly one entry was read.
        var sitemap = JsonConvert.DeserializeObject<GoogleSearchConsoleSitemaps>(json)!.Sitemaps.Single();

        Assert.Equal("https://example.com/sitemap.xml", sitemap.Path);
        Assert.True(sitemap.IsSitemapsIndex);
        Assert.Equal(1, sitemap.Warnings);
        Assert.Equal(("web", 120L, 95L), (sitemap.Contents[0].Type, sitemap.Contents[0].Submitted, sitemap.Contents[0].Indexed));
        // A missing "indexed" key must deserialize to 0 rather than fail.
        Assert.Equal(("image", 7L, 0L), (sitemap.Contents[1].Type, sitemap.Contents[1].Submitted, sitemap.Contents[1].Indexed));
    }

    [Fact]
    public void Google_analytics_settings_default_to_the_organic_segment()
    {
        // Defaults are checked on a fresh instance with no setters run. Metrics must be an empty
        // collection rather than null, because Assert.Empty throws on null.
        var settings = new GoogleAnalyticsSettings();

        Assert.Equal(("organic", "BUILT_IN", "ga:medium==organic"), (settings.Segment.Name, settings.Segment.Type, settings.Segment.SegmentId));
        Assert.Equal((30, "all", "DEFAULT"), (settings.Days, settings.Device, settings.SamplingLevel));
        Assert.Empty(settings.Metrics);
    }
}
