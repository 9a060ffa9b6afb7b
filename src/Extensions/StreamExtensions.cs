/*
 * Reads streams to the end in fixed-size chunks, either copying every byte into an array or
 * counting lines without keeping the data. Both methods read from the stream's current position
 * and leave it at the end. Neither seeks, so they also work on forward-only streams.
 */
using System.Buffers;

namespace Dalrotix.Common.Extensions;

/// <summary>
/// Stream extensions.
/// </summary>
public static class StreamExtensions
{
    private const char CR = '\r';
    private const char LF = '\n';
    private const char NULL = '\0';

    /// <summary>
    /// Convert Stream to byte array.
    /// </summary>
    /// <param name="self">The stream in to convert to bytes.</param>
    /// <param name="close">If true, close the stream. Default false.</param>
    /// <returns>A byte array.</returns>
    public static byte[] Bytes(this Stream self, bool close = false)
    {
        var ms = new MemoryStream();
        try
        {
            var buffer = new byte[4096];
            int read;
            while ((read = self.Read(buffer, 0, buffer.Length)) > 0)
            {
                ms.Write(buffer, 0, read);
            }
        }
        finally
        {
            ms.Dispose();
            // The source is disposed only when asked, and this still happens when a read throws.
            if(close)
            {
                self.Dispose();
            }
        }

        // MemoryStream.ToArray still returns the written bytes after the stream has been disposed,
        // so copying them out after the finally block works.
        return ms.ToArray();
    }

    /// <summary>
    /// A memory-efficient stream line-counting technique.
    /// </summary>
    /// <param name="stream">The input stream to count the lines in.</param>
    /// <returns>The total line count.</returns>
    public static long CountLines(this Stream stream)
    {
        long lineCount = 0;

        // Set buffer size to 1MB.
        var byteBuffer = new byte[1024 * 1024];

        // Track the first line terminator found (CR or LF) and the current character.
        var terminator = NULL;
        var curr = NULL;

        int bytesRead;
        while ((bytesRead = stream.Read(byteBuffer, 0, byteBuffer.Length)) > 0)
        {
            for (var i = 0; i < bytesRead; i++)
            {
                // Each byte is compared as a character on its own, so terminators are found byte
                // by byte whatever the text encoding is.
                curr = (char)byteBuffer[i];

                // Trace for "a\r\nb": the CR sets the terminator and counts 1, the LF is ignored,
                // and the trailing b adds the final line, giving 2. For "a\nb\n" the result is
                // also 2, with no final bump.
                if (terminator != NULL)
                {
                    // Only the terminator found first counts as a line break.
                    if (curr == terminator)
                    {
                        lineCount++;
                    }
                }
                else if (curr == LF || curr == CR)
                {
                    terminator = curr;
                    lineCount++;
                }
            }
        }

        // Count a final line that has no trailing line terminator.
        if (curr != LF && curr != CR && curr != NULL)
        {
            lineCount++;
        }
        
        // An empty stream leaves curr as NUL and returns 0. A stream whose last byte is NUL also
        // gets no final-line bump.
        return lineCount;
    }
}
