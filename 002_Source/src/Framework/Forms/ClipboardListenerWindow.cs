/*
 * Joins the Windows clipboard viewer chain from a hidden message-only window and raises
 * ClipboardChanged on each WM_DRAWCLIPBOARD. Chain messages are passed on to the next viewer so
 * that the rest of the chain keeps working. The constructor registers straight away. Dispose
 * removes the window from the chain and then destroys its handle, so the chain is relinked around
 * it before the window goes away.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace BrileRex.Forms
{
    public class ClipboardListenerWindow : MessageOnlyWindow, IDisposable
    {
        public delegate void OnClipboardChanged(object sender, EventArgs e);

        public event OnClipboardChanged ClipboardChanged;

        private IntPtr _clipboardViewerNext;
        // the next viewer is IntPtr.Zero when this window is the only one in the chain
        private bool _registered;

        /// <summary>
        /// Of these values, only WM_DRAWCLIPBOARD and WM_CHANGECBCHAIN are handled; the others fall
        /// through to default processing.
        /// </summary>
        private enum Messages
        {
            WM_DESTROYCLIPBOARD = 0x0307,
            WM_DRAWCLIPBOARD = 0x0308,
            WM_PAINTCLIPBOARD = 0x0309,
            WM_VSCROLLCLIPBOARD = 0x030A,
            WM_SIZECLIPBOARD = 0x030B,
            WM_ASKCBFORMATNAME = 0x030C,
            WM_CHANGECBCHAIN = 0x030D
        }

        public ClipboardListenerWindow()
            : base()
        {
            RegisterEvents();
        }

        protected void RegisterEvents()
        {
            if (!_registered)
            {
                // SetClipboardViewer returns the window that was first in the chain, which becomes
                // this window's successor.
                _clipboardViewerNext = SetClipboardViewer(this.Handle);
                _registered = true;
            }
        }

        protected void UnregisterEvents()
        {
            if (_registered)
            {
                ChangeClipboardChain(this.Handle, _clipboardViewerNext);
                _clipboardViewerNext = IntPtr.Zero;
                _registered = false;
            }
        }

        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SetClipboardViewer(IntPtr hWndNewViewer);

        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        private static extern bool ChangeClipboardChain(IntPtr hWndRemove, IntPtr hWndNewNext);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int SendMessage(IntPtr hwnd, int wMsg, IntPtr wParam, IntPtr lParam);

        protected override void WndProc(ref Message m)
        {
            switch ((Messages)m.Msg)
            {
                case Messages.WM_DRAWCLIPBOARD:
                    if (ClipboardChanged != null)
                        ClipboardChanged(this, EventArgs.Empty);
                    // Passes the notification along so that later viewers in the chain also see
                    // the change.
                    SendMessage(_clipboardViewerNext, m.Msg, m.WParam, m.LParam);
                    break;
                case Messages.WM_CHANGECBCHAIN:
                    // In WM_CHANGECBCHAIN, WParam is the window leaving the chain and LParam is
                    // its successor. If the leaving window is this window's successor, the link is
                    // spliced; otherwise the message is sent on down the chain.
                    if (m.WParam == _clipboardViewerNext)
                    {
                        _clipboardViewerNext = m.LParam;
                    }
                    else
                    {
                        SendMessage(_clipboardViewerNext, m.Msg, m.WParam, m.LParam);
                    }
                    break;
                default:
                    base.WndProc(ref m);
                    break;
            }
        }

        public void Dispose()
        {
            UnregisterEvents();
            DestroyHandle();
        }
    }
}
