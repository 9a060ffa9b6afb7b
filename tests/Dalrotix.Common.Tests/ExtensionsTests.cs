/*
 * Exercises the extension methods for JSON tokens, streams, StringBuilder, strings, StringValues,
 * enums and tasks, feeding small fixed inputs and checking exact outputs. Person's FirstName
 * starts as "unset", so a test can tell a skipped null from a null that was written. Tests that
 * touch process-wide state, such as the current culture, temp folders and the unobserved-exception
 * event, restore or clean it up in finally blocks.
 */
using System.Globalization;
using System.Net;
using System.Text;
using Dalrotix.Common.Extensions;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json.Linq;

namespace Dalrotix.Common.Tests;

public class Person
{
    public string FirstName { get; set; } = "unset";
    public int Age { get; set; }
}

public class ExtensionsTests
{
    [Fact]
    public void JToken_ToObject_with_camel_case_ignores_nulls()
    {
        var json = JObject.Parse("""{ "firstName": null, "age": 7 }""");

        // The flag controls null handling: true skips the null, so "unset" stays, and false writes
        // null. Both settings match the lower-case key, as the single-key and array cases show.
        Assert.Equal(("unset", 7), (json.ToObject<Person>(true).FirstName, json.ToObject<Person>(true).Age));
        Assert.Null(json.ToObject<Person>(false).FirstName);

        JToken token = JObject.Parse("""{ "firstName": "Ada" }""");
        Assert.Equal("Ada", token.ToObject<Person>(true).FirstName);
        Assert.Equal("Ada", token.ToObject<Person>(false).FirstName);

        var array = JArray.Parse("""[{ "firstName": "Ada" }, { "firstName": null }]""");
        // Null skipping applies to each element of a list as well.
        Assert.Equal(["Ada", "unset"], array.ToObject<List<Person>>(true).Select(p => p.FirstName));
        Assert.Equal(["Ada", null], array.ToObject<List<Person>>(false).Select(p => p.FirstName));
    }

    [Fact]
    public void Stream_Bytes_reads_to_the_end_and_closes_only_when_asked()
    {
        var data = Enumerable.Range(0, 10_000).Select(i => (byte)i).ToArray();
        var stream = new MemoryStream(data);

        Assert.Equal(data, stream.Bytes());
        // By default the stream stays open after it is read.
        Assert.True(stream.CanRead);

        // Bytes reads from the current position to the end, so the stream must be rewound before a
        // second read.
        stream.Position = 0;
        Assert.Equal(data, stream.Bytes(close: true));
        // close: true disposes the stream, so CanRead turns false.
        Assert.False(stream.CanRead);
    }

    /// <summary>
    /// Empty text has no lines. A last line without a terminator still counts, so "one" gives 1 and
    /// "a\r\nb" gives 2, and the trailing terminator in "a\nb\n" starts no third line.
    /// </summary>
    [Theory]
    [InlineData("", 0)]
    [InlineData("one", 1)]
    [InlineData("a\nb\n", 2)]
    [InlineData("a\r\nb", 2)]
    public void Stream_CountLines_counts_the_first_terminator_kind_and_a_final_unterminated_line(string text, long lines)
    {
        Assert.Equal(lines, new MemoryStream(Encoding.UTF8.GetBytes(text)).CountLines());
    }

