/*
 * Serializes async work through a one-slot semaphore: Lock waits for the slot and returns the
 * locker itself, so disposing that result frees the slot for the next waiter.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Belvoto.Plugins.ImportPlugin
{
    public class AsynLocker : IDisposable
    {
        public readonly SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);

        public async Task<IDisposable> Lock(CancellationTokenSource cancellation)
        {
            if (cancellation == null)
            {
                await semaphore.WaitAsync(-1);
            }
            else
            {
                // If the token is cancelled while waiting, WaitAsync throws without taking the
                // slot, so the caller gets nothing to dispose.
                await semaphore.WaitAsync(-1, cancellation.Token);
            }

            return this;
        }

        public void Dispose()
        {
            semaphore.Release();
        }
    }
}
