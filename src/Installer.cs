/*
 * Runs as a command-line helper that either installs or removes bundled wireless software. Main
 * sets up logging through BugsHandler, then dispatches on the first argument to installProc or
 * uninstallProc, both of which rely on the static rootPath and bugsHandler that Main fills first.
 * Every step launches an external program through RunProcess, which waits for it to exit, so steps
 * run strictly one after another. Failures are logged rather than thrown, and in installProc a
 * missing or failed setup does not stop the next one.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;
using System.Reflection;

namespace CyreZo
{
    class Installer
    {
        /// <summary>
        /// Holds the first command-line argument; only an exact, case-sensitive "/I" or "/U"
        /// triggers any work.
        /// </summary>
        private static string paramArgs;
        /// <summary>
        /// Folder containing the running executable; it is set in Main only when an argument is
        /// given, and installProc builds its setup paths from it.
        /// </summary>
        private static string rootPath;

        private static BugsHandler bugsHandler;

        [STAThread]
        static void Main(string[] args)
        {

            BugsHandler.DebugTrace = true;
            BugsHandler.EncryptLogs = false;
            BugsHandler.LogEnabled = true;
            // The log goes one folder above the executable's folder, e.g. an exe in C:\App\Bin
            // writes its log into C:\App.
            BugsHandler.LogFilePath = Path.Combine(Directory.GetParent(Assembly.GetExecutingAssembly().Location).Parent.FullName, "ErrSonyInstalltion.txt");
            bugsHandler = BugsHandler.getHandler();


            // With no arguments, or with any argument other than the two switches, the program
            // exits without doing anything.
            if (args.Length > 0)
            {
                paramArgs = args[0];
                rootPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (paramArgs == "/I")
                {
                    installProc();
                }
                else if (paramArgs == "/U")
                {
                    uninstallProc();
                }
            }
        }

        /// <summary>
        /// Starts fileName hidden, blocks until it exits, and reports whether starting and waiting
        /// succeeded; the child's exit code is not checked, so true only means the process ran.
        /// </summary>
        static bool RunProcess(string argument, string fileName, string strPath)
        {
            try
            {
                Process process = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.Arguments = argument;
                startInfo.FileName = fileName;
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                startInfo.CreateNoWindow = true;
                // With shell execute on, a bare name in FileName is looked up in the current folder
                // and on PATH, not in WorkingDirectory, so the setups are passed with their full path.
                startInfo.UseShellExecute = true;
                startInfo.WorkingDirectory = strPath;
                process.StartInfo = startInfo;
                process.Start();
                process.WaitForExit();       // Waits here for the process to exit.
                process.Close();
                return true;
            }
            catch (Exception e)
            {
                bugsHandler.Log(e, false);
                return false;
            }
        }

        static void installProc()
        {
            try
            {
                // The Driver setup runs before the WLAN setup, each silently with "/S" and with
                // its own folder as working directory.
                string rootFolder = Path.Combine(rootPath, "Driver");
                string filePath = Path.Combine(rootFolder, "setup.exe");
                if (File.Exists(filePath))
                {
                    RunProcess("/S", filePath, rootFolder);
                }
                else
                {
                    // A missing setup is only logged, and the next setup is still tried.
                    bugsHandler.Log(filePath + " Not Found!!!!");
                }

                rootFolder = Path.Combine(rootPath, "WLAN");
                filePath = Path.Combine(rootFolder, "setup.exe");
                if (File.Exists(filePath))
                {
                    RunProcess("/S", filePath, rootFolder);
                }
                else
                {
                    bugsHandler.Log(filePath + " Not Found!!!!");
                }
            }
            catch (Exception e)
            {
                bugsHandler.Log(e, false);
            }
        }

        /// <summary>
        /// Returns true once all four uninstall keys have been checked, even if some were absent or
        /// their uninstallers failed to start; it returns false only when an exception escapes the
        /// steps here.
        /// </summary>
        static bool uninstallProc()
        {
            bool val = false;
            try
            {
                RegistryKey root = Registry.LocalMachine;
                if (root == null)
                    return val;

                RegistryKey wlanUninstKey = root.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Sony Ericsson 802.11 Driver");
                if (wlanUninstKey != null)
                {
                    // If the key lacks QuietUninstallString, GetValue returns null and ToString
                    // throws, which skips all remaining keys through the catch below.
                    string strUninstall = wlanUninstKey.GetValue("QuietUninstallString").ToString();
                    // Drops the command's first word and keeps its arguments: "prog.exe /a /b"
                    // yields "/a /b"; with no space IndexOf gives -1, so the whole string is kept.
                    String argument = strUninstall.Substring(strUninstall.IndexOf(" ") + 1);
                    // The program named in the registry is not used; a fixed uninstaller from the
                    // system directory is run with the extracted arguments.
                    RunProcess(argument, "semwlu00.exe", Environment.SystemDirectory);
                    wlanUninstKey.Close();
                }

                wlanUninstKey = root.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Sony Ericsson 802.11 Control Panel");
                if (wlanUninstKey != null)
                {
                    string strUninstall = wlanUninstKey.GetValue("QuietUninstallString").ToString();
                    String argument = strUninstall.Substring(strUninstall.IndexOf(" ") + 1);
                    RunProcess(argument, "semwlu00.exe", Environment.SystemDirectory);
                    wlanUninstKey.Close();
                }

                // For the modem and manager only the key's presence matters; its values are not
                // read, and a fixed "silent" argument is passed.
                RegistryKey modemUninstKey = root.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Sony Ericsson Wireless Modem");
                if (modemUninstKey != null)
                {
                    RunProcess("silent", @"GCXXDU.exe", Environment.SystemDirectory);
                    modemUninstKey.Close();
                }

                RegistryKey managerUninstKey = root.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Sony Ericsson Wireless Manager");
                if (managerUninstKey != null)
                {
                    RunProcess("silent", @"GCXXMU.exe", Environment.SystemDirectory);
                    managerUninstKey.Close();
                }

                root.Close();
                val = true;
            }
            catch (Exception e)
            {
                bugsHandler.Log(e, false);
                val = false;
            }
            return val;
        }
    }
}