    [Fact]
    public void StringBuilder_trims_one_separator_and_compacts_whitespace()
    {
        var sb = new StringBuilder("a,,");
        // TrimEnd removes one comma only, so "a,," becomes "a,". TrimComma then removes the next
        // comma and does nothing once none is left.
        sb.TrimEnd(',');
        Assert.Equal("a,", sb.ToString());
        sb.TrimComma();
        Assert.Equal("a", sb.ToString());
        sb.TrimComma();
        Assert.Equal("a", sb.ToString());

        sb = new StringBuilder("x=1&");
        sb.TrimAmpersand();
        Assert.Equal("x=1", sb.ToString());

        sb = new StringBuilder("a = 1 AND ");
        // By default one space is kept after the trailing AND is removed, and keepFinalSpace:
        // false drops it too; lower-case "and" is left alone, so the match is case-sensitive.
        sb.TrimAndWithSpaces();
        Assert.Equal("a = 1 ", sb.ToString());
        sb = new StringBuilder("a = 1 AND ");
        sb.TrimAndWithSpaces(keepFinalSpace: false);
        Assert.Equal("a = 1", sb.ToString());
        sb = new StringBuilder("x and ");
        sb.TrimAndWithSpaces();
        Assert.Equal("x and ", sb.ToString());

        // Trimming an empty builder must not throw.
        new StringBuilder().TrimEnd(',');
        new StringBuilder().TrimAmpersand();

        // ToLower also lowers non-ASCII capitals. ConvertWhitespaceToSpaces collapses runs of any
        // whitespace into one space and trims the ends, so whitespace-only input becomes "".
        Assert.Equal("hello été", new StringBuilder("HeLLo ÉTÉ").ToLower().ToString());
        Assert.Equal("a b", new StringBuilder("  a\t\n b ").ConvertWhitespaceToSpaces());
        Assert.Equal("", new StringBuilder(" \t ").ConvertWhitespaceToSpaces());
    }

    [Fact]
    public void String_text_helpers()
    {
        // This IsNullOrEmpty treats whitespace as empty, unlike string.IsNullOrEmpty, and
        // IsNotNullOrEmpty follows the same rule.
        Assert.True(" \t".IsNullOrEmpty());
        Assert.True(((string)null).IsNullOrWhiteSpace());
        Assert.False(" ".IsNotNullOrEmpty());
        Assert.True("a".IsNotNullOrEmpty());

        // A space goes before the last capital of an acronym run and between letters and digits,
        // so "HTMLParser2x" becomes "HTML Parser 2 x". The 200-character case checks that a long
        // input still gets its final split.
        Assert.Equal("HTML Parser 2 x", "HTMLParser2x".ToSpacedString());
        Assert.Equal("a", "a".ToSpacedString());
        Assert.Equal(new string('a', 200) + " B", (new string('a', 200) + "B").ToSpacedString());

        // A doubled space or a non-breaking space counts as replaceable, but one ordinary space
        // does not; ContainsAnyWhiteSpace does count that one.
        Assert.True("a  b".ContainsReplaceableWhiteSpace());
        Assert.True("a\u00A0b".ContainsReplaceableWhiteSpace());
        Assert.False("a b".ContainsReplaceableWhiteSpace());
        Assert.True("a b".ContainsAnyWhiteSpace());
        Assert.False("ab".ContainsAnyWhiteSpace());

        // Truncate cuts to the given length and leaves shorter strings unchanged.
        Assert.Equal("abc", "abcdef".Truncate(3));
        Assert.Equal("ab", "ab".Truncate(3));
        // The scheme is matched without regard to case, and other schemes are rejected.
        Assert.True("HTTPS://example.com".IsHttpUrl());
        Assert.False("ftp://example.com".IsHttpUrl());
        // The timestamp is read as milliseconds: 1700000000000 means 1,700,000,000 seconds after
        // the Unix epoch.
        Assert.Equal(new DateTime(2023, 11, 14, 22, 13, 20), "1700000000000".ConvertUnixTimeStamp());
    }

    /// <summary>
    /// Text splits at lower-to-upper changes and before the last capital of a run. Existing spaces
    /// are kept and doubled ones collapse, while an all-capital word such as OK stays whole; the
    /// span overload must give the same result.
    /// </summary>
    [Theory]
    [InlineData("NotFound", "Not Found")]
    [InlineData("HTMLParser", "HTML Parser")]
    [InlineData("helloWorld", "hello World")]
    [InlineData("Hello World", "Hello World")]
    [InlineData("already  SpacedWords", "already Spaced Words")]
    [InlineData("OK", "OK")]
    public void SplitCamelCase_splits_words_and_never_leaves_two_spaces(string input, string expected)
    {
        Assert.Equal(expected, input.SplitCamelCase());
        Assert.Equal(expected, input.AsSpan().SplitCamelCase());
    }

