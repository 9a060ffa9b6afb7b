using System.Buffers;

namespace Dalrotix.Common.Strings;

/// <summary>
/// Builds a string in a caller's buffer (usually stackalloc), moving into a pooled array when it is full.
/// ToString hands the pooled array back, so a builder is used once.
/// </summary>
public ref struct ValueStringBuilder
{
    private Span<char> _chars;
    private char[]? _arrayFromPool;
    private int _position;

    public ValueStringBuilder(Span<char> initialBuffer)
    {
        _chars = initialBuffer;
        _arrayFromPool = null;
        _position = 0;
    }

    public void Append(char c)
    {
        if (_position == _chars.Length)
        {
            Grow(1);
        }

        _chars[_position++] = c;
    }

    public void Append(string? str)
    {
        if (str is null)
        {
            return;
        }

        if (_position + str.Length > _chars.Length)
        {
            Grow(str.Length);
        }

        str.AsSpan().CopyTo(_chars[_position..]);
        _position += str.Length;
    }

    public override string ToString()
    {
        var result = _chars[.._position].ToString();
        Dispose();
        return result;
    }

    public void Dispose()
    {
        var toReturn = _arrayFromPool;
        this = default;

        if (toReturn is not null)
        {
            ArrayPool<char>.Shared.Return(toReturn);
        }
    }

    private void Grow(int additionalLength)
    {
        var temp = ArrayPool<char>.Shared.Rent(Math.Max(_position + additionalLength, _chars.Length * 2));
        var old = _arrayFromPool;

        _chars[.._position].CopyTo(temp);
        _chars = _arrayFromPool = temp;

        if (old is not null)
            ArrayPool<char>.Shared.Return(old);
    }
}
