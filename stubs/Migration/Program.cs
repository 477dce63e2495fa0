// Plain stand-in for the two Talvolix MBOX to Outlook migration tools: says which one was started, and exits.
using System;
using System.IO;

namespace Migration
{
    static class Program
    {
        static void Main()
        {
            Console.WriteLine(Path.GetFileName(typeof(Program).Assembly.Location) + " started");
        }
    }
}
