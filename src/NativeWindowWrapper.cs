using Intuit.Applications.TourPresenter.Utilities;
using System;
using System.Windows.Forms;

namespace Intuit.Applications.TourPresenter
{
    /// <summary>
    /// Handy wrapper to wrap a native window handle.
    /// </summary>
    internal class NativeWindowWrapper : IWin32Window
    {
        /// <summary>
        /// The handle is stored as given; it is not validated, and the window it names is not owned
        /// by this wrapper.
        /// </summary>
        private IntPtr _hwnd;

        /// <summary>
        /// Construct the wrapper containing the handle passed in.
        /// </summary>
        public NativeWindowWrapper(IntPtr handle)
        {
            // IntPtr.Zero is accepted, which leaves ShowDialog with no real owner window.
            _hwnd = handle;
        }

        #region IWin32Window Members

        /// <summary>
        /// Returns the native window handle.
        /// </summary>
        public IntPtr Handle
        {
            get
            {
                return _hwnd;
            }
        }

        #endregion
    }
}
