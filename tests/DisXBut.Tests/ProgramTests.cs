/*
 * runs the built program as a child process in a throwaway folder and checks its exit code, its
 * traced output and any launched.txt it leaves behind. NewFolder prepares the folder and Start
 * launches any process there, with the folder first on PATH. Run ties them together and presses OK
 * on an expected dialog with xdotool. Each test builds its own folder, so no state is shared
 * between tests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

namespace DisXBut.Tests
{
    // runs DisXBut.exe under mono in a fresh folder, as its users do;
    // one class, so that no two dialogs are up at the same time
    public class ProgramTests
    {
        /// <summary>
        /// one bound for every wait: program exit, the dialog search and chmod, so a stuck run
        /// fails after 30 seconds instead of hanging.
        /// </summary>
        private const int WAIT_MS = 30000;
        /// <summary>
        /// the first two lines show up as x=100 and y=50 in the MoveWindow trace; the shell line
        /// writes launched.txt, which the tests read to tell whether a launch happened.
        /// </summary>
        private const string LAUNCH_INI = "100\n50\n500\n/bin/sh\n-c \"echo started > launched.txt\"\n";

        /// <summary>
        /// the "N" Guid format gives a fresh name on each call; a null ini leaves DISXBUT.INI out,
        /// which the safe-mode test needs.
        /// </summary>
        private static string NewFolder(string ini)
        {
            string dir = Path.Combine(Path.GetTempPath(), "disxbut-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string build = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string name in new[] { "DisXBut.exe", "libUser32.so" })
            {
                if (File.Exists(Path.Combine(build, name)))
                {
                    File.Copy(Path.Combine(build, name), Path.Combine(dir, name));
                }
            }
            if (ini != null)
            {
                File.WriteAllText(Path.Combine(dir, "DISXBUT.INI"), ini);
            }
            return dir;
        }

        private static Process Start(string file, string args, string dir)
        {
            // UseShellExecute must be false for output redirection and for the PATH change below
            // to reach the child.
            var info = new ProcessStartInfo(file, args)
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8,
            };
            // a dosbox put in the folder is found first on the PATH
            info.EnvironmentVariables["PATH"] = dir + ":" + info.EnvironmentVariables["PATH"];
            return Process.Start(info);
        }

        // runs the program, answers its dialog with OK when one is expected, gives the exit code
        // and the output: the User32 stand-in's calls, and mono's trace of the dialog's message
        private static int Run(string dir, string args, bool dialog, out string output)
        {
            // the trace is limited to ShowErrorMessage, so the dialog's message text lands in the
            // captured output.
            using (Process program = Start("mono", "--trace=M:DisXBut.ErrorLog:ShowErrorMessage DisXBut.exe " + args, dir))
            {
                try
                {
                    if (dialog)
                    {
                        // --sync blocks until a window named Chyba exists; %1 sends Return to the
                        // first match.
                        using (Process ok = Start("xdotool", "search --sync --name Chyba key --window %1 Return", dir))
                        {
                            if (!ok.WaitForExit(WAIT_MS))
                            {
                                // kill the searcher and throw so the test fails instead of waiting
                                // on it forever.
                                ok.Kill();
                                throw new TimeoutException("no dialog");
                            }
                        }
                    }
                    Assert.True(program.WaitForExit(WAIT_MS), "the program did not end");
                    output = program.StandardError.ReadToEnd() + program.StandardOutput.ReadToEnd();
                    return program.ExitCode;
                }
                finally
                {
                    // on a failed assert or a timeout, the program is killed so it cannot leave a
                    // dialog up for the next test.
                    if (!program.HasExited)
                    {
                        program.Kill();
                    }
                }
            }
        }

        [Theory]
        [InlineData("x", LAUNCH_INI, 0, "Chybný parametr!")]
        [InlineData("$ $", LAUNCH_INI, 0, "Chybný počet parametrů!")]
        [InlineData("$", "75\n25\n1000\n", 1, "DISXBUT.INI je pravděpodobně poškozen.")]
        public void ErrorShowsDialog(string args, string ini, int exitCode, string message)
        {
            string dir = NewFolder(ini);
            string output;
            Assert.Equal(exitCode, Run(dir, args, true, out output));
            Assert.Contains(message, output);
            // an error must stop the launch.
            Assert.False(File.Exists(Path.Combine(dir, "launched.txt")));
        }

        [Fact]
        public void LaunchRemovesMenuItemAndMovesWindow()
        {
            string dir = NewFolder(LAUNCH_INI);
            string output;
            Assert.Equal(0, Run(dir, "$", false, out output));
            Assert.Equal("started", File.ReadAllText(Path.Combine(dir, "launched.txt")).Trim());
            Assert.Contains("RemoveMenu(hMenu=0, nPosition=6, wFlags=1024)", output);
            // the trailing comma leaves the rest of the call unchecked.
            Assert.Contains("MoveWindow(hWnd=0, x=100, y=50, cx=640, cy=400,", output);
        }

        [Fact]
        public void SafeModeStartsDosBoxOnDefaults()
        {
            string dir = NewFolder(null);
            // with no ini, the script found first on PATH stands in for dosbox and leaves the same
            // launched.txt.
            File.WriteAllText(Path.Combine(dir, "dosbox"), "#!/bin/sh\necho started > launched.txt\n");
            Start("chmod", "+x dosbox", dir).WaitForExit(WAIT_MS);
            string output;
            Assert.Equal(0, Run(dir, "$", false, out output));
            Assert.Equal("started", File.ReadAllText(Path.Combine(dir, "launched.txt")).Trim());
            Assert.Contains("MoveWindow(hWnd=0, x=" + DOSBoxServices.X_POSITION + ", y=" + DOSBoxServices.Y_POSITION + ",", output);
        }

        [Fact]
        public void ZeroOrNonNumberPositionFallsBackToDefault()
        {
            // x of 0 and y of "abc" must each give the default position.
            string dir = NewFolder("0\nabc\n0\n/bin/true\n");
            string output;
            Assert.Equal(0, Run(dir, "$", false, out output));
            Assert.Contains("MoveWindow(hWnd=0, x=" + DOSBoxServices.X_POSITION + ", y=" + DOSBoxServices.Y_POSITION + ",", output);
        }
    }
}
