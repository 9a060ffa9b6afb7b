/*
 * Implements IBufferWriter<char> over one pooled char array: GetSpan and GetMemory hand out the
 * whole array, and Advance copies its first count chars into the attached StringBuilder, if any. A
 * ready flag forces the calls to alternate: each buffer request clears it, while Advance or a
 * reallocation in ExtendBuffer sets it again, so asking twice without Advance throws. SetBuilder
 * swaps the target builder, and ReleaseBuilder detaches it and can also return the array to the
 * shared pool.
 */
using System.Buffers;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace Dalrotix.Common.Strings;

/// <summary>
/// buffer writer for strings. 
/// </summary>
[SuppressMessage("Reliability", "CA2014:Do not use stackalloc in loops", Justification = "We are running in a fixed buffer")]
[SuppressMessage("Performance", "CA1835:Prefer the 'Memory'-based overloads for 'ReadAsync' and 'WriteAsync'", Justification = "span pressure is real and necessary")]
public class StringBufferWriter2 : IBufferWriter<char>
{
    private const int DefaultBufferLength = 128;
    private bool _IsReady;
    /// <summary>
    /// Rented from ArrayPool&lt;char&gt;.Shared, so its length can exceed the requested size; it is
    /// null after ReleaseBuilder(true).
    /// </summary>
    private char[]? _Internal;
    private StringBuilder? _Builder;

    /// <summary>
    /// uses an inner buffer. do NOT use for Asynchronous work
    /// </summary>
    public StringBufferWriter2() : this(null)
    {

    }

    /// <summary>
    /// buffer writer for strings. 
    /// </summary>
    /// <param name="sb"></param>
    /// <param name="initialBufferLength"></param>
    public StringBufferWriter2(StringBuilder? sb, int initialBufferLength = DefaultBufferLength)
    {
        _Builder = sb;
        _Internal = ArrayPool<char>.Shared.Rent(initialBufferLength);
        _IsReady = true;
    }

    public void SetBuilder(StringBuilder? sb, int initialBufferLength = DefaultBufferLength)
    {
        _Builder = sb;
        // Keeps the current array when it already holds initialBufferLength chars; otherwise
        // returns it and rents a larger one.
        ExtendBuffer(initialBufferLength);
    }

    public void ReleaseBuilder(bool releaseBuffer = false)
    {
        _Builder = null;
        if (releaseBuffer)
        {
            if (_Internal is not null)
            {
                ArrayPool<char>.Shared.Return(_Internal);
                _Internal = null;                
            }
        }
    }
    public void Advance(int count)
    {
        if (_Builder is not null)
        {
            // Copies from index 0 because every handed-out buffer starts at the array's start;
            // with no builder attached, the written chars are dropped.
            _Builder.Append(_Internal!, 0, count);
        }
        _IsReady = true;
    }
    [SuppressMessage("Reliability", "CA2012:Use ValueTasks correctly", Justification = "<Pending>")]
    public Memory<char> GetMemory(int sizeHint = 0)
    {
        if (!_IsReady)
        {
            throw new InvalidOperationException("you must do Advance() before getting buffer");
        }
        // A hint of 0 reallocates only when the array is null, since any existing length is at
        // least 0.
        ExtendBuffer(sizeHint);

        if (sizeHint == 0)
        {
            _IsReady = false;
            return _Internal.AsMemory();
        }
        else
        {
            if (sizeHint > _Internal!.Length)
            {
                _Internal = ArrayPool<char>.Shared.Rent(sizeHint);
            }
            _IsReady = false;
            return _Internal.AsMemory();
        }
    }

    public Span<char> GetSpan(int sizeHint = 0)
    {
        if (!_IsReady)
        {
            throw new InvalidOperationException("you must do Advance() before getting buffer");
        }
        ExtendBuffer(sizeHint);
        if (sizeHint == 0)
        {
            _IsReady = false;
            return _Internal.AsSpan();
        }
        else
        {
            if (sizeHint > _Internal!.Length)
            {
                _Internal = ArrayPool<char>.Shared.Rent(sizeHint);
            }
            _IsReady = false;
            return _Internal.AsSpan();
        }
    }

    private void ExtendBuffer(int sizeHint)
    {
        if (_Internal is not null && _Internal.Length >= sizeHint)
        {
            //no need to extend, all ready has enough space
            return;
        }

        //clear out old buffer array and get a new one
        if (_Internal is not null)
        {
            ArrayPool<char>.Shared.Return(_Internal, false);
        }
        // For example, a hint of 0 rents at least 128 chars, and a hint of 300 rents at least 300.
        sizeHint = (sizeHint == 0) ? DefaultBufferLength : sizeHint;
        _Internal = ArrayPool<char>.Shared.Rent(sizeHint);
        // Because a reallocation resets readiness, a request that swaps the array succeeds even
        // without a prior Advance.
        _IsReady = true;
        return;
    }
}
