/*
 * Console front end that verifies the entries listed in SFV files. Main resolves the optional
 * argument, moves the current directory to the executable's folder and draws a fixed screen
 * layout. It then starts a below-normal-priority worker thread that either checks one .sfv file or
 * walks a folder tree, and polls CanExit until the worker is done. The worker skips SFV files the
 * database already lists and runs SFVFile.CheckFiles, whose progress events drive the screen
 * helpers and the Reporter counters. Fully passing files are recorded in the database. Each screen
 * helper owns fixed console rows.
 */
using System;
using System.Threading;
using System.IO;
using System.Reflection;
using BrileRex.Hash;
using BrileRex.ConsoleControls;

namespace BrileRex.Applications.BeaverSFV
{
    class Program
    {
        public const string Version = "1.2";
        /// <summary>
        /// Written by the worker thread when it finishes or cannot start its scan; the main thread
        /// polls it to know when to wait for a key.
        /// </summary>
        private static bool CanExit;

        private static ConsoleProgressBar fileProgress;
        private static ConsoleProgressBar sfvFileProgress;

        /// <summary>
        /// On Ctrl+C this clears the screen without showing the report. The event is not cancelled,
        /// so the process then ends.
        /// </summary>
        protected static void CancelHandler(object sender, ConsoleCancelEventArgs args)
        {
            Reporter.EndCall(false);
        }

        /// <summary>
        /// Writes the label on row 4 and blanks three window-width lines from row 5 before writing,
        /// so a long path that wrapped over up to three lines on the previous call is fully erased.
        /// The SFV file and current file helpers below follow the same pattern on rows 8–9 and
        /// 12–13.
        /// </summary>
        private static void SetCurrentFolder(string FolderName)
        {
            Console.SetCursorPosition(0, 4);
            Console.WriteLine("Current folder:");
            Console.SetCursorPosition(0, 5);
            Console.Write(new string(' ', Console.WindowWidth));
            Console.Write(new string(' ', Console.WindowWidth));
            Console.Write(new string(' ', Console.WindowWidth));
            Console.SetCursorPosition(0, 5);
            Console.WriteLine(FolderName);
        }

        private static void SetCurrentSFVFile(string fileName)
        {
            Console.SetCursorPosition(0, 8);
            Console.WriteLine("Current sfv file:");
            Console.SetCursorPosition(0, 9);
            Console.Write(new string(' ', Console.WindowWidth));
            Console.Write(new string(' ', Console.WindowWidth));
            Console.Write(new string(' ', Console.WindowWidth));
            Console.SetCursorPosition(0, 9);
            Console.WriteLine(fileName);
        }

        private static void SetCurrentFile(string fileName, long fileSize)
        {
            Console.SetCursorPosition(0, 12);
            Console.WriteLine("Current file:");
            Console.SetCursorPosition(0, 13);
            Console.Write(new string(' ', Console.WindowWidth));
            Console.Write(new string(' ', Console.WindowWidth));
            Console.Write(new string(' ', Console.WindowWidth));
            Console.SetCursorPosition(0, 13);
            // A size of 0 prints only the name, which is how callers blank this row. For example,
            // 5,242,880 bytes shows as "(5.00 MiB)".
            if (fileSize > 0)
            {
                Console.WriteLine("{0} ({1:F} MiB)", fileName, fileSize / 1024.0 / 1024.0);
            }
            else
            {
                Console.WriteLine(fileName);
            }

        }

        private static void SetCurrentSFVFileProgress(long value, long maxValue)
        {
            // The label is rebuilt on every call, for example "Progress (file 3 of 10): ", on the
            // bar placed at row 10.
            sfvFileProgress.Text = string.Format("Progress (file {0} of {1}): ", value, maxValue);
            sfvFileProgress.Value = value;
            sfvFileProgress.MaxValue = maxValue;
            sfvFileProgress.Render();
        }

