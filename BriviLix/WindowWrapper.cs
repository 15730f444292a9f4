/*
 * Wraps a native window handle as an IWin32Window, so that forms can be shown as dialogs owned by
 * that window.
 */
using System;
using System.Windows.Forms;

namespace BriviLix
{
    public class WindowWrapper : System.Windows.Forms.IWin32Window
    {
        private IntPtr _hwnd;
        public WindowWrapper(IntPtr handle)
        {
            _hwnd = handle;
        }

        #region IWin32Window Members

        public IntPtr Handle
        {
            get { return _hwnd; }
        }

        #endregion
    }
}
