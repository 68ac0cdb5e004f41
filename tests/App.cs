/*
 * Starts the built program under mono as a separate process and drives it through xdotool clicks,
 * typing and key presses. Each test creates its own App and disposes it, so every test gets a
 * fresh program instance. Parallel runs are switched off because all instances share one display
 * and the same folders next to the executable. The program's standard output is collected in the
 * background so tests can wait for the messages it prints. Windows are found by exact title, and
 * controls are reached at fixed pixel offsets inside them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tempSolution.Tests
{
    // Runs the built program as its own process on the test's X display and drives it with xdotool, as a user does.
    sealed class App : IDisposable
    {
        static readonly string TestDir = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// For a base directory such as tests/bin/Debug/net48/, going up four levels gives the
        /// folder that holds tests and src.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(TestDir, "../../../.."));
        /// <summary>
        /// Takes the build configuration from the test output path, so a Debug test run targets
        /// src/bin/Debug/net48.
        /// </summary>
        public static readonly string Dir = Path.Combine(Root, "src/bin", Path.GetFileName(Path.GetFullPath(Path.Combine(TestDir, ".."))), "net48");

        readonly Process process;
        readonly StringBuilder output = new StringBuilder();
        public readonly string Window;

        public App()
        {
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(Dir, "tempSolution.exe") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true
            };
            // Putting the stubs folder first on PATH makes the program pick up any tool found
            // there ahead of the system one.
            start.EnvironmentVariables["PATH"] = Path.Combine(Root, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH");
            process = Process.Start(start);
            // The handler runs on another thread, so appends and reads of output both take the
            // same lock.
            process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            // The constructor blocks until the main window is visible, so tests can click it
            // immediately.
            Window = WaitWindow("Merging Audio/Video tool");
        }

        // Empties a folder of its files, then writes a small file under each name into it; returns the folder.
        public static string Fill(string folder, params string[] names)
        {
            foreach (string file in Directory.GetFiles(folder))
                File.Delete(file);
            foreach (string name in names)
                File.WriteAllText(Path.Combine(folder, name), name);
            return folder;
        }

        public bool Running => !process.HasExited;

        public string Output { get { lock (output) return output.ToString(); } }

        public static string Run(string file, string arguments)
        {
            var start = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (var run = Process.Start(start))
            {
                // Reading all output before WaitForExit keeps the child from blocking on a full
                // pipe, and Trim makes "no output" compare equal to "".
                string text = run.StandardOutput.ReadToEnd();
                run.WaitForExit();
                return text.Trim();
            }
        }

        static string Xdotool(string arguments) => Run("xdotool", arguments);

        static void Until(Func<bool> done, string what)
        {
            // 600 tries of 100 ms give about a minute, and done is checked once more so a
            // condition met during the last sleep still passes.
            for (int i = 0; i < 600 && !done(); i++)
                Thread.Sleep(100);
            Assert.True(done(), "timed out waiting for " + what);
        }

        // Waits for a visible top-level window with exactly this title, then lets it settle so that clicks land.
        public string WaitWindow(string title)
        {
            string found = "";
            // The ^ and $ anchors force an exact title match, and found keeps the last search
            // result; xdotool prints nothing when no window matches.
            Until(() => (found = Xdotool($"search --maxdepth 1 --onlyvisible --name \"^{title}$\"")) != "", title);
            Thread.Sleep(1000);
            // xdotool prints one window id per line, and only the first is used.
            return found.Split('\n')[0];
        }

        public void WaitOutput(string text) => Until(() => Output.Contains(text), text);

        public void Click(string window, int x, int y) => Xdotool($"mousemove --window {window} {x} {y} click 1");

        public void Type(string text) => Xdotool($"type \"{text}\"");

        public void Key(string keys) => Xdotool("key " + keys);

        static int[] Size(string window)
        {
            // Takes the third line of the geometry output, keeps the text after its colon and
            // splits it at 'x' into width and height.
            string[] size = Xdotool("getwindowgeometry " + window).Split('\n')[2].Split(':')[1].Trim().Split('x');
            return new[] { int.Parse(size[0]), int.Parse(size[1]) };
        }

        // Closes a message box through its OK button.
        public void Ok(string title)
        {
            string box = WaitWindow(title);
            int[] size = Size(box);
            // Clicks at the horizontal centre, 20 px above the bottom edge, where the box's OK
            // button is expected.
            Click(box, size[0] / 2, size[1] - 20);
        }

        // Types a full path into a file dialog's "File name" box and accepts it.
        public void Pick(string title, string path)
        {
            string dialog = WaitWindow(title);
            // The file name box is expected 309 px from the left and 49 px above the dialog's
            // bottom edge.
            Click(dialog, 309, Size(dialog)[1] - 49);
            Type(path);
            Key("Return");
        }

        public void Dispose()
        {
            // WaitForExit follows the kill so the next test cannot overlap a program that is still
            // shutting down.
            if (!process.HasExited)
                process.Kill();
            process.WaitForExit();
        }
    }
}
