/*
 * Exercises the instrument I/O layer against the scope that TestScope serves. It covers SCPI
 * commands and queries through Sicl, error callbacks with the action history, device clear, and a
 * failed connection seen through the main window. It also covers command files with per-line
 * substitution, reading a definite-length waveform block as a stream, the instrument-family
 * profiles, the scales caption, and VISA discovery driven by environment variables. Most tests
 * share TestScope.Connection, so settings one test leaves on the scope or the connection carry
 * over to the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using RalroTra;
using RalroTra.Utilities;
using TestStepLib;
using Xunit;

namespace Tests
{
    public class InstrumentTests
    {
        [Fact]
        public void CommandsAndQueriesReachTheScopeAndItsErrorsAreReported()
        {
            Sicl scope = TestScope.Connection;
            // The identity string must start with the expected maker and model.
            Assert.StartsWith("KEYSIGHT TECHNOLOGIES,DSO90254A", scope.Query("*IDN?"));
            scope.CheckOutput(":TIMEBASE:SCALE 2E-9");
            // The short header form reads back the value set with the long form; compared to 15
            // decimal places.
            Assert.Equal(2e-9, scope.QueryDouble(":TIM:SCAL?"), 15);
            Assert.True(scope.QueryBool(":CHAN1:DISP?"));

            List<int> errors = new List<int>();
            // An invalid argument makes CheckOutput call the callback for each reported error and
            // then throw.
            Sicl.SiclIOException e = Assert.Throws<Sicl.SiclIOException>(
                () => scope.CheckOutput(":TIM:SCAL abc", delegate(int err, string msg) { errors.Add(err); }, null));
            // Exactly one error is reported, and it is negative, as SCPI-defined errors are.
            Assert.True(Assert.Single(errors) < 0);
            // The exception message carries the error number and the action history carries the
            // failing command.
            Assert.Contains(errors[0].ToString(), e.Message);
            Assert.Contains(":TIM:SCAL abc", e.ActionHistory);

            // The query is sent, then a device clear discards its pending answer, so the next read
            // ends without data instead of waiting; the short timeout keeps that read brief.
            scope.Timeout = 300;
            scope.Output(":MEAS:FREQ?");
            scope.DeviceClear();
            Assert.Throws<Sicl.SiclIOReadEndedException>(() => scope.ReadByte());
            // The usual timeout is restored for later tests on the shared connection.
            scope.Timeout = 5000;
        }

        [Fact]
        public void AnAddressWhereNothingAnswersGivesTheProgramsMessage()
        {
            TestScope.Start();
            // Port 1 on the loopback address has no listener, so a direct connection throws.
            Assert.Throws<Sicl.SiclIOException>(() => IOManager.I.GetConnection(null, "TCPIP0::127.0.0.1::1::SOCKET"));
            try
            {
                using (ZenriVio.TestHarness window = new ZenriVio.TestHarness())
                using (ModalDialog dialogs = new ModalDialog(f => ModalDialog.Click(f, "OK")))
                {
                    // UserMsg is tied to the window, so the connect failure appears as a dialog
                    // that the handler answers.
                    UserMsg.Initialize("Tests", TestScope.InstallDir, TestScope.NewFolder(), window);
                    TestScope.WriteDevices("TCPIP0::127.0.0.1::1::SOCKET");
                    // The device list now names the dead address; the window's private connect
                    // method is invoked by reflection.
                    typeof(ZenriVio.TestHarness).GetMethod("mConnectInstrument", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window, null);
                    Assert.Contains("Unable to connect to the instrument", dialogs.Texts.Single());
                    // The window's single status bar must report the lost connection.
                    Assert.Equal("Not connected", ModalDialog.AllControls(window).OfType<StatusBar>().Single().Text);
                }
            }
            finally
            {
                // The real address is written back and the device list reread even if an assertion
                // failed, so later tests can connect.
                TestScope.WriteDevices(TestScope.Address);
                SiclDevices.ReadFromFile("devices.xml");
            }
            Assert.Contains("DSO90254A", IOManager.I.GetConnection(null, TestScope.Address).Query("*IDN?"));
        }

        [Fact]
        public void ACommandFileRunsOnANamedDevice()
        {
            TestScope.Start();
            string file = Path.Combine(TestScope.NewFolder(), "setup.txt");
            // The file holds a comment line, a placeholder line, a blank line, a plain command and
            // *OPC?.
            File.WriteAllLines(file, new[] { "# set up the channel", ":CHAN1:SCAL %S%", "", ":CHAN1:OFFS 0.1", "*OPC?" });
            Sicl dut = IOManager.I.GetConnection("dut");
            // The delegate rewrites each line before it is sent, here turning %S% into 0.05.
            dut.RunCmdFile(file, delegate(string line) { return line.Replace("%S%", "0.05"); });
            // Reading through IOManager's Scope shows that "dut" reached the same instrument.
            Assert.Equal(0.05, IOManager.I.Scope.QueryDouble(":CHAN1:SCAL?"), 9);
            // The appended unknown query and invalid value make the rerun, without substitution,
            // throw.
            File.AppendAllText(file, ":BOGUS:QUERY?\n:TIM:SCAL -1\n");
            Assert.Throws<Sicl.SiclIOException>(() => dut.RunCmdFile(file, null));
        }

        [Fact]
        public void TheWaveformBlockReadsAsAStream()
        {
            Sicl scope = TestScope.Connection;
            scope.Output(":WAV:FORM BYTE;:DIG");
            int points = (int)scope.QueryDouble(":WAV:POIN?");
            scope.Output(":WAV:DATA?");
            List<byte> bytes = new List<byte>();
            // Read returns 0 once the block and its terminator have been read.
            using (SiclReadStream stream = new SiclReadStream(scope))
            {
                byte[] buffer = new byte[1000];
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    bytes.AddRange(buffer.Take(read));
                }
            }
            // The block header is "#", one digit n, then n digits of length, so it is 2 + n
            // characters long; for 1000 points it is "#41000", and Substring(2) gives "1000".
            string header = System.Text.Encoding.ASCII.GetString(bytes.ToArray(), 0, 2 + bytes[1] - '0');
            Assert.Equal(points, int.Parse(header.Substring(2)));
            // Total bytes are header + data + one terminating byte.
            Assert.Equal(header.Length + points + 1, bytes.Count);
        }

        [Fact]
        public void TheInstrumentFamiliesPresetSaveSetupsAndParseOptions()
        {
            Sicl scope = TestScope.Connection;
            HardwareProfile infiniium = Utils.HostHardwareProfile;
            Assert.IsType<HardwareProfileInfiniium>(infiniium);
            scope.Output(":TIM:SCAL 1E-6");
            // The preset replaces the 1 µs/div timebase with 5 ns/div.
            infiniium.DoPreset(scope);
            Assert.Equal(5e-9, scope.QueryDouble(":TIM:SCAL?"), 15);

            string setup = Path.Combine(TestScope.NewFolder(), "a.set");
            scope.Output(":TIM:SCAL 2E-6");
            // SaveScopeSetup returns the path it saved to, which must exist afterwards.
            Assert.Equal(setup, infiniium.SaveScopeSetup(scope, setup));
            Assert.True(File.Exists(setup));

            // From "EZJ,910D*EXP(910A)\n" the parser keeps the comma-separated items, cutting off
            // the text from "*" on.
            Assert.Equal(new[] { "EZJ", "910D" }, new HardwareProfileInfiniiVision().ParseOptions("EZJ,910D*EXP(910A)\n"));
            Assert.Equal(new[] { "EZJ", "EZP", "DEA" }, infiniium.ParseOptions(scope.Query("*OPT?")));
            Assert.True(Utils.IsAnyOptionLicensed(new[] { "EZP" }));
            Assert.Equal("Infiniium Model Number", infiniium.GetReportItemCaption(OptionalReportItem.ScopeModelNumber));
        }

        [Fact]
        public void TheScalesCaptionDescribesTheDisplayedSignals()
        {
            Sicl scope = TestScope.Connection;
            // With channel 2 hidden and channel 1 at 0.1 V/div, the caption shows "100" with
            // "mV/div" and leaves out channel 2.
            scope.Output(":CHAN2:DISP 0;:CHAN1:SCAL 0.1");
            string caption = new SignalScales().MakeCaption(scope);
            Assert.Contains("100", caption);
            Assert.Contains("mV/div", caption);
            Assert.DoesNotContain("Channel 2", caption);
        }

        [Fact]
        public void VisaFindsTheConnectedInstrumentsWithTheirSiclAddresses()
        {
            // Two resources are listed, separated by ";"; the first carries an alias after "=",
            // and the port points discovery at TestScope's server.
            Environment.SetEnvironmentVariable("VISA_RESOURCES", "TCPIP0::127.0.0.1::inst0::INSTR=MyScope;GPIB0::7::INSTR");
            Environment.SetEnvironmentVariable("VISA_INSTR_PORT", TestScope.Server.Port.ToString());
            // Single proves that only the LAN instrument is found.
            Visa.ExternalDeviceInfo device = Visa.FindConnectedDevices().Single();
            // The VISA resource name is turned into the lan[host]:device form.
            Assert.Equal("lan[127.0.0.1]:inst0", device.SiclAddress);
            Assert.Equal("MyScope", device.VisaAlias);
            Assert.StartsWith("KEYSIGHT", device.IDN);
        }
    }
}
