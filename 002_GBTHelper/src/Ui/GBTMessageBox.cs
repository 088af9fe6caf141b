/*
 * Wraps MessageBox.Show in the add-in's own button, icon and default-button enums, parents the box
 * to a host window given by handle, prefixes the caption, and maps the answer to the Visual Basic
 * MsgBoxResult.
 */
using System;
using System.Windows.Forms;
using Microsoft.VisualBasic;

namespace GBTHelper.Ui
{
    internal enum GBTMessageBoxButton { OK, OKCancel, YesNo, YesNoCancel }

    internal enum GBTMessageBoxIcon { None, Information, Question, Warning, Error }

    internal enum GBTMessageBoxDefault { First, Second, Third }

    /// <summary>开在宿主窗口之上的消息框。</summary>
    internal static class GBTMessageBox
    {
        public static MsgBoxResult Show(string text, string caption, GBTMessageBoxButton button,
            GBTMessageBoxIcon icon, GBTMessageBoxDefault defaultButton, IntPtr owner)
        {
            // Control.FromHandle returns null for a handle that no WinForms control owns, and the
            // box is then shown without an owner.
            Control host = owner == IntPtr.Zero ? null : Control.FromHandle(owner);
            DialogResult r = MessageBox.Show(host,
                text,
                "GBTHelper — " + caption,
                (MessageBoxButtons)Enum.Parse(typeof(MessageBoxButtons), button.ToString()),
                icon == GBTMessageBoxIcon.None ? MessageBoxIcon.None
                    : (MessageBoxIcon)Enum.Parse(typeof(MessageBoxIcon), icon.ToString()),
                defaultButton == GBTMessageBoxDefault.First ? MessageBoxDefaultButton.Button1
                    : defaultButton == GBTMessageBoxDefault.Second ? MessageBoxDefaultButton.Button2
                    : MessageBoxDefaultButton.Button3);
            // Every answer other than Yes, No and OK, including closing the box, is reported as
            // Cancel.
            switch (r)
            {
                case DialogResult.Yes: return MsgBoxResult.Yes;
                case DialogResult.No: return MsgBoxResult.No;
                case DialogResult.OK: return MsgBoxResult.Ok;
                default: return MsgBoxResult.Cancel;
            }
        }
    }
}
