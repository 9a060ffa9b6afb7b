using System.Buffers;
using System.Diagnostics.CodeAnalysis;

namespace Dalrotix.Common.Strings;

/// <summary>
/// array based concatenate buffer
/// </summary>
[SuppressMessage("Design", "CA1051:Do not declare visible instance fields", Justification = "This will run out of stack memory if not using stack based")]
public ref struct MemoryStringBuilder
{
    private int _bufferPosition;
    private Memory<char> _buffer;
    private char[]? _arrayFromPool;


    public MemoryStringBuilder()
    {
        _bufferPosition = 0;
        _buffer = new char[32];
        _arrayFromPool = null;
    }

    /// <summary>
    /// append strings to the buffer
    /// </summary>
    /// <param name="str"></param>
    public void Append(ReadOnlyMemory<char> str)
    {
        var size = str.Length + _bufferPosition;

        if (size > _buffer.Length) // not enough space in the current buffer
        {
            Grow(size * 2);
        }

        // copy your data to the remainder of the buffer
        str.CopyTo(_buffer.Slice(_bufferPosition));

        // update the buffer size
        _bufferPosition += str.Length;
    }

    public override string ToString()
    {
        return _buffer[.._bufferPosition].ToString();
    }

    public Memory<char> AsMemory()
    {
        return _buffer[.._bufferPosition];
    }

    public void Dispose()
    {
        if (_arrayFromPool is not null)
        {
            ArrayPool<char>.Shared.Return(_arrayFromPool);
        }
    }
    
    /// <summary>
    /// stack protection, grow the buffer of a memory builder
    /// </summary>
    /// <param name="capacity"></param>
    private void Grow(int capacity = 0)
    {
        var length = _buffer.Length;
        var newlength = capacity > 0 ? capacity : length * 2;
        var temp = ArrayPool<char>.Shared.Rent(newlength);
        var old = _arrayFromPool;

        _buffer.CopyTo(temp);
        _buffer = _arrayFromPool = temp;

        if (old is not null)
            ArrayPool<char>.Shared.Return(old);
    }
}