    [Fact]
    public void SplitCamelCase_names_status_codes()
    {
        Assert.Equal("Not Found", HttpStatusCode.NotFound.SplitCamelCase());
        Assert.Equal("Http Version Not Supported", HttpStatusCode.HttpVersionNotSupported.SplitCamelCase());
        // A code with no enum name formats as its number, which has nothing to split.
        Assert.Equal("499", ((HttpStatusCode)499).SplitCamelCase());
    }

    /// <summary>
    /// Symbols such as the en dash and '!' are removed, runs of spaces collapse to one and the ends
    /// are trimmed; input that is only symbols gives "".
    /// </summary>
    [Theory]
    [InlineData("Crawl – Test!", "Crawl Test")]
    [InlineData("Café 2", "Café 2")]
    [InlineData("  a   -  b ! ", "a b")]
    [InlineData("!?", "")]
    public void RemoveSpecialCharactersFromUnicodeText_keeps_letters_digits_and_single_spaces(string input, string expected)
    {
        Assert.Equal(expected, input.RemoveSpecialCharactersFromUnicodeText());
    }

    [Fact]
    public void RemoveSpecialCharactersFromUnicodeText_handles_text_longer_than_the_stack_buffer()
    {
        // 600 input characters give 399 output characters ("abc" 100 times with 99 spaces),
        // covering input longer than the stack buffer.
        var input = string.Concat(Enumerable.Repeat("ab-c! ", 100));

        Assert.Equal(string.Join(' ', Enumerable.Repeat("abc", 100)), input.RemoveSpecialCharactersFromUnicodeText());
    }

    [Fact]
    public void String_parsing_falls_back_to_defaults()
    {
        // Text that cannot be parsed gives 0 instead of throwing, and so does a StringValues
        // holding two values or none.
        Assert.Equal(12, "12".ToInt());
        Assert.Equal(0, "abc".ToInt());
        Assert.Equal(12, new StringValues("12").ToInt());
        Assert.Equal(0, new StringValues(["1", "2"]).ToInt());
        Assert.Equal(0, StringValues.Empty.ToInt());
        Assert.Equal(5_000_000_000L, "5000000000".ToLong());
        Assert.Equal(5L, new StringValues("5").ToLong());
        Assert.Equal(0L, StringValues.Empty.ToLong());

        // ToDecimal follows the current culture, so the culture is set to invariant and restored
        // in finally to leave other tests unaffected.
        var culture = CultureInfo.CurrentCulture;
        try
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Assert.Equal(1.5m, "1.5".ToDecimal());
            Assert.Equal(1.5m, new StringValues("1.5").ToDecimal());
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }

        Assert.Equal(0m, "x".ToDecimal());
        Assert.Equal(0m, StringValues.Empty.ToDecimal());

        // "1", "true" and "yes" in any case give true; any other text, "on" included, and null
        // give false.
        Assert.All(new[] { "1", "true", "Yes" }, v => Assert.True(v.ToBool()));
        Assert.All(new[] { "0", "false", "on", null }, v => Assert.False(v.ToBool()));
        Assert.True(new StringValues("yes").ToBool());
        Assert.False(StringValues.Empty.ToBool());

