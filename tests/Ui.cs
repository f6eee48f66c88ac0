using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Power_BI_Helper_Application;
using Power_BI_Helper_Application.Properties;

namespace PowerBIHelper.Tests
{
    /// <summary>
    /// Runs the program's forms on one UI thread with a message loop, as the program does, and
    /// answers the message boxes the code shows: each one is recorded and closed with the answer
    /// the test set in Answer (OK or Yes by default).
    /// </summary>
    public static class Ui
    {
        static Control marshal;
        public static readonly List<string> Messages = new List<string>();
        public static DialogResult Answer = DialogResult.OK;

        static readonly object startLock = new object();

        /// <summary>Starts the UI thread once; not a static constructor, which the thread would wait on.</summary>
        static Control Marshal()
        {
            lock (startLock)
            {
                if (marshal == null) Start();
                return marshal;
            }
        }

        static void Start()
        {
            var ready = new ManualResetEvent(false);
            var thread = new Thread(() =>
            {
                marshal = new Control();
                marshal.CreateControl();
                var timer = new System.Windows.Forms.Timer { Interval = 50 };
                timer.Tick += (o, e) => CloseMessageBoxes();
                timer.Start();
                ready.Set();
                Application.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            ready.WaitOne();
        }

        static void CloseMessageBoxes()
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
            {
                if (f.GetType().Name != "MessageBoxForm") continue;
                string text = f.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                    .Where(x => x.FieldType == typeof(string)).Select(x => (string)x.GetValue(f))
                    .FirstOrDefault(s => !string.IsNullOrEmpty(s) && s != f.Text) ?? f.Text;
                lock (Messages) Messages.Add(text);
                DialogResult answer = Answer;
                if (answer == DialogResult.OK && f.Controls.OfType<Button>().Any(b => b.DialogResult == DialogResult.Yes))
                    answer = DialogResult.Yes;
                f.DialogResult = answer;
                f.Close();
            }
        }

        public static T Run<T>(Func<T> f)
        {
            return (T)Marshal().Invoke(f);
        }

        public static void Run(Action a)
        {
            Marshal().Invoke(a);
        }

        /// <summary>Waits while the UI thread goes on, until the condition (checked there) holds.</summary>
        public static bool WaitUntil(Func<bool> condition, int seconds = 30)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                if (Run(condition)) return true;
                Thread.Sleep(100);
            }
            return false;
        }

        /// <summary>Creates the main window the way Program does, without the start-up form.</summary>
        public static Form1 NewForm()
        {
            return Run(() =>
            {
                Settings.Default.ShowStartup = false;
                Settings.Default.AllowRecordLog = false;
                Settings.Default.BackupChecked = false;
                // Progress windows left by an earlier test would answer for this test's work.
                Application.OpenForms.OfType<Progress>().ToList().ForEach(p => p.Close());
                var form = new Form1();
                form.Show();
                return form;
            });
        }

        public static T Get<T>(object form, string field)
        {
            return (T)form.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static).GetValue(form);
        }

        public static object Call(object form, string method, params object[] args)
        {
            var m = form.GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .First(x => x.Name == method && x.GetParameters().Length == args.Length);
            try
            {
                return m.Invoke(form, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        /// <summary>
        /// Answers the next showing of the program's file dialog as a user would: types the path
        /// into Mono's file name box and presses its Open or Save button.
        /// </summary>
        public static void AnswerFileDialog(FileDialog dialog, string path)
        {
            Func<string, object> field = name => typeof(FileDialog).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
            Run(() =>
            {
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (o, e) =>
                {
                    if (!((Form)field("form")).Visible)
                        return;
                    timer.Stop();
                    ((ComboBox)field("fileNameComboBox")).Text = path;
                    ((Button)field("openSaveButton")).PerformClick();
                };
                timer.Start();
            });
        }

        public static void Click(object form, string button)
        {
            Run(() => Get<Control>(form, button).GetType().GetMethod("PerformClick").Invoke(Get<Control>(form, button), null));
        }
    }
}
