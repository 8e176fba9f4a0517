/*
 * Lets a caller stop waiting on a task when a token is cancelled, by racing the task against a
 * completion source that the token's callback completes; if cancellation wins,
 * OperationCanceledException is thrown while the task itself keeps running.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DalnoDex.Core.Utils;

public static class AsyncExtensions
{
    public static async Task<T> WithCancellation<T>(this Task<T> task, CancellationToken cancellationToken)
    {
        var tcs = new TaskCompletionSource<bool>();

        using (cancellationToken.Register(s => ((TaskCompletionSource<bool>)s).TrySetResult(true), tcs))
        {
            if (task != (await Task.WhenAny(task, tcs.Task)))
            {
                throw new OperationCanceledException(cancellationToken);
            }
        }

        return task.Result;
    }
}
