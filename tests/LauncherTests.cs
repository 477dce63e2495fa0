// Starts WinAppLuncher.exe and its stand-ins, as built by stubs/start into bin/run, under Mono as stubs/start does,
// each case with a fresh registry folder. Needs an X display (xvfb-run) and xdotool for the dialogs.
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace WinAppLuncher.Tests
{
    public class LauncherTests
    {
        /// <summary>
        /// Resolved relative to the test assembly's folder, so changing the depth of the test
        /// output breaks every path built from it.
        /// </summary>
        static readonly string Run = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../bin/run"));
        readonly string registry = Directory.CreateTempSubdirectory().FullName;

        Process Start(string program, params string[] arguments)
        {
            var info = new ProcessStartInfo(program, arguments) { RedirectStandardOutput = true };
            info.Environment["MONO_REGISTRY_PATH"] = registry;
            info.Environment["PATH"] = Run + "/sigcheck:" + info.Environment["PATH"];
            return Process.Start(info);
        }

        static string Finish(Process process)
        {
            Assert.True(process.WaitForExit(60000), process.StartInfo.FileName + " did not exit");
            Assert.Equal(0, process.ExitCode);
            return process.StandardOutput.ReadToEnd().Trim();
        }

        // With a caption, waits for that dialog and presses its OK button.
        string Launch(string folder, string caption = null)
        {
            Process launcher = Start("mono", Path.Combine(folder, "WinAppLuncher.exe"));
            if (caption != null)
            {
                // --sync blocks until a visible window matches, and the ^ and $ anchors require
                // the whole caption to match.
                Finish(Start("xdotool", "search", "--sync", "--onlyvisible", "--name", "^" + caption + "$"));
                string ok = Finish(Start("xdotool", "search", "--sync", "--onlyvisible", "--name", "^OK$"));
                // Clicks 5,5 pixels inside the OK window, which closes the dialog and lets the
                // launcher go on and exit.
                Finish(Start("xdotool", "mousemove", "--window", ok, "5", "5", "click", "1"));
            }
            return Finish(launcher);
        }

        [Theory]
        [InlineData("x64", "TalvolixMBOXtoOutlookMigration-x64.exe started")]
        [InlineData("x86", "TalvolixMBOXtoOutlookMigration.exe started")]
        public void StartsTheToolOfOutlooksBitness(string platform, string line)
        {
            Finish(Start("mono", Path.Combine(Run, "outlook-" + platform, "OUTLOOK.EXE")));
            Assert.Equal(line, Launch(Run));
        }

        [Fact]
        public void WithoutOutlookStartsThe32BitToolWithNoDialog()
        {
            Assert.Equal("TalvolixMBOXtoOutlookMigration.exe started", Launch(Run));
        }

        void RegisterOutlookPath(string path)
        {
            // Writes the key straight into Mono's file-based registry folder, one directory per
            // key with its values in values.xml.
            string key = Path.Combine(registry, "LocalMachine/software/microsoft/windows/currentversion/app paths/outlook.exe");
            Directory.CreateDirectory(key);
            File.WriteAllText(Path.Combine(key, "values.xml"), "<values>\n<value name=\"Path\"\ntype=\"string\">" + path + "</value>\n</values>");
        }

        [Fact]
        public void WarnsOfAnEmptyOutlookPathThenStartsThe32BitTool()
        {
            RegisterOutlookPath("");
            Assert.Equal("TalvolixMBOXtoOutlookMigration.exe started", Launch(Run, "Migration Tool Support"));
        }

        [Fact]
        public void StartsThe32BitToolWhenSigcheckGivesNoMachineType()
        {
            RegisterOutlookPath(registry + "/"); // no OUTLOOK.EXE there
            Assert.Equal("TalvolixMBOXtoOutlookMigration.exe started", Launch(Run));
        }

        [Fact]
        public void WarnsWhenTheToolIsMissingAndStartsNothing()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            // Only the launcher is copied, so no tool sits beside it, and the empty output shows
            // that nothing was started.
            File.Copy(Path.Combine(Run, "WinAppLuncher.exe"), Path.Combine(folder, "WinAppLuncher.exe"));
            Assert.Equal("", Launch(folder, "OK")); // this dialog has no caption: its OK button stands for it
        }
    }
}
