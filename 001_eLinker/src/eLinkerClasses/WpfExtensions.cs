/*
 * Wraps a WPF visual's window handle so it can be passed where Windows Forms APIs expect an
 * IWin32Window.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace eLinker.eLinkerClasses
{
    public static class WpfExtensions
    {
        private class OldWindow : System.Windows.Forms.IWin32Window
        {
            private readonly IntPtr _handle;
            public OldWindow(IntPtr handle)
            {
                _handle = handle;
            }

            #region IWin32Window Members
            /// <summary>
            /// Implemented explicitly, so the handle can be read only through the IWin32Window
            /// interface.
            /// </summary>
            IntPtr System.Windows.Forms.IWin32Window.Handle
            {
                get { return _handle; }
            }

            #endregion
        }

        public static System.Windows.Forms.IWin32Window GetIWin32Window(this Visual visual)
        {
            // The visual must be shown inside an HWND-based window; otherwise source is null and
            // reading Handle throws.
            var source = PresentationSource.FromVisual(visual) as HwndSource;
            return new OldWindow(source.Handle);
        }
    }
}
