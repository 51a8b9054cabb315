using System;
using System.IO;
using System.Linq;
using System.Text;
using ncPOD_Sdk;
using ncPODNamespace;
using Xunit;

namespace Tests
{
    public class CommandTests
    {
        private static readonly string interpreterFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "gcodecompiler");

        /// <summary>
        /// Compiles the program to the card as the Compile button does and waits until it is done.
        /// </summary>
        internal static void compile(string program)
        {
            // Every call overwrites the same part.nc in the temp folder, which is why the compile
            // statistics are expected to name part.nc.
            string file = Path.Combine(Path.GetTempPath(), "part.nc");
            File.WriteAllText(file, program);
            ncPOD.doAction(null, () => ncPOD.Commands.CompileToSdCard.CompileToSDCard(file, interpreterFolder, Path.Combine(interpreterFolder, "gcodecompiler.exe")));
            // Two waits in order: the compile thread must finish first, and the helper returns
            // only once the status also reports a valid card, which callers that run the card next
            // rely on.
            Ui.waitFor(() => !ncPOD.Commands.CompileToSdCard.IsRunning);
            Ui.waitFor(() => ncPOD.Status.IsSdCardValid);
        }

        internal static void run()
        {
            ncPOD.doAction(null, ncPOD.Commands.RunSdCard.MoveToPartAndRun);
        }

        private static double mm(int axis)
        {
            return ncPOD.Axes[axis].PositionInMm;
        }

        /// <summary>
        /// Reads one 512-byte card block by sending USBREADSDBLOCK with the block number in the
        /// xAxis field and then reading the data endpoint, both inside a single action. ASCII
        /// decoding keeps one character per byte, so the result always has 512 characters, trailing
        /// zero bytes included.
        /// </summary>
        private static string readBlock(int block)
        {
            byte[] data = new byte[512];
            ncPOD.doAction(null, delegate
            {
                NcPODCommand command = new NcPODCommand(usbCommandEnum.USBREADSDBLOCK);
                command.xAxis = block;
                ncPOD.machine.ncPOD.sendCommand(command);
                ncPOD.machine.ncPOD.dataEndpoint.read(data);
            });
            return Encoding.ASCII.GetString(data);
        }

        /// <summary>
        /// Traced from the origin: G21 selects millimetres and G90 absolute positions. X moves 0 to
        /// 1 at F120, which the stub interpreter turns into 2 mm/s. Y then moves 0 to 0.5 with the
        /// same feed, and a rapid G0 brings X back to 0.5 before M2 ends the program. The part
        /// therefore spans X 0..1 and Y 0..0.5, and the run ends at X 0.5, Y 0.5, the values the
        /// tests below check.
        /// </summary>
        private const string program = "G21 G90\nG1 X1 F120\nG1 Y0.5\nG0 X0.5\nM2\n";

        [Fact]
        public void compilingWritesTheHeaderTheIniFileAndRecords()
        {
            Ui.run(delegate
            {
                Ui.operational();
                compile(program);
                Assert.Contains("part.nc", ncPOD.Status.CompileStatisticsText);
                string header = readBlock(0);
                // Block 0 holds the header with each axis's extent, here the X 0..1 and Y 0..0.5
                // range from the program trace.
                Assert.Contains("axisNumber=\"0\" lowerInMm=\"0\" upperInMm=\"1\"", header);
                Assert.Contains("axisNumber=\"1\" lowerInMm=\"0\" upperInMm=\"0.5\"", header);
                // The width is upper minus lower: 1 - 0 = 1 mm, compared to 6 decimal places.
                Assert.Equal(1, ncPOD.Axes[0].PartExtent.WidthInMm, 6);
                string ini = File.ReadAllText(Path.Combine(interpreterFolder, "ncpod.ini"));
                // COORDINATES and MAX_VELOCITY are the [TRAJ] keys the stub interpreter reads. It
                // rejects a file whose axis list is empty or whose velocity is not positive.
                Assert.Contains("COORDINATES=X Y Z ", ini);
                Assert.Contains("MAX_VELOCITY=" + ncPOD.Definition.MaxVelocityInMmPerSec, ini);
                Assert.Contains("[AXIS_2]", ini);
                // The first record is a velocity move of X.
                Assert.Equal((char)105, readBlock(6)[0]);
            });
        }

