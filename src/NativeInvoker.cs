/*
 * Shows a WinForms message box from one packed options value, split by bit masks into buttons,
 * icon and default button, and returns the clicked result as an int. The caller's synchronization
 * context is restored afterwards.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace SequoiaClientHost
{
    internal static class NativeInvoker
    {
        public static int? MessageBox(IntPtr owner, string text, string caption, MessageBoxOptions options)
        {
            // The box installs WinForms' SynchronizationContext; Main blocks on tasks after it, so put back the caller's.
            SynchronizationContext? callerContext = SynchronizationContext.Current;
            try
            {
                return (int)System.Windows.Forms.MessageBox.Show(
                    Control.FromHandle(owner),
                    text,
                    caption,
                    (MessageBoxButtons)((uint)options & 0xF),
                    (MessageBoxIcon)((uint)options & 0xF0),
                    (MessageBoxDefaultButton)((uint)options & 0x300));
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(callerContext);
            }
        }
    }
}
