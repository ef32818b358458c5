/*
 * Converts a PDF into one JPEG per page by finding the Ghostscript executable through the registry
 * and running it as a hidden child process. Main reads the source file, destination folder and
 * optional executable path and argument template, then returns 0 on success or -1 on any failure,
 * logging each failure through Log.WriteLog. The Ghostscript version defaults to 8.60 unless
 * gsversion.ini beside the executable overrides it, and GetRegistryValue maps that version to the
 * GS_DLL path from which the executable path is built.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace PDFtoImage
{
    class Program
    {
        //Variable(s)
        private static string sourceFile = string.Empty;
        private static string destinationFilePath = string.Empty;
        private static string ghostScriptVersion = "8.60";
        /// <summary>
        /// {0} is the output path prefix and {1} the source file; %d is Ghostscript's page number,
        /// so pages become prefix_1.jpg, prefix_2.jpg at 300 dpi. A template passed in args[3] must
        /// keep both placeholders for string.Format below.
        /// </summary>
        private static string argumentToGS = "-dNOPAUSE -sDEVICE=jpeg -r300 \"-o{0}_%d.jpg\" \"{1}\"";
        private static string ghostScriptBinPath = string.Empty;
        private static string gsVersionPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\gsversion.ini";
        private static int Main(string[] args)
        {
            try
            {
                if (args != null && args.Length > 0)
                {
                    string strArgument = string.Empty;
                    foreach (var strArg in args)
                    {
                        strArgument = strArgument + strArg + Environment.NewLine;
                    }
                    Log.WriteLog("Argument: " + strArgument, string.Empty);
                    sourceFile = args[0];
                    // Only Length > 0 is checked, so a single argument throws here; the catch logs
                    // it and returns -1.
                    destinationFilePath = args[1];
                    if (args.Length > 2 && !string.IsNullOrWhiteSpace(args[2]))
                    {
                        ghostScriptBinPath = args[2];
                    }
                    if (args.Length > 3 && !string.IsNullOrWhiteSpace(args[3]))
                    {
                        argumentToGS = args[3];
                    }

                    if (File.Exists(sourceFile))
                    {
                        if (File.Exists(gsVersionPath))
                        {
                            ghostScriptVersion = File.ReadAllText(gsVersionPath).Trim();
                        }
                        FileInfo fInfo = new FileInfo(sourceFile);
                        // Only the last extension is removed: source C:\in\report.v2.pdf with
                        // destination D:\out\ gives prefix D:\out\report.v2. A file name with no
                        // dot makes Remove throw, which the outer catch handles.
                        destinationFilePath = destinationFilePath.TrimEnd('\\') + "\\" + fInfo.Name.Remove(fInfo.Name.LastIndexOf('.'));
                        //Dynamically getting GhostScript binary path
                        string strRegistryValue = GetRegistryValue(ghostScriptVersion);
                        // Whenever this branch runs, the executable path is rebuilt from the
                        // registry value, replacing any path given in args[2].
                        if (strRegistryValue.EndsWith(".dll"))
                        {
                            // Example: C:\gs\bin\gsdll32.dll loses ".dll", then "dll" becomes
                            // "win", giving C:\gs\bin\gswin32.exe. Replace changes every "dll" in
                            // the path, not just the file name.
                            ghostScriptBinPath = strRegistryValue.Remove(strRegistryValue.LastIndexOf('.')).Replace("dll", "win") + ".exe";
                        }
                        else
                        {
                            Log.WriteLog("Bin Path: " + ghostScriptBinPath + ", Source:" + sourceFile + ", Destination:" + destinationFilePath, string.Empty);
                            return -1;
                        }

                        string strConvertArgument = string.Format(argumentToGS, destinationFilePath, sourceFile);
                        Process ghostScriptProcess = new Process();
                        ghostScriptProcess.StartInfo.FileName = ghostScriptBinPath;
                        ghostScriptProcess.StartInfo.Arguments = strConvertArgument;
                        ghostScriptProcess.StartInfo.CreateNoWindow = true;
                        ghostScriptProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        ghostScriptProcess.Start();
                        // Blocks until Ghostscript finishes, so ExitCode can be read.
                        ghostScriptProcess.WaitForExit();
                        if (ghostScriptProcess.ExitCode != 0)
                        {
                            Log.WriteLog("Ghostscript exit code: " + ghostScriptProcess.ExitCode + ", Source:" + sourceFile + ", Destination:" + destinationFilePath, string.Empty);
                            return -1;
                        }

                        return 0;
                    }
                    else
                    {
                        Log.WriteLog("source file not found at: " + sourceFile, string.Empty);
                        return -1;
                    }
                }
                else
                {
                    Log.WriteLog("No parameters are passed.", string.Empty);
                    return -1;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("Error: " + ex.ToString(), string.Empty);
                return -1;
            }
        }

        /// <summary>
        /// Looks under HKLM\SOFTWARE\GPL Ghostscript\&lt;version&gt;, falling back to the
        /// WOW6432Node key when the first is missing or has no subkeys. If both are missing,
        /// GetValue throws on null; the catch logs it and returns an empty string, which then fails
        /// the .dll check in Main.
        /// </summary>
        private static string GetRegistryValue(string strVersion)
        {
            try
            {
                RegistryKey rKeyVersion = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GPL Ghostscript\" + strVersion);
                if (rKeyVersion == null || (rKeyVersion != null && rKeyVersion.SubKeyCount == 0))
                {
                    rKeyVersion = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\GPL Ghostscript\" + strVersion);
                }
                return Convert.ToString(rKeyVersion.GetValue("GS_DLL"));
            }
            catch (Exception ex)
            {
                Log.WriteLog("Error Registry: " + ex.ToString(), string.Empty);
                return string.Empty;
            }
        }
    }
}
