using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using WordStandIn;
using Word = Microsoft.Office.Interop.Word;

namespace GBTHelper.Tests
{
    /// <summary>
    /// The Word stand-in with the add-in loaded, started once on its own UI thread (Word hosts one add-in per
    /// process). Run executes test code on that thread; the dialogs it opens are answered from a timer: each
    /// answer is a button or radio button text (prefix), or a handler that returns true once it has dealt with
    /// the form; with no answer left the form's accept / OK / Yes button is clicked.
    /// </summary>
    internal static class Ui
    {
        private static readonly Control Invoker;
        private static readonly Queue<object> Answers = new Queue<object>();
        private static readonly Dictionary<Form, DateTime> Clicked = new Dictionary<Form, DateTime>();
        private static readonly Dictionary<Form, Button> LastButton = new Dictionary<Form, Button>();

        public static readonly AddInHost Host;
        /// <summary>Caption and text of each modal dialog seen during the last Run.</summary>
        public static readonly List<string> Dialogs = new List<string>();
        /// <summary>Type names of every form shown since the host started.</summary>
        public static readonly List<string> FormsSeen = new List<string>();

        static Ui()
        {
            Env.Init();
            Control invoker = null;
            AddInHost host = null;
            Exception failure = null;
            var ready = new ManualResetEvent(false);
            var thread = new Thread(() =>
            {
                try
                {
                    invoker = new Control();
                    invoker.CreateControl();
                    var timer = new System.Windows.Forms.Timer { Interval = 150 };
                    timer.Tick += delegate { try { Answer(); } catch (Exception) { } };
                    timer.Start();
                    host = AddInHost.Start();
                }
                catch (Exception ex) { failure = ex; }
                ready.Set();
                Application.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            if (!ready.WaitOne(TimeSpan.FromMinutes(2))) throw new TimeoutException("add-in host did not start; open forms: " + OpenForms());
            if (failure != null) throw failure;
            Invoker = invoker;
            Host = host;
        }

        public static Word.Application App { get { return Host.Application; } }

        public static T Run<T>(Func<T> body, params object[] answers)
        {
            lock (Answers)
            {
                Answers.Clear();
                foreach (object a in answers) Answers.Enqueue(a);
                Dialogs.Clear();
            }
            return Read(body);
        }

        /// <summary>Runs on the UI thread and keeps the dialogs seen so far; fails with the open forms after two minutes.</summary>
        public static T Read<T>(Func<T> body)
        {
            T result = default(T);
            ExceptionDispatchInfo error = null;
            IAsyncResult call = Invoker.BeginInvoke((MethodInvoker)delegate
            {
                try { result = body(); }
                catch (Exception ex) { error = ExceptionDispatchInfo.Capture(ex); }
            });
            Await(call, TimeSpan.FromMinutes(2), "UI thread busy");
            Invoker.EndInvoke(call);
            // A dialog that the body ran under (one the add-in opened from a timer) belongs to this call: wait until it is answered.
            for (int i = 0; ; i++)
            {
                IAsyncResult open = Invoker.BeginInvoke((Func<bool>)(() => Application.OpenForms.Cast<Form>().Any(f => f.Visible && f.Modal)));
                Await(open, TimeSpan.FromSeconds(30), "UI thread busy");
                if (!(bool)Invoker.EndInvoke(open)) break;
                if (i == 200) throw new TimeoutException("dialog left unanswered; open forms: " + OpenForms());
                Thread.Sleep(50);
            }
            if (error != null) error.Throw();
            return result;
        }

        /// <summary>Fails with the open forms named when the call has not finished within the limit.</summary>
        private static void Await(IAsyncResult call, TimeSpan limit, string what)
        {
            if (!call.AsyncWaitHandle.WaitOne(limit)) throw new TimeoutException(what + "; open forms: " + OpenForms());
        }

        private static string OpenForms()
        {
            return string.Join(" | ", Application.OpenForms.Cast<Form>().ToList().Select(f => f.GetType().Name + " [" + f.Text + "] modal=" + f.Modal + " visible=" + f.Visible));
        }

        public static void Run(Action body, params object[] answers)
        {
            Run<object>(() => { body(); return null; }, answers);
        }

        /// <summary>A ribbon click as Word makes it.</summary>
        public static void Click(string id, params object[] answers)
        {
            Run(() => Host.Click(id), answers);
        }

        /// <summary>Lets the UI thread's own loop run for a while (timers, work posted back to it).</summary>
        public static void Wait(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
        }

        public static IEnumerable<Control> All(Control root)
        {
            foreach (Control c in root.Controls)
            {
                yield return c;
                foreach (Control d in All(c)) yield return d;
            }
        }

        private static void Answer()
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
            {
                if (!f.Visible) continue;
                string type = f.GetType().Name;
                if (!FormsSeen.Contains(type)) FormsSeen.Add(type);
                if (!f.Modal) continue;
                bool first = !Clicked.ContainsKey(f);
                if (first) lock (Answers) Dialogs.Add(f.Text + "：" + Describe(f));
                else if ((DateTime.Now - Clicked[f]).TotalMilliseconds < 600) continue;
                Button button;
                bool handled = TakeAnswer(f, out button);
                if (!handled && button == null)
                {
                    Button again;
                    if (!first)
                    {
                        // A click can be lost (a dialog opening over it, a form not yet shown): click again.
                        bool waiting;
                        lock (Answers) waiting = Answers.Count > 0;
                        if (!waiting && (DateTime.Now - Clicked[f]).TotalSeconds > 1.5 && LastButton.TryGetValue(f, out again)) button = again;
                        else continue;
                    }
                    else
                    {
                        List<Button> buttons = All(f).OfType<Button>().Where(b => b.Visible).ToList();
                        button = (f.AcceptButton as Button) ?? buttons.FirstOrDefault(b => b.DialogResult == DialogResult.OK || b.DialogResult == DialogResult.Yes) ?? buttons.FirstOrDefault();
                    }
                }
                Clicked[f] = DateTime.Now;
                if (handled) continue;
                if (button == null) { f.BeginInvoke((MethodInvoker)f.Close); continue; }
                LastButton[f] = button;
                Button chosen = button;
                f.BeginInvoke((MethodInvoker)delegate { chosen.PerformClick(); });
            }
        }

        /// <summary>Takes the answers that fit this form: radio buttons to check, then a button to click or a handler.</summary>
        private static bool TakeAnswer(Form f, out Button button)
        {
            button = null;
            lock (Answers)
            {
                while (Answers.Count > 0)
                {
                    object a = Answers.Peek();
                    var handler = a as Func<Form, bool>;
                    if (handler != null)
                    {
                        if (!handler(f)) return false;
                        Answers.Dequeue();
                        return true;
                    }
                    string text = (string)a;
                    RadioButton radio = All(f).OfType<RadioButton>().FirstOrDefault(r => r.Text == text);
                    if (radio != null) { radio.Checked = true; Answers.Dequeue(); continue; }
                    button = All(f).OfType<Button>().FirstOrDefault(b => b.Visible && b.Text.Replace("&", "").StartsWith(text, StringComparison.Ordinal));
                    if (button != null) Answers.Dequeue();
                    return false;
                }
            }
            return false;
        }

        private static string Describe(Form f)
        {
            var sb = new StringBuilder();
            foreach (Control c in All(f)) if ((c is Label || c is TextBox) && !string.IsNullOrEmpty(c.Text)) sb.Append(c.Text).Append(' ');
            // Mono's message box paints its text from a field.
            foreach (FieldInfo fi in f.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                if (fi.FieldType == typeof(string) && fi.DeclaringType == f.GetType()) sb.Append((string)fi.GetValue(f)).Append(' ');
            return sb.ToString().Replace("\r\n", " ").Trim();
        }
    }
}
