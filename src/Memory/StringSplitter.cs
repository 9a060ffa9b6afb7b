/*
 * Splits a character span on a separator without allocating. SplitString wraps both spans for
 * foreach, and the enumerator tracks each segment as a Range into the input and yields it as a
 * slice.
 */
using System;
using System.Runtime.CompilerServices;

namespace Dalrotix.Common.Memory
{
	public static class StringSplitter
	{
		public static Enumerable SplitString(this ReadOnlySpan<char> str, ReadOnlySpan<char> split)
		{
			return new Enumerable(str, split);
		}

		public ref struct Enumerable
		{
			readonly ReadOnlySpan<char> _span;
			readonly ReadOnlySpan<char> _split;

			public Enumerable(ReadOnlySpan<char> span, ReadOnlySpan<char> split)
			{
				_span = span;
				_split = split;
			}

			public Enumerator GetEnumerator()
			{
				return new Enumerator(_span, _split);
			}
		}


		public ref struct Enumerator
		{
			readonly ReadOnlySpan<char> _span;
			readonly ReadOnlySpan<char> _split;
			Range? _current;

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			internal Enumerator(ReadOnlySpan<char> span, ReadOnlySpan<char> split)
			{
				_current = null;
				_span = span;
				_split = split;
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public bool MoveNext()
			{
				// The first segment starts at 0, and each later one starts past the previous end
				// plus the separator. For "a,b" on ",", the segments are 0..1 and then 2..3, after
				// which next is 4 and enumeration stops.
				var next = _current == null ? 0 : _current.Value.End.Value + _split.Length;
				if (next > _span.Length)
				{
					return false;
				}

				var idx = _span.Slice(next).IndexOf(_split);
				// With no further separator the segment runs to the end, so "a," yields a final
				// empty segment and empty input yields one.
				idx = idx == -1 ? _span.Length : idx + next;
				_current = next..idx;

				return true;
			}

			public ReadOnlySpan<char> Current
			{
				[MethodImpl(MethodImplOptions.AggressiveInlining)]
				get
				{
					var range = _current.Value;
					var length = _span.Length;
					var start = range.Start.GetOffset(length);
					var count = range.End.GetOffset(length) - start;
					return _span.Slice(start, count);
				}
			}
		}
	}
}