        [Fact]
        public void aProgramWithAnUnknownWordFailsAndIsLogged()
        {
            Ui.run(delegate
            {
                Ui.operational();
                int from = ncPOD.Log.NextSerialNumber;
                string file = Path.Combine(Path.GetTempPath(), "bad.nc");
                File.WriteAllText(file, "G1 X1 F60\nQ5\n");
                // The compile thread shows the error while it holds the machine: answer it from
                // another thread.
                new System.Threading.Thread(delegate() { while (!Ui.closeMessageBoxes()) System.Threading.Thread.Sleep(50); }) { IsBackground = true }.Start();
                // The compile is started here instead of through compile, because that helper
                // would also wait for a valid card. The background thread above retries closing
                // message boxes every 50 ms until one closes, and as a background thread it cannot
                // keep the test process alive.
                ncPOD.doAction(null, () => ncPOD.Commands.CompileToSdCard.CompileToSDCard(file, interpreterFolder, Path.Combine(interpreterFolder, "gcodecompiler.exe")));
                Ui.waitFor(() => !ncPOD.Commands.CompileToSdCard.IsRunning);
                Assert.True(Ui.logged(from, "compile ERROR"));
                // After a failed compile the statistics text is expected to be empty.
                Assert.Equal("", ncPOD.Status.CompileStatisticsText);
            });
        }

        [Fact]
        public void runningTheCardEndsAtTheProgramsEndPoint()
        {
            Ui.run(delegate
            {
                Ui.operational();
                compile(program);
                run();
                // The largest PercentComplete seen on any poll is kept, so a lower value read once
                // the run is over does not hide the progress reported while it ran.
                int progress = 0;
                Ui.waitFor(() => ncPOD.Alerts.Text == "Running part file");
                Ui.waitFor(delegate
                {
                    progress = Math.Max(progress, ncPOD.Commands.RunSdCard.PercentComplete);
                    return !ncPOD.Commands.RunSdCard.IsRunning;
                });
                Assert.True(progress >= 50, "progress " + progress);
                // The run must stop at the program's end point, X 0.5 and Y 0.5, to 2 decimal
                // places.
                Assert.Equal(0.5, mm(0), 2);
                Assert.Equal(0.5, mm(1), 2);
                Ui.waitFor(() => ncPOD.Alerts.Text == "Machine is operational");
            });
        }

        [Fact]
        public void pauseThenResume()
        {
            Ui.run(delegate
            {
                Ui.operational();
                compile(program);
                run();
                Ui.waitFor(() => ncPOD.Commands.Pause.IsReady);
                ncPOD.doAction(null, ncPOD.Commands.Pause.Do);
                Ui.waitFor(() => ncPOD.Commands.Resume.IsReady);
                // While paused, only Resume is offered and Pause is not.
                Assert.False(ncPOD.Commands.Pause.IsReady);
                double x = mm(0);
                Ui.pump(300);
                // Exact equality after 300 ms shows that X did not move at all during the pause.
                Assert.Equal(x, mm(0));
                ncPOD.doAction(null, ncPOD.Commands.Resume.Do);
                Ui.waitFor(() => !ncPOD.Commands.RunSdCard.IsRunning);
                // After Resume the run reaches the end of the program, where Y is 0.5.
                Assert.Equal(0.5, mm(1), 2);
            });
        }

        [Fact]
        public void emergencyStopEndsTheRun()
        {
            Ui.run(delegate
            {
                Ui.operational();
                compile(program);
                run();
                // Waiting for a move in progress makes the emergency stop land mid-run rather than
                // before motion starts.
                Ui.waitFor(() => ncPOD.Status.IsMoveInProgress);
                ncPOD.doAction(null, ncPOD.eStop);
                Ui.waitFor(() => !ncPOD.Commands.RunSdCard.IsRunning, 3000);
                Ui.pump(300);
                Assert.False(ncPOD.Status.IsMoveInProgress);
                // Y only reaches 0.5 at the end of the second move, so a smaller Y shows that the
                // run ended early.
                Assert.True(mm(1) < 0.5);
            });
        }

        [Fact]
        public void aToolChangeWaitsForTheScriptsMacro()
        {
            Ui.run(delegate
            {
                Ui.operational();
                // The script defines macro2, which writes a marker to the log and then calls
                // continueFromWait.
                ncPOD.doAction(null, () => ncPOD.loadScript("function scriptLoaded() {}\nfunction macro2() { ncPOD.log('macro2 continues'); ncPOD.continueFromWait(); }"));
                int from = ncPOD.Log.NextSerialNumber;
                compile("G21\nG1 X0.2 F120\nT2 M6\nG1 X0.4\nM2\n");
                run();
                Ui.waitFor(() => !ncPOD.Commands.RunSdCard.IsRunning);
                // The log position is taken before the compile, so exactly one marker entry means
                // macro2 ran once for this run.
                Assert.Single(ncPOD.Log.from(from).Where(entry => entry.ToString().Contains("macro2 continues")));
                // X at 0.4 shows that motion went on past the tool change after the macro
                // continued.
                Assert.Equal(0.4, mm(0), 2);
            });
        }

