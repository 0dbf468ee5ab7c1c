using System;

namespace akbcf
{
    // Restores a flag to its previous value.
    internal sealed class ScopedFlag : IDisposable
    {
        /// <summary>
        /// The flag arrives boxed and the box is copied into a field, so later assignments change
        /// only that field, not the caller's variable.
        /// </summary>
        public ScopedFlag(ValueType flag)
        {
            _ref = flag;
            // Throws when the boxed value is not a bool.
            _val = (bool)flag;
            _ref = true;
        }

        private void Restore()
        {
            _ref = _val;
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

        private ValueType _ref;

        private bool _val;
    }
}
