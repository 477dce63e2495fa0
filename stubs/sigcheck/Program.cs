// Stand-in for Sysinternals sigcheck.exe: prints the MachineType line of the file it is given, read from its PE header.
using System;
using System.IO;

namespace sigcheck
{
    static class Program
    {
        static void Main(string[] args)
        {
            byte[] file = File.ReadAllBytes(args[0]);
            int peHeader = BitConverter.ToInt32(file, 0x3C);
            ushort magic = BitConverter.ToUInt16(file, peHeader + 24);
            Console.WriteLine("MachineType: " + (magic == 0x20B ? "64-bit" : "32-bit"));
        }
    }
}
