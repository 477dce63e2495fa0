// Stand-in for an installed MS-Outlook: registers its own folder as Outlook's App Paths "Path", as Outlook's setup does.
using System;
using System.IO;
using Microsoft.Win32;

namespace Outlook
{
    static class Program
    {
        static void Main()
        {
            string folder = Path.GetDirectoryName(typeof(Program).Assembly.Location) + Path.DirectorySeparatorChar;
            Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\App Paths\OUTLOOK.EXE").SetValue("Path", folder);
        }
    }
}
