/*
 * Exercises the step engine. Most tests copy the Data files into the config folder, load Steps.xml
 * with mLoadTests and walk one of its tests with mWalk. They then check the sequence of steps run,
 * or the variables left in Evaluator.Instance and Config. Other tests build a single step with
 * mStep and call PerformStep directly, or read settings back from the scope connection held by
 * TestScope. Evaluator, Config, Settings and IOManager are shared singletons, so tests that change
 * ShowSiclErrors or the dut connection restore them in finally blocks.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Microsoft.CSharp;
using RalroTra;
using TestStepLib;
using TestStepLib.Objects;
using TestStepLib.Steps;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The test-step engine with the tests of Data/Steps.xml: 1 Flow (Repeat, While, Conditional, an included
    /// test, Break, Continue, Return), 2 Sub (the included test), 3 Nested loops, 4 Variables, 5 Scope,
    /// 6 Bookkeeping, 7 Abort, 8 Exit, 9 Verdicts. They are loaded from the config folder of the stand-in
    /// scope's install folder (TestScope) and walked as the run engine walks a test.
    /// </summary>
    public class StepEngineTests
    {
        /// <summary>
        /// Name of the test list, used both to load a TestList and to open a RunSession.
        /// </summary>
        private const string TEST_FILE = "Steps.xml";

        private static string DataDir
        {
            // The Data folder next to the test assembly, the source of Steps.xml and Plugin.xml.
            get { return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Data"); }
        }

        // The test data in the config folder, and the test list loaded from it as the program loads it.
        private static TestList mLoadTests()
        {
            // TestScope.Start runs first, so ConfigDir is set up before the files are copied into
            // it.
            TestScope.Start();
            foreach (string file in Directory.GetFiles(DataDir))
            {
                // Overwrite is on, so a copy left by an earlier test is replaced.
                File.Copy(file, Path.Combine(Settings.GetInstance().ConfigDir, Path.GetFileName(file)), true);
            }
            CustomTypes.LoadSatelliteAssemblies(null);
            // The plug-ins are loaded and the XML cache is cleared before the list is built, so an
            // earlier test's load is not reused.
            XmlTestCache.Instance.ClearCache();
            return new TestList(TEST_FILE, Evaluator.Instance);
        }

        // Runs the steps of the test as the run engine does; returns each step run as "Type:StepDescriptor".
        private static List<string> mWalk(Test test)
        {
            List<string> walked = new List<string>();
            bool lastStep = false;
            TestStep step;
            // Reset comes before StartTest, so a test walked a second time, as test 10 is, starts
            // again from its first step.
            test.Reset();
            test.StartTest();
            // NextStep fills lastStep through ref, and the loop ends only when it returns null.
            while ((step = test.NextStep(ref lastStep)) != null)
            {
                // Each entry records the step type and its descriptor, for example "ComputeStep:i
                // = 0".
                walked.Add(step.GetType().Name + ":" + step.StepDescriptor);
                // Every step must report success, so a false fails the walk at that step.
                Assert.True(step.PerformStep());
            }
            test.EndTest();
            return walked;
        }

        private static double mVar(string name)
        {
            return Evaluator.Instance.GetVar(name);
        }

        /// <summary>
        /// The step gets the shared evaluator with a null second reference, so it can be performed
        /// on its own, outside a test.
        /// </summary>
        private static T mStep<T>(T step, string descriptor) where T : TestStep
        {
            step.StepDescriptor = descriptor;
            step.SetObjRefs(Evaluator.Instance, null);
            return step;
        }

        [Fact]
        public void ATestWalksThroughLoopsConditionsAndAnIncludedTest()
        {
            TestList tests = mLoadTests();

            // In the While section w becomes 1 (last = 1), then 2 (Continue skips last), then 3
            // (last = 3), then 4 (Break), so last = w runs twice.
            Assert.Equal(new[] {
                "SetConfigStep:Passes = 3", "ComputeStep:i = 0", "ComputeStep:w = 0",
                // Repeat %CFG:Passes% times; the else steps unless i == 2
                "ComputeStep:i = i + 1", "ComputeStep:odd = i", "ComputeStep:i = i + 1", "ComputeStep:even = i",
                "ComputeStep:i = i + 1", "ComputeStep:odd = i",
                // While w < 5: Continue at w == 2 skips the rest of the pass, Break at w == 4 leaves the loop
                "ComputeStep:w = w + 1", "ComputeStep:last = w", "ComputeStep:w = w + 1",
                "ComputeStep:w = w + 1", "ComputeStep:last = w", "ComputeStep:w = w + 1",
                // Steps.xml#Sub returns before its last step (i > 2); the test goes on after it
                "ComputeStep:calls = calls + 1", "ComputeStep:after = 1" }, mWalk(tests.GetTest(1)));
        }

        [Fact]
        public void BreakAndContinueActOnTheInnermostWhileAndAnIncludedTestRunsOnEachPass()
        {
            TestList tests = mLoadTests();
            // The step sequence is ignored here; only the variables left after the walk are
            // checked.
            mWalk(tests.GetTest(3));

            Assert.Equal(2, mVar("o"));
            // Each inner pass: k == 1 continues, k == 2 counts, k == 3 breaks out of the inner loop only.
            Assert.Equal(2, mVar("hits"));
            // Sub ran to its end on both passes (no Return with i == 0).
            Assert.Equal(2, mVar("tail"));
            // The Break, Continue and Return flags are all back to zero after the walk, so none
            // carries over into later steps.
            Assert.Equal(0, mVar("Reserved_BreakStepFlag") + mVar("Reserved_ContinueStepFlag") + mVar("Reserved_ReturnStepFlag"));
        }

        [Fact]
        public void ABreakEndsOnlyItsRepeatAndAReturnAtTheEndLeavesNoFlagForTheNextTest()
        {
            TestList tests = mLoadTests();
            string[] expected = { "ComputeStep:r = 0", "ComputeStep:r = r + 1", "ComputeStep:r = r + 1",
                "ComputeStep:after = r", "ReturnStep:" };
            // Both walks of test 10 must match. r reaches 2 before the Break, and the final
            // ReturnStep must not leave a flag that would cut the second walk short.
            Assert.Equal(expected, mWalk(tests.GetTest(10)));
            Assert.Equal(expected, mWalk(tests.GetTest(10)));
        }

        [Fact]
        public void StepsEvaluateAndSubstituteAndTheVariablesAreSavedAndLoaded()
        {
            TestList tests = mLoadTests();
            mWalk(tests.GetTest(4));

            Config config = Config.GetInstance();
            Assert.Equal("1.235m", config.GetVariable("Shown"));
            Assert.Equal("1.234600e+000", config.GetVariable("Scaled"));
            Assert.Equal(1.2346 * 2 + 0.0012346, mVar("n"), 12);
            // Where is the install's app folder followed by a forward slash and x.
            Assert.Equal(Path.Combine(TestScope.InstallDir, "app") + "/x", config.GetVariable("Where"));
            Assert.Equal(5, mVar("m"));

            // After the save, n is set to 0, so its value after LoadVariables can only come from
            // the file.
            string file = Path.Combine(TestScope.NewFolder(), "variables.xml");
            Evaluator.Instance.SaveVariables(file);
            Evaluator.Instance.SetVar("n", 0);
            Evaluator.Instance.LoadVariables(file);
            Assert.Equal(1.2346 * 2 + 0.0012346, mVar("n"), 12);
        }

        [Theory]
        [InlineData("%FMT:0.0012346,1e-6%", "1.235m")]
        [InlineData("%FMT:0.0012346,%", "1m")]
        [InlineData("%FMT:1234567,1%", "1.234567M")]
        [InlineData("<%FMT:-2.5e-10,1e-12%|%FMT:2 * 1.5,1%>", "<-250p|3>")]
        public void FmtFormatsAValueInEngineeringUnitsToThePrecisionGiven(string text, string expected)
        {
            // The value after the comma is the rounding precision. For example, 0.0012346 at 1e-6
            // gives 1.235m, an empty precision gives 1m, and 1234567 at 1 gives 1.234567M. The
            // expression 2 * 1.5 is evaluated before formatting, and text outside the markers is
            // kept.
            Assert.Equal(expected, Evaluator.Instance.SubstituteVars(text));
        }

        [Fact]
        public void StepsSendCommandsQueriesAndCommandFilesToTheScope()
        {
            TestList tests = mLoadTests();
            Sicl scope = TestScope.Connection;
            // The position is set to a nonzero value first, so a later reading of 0 can only come
            // from test 5.
            scope.Output(":TIM:POS 1E-6");

            mWalk(tests.GetTest(5));

            Assert.Equal(0, scope.QueryDouble(":TIM:POS?"));           // DefaultScopeStep
            Assert.Equal(1e-8, scope.QueryDouble(":TIM:SCAL?"), 15);   // CommandStep with %ST:tscale%
            Assert.Equal(0.1, scope.QueryDouble(":CHAN2:OFFS?"), 9);   // CommandStep to the device "dut"
            Assert.Equal(0.1, scope.QueryDouble(":CHAN1:SCAL?"), 9);   // CmdFileStep setup.scpi with %EV:%
            // SiclCommandFile's measurement: its first value, then one per :DIG of RepeatCommandStep.
            Assert.EndsWith(",4", scope.Query(":MEAS:RES?").Trim());
            // The ignored error and RepeatCommandStep's unchecked ones are cleared.
            Assert.Equal("0", scope.Query(":SYST:ERR?").Trim());
        }

        [Fact]
        public void AScopeErrorFailsACommandStepUnlessIgnoredOrNotShownAndLastSiclErrKeepsIt()
        {
            Sicl scope = TestScope.Connection;
            // A negative scale makes the scope report an error, and the step throws a plain
            // Exception with the SiclIOException inside.
            CommandStep step = mStep(new CommandStep(), ":TIM:SCAL -1");
            // LastSiclErr is zeroed before each run, so the value read afterwards comes from that
            // run only.
            Evaluator.Instance.SetVar("LastSiclErr", 0);
            Exception e = Assert.Throws<Exception>(() => step.PerformStep());
            Assert.IsType<Sicl.SiclIOException>(e.InnerException);
            Assert.Equal(-222, mVar("LastSiclErr"));

            // With IgnoreError the step succeeds, LastSiclErr stays 0, and the scope's error queue
            // is left empty.
            step.IgnoreError = true;
            Evaluator.Instance.SetVar("LastSiclErr", 0);
            Assert.True(step.PerformStep());
            Assert.Equal(0, mVar("LastSiclErr"));
            Assert.Equal("0", scope.Query(":SYST:ERR?").Trim());

            step.IgnoreError = false;
            // With ShowSiclErrors at 0 the step passes, yet LastSiclErr still records the error.
            // The finally restores 1 so later tests fail on scope errors again.
            Evaluator.Instance.SetVar("ShowSiclErrors", 0);
            try
            {
                Assert.True(step.PerformStep());
            }
            finally
            {
                Evaluator.Instance.SetVar("ShowSiclErrors", 1);
            }
            Assert.Equal(-222, mVar("LastSiclErr"));
        }

        [Fact]
        public void ACommandStepTimesOutAfterItsTimeoutAndCatchTimeoutLetsTheTestGoOn()
        {
            TestScope.Start();
            // Port 0 picks a free loopback port, and nothing on this listener ever replies, so
            // commands sent to dut get no answer.
            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                // dut is pointed at the listener through a raw socket address, and the finally
                // points it back at TestScope.Address for later tests.
                IOManager.I.GetConnection("dut", "TCPIP0::127.0.0.1::" + ((IPEndPoint)silent.LocalEndpoint).Port + "::SOCKET");
                CommandStep step = mStep(new CommandStep(), ":CHAN1:OFFS 0");
                step.Device = "dut";
                step.Timeout = 200;
                // CatchTimeout turns the 200 ms timeout into success and sets CommandStepTimedOut
                // to 1.
                step.CatchTimeout = true;
                Assert.True(step.PerformStep());
                Assert.Equal(1, mVar("CommandStepTimedOut"));

                step.CatchTimeout = false;
                // Without CatchTimeout, the timeout comes out as an Exception wrapping
                // SiclIOTimeoutException, whose message gives the timeout.
                Exception e = Assert.Throws<Exception>(() => step.PerformStep());
                Assert.IsType<Sicl.SiclIOTimeoutException>(e.InnerException);
                Assert.Contains("Timed out after 200 ms", e.InnerException.Message);
            }
            finally
            {
                silent.Stop();
                IOManager.I.GetConnection("dut", TestScope.Address);
            }
        }

        [Fact]
        public void BookkeepingStepsRunAndAbortOrExitEndTheTestWithTheirMessage()
        {
            // never is zeroed so that the later check sees only what this run set.
            Evaluator.Instance.SetVar("never", 0);
            bool cancelVerify = false;
            // Cancel is pressed only at a Verify Connection prompt and only once cancelVerify is
            // set. Otherwise the callback tries Yes, then OK, since Click's bool result chains the
            // choices.
            using (RunSession session = new RunSession(TEST_FILE))
            using (ModalDialog dialogs = new ModalDialog(f => (cancelVerify && f.Text.Contains("Verify Connection") && ModalDialog.Click(f, "Cancel")) ||
                                                              ModalDialog.Click(f, "Yes") || ModalDialog.Click(f, "OK")))
            {
                List<string> ended = new List<string>();
                EventHandler<RunEngine.TestEventArgs> onEnded = (s, e) => ended.Add(e.TestName + ": " + e.AbortMessage);
                // The handler is removed in the finally, so the engine keeps no reference to this
                // lambda after the test.
                session.Engine.TestEnded += onEnded;
                try
                {
                    session.Run(1, 6, 7, 8);
                }
                finally
                {
                    session.Engine.TestEnded -= onEnded;
                }

                // Bookkeeping ends with an empty message, while Abort and Exit end with their own
                // messages.
                Assert.Equal(new[] { "Bookkeeping: ", "Abort: The test was cancelled.", "Exit: Stopped at a = 5" }, ended);
                Assert.Equal(0, mVar("never"));
                Assert.Contains(dialogs.Texts, t => t.Contains("The probe is missing."));
                Assert.Contains(dialogs.Texts, t => t.Contains("Probe|\nMode fast?"));
                // Yes answered the message box, and the chosen Mode, fast, then appears in the
                // Verify Connection text.
                Assert.Equal("Yes", Config.GetInstance().GetVariable("MessageBoxStepResult"));
                Assert.Equal("fast", Config.GetInstance().GetVariable("Mode"));
                Assert.Contains(dialogs.Texts, t => t.Contains("Verify Connection|") && t.Contains("Connect the fast probe"));
                Assert.Equal(1.5, mVar("worst"));
                // The statistics over a give min 3, max 5, count 2 and mean 4, as the two values 3
                // and 5 would.
                Assert.Equal(new double[] { 3, 5, 2, 4 }, new[] { "a_min", "a_max", "a_count", "a_mean" }.Select(mVar));
                Assert.Equal("a=5", File.ReadAllText(Path.Combine(Settings.GetInstance().ApplicationDataDir, "trace.txt")).Trim());
                // The extreme stored trial of test 6 holds a single reported item, the Lanes
                // table.
                ReportedTestTrialItem table = Assert.Single(session.Result(6).ReportedTestTrials.GetExtremeStoredTrialResult().ReportedTestTrialItems);
                Assert.Equal("Lanes", table.ActualDescriptor);
                // The rows padded to columns; ComplianceStep.ActualText turns the line ends into spaces.
                Assert.Equal("Lane  Mean   0     4", table.ActualValue.Trim());

                // Cancel at the connection prompt ends the test: no second trial.
                cancelVerify = true;
                session.Run(1, 6);
                Assert.Equal(1, session.Result(6).TrialSummary.NumTrials);
            }
        }

        [Fact]
        public void AComplianceStepJudgesAValueByItsScriptOrItsLimits()
        {
            TestList tests = mLoadTests();
            // Test 9's limit reads SkewMax, and 0.3 gives the 300mV limit text.
            Config.GetInstance().SetVariable("SkewMax", "0.3");
            List<TestStep.ReportResultArgs> results = new List<TestStep.ReportResultArgs>();
            // NewResult fires once for each judged ComplianceStep, and exactly two are expected.
            tests.NewResult += (s, e) => results.Add(e);

            mWalk(tests.GetTest(9));

            Assert.Equal(2, results.Count);
            ComplianceStep script = results[0].compliancestep;
            Assert.True(results[0].result);
            Assert.Equal(-0.0504, script.DoubleMargin, 9);   // -|value - Nominal|
            Assert.Equal("Pass/Fail", script.GetTestDescriptor(Evaluator.Instance, script));
            // |-0.3004| rounded to the default precision (1e-3) is at the limit: it passes with no margin.
            ComplianceStep limit = results[1].compliancestep;
            Assert.True(results[1].result);
            Assert.Equal("0.0", limit.Margin);
            Assert.Equal("|VALUE| <= 300mV", limit.GetTestDescriptor(Evaluator.Instance, limit));
            // Both judged values passed, so test 9 ends in PASS.
            Assert.Equal(Test.TestState.PASS, tests.GetTest(9).State);
        }

        /// <summary>
        /// In the first row, 0.3004 is over the inclusive 0.3 with no rounding, so it fails with
        /// margin (0.3 - 0.3004) / 0.3 * 100 = -0.1333333. In the second row, rounding gives 0.300,
        /// which is not below an exclusive 0.3, so it fails with margin 0. In the last row, 0.2504
        /// rounds to exactly 0.25, giving margin 100.
        /// </summary>
        [Theory]
        [InlineData(ComplianceLimits.LimitsType.MAX_INCLUSIVE, null, "0.3", null, 0.3004, false, false, -0.1333333, "VALUE <= 300mV")]
        [InlineData(ComplianceLimits.LimitsType.MAX_EXCLUSIVE, null, "0.3", null, 0.3004, true, false, 0, "VALUE < 300mV")]
        [InlineData(ComplianceLimits.LimitsType.MAX_INCLUSIVE, null, "0", "0.5", -0.1, true, true, -20, "VALUE <= 0.000V")]
        [InlineData(ComplianceLimits.LimitsType.MIN_INCLUSIVE, "0", null, "2", 0.5, true, true, 25, "VALUE >= 0.000V")]
        [InlineData(ComplianceLimits.LimitsType.MIN_EXCLUSIVE, "0.1", null, null, 0.1, true, false, 0, "VALUE > 100mV")]
        [InlineData(ComplianceLimits.LimitsType.RANGE_INCLUSIVE, "-1", "1", null, 0.5, true, true, 25, "-1.000V <= VALUE <= 1.000V")]
        [InlineData(ComplianceLimits.LimitsType.RANGE_EXCLUSIVE, "-1", "1", null, -1, true, false, 0, "-1.000V < VALUE < 1.000V")]
        [InlineData(ComplianceLimits.LimitsType.SINGLE_VALUE, null, "0.25", null, 0.2504, true, true, 100, "VALUE = 250mV")]
        public void ComplianceLimitsGiveTheVerdictMarginAndLimitTextOfTheirType(ComplianceLimits.LimitsType type, string min, string max,
            string nominal, double value, bool roundBeforeTest, bool passes, double margin, string limitText)
        {
            ComplianceStep step = mStep(new ComplianceStep(), null);
            // The "R" format in the invariant culture writes a string that parses back to the same
            // double in any locale.
            step.ActualValue = value.ToString("R", CultureInfo.InvariantCulture);
            step.Units = "V";
            // Min, Max and Nominal are strings and stay null where the limit type does not use
            // them.
            step.PassLimits = new ComplianceLimits { Type = type, Min = min, Max = max, Nominal = nominal, RoundBeforeTest = roundBeforeTest };

            Assert.True(step.PerformStep());

            Assert.Equal(passes, step.Passed);
            Assert.Equal(margin, step.DoubleMargin, 5);
            Assert.Equal(limitText, step.GetTestDescriptor(Evaluator.Instance, step));
        }

        [Fact]
        public void StepsOfAPlugInInTheInstallFolderAreUsableInTestXml()
        {
            Settings settings = Settings.GetInstance();
            // ConfigDir and ProgramFilesAppDir follow from ProgramFilesDir, so Plugin.xml and the
            // compiled dll go into this new install.
            settings.ProgramFilesDir = TestScope.NewFolder();
            Directory.CreateDirectory(settings.ConfigDir);
            File.Copy(Path.Combine(DataDir, "Plugin.xml"), Path.Combine(settings.ConfigDir, "Plugin.xml"));
            CompilerParameters options = new CompilerParameters(
                new[] { "System.dll", "System.Xml.dll", typeof(TestStep).Assembly.Location },
                Path.Combine(settings.ProgramFilesAppDir, "Acme.Steps.dll"));
            // ScaleStep multiplies the variable named by its descriptor by its Factor; in
            // Plugin.xml two of them take p from 3 to 12.
            CompilerResults built = new CSharpCodeProvider().CompileAssemblyFromSource(options,
                "namespace Acme { public class ScaleStep : TestStepLib.Steps.TestStep { public string Factor = \"1\";" +
                " public override bool ImplementPerformStep() {" +
                " Eval.SetVar(StepDescriptor, Eval.GetVar(StepDescriptor) * Eval.Evaluate(Factor)); return true; } } }");
            Assert.Empty(built.Errors);

            // Plug-ins are loaded after the dll is written, so ScaleStep is known by the time
            // Plugin.xml is parsed.
            CustomTypes.LoadSatelliteAssemblies(null);
            TestList tests = new TestList("Plugin.xml", Evaluator.Instance);

            Assert.Equal(new[] { "ComputeStep:p = 3", "ScaleStep:p", "ScaleStep:p" }, mWalk(tests.GetTest(1)));
            Assert.Equal(12, mVar("p"));
        }
    }
}
