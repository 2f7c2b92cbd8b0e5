using System;
using System.Windows.Input;

namespace MvvM_Helpers
{
    /// <summary>
    /// Shows the wait cursor over the whole program while it is alive:
    /// using (new WaitCursor()) { ... }
    /// </summary>
    public class WaitCursor : IDisposable
    {
        private readonly Cursor _previousCursor;

        public WaitCursor()
        {
            _previousCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
        }

        /// <summary>
        /// Puts back the cursor that was there before.
        /// </summary>
        public void Dispose()
        {
            Mouse.OverrideCursor = _previousCursor;
        }
    }
}
