/*
 * Runs a copy of PDFtoImage.exe under mono in a fresh temp folder, against a two-page PDF that
 * Ghostscript draws. The tests then check exit codes, output files and the dated log file the
 * program writes beside itself. NewFolder has to run first in each test; Run then calls the
 * program and reads its log through LogFile. The last test also calls Log.WriteLog in-process and
 * checks the file it writes for each prefix.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace PDFtoImage.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// Builds Log(s)/&lt;month-year&gt;/&lt;prefix&gt;&lt;month-day-year&gt;.txt from
        /// DateTime.Now at call time, so it only matches the program's log if both fall on the same
        /// day.
        /// </summary>
        private static string LogFile(string folder, string prefix)
        {
            DateTime dt = DateTime.Now;
            return Path.Combine(folder, "Log(s)", string.Format("{0:MMM-yyyy}", dt), prefix + string.Format("{0:MM-dd-yyyy}", dt) + ".txt");
        }

        /// <summary>
        /// With UseShellExecute off, the executable starts directly with the given argument string;
        /// the method blocks until the process exits.
        /// </summary>
        private static int Start(string fileName, string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false }))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>
        /// A fresh folder with PDFtoImage.exe, PDFDLL.dll, a two-page PDF two.pdf made by Ghostscript and an empty folder out
        /// </summary>
        private static string NewFolder()
        {
            string outputFolder = AppDomain.CurrentDomain.BaseDirectory;
            // A random name gives each test its own folder, so logs and output files from
            // different tests never mix.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(folder, "out"));
            foreach (var name in new[] { "PDFtoImage.exe", "PDFDLL.dll" })
            {
                File.Copy(Path.Combine(outputFolder, name), Path.Combine(folder, name));
            }
            // Each showpage ends a page with one stroked line, so two.pdf has two pages; a failing
            // gs call fails the test before the program runs.
            Assert.Equal(0, Start("gs", "-q -sDEVICE=pdfwrite -o \"" + Path.Combine(folder, "two.pdf") + "\" -c \"0 0 moveto 200 200 lineto stroke showpage 0 200 moveto 200 0 lineto stroke showpage\""));
            return folder;
        }

        /// <summary>
        /// Runs the folder's PDFtoImage.exe as users do and hands back its exit code and the folder's log
        /// </summary>
        private static int Run(string folder, out string log, params string[] args)
        {
            // Each argument is quoted and its inner quotes are escaped, so an empty argument still
            // reaches the program as "" and format strings keep their quotes.
            string arguments = string.Join(" ", args.Select(a => "\"" + a.Replace("\"", "\\\"") + "\""));
            int exitCode = Start("mono", "\"" + Path.Combine(folder, "PDFtoImage.exe") + "\" " + arguments);
            string logFile = LogFile(folder, string.Empty);
            // A missing log becomes an empty string, so the Contains checks fail instead of
            // throwing.
            log = File.Exists(logFile) ? File.ReadAllText(logFile) : string.Empty;
            return exitCode;
        }

        [Fact]
        public void ConvertsEachPageToJpeg()
        {
            string folder = NewFolder(), log;

            Assert.Equal(0, Run(folder, out log, Path.Combine(folder, "two.pdf"), Path.Combine(folder, "out")));

            foreach (var page in new[] { "two_1.jpg", "two_2.jpg" })
            {
                // 0xFF 0xD8 is the JPEG start-of-image marker; only the first two bytes are
                // compared.
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(Path.Combine(folder, "out", page)).Take(2));
            }

            File.WriteAllText(Path.Combine(folder, "bad.pdf"), "garbage");
            Assert.Equal(255, Run(folder, out log, Path.Combine(folder, "bad.pdf"), Path.Combine(folder, "out")));
            // The log must name the source path right after "Source:", with no space.
            Assert.Contains("Ghostscript exit code: 1, Source:" + Path.Combine(folder, "bad.pdf"), log);
        }

        [Fact]
        public void UsesTheGivenArgumentFormat()
        {
            string folder = NewFolder(), log;

            // The expected names two_1.png and two_2.png show that {0} resolves to the out folder
            // plus the source name without its extension, and %d to the page number.
            Assert.Equal(0, Run(folder, out log, Path.Combine(folder, "two.pdf"), Path.Combine(folder, "out"), "", "-dNOPAUSE -sDEVICE=png16m -r36 \"-o{0}_%d.png\" \"{1}\""));

            Assert.Equal(new[] { "two_1.png", "two_2.png" }, Directory.GetFiles(Path.Combine(folder, "out")).Select(Path.GetFileName).OrderBy(n => n));
        }

        [Fact]
        public void RefusesAGhostscriptVersionThatIsNotRegistered()
        {
            string folder = NewFolder(), log;
            // With gsversion.ini naming 7.00, the log shows an empty Bin Path and no image is
            // produced.
            File.WriteAllText(Path.Combine(folder, "gsversion.ini"), "7.00");

            Assert.Equal(255, Run(folder, out log, Path.Combine(folder, "two.pdf"), Path.Combine(folder, "out")));

            Assert.Contains("Bin Path: , Source:" + Path.Combine(folder, "two.pdf"), log);
            Assert.Empty(Directory.GetFiles(Path.Combine(folder, "out")));
        }

        [Fact]
        public void RefusesMissingArgumentsAndMissingSource()
        {
            string folder = NewFolder(), log;
            string missing = Path.Combine(folder, "missing.pdf");

            Assert.Equal(255, Run(folder, out log));
            Assert.Contains("No parameters are passed.", log);

            Assert.Equal(255, Run(folder, out log, missing, Path.Combine(folder, "out")));
            Assert.Contains("source file not found at: " + missing, log);
        }

        [Fact]
        public void LogWritesEachChannelToItsOwnFile()
        {
            // In-process logs land next to the assembly that holds Log, not in a temp folder.
            string dllFolder = Path.GetDirectoryName(typeof(Log).Assembly.Location);
            string message = Guid.NewGuid().ToString();

            Log.WriteLog(message + " html", "HTMLTOPDF");
            Log.WriteLog(message + " plain", "");

            Assert.Contains(message + " html", File.ReadAllText(LogFile(dllFolder, "HTMLTOPDF_")));
            Assert.Contains(message + " plain", File.ReadAllText(LogFile(dllFolder, string.Empty)));

            //a log folder that cannot be created, then a log file that cannot be written, still let the program finish
            string folder = NewFolder(), log;
            // A plain file named Log(s) stops the log folder from being created.
            File.WriteAllText(Path.Combine(folder, "Log(s)"), string.Empty);
            Assert.Equal(255, Run(folder, out log, Path.Combine(folder, "missing.pdf"), Path.Combine(folder, "out")));
            File.Delete(Path.Combine(folder, "Log(s)"));
            // A directory at the log file's own path makes the write fail, yet the run must still
            // end with 255.
            Directory.CreateDirectory(LogFile(folder, string.Empty));
            Assert.Equal(255, Run(folder, out log, Path.Combine(folder, "missing.pdf"), Path.Combine(folder, "out")));
        }
    }
}
