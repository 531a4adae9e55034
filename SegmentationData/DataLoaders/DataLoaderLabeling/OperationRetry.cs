using IOLWrapper;
using SegmentationData.Exceptions;
using System;
using System.Threading;

namespace SegmentationData.DataLoaders.DataLoaderLabeling
{
    /// <summary>
    /// The Observation Robot is unstable, and the various calls frequently fail.
    /// To work around this, we have this class, that recalls the same function a given number of times, before
    /// it exits. We have no guarantee that the function actually worked, to it is important that returned data
    /// is checked by the caller before uses.
    /// </summary>
    class OperationRetry
    {
        public static void Do(
            Action action,
            TimeSpan retryInterval,
            int maxAttemptCount = 10)
        {
            Do<object>(() =>
            {
                action();
                return null;
            }, retryInterval, maxAttemptCount);
        }

        /// <summary>
        /// Only IOLException triggers a retry, and any other exception propagates at once. A
        /// maxAttemptCount of 0 throws without calling action.
        /// </summary>
        public static T Do<T>(
            Func<T> action,
            TimeSpan retryInterval,
            int maxAttemptCount = 10)
        {
            var rand = new Random();
            int i;
            for (i = 0; i < maxAttemptCount; i++)
            {
                try
                {
                    if (i > 0)
                    {
                        // The first attempt runs immediately. Later ones wait retryInterval plus
                        // 0..499 ms, so 300 ms with 10 attempts sleeps between 2.7 s and about 7.2
                        // s in total.
                        Thread.Sleep(retryInterval+TimeSpan.FromMilliseconds(rand.Next(0,500)));
                    }

                    return action();
                }
                catch (IOLException e)
                {
                    Console.WriteLine("Failed to do action. Attempt: {0}. Exep: {1}", i,e.Message);
                }
            }
            Console.WriteLine("Throwing timeout...");
            throw new OperationTimeoutException("Unable to perform the action");
        }
    }

}
