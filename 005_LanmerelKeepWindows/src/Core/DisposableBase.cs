using System;

namespace OscarWpfSample.Wrapper
{
    /// <summary>
    /// Dispose pattern for the Oscar wrappers: managed resources are released once, on Dispose.
    /// </summary>
    public abstract class DisposableBase : IDisposable
    {
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            if (IsDisposed)
                return;
            IsDisposed = true;
            OnDisposeManagedResources();
            GC.SuppressFinalize(this);
        }

        protected virtual void OnDisposeManagedResources()
        {
        }
    }
}