        private static void SetCurrentFileProgress(long value, long maxValue)
        {
            fileProgress.Value = value;
            fileProgress.MaxValue = maxValue;
            fileProgress.Render();
        }

        private static void SetSpeedStats(double speed)
        {
            Console.SetCursorPosition(0, 17);
            // Bytes per second are converted to MiB per second. The trailing spaces cover leftover
            // characters from a longer earlier value on row 17.
            Console.WriteLine("Hashspeed: {0:F} MiB/second                      ", speed / 1024.0 / 1024.0);
            Console.WriteLine();
        }

        private static void SetCurrentAction(string Action)
        {
            Console.SetCursorPosition(0, 2);
            Console.Write(new string(' ', Console.WindowWidth));
            Console.SetCursorPosition(0, 2);
            Console.WriteLine("Action: {0}", Action);
            Console.WriteLine();
        }

        /// <summary>
        /// 0 prints a red "Failed", 1 a green "Success", and 2 blanks the status; any other value
        /// writes nothing. Trailing spaces erase longer earlier text, and the colour is always
        /// reset to gray afterwards.
        /// </summary>
        private static void SetLastFileStatus(int Success)
        {
            Console.SetCursorPosition(0, 16);
            if (Success == 0)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("Last file: Failed          ");
            }
            else if (Success == 1)
            {
                Console.ForegroundColor = ConsoleColor.Green;
                Console.WriteLine("Last file: Success          ");
            }
            else if (Success == 2)
            {
                Console.ForegroundColor = ConsoleColor.Gray;
                Console.WriteLine("Last file:                       ");
            }
            Console.ForegroundColor = ConsoleColor.Gray;
        }

        /// <summary>
        /// Writes the file count on row 18 and the error count on row 19, with the error number
        /// shown in red only when it is above zero.
        /// </summary>
        private static void SetFileStats(long Errors, long Files)
        {
            Console.SetCursorPosition(0, 18);
            Console.WriteLine("File  count: " + Files);
            
            if (Errors > 0)
            {
                Console.Write("Error count: ");
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine(Errors);
                Console.ForegroundColor = ConsoleColor.Gray;
            }
            else
            {
                Console.WriteLine("Error count: " + Errors);
            }
        }

        /// <summary>
        /// Writes to row 22 and leaves the foreground colour cyan for later output.
        /// </summary>
        public static void SetDebug(string Data)
        {
            Console.SetCursorPosition(0, 22);
            Console.ForegroundColor = ConsoleColor.Cyan;
            Console.WriteLine(Data);
        }

        static void Main(string[] args)
        {
            
            Console.CancelKeyPress += new ConsoleCancelEventHandler(CancelHandler);
            // A relative argument must be resolved before the next line changes the current
            // directory; otherwise it would resolve against the executable's folder instead of the
            // caller's.
            if (args.Length == 1)
                args[0] = Path.Combine(Environment.CurrentDirectory, args[0]);
            // Makes BeaverSFV.sql findable by CheckDB, and makes a run without arguments scan the
            // executable's folder.
            Environment.CurrentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            Console.ForegroundColor = ConsoleColor.DarkGreen;
            Console.WriteLine("BrileRex BeaverSFV " + Version);
            Console.WriteLine();

            Console.SetCursorPosition(0, 23);
            Console.WriteLine("Coded by John Smith, SelteTra Software");
            Console.Write("http://www.brilerex.example/");
            Console.ForegroundColor = ConsoleColor.Gray;

            sfvFileProgress = new ConsoleProgressBar();
            sfvFileProgress.Top = 10;
            sfvFileProgress.Text = "Progress: ";
            sfvFileProgress.Render();

            fileProgress = new ConsoleProgressBar();
            fileProgress.Top = 14;
            fileProgress.Text = "File progress: ";
            fileProgress.Render();

            string inputfile = null;
            Program pg = new Program();
            // The default is a folder scan. A single argument ending in ".sfv" (case-insensitive)
            // switches to checking that one file; any other single argument is treated as a
            // folder.
            ParameterizedThreadStart pts = new ParameterizedThreadStart(pg.CheckFolder);
            if (args.Length == 1)
            {
                inputfile = args[0];
                if (inputfile.ToLowerInvariant().EndsWith(".sfv"))
                {
                    pts = new ParameterizedThreadStart(pg.CheckFile);
                }
            }
            Thread thr = new Thread(pts);
            thr.Priority = ThreadPriority.BelowNormal;
            // With no argument the worker receives null, and CheckFolder(object) then falls back
            // to the current directory.
            thr.Start(args.Length == 1 ? args[0] : null);

            CanExit = false;
            // Waits for the worker to set CanExit, then for a key press. The report is shown only
            // if errors were counted; otherwise the program just ends.
            while (!CanExit)
            {
                System.Threading.Thread.Sleep(250);
            }
            Console.ReadKey();

            if (Reporter.ErrorCount > 0)
                Reporter.EndCall();
        }

