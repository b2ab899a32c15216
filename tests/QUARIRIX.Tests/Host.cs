using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Xunit;

// The jobs share the trainer's fixed port: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QUARIRIX.Tests
{
    /// <summary>
    /// The program reads its files beside the running executable, so each job runs in a process
    /// of its own started from this test assembly (which the build puts beside those files): the
    /// test asks Remote, which starts "mono QUARIRIX.Tests.exe Class.Method" and checks its result;
    /// there Main runs the same method against a fresh App.
    /// </summary>
    public static class Host
    {
        public static App App;

        public static int Main(string[] args)
        {
            int dot = args[0].LastIndexOf('.');
            Type t = typeof(Host).Assembly.GetType(args[0].Substring(0, dot));
            try
            {
                using (App = new App())
                    t.GetMethod(args[0].Substring(dot + 1)).Invoke(Activator.CreateInstance(t), null);
                Console.WriteLine("PASSED");
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine((e is TargetInvocationException ? e.InnerException : e).ToString());
                return 1;
            }
        }

        /// <summary>In the test run: runs the calling test in its own process and returns true.</summary>
        public static bool Remote()
        {
            if (App != null) return false;
            MethodBase m = new StackFrame(1).GetMethod();
            Run(m.DeclaringType.FullName + "." + m.Name);
            return true;
        }

        /// <summary>Runs the job Class.Method in a process of its own and checks that it passed.</summary>
        public static void Run(string job)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "QUARIRIX.Tests.exe");
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + job);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = psi.RedirectStandardError = true;
            psi.WorkingDirectory = Path.GetDirectoryName(exe);
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            // the web only through the stand-in's port: where it does not run, the lock check's calls are refused at once
            psi.EnvironmentVariables["http_proxy"] = "http://127.0.0.1:" + WebTests.Port;
            var p = Process.Start(psi);
            var output = new System.Text.StringBuilder();
            p.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            p.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            // Mono may also hang while it finalises forms after the job has passed: then it gets 15 s.
            Func<bool> passed = () => { lock (output) return output.ToString().Contains("PASSED\n"); };
            var sw = Stopwatch.StartNew();
            while (!p.WaitForExit(500) && sw.ElapsedMilliseconds < 240000)
                if (passed()) { p.WaitForExit(15000); break; }
            bool done = p.HasExited || passed();
            if (!p.HasExited) p.Kill();
            p.WaitForExit(5000);
            string text;
            lock (output) text = output.ToString();
            // A job that dies leaves its trainer behind: it is stopped here.
            foreach (string l in text.Split('\n'))
                if (l.StartsWith("TRAINER ")) try { Process.GetProcessById(int.Parse(l.Substring(8))).Kill(); } catch (Exception) { }
            Assert.True(done && (text.Contains("PASSED\n") || p.ExitCode == 0), text);
        }
    }
}
