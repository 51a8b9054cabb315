/*
 * xUnit tests that drive ncPOD user controls and device-level commands: jog buttons with
 * coordinate and velocity labels, the invalid SD card alert and its erase item, the spindle output
 * button, the feed rate override, a firmware update, and recovery from a failing device. Every
 * test runs its body in Ui.run after Ui.operational and checks the outcome through axis step
 * counts, label texts, alert texts, output states and the log.
 */
using System.Drawing;
using System.Windows.Forms;
using ncPOD_Sdk;
using ncPODNamespace;
using Xunit;

namespace Tests
{
    public class DeviceTests
    {
        /// <summary>
        /// Subclass that exists only to reach the protected OnMouseDown. Press sends one
        /// left-button down at (0, 0), which starts the jog set by AxisId, Distance and Velocity.
        /// </summary>
        private class PressableJogButton : JogButton
        {
            internal void press()
            {
                OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
            }
        }

        /// <summary>
        /// Jogs X by 0.1 in at 10 in/min and reads the velocity label while the axis moves.
        /// </summary>
        private static double jogVelocity(MachineVelocityLabel velocity)
        {
            // At 10 in/min, 0.1 in takes about 0.6 s at full speed, so reading the label 300 ms
            // after motion starts falls in the middle of the move.
            new PressableJogButton { AxisId = AxisId.Axis0, Distance = "0.1 in", Velocity = "10 in/min" }.press();
            Ui.waitFor(() => ncPOD.Status.IsMoveInProgress);
            Ui.pump(300);
            Assert.EndsWith(" in/min", velocity.Text);
            // The velocity is the number before the first space of the label text.
            return double.Parse(velocity.Text.Split(' ')[0]);
        }

        [Fact]
        public void enablingConnectsAndAnUnreadableCardIsErased()
        {
            Ui.run(delegate
            {
                Ui.operational();
                ncPOD.doAction(null, ncPOD.zeroSdCard);
                Ui.waitFor(() => ncPOD.Alerts.Text == "SD card is invalid");
                // The invalid-card alert offers Erase SD Card as its first menu item, and clicking
                // it is expected to bring the machine back to operational.
                Assert.Equal("Erase SD Card", ncPOD.Alerts.MenuItems[0].Text);
                ncPOD.Alerts.MenuItems[0].PerformClick();
                Ui.waitFor(() => ncPOD.Alerts.Text == "Machine is operational");
                Assert.True(ncPOD.Status.IsOperational);
            });
        }

        [Fact]
        public void aJogMovesTheAxisByItsDistanceAndTheLabelsFollow()
        {
            Ui.run(delegate
            {
                Ui.operational();
                CoordinateLabel x = new CoordinateLabel { AxisId = AxisId.Axis0 };
                MachineVelocityLabel velocity = new MachineVelocityLabel();
                Assert.InRange(jogVelocity(velocity), 9.9, 10.1);
                Ui.waitFor(() => !ncPOD.Status.IsMoveInProgress);
                Ui.pump(200);
                Assert.Equal("0.1000 in", x.Text);
                // 0.1 in gives 4000 steps, which is 40000 steps per inch.
                Assert.Equal(4000, ncPOD.Axes[0].CurrentSteps);
                Assert.Equal("0.00 in/min", velocity.Text);
                new PressableJogButton { AxisId = AxisId.Axis0, Distance = "0.03 in", Velocity = "10 in/min" }.press();
                // 0.03 in adds 1200 steps: 4000 + 1200 = 5200. This shows the jog moves relative
                // to the current position.
                Ui.waitFor(() => ncPOD.Axes[0].CurrentSteps == 5200, 3000);
            });
        }

        [Fact]
        public void zeroingOneAxisAndAllAxesFromTheLabelMenu()
        {
            Ui.run(delegate
            {
                Ui.operational();
                ncPOD.doAction(null, () => ncPOD.Commands.Jog.Start(new[] { 100, 200, 300 }, 20000));
                Ui.waitFor(() => ncPOD.Axes[2].CurrentSteps == 300);
                CoordinateLabel y = new CoordinateLabel { AxisId = AxisId.Axis1 };
                // The label's context menu is opened on the test form's top-left corner before its
                // items are clicked.
                y.ContextMenuStrip.Show(Ui.form, Point.Empty);
                y.ContextMenuStrip.Items[0].PerformClick();
                Ui.pump(200);
                // Item 0 zeroes only the label's own axis, Y, and leaves X at 100 and Z at 300.
                Assert.Equal(new[] { 100, 0, 300 }, new[] { ncPOD.Axes[0].CurrentSteps, ncPOD.Axes[1].CurrentSteps, ncPOD.Axes[2].CurrentSteps });
                // Item 1 zeroes all three axes.
                y.ContextMenuStrip.Items[1].PerformClick();
                y.ContextMenuStrip.Close();
                Ui.pump(200);
                Assert.Equal(new[] { 0, 0, 0 }, new[] { ncPOD.Axes[0].CurrentSteps, ncPOD.Axes[1].CurrentSteps, ncPOD.Axes[2].CurrentSteps });
            });
        }

