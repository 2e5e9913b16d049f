/*
 * Minimal dispose-pattern base: Dispose calls the overridable Dispose(true) and suppresses
 * finalization.
 */
using System;

namespace Zenlelio.DortaRa.SimpleX.Extensions
{
    /// <summary>
    /// IDisposable realization of dispose pattern.
    /// </summary>
    public abstract class Disposable : IDisposable
    {
        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
