/*
 * Launches one of two builds of a migration program, picked by whether the installed mail client's
 * executable is 64-bit. Main reads the client's install folder from the App Paths registry key,
 * runs sigcheck.exe on the executable through GetOutlookBitness, and stores "x64" or "x86" in the
 * shared OutlookBitness field. It then starts the matching executable from the launcher's own
 * folder and waits for it to exit. The WOW64 helpers separately report whether the operating
 * system is 64-bit by binding IsWow64Process at run time.
 */
using System;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace WinAppLuncher
{    
    static class Program
    {
        /// <summary>
        /// Starts as "x86", so if detection is skipped or throws, the 32-bit build is launched.
        /// </summary>
        private static string OutlookBitness = "x86";
        [DllImport("kernel32", EntryPoint = "LoadLibrary", SetLastError = true)]
        public static extern IntPtr LoadLibrary(string libraryName);

        [DllImport("kernel32", EntryPoint = "GetProcAddress", SetLastError = true)]
        public static extern IntPtr GetProcAddress(IntPtr moduleHandle, string procedureName);

        [return: MarshalAs(UnmanagedType.Bool)]
        private delegate bool IsWow64ProcessDelegate([In] IntPtr handle, [Out] out bool isWow64Process);

        /// <summary>
        /// A 64-bit process (pointer size 8) implies a 64-bit OS; a 32-bit process counts as 64-bit
        /// only when it is running under WOW64.
        /// </summary>
        public static bool IsOS64Bit()
        {
            if (IntPtr.Size == 8 || (IntPtr.Size == 4 && Is32BitProcessOn64BitProcessor()))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Looks up IsWow64Process by name instead of importing it directly, so a kernel32 without
        /// that export yields null rather than a load failure.
        /// </summary>
        private static IsWow64ProcessDelegate GetIsWow64ProcessDelegate()
        {
            IntPtr handle = LoadLibrary("kernel32");

            if (handle != IntPtr.Zero)
            {
                IntPtr fnPtr = GetProcAddress(handle, "IsWow64Process");

                if (fnPtr != IntPtr.Zero)
                {
                    return (IsWow64ProcessDelegate)Marshal.GetDelegateForFunctionPointer(fnPtr, typeof(IsWow64ProcessDelegate));
                }
            }

            return null;
        }

        private static bool Is32BitProcessOn64BitProcessor()
        {
            // A missing function means the process is treated as not running under WOW64.
            IsWow64ProcessDelegate fnDelegate = GetIsWow64ProcessDelegate();

            if (fnDelegate == null)
            {
                return false;
            }

            bool isWow64;
            bool retVal = fnDelegate.Invoke(Process.GetCurrentProcess().Handle, out isWow64);

            // If the native call reports failure, the out value is ignored and false is returned.
            if (retVal == false)
            {
                return false;
            }
            return isWow64;
        }

        /// <summary>
        /// Runs sigcheck.exe from the system directory with output redirected and scans it for a
        /// "MachineType:" line, keeping the trimmed text after the last colon. For example,
        /// "MachineType: 64-bit" gives "64-bit", which maps to "x64"; any other value, no matching
        /// line, or an exception maps to "x86".
        /// </summary>
        private static string GetOutlookBitness(string path)
        {
            string bitness = "";
            try
            {
                ProcessStartInfo processInfo = new ProcessStartInfo();
                processInfo.FileName = "sigcheck.exe";
                processInfo.WorkingDirectory = Environment.SystemDirectory;
                processInfo.Arguments = " \"" + path + "\"" + " -accepteula";
                processInfo.UseShellExecute = false;
                processInfo.ErrorDialog = false;
                processInfo.CreateNoWindow = true;
                processInfo.RedirectStandardOutput = true;
                string results = "";
                Process proc = Process.Start(processInfo);
                var processOutput = proc.StandardOutput;
                do
                {
                    // ReadLine returns null at the end of the output, which ends the loop.
                    results = processOutput.ReadLine();
                    if (results != null && results.Contains("MachineType:"))
                    {
                        int pos = results.LastIndexOf(":");
                        results = results.Substring(pos + 1);
                        results = results.Trim();
                        try
                        {
                            bitness = results;
                            break;
                        }
                        catch { }

                    }                    
                }

                while (processOutput != null && results != null);
                if (processOutput != null)
                {
                    processOutput.Close();
                    processOutput.Dispose();
                }

                // The tool has often exited by this point, so any error from Kill is ignored.
                try
                { proc.Kill(); }
                catch { }
            }
            catch
            {
            }
            if (bitness == "64-bit")
            {
                bitness = "x64";
            }
            else
            {
                bitness = "x86";
            }
            return bitness;
        }
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            try
            {
                // The Path value is the install folder, and the file name is appended directly, so
                // this relies on the value ending with a path separator.
                var key = Registry.LocalMachine.OpenSubKey(@"Software\microsoft\windows\currentversion\app paths\OUTLOOK.EXE");
                if (key != null)
                {
                    string executablePath = (string)key.GetValue("Path");
                    if (!string.IsNullOrEmpty(executablePath))
                    {
                        executablePath += "OUTLOOK.EXE";
                        
                        OutlookBitness = GetOutlookBitness(executablePath);
                    }
                    else
                    {
                        // Shown only when the key exists but Path is empty; a missing key shows
                        // nothing and keeps the x86 default.
                        MessageBox.Show("We are not detected ms-outlook installed on your machine - Please check and install MS-Outlook", "Migration Tool Support");
                    }
                    
                }
            }
            catch
            {

            }

            string applicationName = "";
            if (OutlookBitness == "x64")
            {
                applicationName = "TalvolixMBOXtoOutlookMigration-x64.exe";                
            }
            else
            {
                applicationName = "TalvolixMBOXtoOutlookMigration.exe";                
            }
            // The build is expected beside the launcher; these fixed names contain no variables,
            // so expansion leaves them as they are.
            string startPath = Path.Combine(Application.StartupPath, Environment.ExpandEnvironmentVariables(applicationName));

            if (File.Exists(startPath))
            {
                // The child runs with the system folder, not the launcher's folder, as its working
                // directory.
                Process programProcess = Process.Start(new ProcessStartInfo()
                {
                    FileName = startPath,
                    UseShellExecute = false,
                    WorkingDirectory = Environment.SystemDirectory
                });

                // The launcher blocks here until the child exits, then releases the process
                // handle.
                programProcess.WaitForExit();
                programProcess.Close();
            }
            else
            {
                MessageBox.Show("Application File does not exist on your machine. Please contact support team.");
            }
        }
    }
}
