/*
 * Runs an action or function and retries it after exceptions, pausing a fixed interval between
 * attempts. Both overloads share one loop. On each failure the optional handler sees the exception
 * and can stop retrying by returning false. The optional recovery runs after the pause, and the
 * final callback runs after every attempt. When retries run out or are refused, the exception is
 * rethrown with its stack intact.
 */
using System;
using System.Threading;

namespace DalnoDex.Core.Utils
{
    public static class RetryUtil
    {
        public static void Invoke(Action action, uint retryCount, TimeSpan retryInterval, Action recovery = null,
            Func<Exception, bool> errorHandling = null, Action final = null)
        {
            var attempt = 0;
            while (true)
            {
                try
                {
                    action.Invoke();
                    break;
                }
                catch (Exception exception)
                {
                    bool? continueFlag = errorHandling?.Invoke(exception);
                    // The post-increment compares before counting, so a retryCount of 2 allows
                    // three attempts in total. With no handler the flag is null, which is not
                    // false, so retrying goes on. The handler is still invoked on the last
                    // failure, even though that attempt is rethrown regardless.
                    if (attempt++ < retryCount && continueFlag != false)
                    {
                        // The pause is truncated to whole milliseconds, so 1.5 s sleeps 1500 ms.
                        Thread.Sleep((int) retryInterval.TotalMilliseconds);
                        recovery?.Invoke();
                        continue;
                    }
                    throw;
                }
                finally
                {
                    // Continue leaves the try, so on a retry this runs after the sleep and
                    // recovery, just before the next attempt.
                    final?.Invoke();
                }
            }
        }

        public static T Invoke<T>(Func<T> action, uint retryCount, TimeSpan retryInterval, Action recovery = null,
            Func<Exception, bool> errorHandling = null, Action final = null)
        {
            var attempt = 0;
            while (true)
            {
                try
                {
                    return action.Invoke();
                }
                catch (Exception exception)
                {
                    bool? continueFlag = errorHandling?.Invoke(exception);
                    if (attempt++ < retryCount && continueFlag != false)
                    {
                        Thread.Sleep((int) retryInterval.TotalMilliseconds);
                        recovery?.Invoke();
                        continue;
                    }
                    throw;
                }
                finally
                {
                    final?.Invoke();
                }
            }
        }
    }
}
