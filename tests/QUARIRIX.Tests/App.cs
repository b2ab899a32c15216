using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace QUARIRIX.Tests
{
    /// <summary>
    /// QUARIRIX as a user starts it: the stand-in trainer on 127.0.0.1, Form1 on its own UI
    /// thread, Wi-Fi picked in the connection dialog. Message boxes are answered by Answer.
    /// </summary>
    public sealed class App : IDisposable
    {
        public Form1 F;
        public Process Trainer;
        readonly List<string> log = new List<string>();
        readonly Thread ui;
        /// <summary>What the next message box is answered with (its button text).</summary>
        public volatile string Answer = "No";
        public readonly List<string> Boxes = new List<string>();
        /// <summary>Typed into a file dialog that the program opens without a file name of its own.</summary>
        public volatile string FileName;
        /// <summary>Exceptions thrown on the UI thread.</summary>
        public readonly List<string> Errors = new List<string>();

        public static string Root
        {
            get
            {
                string d = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(d, "QUARIRIX.slnx"))) d = Path.GetDirectoryName(d.TrimEnd('/'));
                return d;
            }
        }

        public App()
        {
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            foreach (string d in new[] { "C:/QUARIRIX/QUARIRIX/AlvoZo", "C:/QUARIRIX/QUARIRIX/MagDays", "C:/QUARIRIX/LOG/" + DateTime.Now.Day + "_" + DateTime.Now.Month, "data", "TEMP" }) Directory.CreateDirectory(d);
            Trainer = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(Root, "stubs/trainer/bin/Debug/net48/trainer.exe") + "\" --name MD-TEST01 --table GDATA30J.txt")
            { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
            Trainer.OutputDataReceived += (s, e) => { if (e.Data != null) lock (log) log.Add(e.Data); };
            Trainer.BeginOutputReadLine();
            Console.WriteLine("TRAINER " + Trainer.Id);
            Thread.Sleep(1500);
            var ready = new ManualResetEvent(false);
            ui = new Thread(() =>
            {
                Application.ThreadException += (s, e) => { lock (Errors) Errors.Add(e.Exception.ToString()); };
                var watch = new System.Windows.Forms.Timer { Interval = 200 };
                watch.Tick += (s, e) => Watch();
                watch.Start();
                F = new Form1();
                F.Shown += (s, e) => ready.Set(); // by then Invoke reaches this thread (under Mono not yet at Load)
                Application.Run(F);
            }, 16 << 20); // libgdiplus decodes images deep on the stack
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            Assert.True(ready.WaitOne(60000), "main window did not open");
        }

        void Watch()
        {
            // The last opened window first, one per tick: a question a file dialog asks is answered before the dialog is clicked again.
            foreach (Form f in Application.OpenForms.Cast<Form>().Reverse().ToList())
            {
                FormCONN c = f as FormCONN;
                if (c != null) { c.buttonWiFi.PerformClick(); return; }
                if (!f.Visible) continue;
                // File dialogs: the file name is set before they open; the accept button takes it, after this tick.
                Button ok = Controls(f).OfType<Button>().FirstOrDefault(x => x.Text.Replace("&", "").Replace("_", "") == "Save" || x.Text.Replace("&", "").Replace("_", "") == "Open");
                if (f.GetType().Name != "MessageBoxForm" && ok != null)
                {
                    ComboBox name = Controls(f).OfType<ComboBox>().FirstOrDefault(x => x.DropDownStyle != ComboBoxStyle.DropDownList);
                    if (FileName != null && name != null && name.Text == "") name.Text = FileName;
                    f.BeginInvoke((Action)ok.PerformClick);
                    return;
                }
                if (f.GetType().Name != "MessageBoxForm") continue;
                lock (Boxes) Boxes.Add(f.Text);
                // A file dialog's own question (overwrite?) is accepted.
                Button b = Controls(f).OfType<Button>().FirstOrDefault(x => x.Text.Replace("&", "") == Answer) ?? Controls(f).OfType<Button>().FirstOrDefault(x => x.Text == "OK") ?? Controls(f).OfType<Button>().First();
                b.PerformClick();
                return;
            }
        }

        static IEnumerable<Control> Controls(Control c)
        {
            foreach (Control x in c.Controls) { yield return x; foreach (Control y in Controls(x)) yield return y; }
        }

        /// <summary>Sends a line to the trainer's standard input (rpm 90, speed 30, key +...).</summary>
        public void Rider(string line) { Trainer.StandardInput.WriteLine(line); Trainer.StandardInput.Flush(); }

        public string[] TrainerLog { get { lock (log) return log.ToArray(); } }
        public void ClearLog() { lock (log) log.Clear(); }

        /// <summary>Waits until the trainer has printed a line containing text.</summary>
        public bool WaitLog(string text, int ms = 10000)
        {
            var sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < ms) { if (TrainerLog.Any(l => l.Contains(text))) return true; Thread.Sleep(100); }
            return false;
        }

        public bool WaitUntil(Func<bool> cond, int ms = 10000)
        {
            var sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < ms) { if (Do(cond)) return true; Thread.Sleep(100); }
            return false;
        }

        public T Do<T>(Func<T> f) { return (T)F.Invoke(f); }
        public void Do(Action a) { F.Invoke(a); }

        const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        public object Get(string name)
        {
            FieldInfo fi = typeof(Form1).GetField(name, All);
            return Do(() => fi.GetValue(F));
        }
        public void Set(string name, object v)
        {
            FieldInfo fi = typeof(Form1).GetField(name, All);
            Do(() => fi.SetValue(F, v));
        }
        public object Call(string name, params object[] args)
        {
            MethodInfo mi = typeof(Form1).GetMethod(name, All);
            return Do(() => mi.Invoke(F, args));
        }
        /// <summary>A static field of TestEra.eradll (internal to QUARIRIX).</summary>
        public static object Era(string name) { return typeof(Form1).Assembly.GetType("TestEra.eradll").GetField(name, All).GetValue(null); }
        public static void Era(string name, object v) { typeof(Form1).Assembly.GetType("TestEra.eradll").GetField(name, All).SetValue(null, v); }
        public T Ctl<T>(string name) where T : class { return Get(name) as T; }

        public void Dispose()
        {
            try { Answer = "Yes"; Do(() => F.Close()); } catch { }
            try { Trainer.Kill(); } catch { }
        }
    }

}
