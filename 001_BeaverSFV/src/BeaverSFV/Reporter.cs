/*
 * Builds an in-memory text report of per-file errors and holds the file and error counters shared
 * by the worker thread and Main. WriteLog starts the report with a header on first use, adds a
 * folder heading when the base folder changes, and appends one line per error. EndCall clears the
 * console and, when asked, shows the report in a scrolling textbox. If nothing was ever logged, it
 * first creates a report that says no errors were found.
 */
using System;
using System.Text;
using BrileRex.ConsoleControls;

namespace BrileRex.Applications.BeaverSFV
{
    static class Reporter
    {
        public enum ErrorType
        {
            BadChecksum,
            ChecksumFailed,
            FileMissing,
        }

        public static long FileCount { get { return _fileCount; } set { _fileCount = value; } }
        public static long ErrorCount { get { return _errorCount; } set { _errorCount = value; } }


        private static String CurrentFolder = "";
        /// <summary>
        /// Stays null until the first WriteLog call; EndCall uses that null to choose the "No
        /// errors found" header.
        /// </summary>
        private static StringBuilder Writer = null;
        private static long _fileCount = 0;
        private static long _errorCount = 0;

        public static void WriteLog(string filename, string baseFolder, ErrorType error)
        {
            if (Writer == null)
            {
                Writer = new StringBuilder();
                Writer.AppendLine("--- BrileRex BeaverSFV " + Program.Version);
                Writer.AppendLine("--- Coded by John Smith, SelteTra Software");
                Writer.AppendLine();
                Writer.AppendLine("-- Reported errors");
            }

            // CurrentFolder starts empty, so a baseFolder of "" adds no heading. A heading is
            // written only when the value changes, so entries for one folder share a heading only
            // if they are logged one after another.
            if (baseFolder != CurrentFolder)
            {
                CurrentFolder = baseFolder;
                Writer.AppendLine();
                Writer.AppendLine("- Folder: " + baseFolder);
            }

            switch (error)
            {
                // ErrorType values with no case here add nothing to the report.
                case ErrorType.BadChecksum: Writer.AppendLine(filename + " has a bad checksum"); break;
                case ErrorType.ChecksumFailed: Writer.AppendLine(filename + " broke the CRC32 algorithm :("); break;
                case ErrorType.FileMissing: Writer.AppendLine(filename + " is missing"); break;
            }
        }

        public static void EndCall()
        {
            EndCall(true);
        }

        /// <summary>
        /// With showReport false, as in the Ctrl+C handler, this only clears the screen.
        /// </summary>
        public static void EndCall(bool showReport)
        {
            if (Writer == null)
            {
                Writer = new StringBuilder();
                Writer.AppendLine("--- BrileRex BeaverSFV " + Program.Version);
                Writer.AppendLine("--- Coded by John Smith, SelteTra Software");
                Writer.AppendLine();
                Writer.AppendLine("-- No errors found");
            }

            Console.Clear();

            if (showReport)
            {
                Console.CursorLeft = 0;
                // The key hint goes on the bottom row. The textbox height of WindowHeight − 2
                // keeps it clear of that line.
                Console.CursorTop = Console.WindowHeight - 1;
                Console.ForegroundColor = ConsoleColor.DarkGreen;
                Console.Write("Use the ");
                Console.ForegroundColor = ConsoleColor.Red;
                Console.Write("arrow keys");
                Console.ForegroundColor = ConsoleColor.DarkGreen;
                Console.Write(" to scroll the text, press ");
                Console.ForegroundColor = ConsoleColor.Red;
                Console.Write("ALT+X");
                Console.ForegroundColor = ConsoleColor.DarkGreen;
                Console.Write(" to exit");
                Console.ResetColor();

                ConsoleTextbox textbox = new ConsoleTextbox();
                // The hint text tells the user to press ALT+X to leave the textbox.
                textbox.ExitKey = ConsoleKey.X;
                textbox.Text = Writer.ToString();
                textbox.Width = Console.WindowWidth;
                textbox.Height = Console.WindowHeight - 2;
                textbox.Render();
                textbox = null;
            }
        }
    }
}
