/*
 * Runs the built Selsanor program as a child process through dotnet and checks what it prints for
 * help, argument errors and device commands. Device tests first start the power-supply program
 * from stubs in a fresh temporary folder and wait until a COM6 file appears there. They then run
 * Selsanor in that same folder. Stop afterwards kills the supply and reads the states it wrote to
 * standard error, one per line, which the tests compare with the expected voltage, current and
 * output state.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace VoltageSET.Tests
{
    public class ProgramTests
    {
        //---------starts the built program as a user does, in its own working folder, and returns what it prints---------//
        static string Run(string folder, params string[] args)
        {
            // Only standard output is redirected, so the program's standard error goes to the test
            // runner's console.
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = folder, RedirectStandardOutput = true };
            // The dll is looked up beside the test assembly, and each argument is added separately
            // so that dotnet receives it unsplit.
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Selsanor.dll"));
            foreach (string arg in args)
                start.ArgumentList.Add(arg);
            using var process = Process.Start(start)!;
            // Reading to the end before WaitForExit keeps a full output pipe from blocking the
            // child while the test waits on it.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }

        //---------the power-supply stand-in of stubs/, serving COM6 in a fresh folder---------//
        sealed class PowerSupply : IDisposable
        {
            public readonly string Folder = Directory.CreateTempSubdirectory().FullName;
            readonly Process process;

            public PowerSupply()
            {
                string root = AppContext.BaseDirectory;
                // Walks up from the test output folder, one parent at a time, until a folder
                // containing stubs/power-supply is found.
                while (!File.Exists(Path.Combine(root, "stubs", "power-supply")))
                    root = Path.GetDirectoryName(root)!;
                var start = new ProcessStartInfo(Path.Combine(root, "stubs", "power-supply"), "COM6") { WorkingDirectory = Folder, RedirectStandardError = true };
                process = Process.Start(start)!;
                // Waits up to 5000 ms for COM6 in the working folder, so no test runs Selsanor
                // before the supply is ready.
                Assert.True(SpinWait.SpinUntil(() => File.Exists(Path.Combine(Folder, "COM6")), 5000), "COM6 never appeared");
            }

            // stops the stand-in and returns the states it printed, one a line
            public string[] Stop()
            {
                process.Kill(true);
                // Empty entries are dropped, so a trailing newline adds no blank state.
                return process.StandardError.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries);
            }

            public void Dispose() => process.Kill(true);
        }

        [Fact]
        public void HelpPrintsTheUsageWithEveryExample()
        {
            string output = Run(Directory.CreateTempSubdirectory().FullName, "help");
            Assert.Contains("Usage examples:", output);
            Assert.Contains("Selsanor.exe -u0500 -com6", output);
            Assert.Contains("Selsanor.exe -on -com3", output);
            Assert.Contains("Selsanor.exe -off -com3", output);
        }

        /// <summary>
        /// In each row the first value is the expected message and the rest are the arguments. The
        /// last row starts no supply, so COM6 cannot open.
        /// </summary>
        [Theory]
        [InlineData("Invalid input argument(s).", "-on")]
        [InlineData("Invalid COM port value.", "-on", "-comX")]
        [InlineData("Invalid voltage value.", "-u050", "-com6")]
        [InlineData("Invalid current value.", "-i01000", "-com6")]
        [InlineData("Please specify the COM#", "-on", "-off")]
        [InlineData("Port cannot open.", "-on", "-com6")]
        public void ArgumentChecksStopBeforeTheDevice(string expected, params string[] args)
        {
            Assert.Contains(expected, Run(Directory.CreateTempSubdirectory().FullName, args));
        }

        [Fact]
        public void SetsTheVoltage()
        {
            using var supply = new PowerSupply();
            string output = Run(supply.Folder, "-u0500", "-com6");
            Assert.Contains("Setting voltage to 05.00 V", output);
            Assert.Contains("Power supply returned ok", output);
            // Assert.Single also proves that the supply printed exactly one state.
            Assert.Equal("05.00 V, 0.000 A, output off", Assert.Single(supply.Stop()));
        }

        [Fact]
        public void SetsTheCurrent()
        {
            using var supply = new PowerSupply();
            string output = Run(supply.Folder, "-i0100", "-com6");
            Assert.Contains("Setting current to 0.100 A", output);
            Assert.Contains("Power supply returned ok", output);
            Assert.Equal("00.00 V, 0.100 A, output off", Assert.Single(supply.Stop()));
        }

        [Fact]
        public void SwitchesTheOutputOn()
        {
            using var supply = new PowerSupply();
            Assert.Contains("Power supply returned ok", Run(supply.Folder, "-on", "-com6"));
            Assert.Equal("00.00 V, 0.000 A, output on", Assert.Single(supply.Stop()));
        }

        [Fact]
        public void SwitchesTheOutputOff()
        {
            using var supply = new PowerSupply();
            Run(supply.Folder, "-on", "-com6");
            Assert.Contains("Power supply returned ok", Run(supply.Folder, "-off", "-com6"));
            // The earlier -on run adds a state line of its own, so only the last line is checked.
            Assert.Equal("00.00 V, 0.000 A, output off", supply.Stop()[^1]);
        }

        [Fact]
        public void ReportsACommandTheSupplyRefuses()
        {
            using var supply = new PowerSupply();
            // The supply rejects this voltage text, answers with something other than ok, and
            // prints no state, so Stop returns nothing.
            Assert.Contains("Power supply didn't return ok", Run(supply.Folder, "-uab12", "-com6"));
            Assert.Empty(supply.Stop());
        }
    }
}
