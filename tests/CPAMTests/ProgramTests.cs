/*
 * Runs the built CPAM3Browser.exe under mono as a child process for one member, with its proxy
 * pointed at a StandIn. It checks the exit code and the printed lines for items, reputation and
 * total. A second test checks that Globals.CreateAppDataFolder creates exactly one folder under
 * the common application data folder and records it. It also checks that a blank or multi-segment
 * name throws without creating a folder or changing AppDataFolder.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace CPAMTests
{
    /// <summary>
    /// CPAM3Browser as its users run it, and the app data folder it creates.
    /// </summary>
    public class ProgramTests
    {
        [Fact]
        public void ProgramPrintsTheMembersItemsAndReputation()
        {
            using (StandIn site = new StandIn())
            {
                // The exe path is quoted so that spaces in BaseDirectory survive as one argument.
                ProcessStartInfo start = new ProcessStartInfo("mono",
                    string.Format("\"{0}\" 1001", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CPAM3Browser.exe")));
                start.UseShellExecute = false;
                start.RedirectStandardOutput = true;
                // Set only in the child's environment, so that its web requests reach this
                // StandIn's port.
                start.EnvironmentVariables["http_proxy"] = string.Format("http://127.0.0.1:{0}", site.Port);
                using (Process program = Process.Start(start))
                {
                    // Output is read to the end before WaitForExit, so a full output pipe cannot
                    // stall the child.
                    string output = program.StandardOutput.ReadToEnd();
                    program.WaitForExit();

                    Assert.Equal(0, program.ExitCode);
                    Assert.Contains("Member: Jane Roe, check: Success", output);
                    Assert.Contains("Articles | Reading HTML tables in C# | posted 12 Mar 2010 | views 12345", output);
                    Assert.Contains("Blogs | Why my build got slower |", output);
                    Assert.Contains("Tips | Trim a path |", output);
                    Assert.Contains("Author: 5400 points", output);
                    Assert.Contains("Reputation total: 10515 points", output);
                    // Items of another member must not appear in this member's output.
                    Assert.DoesNotContain("First steps with sockets", output);
                }
            }
        }

        [Fact]
        public void CreateAppDataFolderTakesOneSegmentOnly()
        {
            // A fresh GUID in the name keeps the test clear of any folder that already exists.
            string name = "CPAMTests-" + Guid.NewGuid().ToString("N");
            // The backslashes around the name are trimmed, giving one folder directly under
            // CommonApplicationData.
            string path = CPAM3Browser.Globals.CreateAppDataFolder(string.Format("\\{0}\\", name));
            try
            {
                Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), name), path);
                Assert.True(Directory.Exists(path));
                Assert.Equal(path, CPAM3Browser.Globals.AppDataFolder);
            }
            finally
            {
                // Non-recursive Delete, which works because the folder was just created empty.
                Directory.Delete(path);
            }

            // Assert.Throws needs the exact base Exception type, both for a blank name and for a
            // name with two segments.
            Assert.Throws<Exception>(() => CPAM3Browser.Globals.CreateAppDataFolder("  "));
            Assert.Throws<Exception>(() => CPAM3Browser.Globals.CreateAppDataFolder(name + "\\Data"));
            Assert.False(Directory.Exists(path));
            // Failed calls leave AppDataFolder at the last folder created.
            Assert.Equal(path, CPAM3Browser.Globals.AppDataFolder);
        }
    }
}
