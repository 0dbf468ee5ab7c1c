using System;

namespace akbcf
{
    // Restores a flag to its previous value.
    internal sealed class ScopedFlag : IDisposable
    {
        /// <summary>
        /// A class cannot hold a ref to the caller's variable, so the flag is written through the
        /// caller's setter: raised now, and its old value put back on Dispose.
        /// </summary>
        public ScopedFlag(bool flag, Action<bool> set)
        {
            _set = set;
            _saved = flag;
            _set(true);
        }

        private void Restore()
        {
            _set(_saved);
        }

        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Restore();
                return;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private Action<bool> _set;

        private bool _saved;
    }
}