        [Fact]
        public void theOutputButtonTogglesTheSpindle()
        {
            Ui.run(delegate
            {
                Ui.operational();
                OutputOnOffButton spindle = new OutputOnOffButton();
                Ui.pump(200);
                bool was = ncPOD.OutputStates[0].State;
                spindle.PerformClick();
                Ui.pump(200);
                Assert.Equal(!was, ncPOD.OutputStates[0].State);
                // After the first click the button text is expected to match the new state:
                // "Spindle On" when the output was off before.
                Assert.Equal(was ? "Spindle Off" : "Spindle On", spindle.Text);
                spindle.PerformClick();
                Ui.pump(200);
                // The second click restores the original output state.
                Assert.Equal(was, ncPOD.OutputStates[0].State);
            });
        }

        [Fact]
        public void feedRateOverrideIsClampedAndSent()
        {
            Ui.run(delegate
            {
                Ui.operational();
                int from = ncPOD.Log.NextSerialNumber;
                // 10 lies below the lowest accepted override, so it is clamped to 25 and the
                // device gets a velocity of 0.
                ncPOD.FRO = 10;
                Assert.Equal(25, ncPOD.FRO);
                Assert.True(Ui.logged(from, "USBOVERRIDE x 0 velocity 0"));
                ncPOD.FRO = 60;
                Assert.Equal(60, ncPOD.FRO);
                Assert.True(Ui.logged(from, "USBOVERRIDE x 0 velocity 116"));
                // At 60 percent the 10 in/min jog should run at 6 in/min. The range allows 5
                // percent either side, 5.7 to 6.3.
                Assert.InRange(jogVelocity(new MachineVelocityLabel()), 10 * 0.6 * 0.95, 10 * 0.6 * 1.05);
                Ui.waitFor(() => !ncPOD.Status.IsMoveInProgress);
                // 150 is clamped to the top of 100, and the device gets 249.
                ncPOD.FRO = 150;
                Assert.Equal(100, ncPOD.FRO);
                Assert.True(Ui.logged(from, "USBOVERRIDE x 0 velocity 249"));
            });
        }

        [Fact]
        public void aFirmwareUpdateBurnsTheImageThroughTheLoaderAndReconnects()
        {
            Ui.run(delegate
            {
                Ui.operational();
                int from = ncPOD.Log.NextSerialNumber;
                ncPOD.doAction(null, ncPOD.Commands.UpdateFirmware.Update);
                Ui.waitFor(() => !ncPOD.Commands.UpdateFirmware.IsRunning);
                Assert.True(Ui.logged(from, "USBBOOTMODE"));
                // Two prepare-burn requests must be logged, with x values 49152 and 49664, which
                // differ by 512.
                Assert.True(Ui.logged(from, "USBPREPAREBURN x 49152"));
                Assert.True(Ui.logged(from, "USBPREPAREBURN x 49664"));
                Assert.False(Ui.logged(from, "failure"));
                Ui.waitFor(() => ncPOD.Alerts.Text == "Machine is operational");
                // After reconnecting, the machine is expected to be operational and in firmware
                // mode.
                Assert.True(ncPOD.Status.IsFirmwareMode);
            });
        }

        [Fact]
        public void aFailingDeviceAsksForPowerAndCable()
        {
            Ui.run(delegate
            {
                Ui.operational();
                // Setting the simulated firmware failure is expected to make the alert ask for
                // power and cable. A simulated power-on then has to bring the machine back to
                // operational.
                ncPOD.machine.SimulateFirmwareFailure = true;
                Ui.waitFor(() => ncPOD.Alerts.Text == "Please check ncPOD power and USB cable");
                ncPOD.machine.simulatePowerOn();
                Ui.waitFor(() => ncPOD.Alerts.Text == "Machine is operational");
            });
        }
    }
}
