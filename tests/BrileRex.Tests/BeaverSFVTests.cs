using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace BrileRex.Tests
{
    /// <summary>
    /// Runs BeaverSFV.exe as its users do: under Mono in a terminal (script gives it a pty), keys typed in.
    /// </summary>
    public class BeaverSFVTests
    {
        const string AltX = "\u001bx";

        [Fact]
        public void NoArgumentChecksTheProgramsFolderAndReportsErrors()
        {
            string folder = NewCheckFolder();
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            {
                if (Regex.IsMatch(file, @"\.(exe|dll|config|sql)$"))
                    File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }

            string screen = Run(Path.Combine(folder, "BeaverSFV.exe"), null, HashTests.NewFolder(), "Waiting to exit", "a", "ALT+X", AltX);

            Assert.Equal("4", Last(screen, "File  count: "));
            Assert.Equal("2", Last(screen, "Error count: "));
            Assert.Contains("Finished but with errors", screen);
            Assert.Matches(@"Progress \(file 3 of 3\):  \[#+\] 100%", screen);
            Assert.Contains(Path.Combine(folder, "sub", "bad.bin") + " has a bad checksum", screen);
            Assert.Contains(Path.Combine(folder, "sub", "missing.bin") + " is missing", screen);
        }

        [Fact]
        public void SingleSfvChecksThatFileAlone()
        {
            string folder = NewCheckFolder();
            // relative to the folder the program is started in
            string relative = Regex.Replace(Environment.CurrentDirectory.TrimEnd('/'), "/[^/]+", "../") + folder.Substring(1);

            string screen = Run(null, Path.Combine(relative, "good.sfv"), HashTests.NewFolder(), "Waiting to exit", "a");

            Assert.Equal("1", Last(screen, "File  count: "));
            Assert.Equal("0", Last(screen, "Error count: "));
            Assert.Contains("Finished without any errors", screen);
        }

        [Fact]
        public void SecondRunSkipsTheSfvThatPassed()
        {
            string folder = NewCheckFolder();
            string dataHome = HashTests.NewFolder();

            Run(null, folder, dataHome, "Waiting to exit", "a", "ALT+X", AltX);
            string screen = Run(null, folder, dataHome, "Waiting to exit", "a", "ALT+X", AltX);

            Assert.Equal("3", Last(screen, "File  count: "));
            Assert.Equal("2", Last(screen, "Error count: "));
        }

        [Fact]
        public void MissingFolderShowsTheDebugLine()
        {
            string screen = Run(null, Path.Combine(HashTests.NewFolder(), "gone"), HashTests.NewFolder(), "NotFoundException", "a");

            Assert.Contains("DirectoryNotFoundException: ", screen);
        }

        /// <summary>
        /// good.sfv (one good file, braces in its name) at the top, sub/bad.sfv with a good, a bad and a missing file.
        /// </summary>
        static string NewCheckFolder()
        {
            string folder = HashTests.NewFolder();
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "{good}.bin"), "123456789");
            File.WriteAllText(Path.Combine(folder, "good.sfv"), "{good}.bin CBF43926\n");
            File.WriteAllText(Path.Combine(folder, "sub", "ok.bin"), "123456789");
            File.WriteAllText(Path.Combine(folder, "sub", "bad.bin"), "12345678");
            File.WriteAllText(Path.Combine(folder, "sub", "bad.sfv"), "ok.bin CBF43926\nbad.bin CBF43926\nmissing.bin CBF43926\n");
            return folder;
        }

        /// <summary>
        /// Runs the program, types each key once its screen shows the text before it, and returns the screen output
        /// without its terminal codes.
        /// </summary>
        static string Run(string exe, string argument, string dataHome, params string[] waitsAndKeys)
        {
            exe = exe ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BeaverSFV.exe");
            ProcessStartInfo psi = new ProcessStartInfo("script", "-qfec \"stty rows 30 cols 120; exec mono '" + exe + "'" + (argument == null ? "" : " '" + argument + "'") + "\" /dev/null");
            psi.UseShellExecute = false;
            psi.RedirectStandardInput = true;
            psi.RedirectStandardOutput = true;
            psi.EnvironmentVariables["TERM"] = "xterm";
            psi.EnvironmentVariables["XDG_DATA_HOME"] = dataHome;
            Process process = Process.Start(psi);
            StringBuilder output = new StringBuilder();
            Thread reader = new Thread(delegate()
            {
                char[] buffer = new char[4096];
                int read;
                while ((read = process.StandardOutput.Read(buffer, 0, buffer.Length)) > 0)
                {
                    lock (output) { output.Append(buffer, 0, read); }
                }
            });
            reader.Start();

            for (int i = 0; i < waitsAndKeys.Length; i += 2)
            {
                DateTime until = DateTime.Now.AddSeconds(60);
                while (!Screen(output).Contains(waitsAndKeys[i]))
                {
                    Assert.True(DateTime.Now < until && !process.HasExited, "no '" + waitsAndKeys[i] + "' on the screen:\n" + Screen(output));
                    Thread.Sleep(100);
                }
                process.StandardInput.Write(waitsAndKeys[i + 1]);
                process.StandardInput.Flush();
            }
            Assert.True(process.WaitForExit(30000), "the program did not exit:\n" + Screen(output));
            reader.Join();
            Assert.Equal(0, process.ExitCode);
            return Screen(output);
        }

        static string Screen(StringBuilder output)
        {
            lock (output) { return Regex.Replace(output.ToString(), @"\u001b(\[[0-9;?]*[A-Za-z]|[=>])|\r", ""); }
        }

        static string Last(string screen, string label)
        {
            int start = screen.LastIndexOf(label) + label.Length;
            return screen.Substring(start, screen.IndexOf('\n', start) - start);
        }
    }
}
