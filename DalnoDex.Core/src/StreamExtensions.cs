/*
 * Copies a stream in bufferSize chunks, reporting progress after every write as (total length,
 * bytes copied so far), with -1 as the total when the source cannot seek.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

public static class StreamExtensions
{
    public static async Task CopyToAsync(this Stream source, Stream destination,
        Action<long, long>? progress = null, CancellationToken cancellationToken = default,
        int bufferSize = 4096)
    {
        var buffer = new byte[bufferSize];
        var totalRead = 0L;
        int bytesRead;
        while ((bytesRead = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) > 0)
        {
            await destination.WriteAsync(buffer, 0, bytesRead, cancellationToken);
            // Cancellation is checked after each write as well as passed into the calls, so the
            // loop stops between chunks.
            cancellationToken.ThrowIfCancellationRequested();
            totalRead += bytesRead;
            progress?.Invoke(source.CanSeek ? source.Length : -1, totalRead);
        }
    }
}
