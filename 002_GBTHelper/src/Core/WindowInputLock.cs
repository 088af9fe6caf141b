/*
 * Provides two disposable scopes for batch jobs in Word. WindowInputLock disables the host window
 * when created and re-enables it on Dispose; it does nothing if no window handle could be read.
 * UndoScope opens a named custom undo record on the Word application and ends it on Dispose. It
 * also keeps a per-process count of finished scopes for each document full name, which CountFor
 * reads.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace GBTHelper.Core
{
    /// <summary>批量任务期间挡住对宿主窗口的输入，结束时放开。</summary>
    internal sealed class WindowInputLock : IDisposable
    {
        private readonly IntPtr _hwnd;
        private readonly Control _control;
        private bool _released;

        [DllImport("user32.dll")]
        private static extern bool EnableWindow(IntPtr hWnd, bool enable);

        private WindowInputLock(IntPtr hwnd)
        {
            _hwnd = hwnd;
            // If the handle belongs to a WinForms control in this process, the control is toggled
            // through Enabled; otherwise the Win32 EnableWindow call is used.
            _control = hwnd == IntPtr.Zero ? null : Control.FromHandle(hwnd);
            // Input is blocked as soon as the lock is created.
            SetEnabled(false);
        }

        public static IDisposable Begin(dynamic application)
        {
            IntPtr hwnd = IntPtr.Zero;
            try
            {
                // Any failure leaves hwnd at zero, which gives a lock that never touches a window.
                if (application != null) hwnd = new IntPtr(Convert.ToInt32(application.ActiveWindow.Hwnd));
            }
            catch (Exception ex) { Diag.Log("WindowInputLock：取宿主窗口失败，不锁输入：" + ex.Message); }
            return new WindowInputLock(hwnd);
        }

        private void SetEnabled(bool enabled)
        {
            if (_hwnd == IntPtr.Zero) return;
            try
            {
                if (_control != null) _control.Enabled = enabled;
                else EnableWindow(_hwnd, enabled);
            }
            catch (Exception ex) { Diag.Log("WindowInputLock：" + (enabled ? "解锁" : "锁定") + "宿主窗口失败：" + ex.Message); }
        }

        public void Dispose()
        {
            // Dispose acts once; later calls do nothing, so the window is re-enabled at most once.
            if (_released) return;
            _released = true;
            SetEnabled(true);
        }
    }

    /// <summary>一个作业的所有改动合成 Word 撤销列表里的一条（UndoRecord 自定义记录）。</summary>
    internal sealed class UndoScope : IDisposable
    {
        /// <summary>
        /// Keyed by document FullName. Because it is static, counts last for the process and are
        /// shared by all scopes.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, int> Counts = new System.Collections.Generic.Dictionary<string, int>();
        private readonly dynamic _record;
        private readonly string _document;

        private UndoScope(dynamic record, string document)
        {
            _record = record;
            _document = document;
        }

        /// <summary>本进程里对这份文档（按 FullName）记下的撤销条目数。</summary>
        public static int CountFor(string fullName)
        {
            int n;
            return fullName != null && Counts.TryGetValue(fullName, out n) ? n : 0;
        }

        public static UndoScope Begin(string name)
        {
            dynamic record = null;
            string document = null;
            try
            {
                dynamic doc = WordBridge.ActiveDocument();
                // The document name is read before the undo record starts, so a failure in
                // StartCustomRecord still leaves the document known and counted.
                if (doc != null) document = Convert.ToString(doc.FullName);
                dynamic app = WordBridge.Application;
                if (app != null)
                {
                    record = app.UndoRecord;
                    record.StartCustomRecord(name);
                }
            }
            catch (Exception ex)
            {
                Diag.Log("UndoScope：宿主不支持自定义撤销记录（" + name + "）：" + ex.Message);
                // With no record, Dispose ends nothing but still counts the scope.
                record = null;
            }
            return new UndoScope(record, document);
        }

        public void Dispose()
        {
            // Counted even when the host gave no undo record; for example, three jobs on one
            // document make CountFor return 3.
            if (_document != null) Counts[_document] = CountFor(_document) + 1;
            if (_record == null) return;
            try { _record.EndCustomRecord(); }
            catch (Exception ex) { Diag.Log("UndoScope：结束撤销记录失败：" + ex.Message); }
        }
    }
}
