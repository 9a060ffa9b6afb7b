using Dalrotix.Common.Memory;

namespace Dalrotix.Common.Extensions.SpanSplitter;

/// <summary>
/// Walks the segments of a span between separators, first segment first, through
/// <see cref="StringSplitter"/>; "a;;b" gives "a", "" and "b".
/// </summary>
public ref struct SplitEnumerator
{
	private StringSplitter.Enumerator _enumerator;

	public SplitEnumerator(ReadOnlySpan<char> source, ReadOnlySpan<char> separator)
	{
		_enumerator = source.SplitString(separator).GetEnumerator();
	}

	public SplitEntry Current => new(_enumerator.Current);

	public bool MoveNext() => _enumerator.MoveNext();
}

public readonly ref struct SplitEntry
{
	public SplitEntry(ReadOnlySpan<char> characters)
	{
		Characters = characters;
	}

	public ReadOnlySpan<char> Characters { get; }
}
