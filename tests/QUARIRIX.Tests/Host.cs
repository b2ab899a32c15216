using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Xunit;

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
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "QUARIRIX.Tests.exe");
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + m.DeclaringType.FullName + "." + m.Name)
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Path.GetDirectoryName(exe) };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            var p = Process.Start(psi);
            var output = new System.Text.StringBuilder();
            p.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            p.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            bool done = p.WaitForExit(240000);
            if (!done) p.Kill();
            p.WaitForExit();
            Assert.True(done && p.ExitCode == 0, output.ToString());
            return true;
        }
    }
}
