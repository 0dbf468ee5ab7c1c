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
            _ref = set;
            _val = flag;
            _ref(true);
        }

        private void Restore()
        {
            _ref(_val);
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

        private Action<bool> _ref;

        private bool _val;
    }
}
