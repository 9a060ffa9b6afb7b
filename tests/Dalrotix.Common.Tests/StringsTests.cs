/*
 * Exercises the span-based string helpers: SplitString enumerated over a ReadOnlySpan,
 * MemoryStringBuilder taking many appends, StringBufferWriter2 passing written characters on to a
 * StringBuilder, and UuidFactory's hyphen-free ids.
 */
using System.Text;
using Dalrotix.Common.Memory;
using Dalrotix.Common.Strings;

namespace Dalrotix.Common.Tests;

public class StringsTests
{
    /// <summary>
    /// Copies each span segment into a string, because a span cannot be stored in a list.
    /// </summary>
    private static List<string> Split(string text, string separator)
    {
        var parts = new List<string>();
        foreach (var part in text.AsSpan().SplitString(separator))
        {
            parts.Add(part.ToString());
        }

        return parts;
    }

    [Fact]
    public void StringSplitter_yields_every_segment_including_empty_ones()
    {
        // Separators are matched as whole strings and never trimmed. A trailing ", " yields a
        // final empty segment, and empty input yields one empty segment rather than none.
        Assert.Equal(["a", "", "b"], Split("a,,b", ","));
        Assert.Equal(["a", "b", ""], Split("a, b, ", ", "));
        Assert.Equal(["abc"], Split("abc", ";"));
        Assert.Equal([""], Split("", ";"));
    }

    [Fact]
    public void MemoryStringBuilder_appends_past_its_first_buffer()
    {
        var builder = new MemoryStringBuilder();
        // Twenty parts, ten of six characters and ten of seven, make 130 characters in all.
        var parts = Enumerable.Range(0, 20).Select(i => $"part{i};").ToArray();
        foreach (var part in parts)
        {
            builder.Append(part.AsMemory());
        }

        Assert.Equal(string.Concat(parts), builder.ToString());
        Assert.Equal(string.Concat(parts), builder.AsMemory().ToString());
        builder.Dispose();
    }

    [Fact]
    public void StringBufferWriter2_hands_advanced_text_to_its_builder()
    {
        var sb = new StringBuilder();
        var writer = new StringBufferWriter2(sb, 4);

        // Text reaches sb only when Advance is called. After writes of 5 and then 4 characters it
        // holds "hello you".
        var span = writer.GetSpan(5);
        "hello".AsSpan().CopyTo(span);
        writer.Advance(5);
        var memory = writer.GetMemory();
        " you".AsSpan().CopyTo(memory.Span);
        writer.Advance(4);

        Assert.Equal("hello you", sb.ToString());
        writer.GetSpan();
        // After a GetSpan with no Advance, a second GetSpan or GetMemory throws, so each buffer
        // request has to be closed with an Advance, even Advance(0).
        Assert.Throws<InvalidOperationException>(() => writer.GetSpan());
        Assert.Throws<InvalidOperationException>(() => writer.GetMemory());

        writer.Advance(0);
        // Once the builder is released, later writes still succeed but no longer reach sb.
        writer.ReleaseBuilder(releaseBuffer: true);
        "x".AsSpan().CopyTo(writer.GetSpan(1));
        writer.Advance(1);
        Assert.Equal("hello you", sb.ToString());
    }

    [Fact]
    public void UuidFactory_makes_version_7_ids_without_hyphens()
    {
        var upper = UuidFactory.NewToUpper();
        var plain = UuidFactory.NewNoHyphens();

        // The 13th hex digit is the UUID version nibble, so a 7 there among 32 digits with no
        // hyphens marks a version 7 id.
        Assert.Matches("^[0-9A-F]{12}7[0-9A-F]{19}$", upper);
        Assert.Matches("^[0-9a-f]{12}7[0-9a-f]{19}$", plain);
        Assert.NotEqual(upper, UuidFactory.NewToUpper());
    }
}
