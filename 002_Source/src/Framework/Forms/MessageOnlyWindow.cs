/*
 * Creates a native window whose parent is HWND_MESSAGE (-3), which makes it a message-only window
 * that is never shown and only receives messages.
 */
using System;
using System.Windows.Forms;

namespace BrileRex.Forms
{
    public class MessageOnlyWindow : NativeWindow
    {
        public MessageOnlyWindow()
            : base()
        {
            CreateParams cp = new CreateParams();
            cp.Parent = HWND_MESSAGE;
            CreateHandle(cp);
        }

        private static IntPtr HWND_MESSAGE = new IntPtr(-3);
    }
}