        // A comma is read as the decimal separator as well as a point, so "1,5" is 1.5 and not 15.
        Assert.Equal(1.5m, "1,5".ToInvariantCultureDecimal());
        Assert.Equal(1.25m, "1.25".ToInvariantCultureDecimal());
        Assert.Equal(0m, "n/a".ToInvariantCultureDecimal());
    }

    [Fact]
    public void String_file_helpers_create_once_and_stream_text()
    {
        // The unique parent with a nested child checks that missing parents are created, and the
        // finally deletes the parent with everything in it.
        var directory = Path.Combine(Path.GetTempPath(), "dalrotix-" + Guid.NewGuid().ToString("N"), "nested");
        try
        {
            directory.EnsureDirectoryExists();
            Assert.True(Directory.Exists(directory));

            var file = Path.Combine(directory, "a.txt");
            file.EnsureFileExists("first");
            // Content is written only when the file is created, so the second call leaves "first".
            file.EnsureFileExists("second");
            Assert.Equal("first", File.ReadAllText(file));

            // An empty path throws ArgumentNullException, not ArgumentException.
            Assert.Throws<ArgumentNullException>(() => "".EnsureFileExists("x"));
            Assert.Throws<ArgumentNullException>(() => "".EnsureDirectoryExists());
        }
        finally
        {
            Directory.Delete(Path.GetDirectoryName(directory)!, true);
        }

        // With no encoding given, the text round-trips through a default StreamReader. With
        // Encoding.Unicode the bytes match GetBytes exactly, so no preamble is written, and null
        // input gives null.
        using var stream = "héllo".ConvertToStream();
        Assert.Equal("héllo", new StreamReader(stream!).ReadToEnd());
        Assert.Equal(Encoding.Unicode.GetBytes("hi"), ((MemoryStream)"hi".ConvertToStream(Encoding.Unicode)!).ToArray());
        Assert.Null(((string)null).ConvertToStream());
    }

    [Fact]
    public void Interpolation_joins_items_and_skips_nulls()
    {
        // Items are concatenated with nulls skipped and non-strings written as text; a list of
        // only nulls gives "", and a null list gives null.
        Assert.Equal("a1b", StringInterpolation.Interpolate(["a", null, 1, "b"]));
        Assert.Equal("", new object[] { null }.Interpolation());
        Assert.Null(((IEnumerable<object>)null).Interpolation());
    }

    [Fact]
    public async Task WaitAsyncObservingAbandoned_passes_results_through_and_throws_on_cancellation()
    {
        // A completed task's result passes straight through.
        Assert.Equal(3, await Task.FromResult(3).WaitAsyncObservingAbandoned(CancellationToken.None));

        var pending = new TaskCompletionSource<int>();
        using var cancellation = new CancellationTokenSource();
        var wait = pending.Task.WaitAsyncObservingAbandoned(cancellation.Token);
        // Cancelling the token ends the wait with an OperationCanceledException while the task
        // being waited on stays pending.
        cancellation.Cancel();

        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => wait);
        Assert.False(pending.Task.IsCompleted);
    }

    [Fact]
    public void ObserveFaults_keeps_a_later_fault_from_being_unobserved()
    {
        // The handler collects faults that no code observed; the event is process-wide, so the
        // handler is removed in finally.
        var unobserved = new List<Exception>();
        EventHandler<UnobservedTaskExceptionEventArgs> handler = (_, e) => unobserved.AddRange(e.Exception.InnerExceptions);
        TaskScheduler.UnobservedTaskException += handler;
        try
        {
            FaultLater(observe: true, "observed");
            FaultLater(observe: false, "control");
            // Unobserved task faults are reported only when a faulted task is finalized, so the
            // test forces several collections and waits for finalizers.
            for (var i = 0; i < 3; i++)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }

            // The control fault proves the event fired, so the missing "observed" entry shows that
            // ObserveFaults took effect before the fault was set.
            Assert.Contains(unobserved, e => e.Message == "control");
            Assert.DoesNotContain(unobserved, e => e.Message == "observed");
        }
        finally
        {
            TaskScheduler.UnobservedTaskException -= handler;
        }
    }

    /// <summary>
    /// NoInlining keeps each task source in this method's own frame, so no reference to it is left
    /// on the test's stack when the collections run.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void FaultLater(bool observe, string message)
    {
        var source = new TaskCompletionSource();
        if (observe)
        {
            source.Task.ObserveFaults();
        }

        source.SetException(new InvalidOperationException(message));
        Thread.Sleep(50);
    }
}
