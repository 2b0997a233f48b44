/*
 * Async lock guard: Lock waits on the semaphore, and disposing the returned struct releases it, so
 * a using block frees it on exit.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Modbus_Poll_CS;

public readonly struct SemaphoreLocker(SemaphoreSlim semaphore) : IDisposable
{
    public void Dispose()
    {
        semaphore.Release();
    }

    public static async Task<SemaphoreLocker> Lock(SemaphoreSlim semaphore)
    {
        await semaphore.WaitAsync();
        return new SemaphoreLocker(semaphore);
    }
}