        [Fact]
        public void runTemplateHomesRunsAndHomesAgain()
        {
            Ui.run(delegate
            {
                Ui.operational();
                compile(program);
                // The jog sends axes 0, 1 and 2 to 500, 600 and 700 steps at 20000 steps per
                // second. The test waits for axis 2 because it has the farthest target.
                ncPOD.doAction(null, () => ncPOD.Commands.Jog.Start(new[] { 500, 600, 700 }, 20000));
                Ui.waitFor(() => ncPOD.Axes[2].CurrentSteps == 700);
                ncPOD.Commands.RunTemplate.StepsPerSecond = 20000;
                ncPOD.doAction(null, ncPOD.Commands.RunTemplate.Run);
                int progress = 0;
                Ui.waitFor(delegate
                {
                    progress = Math.Max(progress, ncPOD.Commands.RunTemplate.PercentComplete);
                    return !ncPOD.Commands.RunTemplate.IsRunning;
                });
                Assert.True(progress > 50, "progress " + progress);
                // The template ends by homing again, so every axis must be back at step 0.
                Assert.Equal(new[] { 0, 0, 0 }, new[] { ncPOD.Axes[0].CurrentSteps, ncPOD.Axes[1].CurrentSteps, ncPOD.Axes[2].CurrentSteps });
            });
        }

        [Fact]
        public void zeroingOutsideAMoveNeedsHomingAndHomingMakesTheMachineOperational()
        {
            Ui.run(delegate
            {
                Ui.operational();
                // This flag is shared machine state, so the finally block turns it off again even
                // when an assertion fails.
                ncPOD.IsHomeMonitored = true;
                try
                {
                    ncPOD.doAction(null, () => ncPOD.Commands.Jog.Start(new[] { 500, -600, 700 }, 20000));
                    Ui.waitFor(() => ncPOD.Axes[2].CurrentSteps == 700);
                    Ui.pump(200);
                    // Jogging with home monitoring on still leaves the machine operational.
                    Assert.Equal("Machine is operational", ncPOD.Alerts.Text);
                    // Zeroing the coordinates outside a move is expected to drop the machine back
                    // to needing homing.
                    ncPOD.doAction(null, ncPOD.Commands.Jog.ZeroCoordinates);
                    Ui.waitFor(() => ncPOD.Alerts.Text == "Machine is ready to be homed");
                    ncPOD.doAction(null, () => ncPOD.Commands.Jog.Start(new[] { 500, -600, 700 }, 20000));
                    Ui.waitFor(() => ncPOD.Axes[2].CurrentSteps == 700);
                    ncPOD.Commands.MoveToHomeSwitches.StepsPerSecond = 20000;
                    ncPOD.doAction(null, ncPOD.Commands.MoveToHomeSwitches.Run);
                    Ui.waitFor(() => ncPOD.Alerts.Text == "Machine is operational");
                    // Homing to the switches puts every axis at step 0 and makes the machine
                    // operational again.
                    Assert.Equal(new[] { 0, 0, 0 }, new[] { ncPOD.Axes[0].CurrentSteps, ncPOD.Axes[1].CurrentSteps, ncPOD.Axes[2].CurrentSteps });
                }
                finally
                {
                    ncPOD.IsHomeMonitored = false;
                }
            });
        }

        [Fact]
        public void moveToALockedPartLocationThenUnlock()
        {
            Ui.run(delegate
            {
                Ui.operational();
                ncPOD.PartLocationLocked = true;
                // 0.7 in is 17.78 mm.
                ncPOD.Axes[0].PartLocationInMm = 0.7 * 25.4;
                ncPOD.Axes[1].PartLocationInMm = 0.5;
                ncPOD.Axes[2].PartLocationInMm = -0.5;
                ncPOD.Commands.MoveToPartLocation.StepsPerSecond = 20000;
                ncPOD.doAction(null, ncPOD.Commands.MoveToPartLocation.Run);
                Ui.waitFor(() => !ncPOD.Commands.MoveToPartLocation.IsRunning);
                Ui.pump(200);
                // 0.7 in at 40000 steps per inch gives 28000 steps. DeviceTests uses the same
                // ratio, where a 0.1 in jog gives 4000 steps.
                Assert.Equal(28000, ncPOD.Axes[0].CurrentSteps);
                Assert.Equal(0.5, mm(1), 2);
                Assert.Equal(-0.5, mm(2), 2);
                Assert.True(ncPOD.Commands.UnlockPartPosition.IsReady);
                // Unlocking clears the lock and is expected to reset the X part position to 0.
                ncPOD.doAction(null, ncPOD.Commands.UnlockPartPosition.Unlock);
                Assert.False(ncPOD.PartLocationLocked);
                Assert.Equal(0, ncPOD.Axes[0].PartPositionInMm);
            });
        }
    }
}