        private void CheckFolder()
        {
            // The full name of "." is the current directory, which Main has already set to the
            // executable's folder.
            DirectoryInfo di = new DirectoryInfo(".");
            CheckFolder(di.FullName, true);
        }

        private void CheckFolder(object folderName)
        {
            if (folderName is string)
            {
                CheckFolder(folderName as string, true);
            }
            else
            {
                CheckFolder();
                CanExit = true;
            }
        }

        private void CheckFile(object fileName)
        {
            if (fileName is string)
            {
                CheckFile(fileName as string);
            }
            else
            {
                SetDebug("Invalid file specified");
                CanExit = true;
            }
        }

        /// <summary>
        /// Recursive: this checks the SFV files in the folder first, then descends into each
        /// subfolder with isRoot false. Only the root call writes the final summary and sets
        /// CanExit. Each folder entry redraws the rows and stats.
        /// </summary>
        private void CheckFolder(string folderName, bool isRoot)
        {
            SetCurrentFolder(folderName);
            SetCurrentSFVFile("");
            SetCurrentFile("", 0);
            SetFileStats(Reporter.ErrorCount, Reporter.FileCount);
            SetSpeedStats(0.0);
            if (isRoot)
            {
                // Only the root call clears the last-file status, so the result of the last file
                // stays visible while subfolders are scanned.
                SetLastFileStatus(2);
            }
            SetCurrentAction("Checking folder...");
            String[] folders, sfvfiles;
            try
            {
                folders = Directory.GetDirectories(folderName);
                sfvfiles = Directory.GetFiles(folderName, "*.sfv", SearchOption.TopDirectoryOnly);

            }
            catch (Exception ex)
            {
                SetDebug(ex.GetType().Name + ": " + ex.Message);
                if (isRoot)
                    CanExit = true;
                return;
            }
            SFVFile sfv;

            foreach (string file in sfvfiles)
            {
                SetCurrentSFVFile(new FileInfo(file).Name);
                // SFV files already in the database are skipped entirely. Files that pass are
                // recorded. Files that fail add their failed-entry count to the error total and
                // stay unrecorded, so they are checked again next time.
                if (!CheckDB.CheckExistance(file))
                {
                    sfv = new SFVFile(file);
                    sfv.FileProgress += new SFVFile.FileProgressHandler(sfv_FileProgress);
                    sfv.SFVProgress += new SFVFile.SFVProgressHandler(sfv_SFVProgress);
                    if (sfv.CheckFiles())
                    {
                        CheckDB.AddFile(file);
                    }
                    else
                    {
                        Reporter.ErrorCount += sfv.FailedFiles;
                    }
                }
            }
            sfvfiles = null;

            foreach (string file in folders)
            {
                CheckFolder(file, false);
            }

            if (isRoot)
            {
                SetFileStats(Reporter.ErrorCount, Reporter.FileCount);
                // The summary goes on row 21, between the stats rows and the debug row.
                Console.SetCursorPosition(0, 21);
                if (Reporter.ErrorCount > 0)
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine("Finished but with errors. Press any key to display the results");
                }
                else
                {
                    Console.ForegroundColor = ConsoleColor.Green;
                    Console.WriteLine("Finished without any errors, press any key to exit");
                }
                Console.ForegroundColor = ConsoleColor.Gray;
                SetCurrentAction("Waiting to exit...");
                CanExit = true;
            }
        }

        /// <summary>
        /// Does the same work as one iteration of the folder loop for a single SFV file, then
        /// writes the same summary and releases the main thread.
        /// </summary>
        private void CheckFile(string fileName)
        {
            FileInfo fileInfo = new FileInfo(fileName);

            SetCurrentFolder(fileInfo.DirectoryName);
            SetCurrentSFVFile(fileInfo.Name);
            SetCurrentFile("", 0);
            SetFileStats(Reporter.ErrorCount, Reporter.FileCount);
            SetSpeedStats(0.0);
            SetLastFileStatus(2);
            SetCurrentAction("Checking file...");

            if (!CheckDB.CheckExistance(fileInfo.FullName))
            {
                SFVFile sfv = new SFVFile(fileInfo.FullName);
                sfv.FileProgress += new SFVFile.FileProgressHandler(sfv_FileProgress);
                sfv.SFVProgress += new SFVFile.SFVProgressHandler(sfv_SFVProgress);
                if (sfv.CheckFiles())
                {
                    CheckDB.AddFile(fileInfo.FullName);
                }
                else
                {
                    Reporter.ErrorCount += sfv.FailedFiles;
                }
            }

            SetFileStats(Reporter.ErrorCount, Reporter.FileCount);
            Console.SetCursorPosition(0, 21);
            if (Reporter.ErrorCount > 0)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("Finished but with errors. Press any key to display the results");
            }
            else
            {
                Console.ForegroundColor = ConsoleColor.Green;
                Console.WriteLine("Finished without any errors, press any key to exit");
            }
            Console.ForegroundColor = ConsoleColor.Gray;
            SetCurrentAction("Waiting to exit...");
            CanExit = true;
        }

        /// <summary>
        /// Raised per entry in the SFV file. Each one is counted as checked, and the bar shows
        /// entry e.FileNo of e.FileCount.
        /// </summary>
        private void sfv_SFVProgress(object sender, SFVProgressEventArgs e)
        {
            Reporter.FileCount++;
            SetFileStats(Reporter.ErrorCount, Reporter.FileCount);
            SetCurrentSFVFileProgress(e.FileNo, e.FileCount);
        }

        /// <summary>
        /// Working updates the name, speed and byte-progress rows. Failed and NotFound both write a
        /// report line. Only NotFound raises ErrorCount here; checksum failures reach the total
        /// through FailedFiles after CheckFiles returns. An empty base folder is passed, so the
        /// report gets no folder headings.
        /// </summary>
        private void sfv_FileProgress(object sender, FileProgressEventArgs e)
        {
            if (e.Status == ProgressStatus.Working)
            {
                SetCurrentFile(e.File.Name, e.Size);
                SetSpeedStats(e.HashSpeed);
                SetCurrentFileProgress(e.HashedBytes, e.Size);
            }
            else if (e.Status == ProgressStatus.Failed)
            {
                Reporter.WriteLog(e.File.FullName, "", Reporter.ErrorType.BadChecksum);
                SetLastFileStatus(0);
            }
            else if (e.Status == ProgressStatus.NotFound)
            {
                Reporter.WriteLog(e.File.FullName, "", Reporter.ErrorType.FileMissing);
                SetLastFileStatus(0);
                Reporter.ErrorCount++;
            }
            else if (e.Status == ProgressStatus.Completed)
            {
                SetLastFileStatus(1);
            }
        }
    }
}
