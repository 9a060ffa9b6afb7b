// The library's one example: a few of its jobs on inputs of its own.
using Dalrotix.Common.Data;
using Dalrotix.Common.Extensions;
using Dalrotix.Common.Uris;

// One URL with a subdomain, a two-part suffix, a path, a query and a fragment gives ToRootUrl and
// Tld parts to strip.
var uri = new Uri("https://www.example.co.uk/products/list?page=2#top");
Console.WriteLine($"Root URL: {uri.ToRootUrl()}, TLD: {uri.Tld()}");
Console.WriteLine($"Meta refresh: {UriHelper.ParseMetaRefreshUrl("5; url=https://example.org/")}");
Console.WriteLine($"Query string: {new Page { PageNumber = 2, SortOrder = "price desc" }.ToCamelCaseQueryString("?")}");
Console.WriteLine($"Split: {System.Net.HttpStatusCode.NotFound.SplitCamelCase()}");
// Page's three public properties supply the columns of the generated CREATE TABLE text.
Console.WriteLine(SqliteSqlBuilder.CreateTable<Page>());

public class Page
{
    public int Id { get; set; }
    public int PageNumber { get; set; }
    public string SortOrder { get; set; }
}
