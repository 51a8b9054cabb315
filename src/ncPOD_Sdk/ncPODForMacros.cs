/*
 * Methods that JScript macros call through the ncPOD object: linear moves, delays, saving and
 * restoring position, tool lookup, logging and message boxes. Moves send one command, then block
 * and poll status until no move is in progress.
 */
using System.Windows.Forms;

using ncPODNamespace;

namespace ncPOD_Sdk
{
    public class ncPODForMacros {
        /// <summary>
        /// Each axis string is a length in the Mm unit format; an empty string means 0. Values are
        /// turned into whole steps with that axis's StepPerMm, e.g. "2.5 mm" at 400 steps/mm gives
        /// 1000 steps. Only axes the machine has are sent.
        /// </summary>
        private void move(usbCommandEnum com, string axis0, string axis1, string axis2, string axis3, string axis4, string axis5) {
            double[] axes = new double[6];
            // All six strings are parsed even when the machine has fewer axes.
            axes[0] = axis0 == "" ? 0 : (double)(DoubleWithUnitProperty)new Mm().fromString(axis0);
            axes[1] = axis1 == "" ? 0 : (double)(DoubleWithUnitProperty)new Mm().fromString(axis1);
            axes[2] = axis2 == "" ? 0 : (double)(DoubleWithUnitProperty)new Mm().fromString(axis2);
            axes[3] = axis3 == "" ? 0 : (double)(DoubleWithUnitProperty)new Mm().fromString(axis3);
            axes[4] = axis4 == "" ? 0 : (double)(DoubleWithUnitProperty)new Mm().fromString(axis4);
            axes[5] = axis5 == "" ? 0 : (double)(DoubleWithUnitProperty)new Mm().fromString(axis5);

            NcPODCommand c = new NcPODCommand(com);
            foreach (AxisState axis in ncPOD.machine.Axes) {
                // Rounds to the nearest whole step for each axis, indexed by the axis Id.
                c.axes[axis.Id] = (int)System.Math.Round(axes[axis.Id] * (double)axis.Definition.StepPerMm);
            }
            c.velocity = 15000;

            ncPOD.machine.ncPOD.sendCommand(c);
            // Blocking here makes each script move finish before the script's next line runs.
            waitForMoveDone();
        }

        private void waitForMoveDone() {
            // The do-while sleeps 100 ms before the first status check, then repeats until no move
            // is in progress. It has no time limit.
            do {
                ncPOD.machine.ncPOD.sleepNoLog(100);
            } while (ncPOD.machine.Status.IsMoveInProgress);
            ncPOD.Log.add("move done");
        }

        public void absoluteMove(string axis0, string axis1, string axis2, string axis3, string axis4, string axis5) {
            move(usbCommandEnum.USBLINEARPOSITIONMOVEXYZABC, axis0, axis1, axis2, axis3, axis4, axis5);
        }

        public void relativeMove(string axis0, string axis1, string axis2, string axis3, string axis4, string axis5) {
            move(usbCommandEnum.USBRELATIVELINEARPOSITIONMOVEXYZABC, axis0, axis1, axis2, axis3, axis4, axis5);
        }

        /// <summary>
        /// Only logs the message and does not wait for the user.
        /// </summary>
        public void confirm(string message) {
            ncPOD.Log.add(message);
        }

        public void continueFromWait() {
            ncPOD.machine.ncPOD.sendSimpleCommand(usbCommandEnum.USBCONTINUE);
        }

        public void delay(int milliseconds) {
            NcPODCommand ncPODCommand = new NcPODCommand(usbCommandEnum.USBDELAY);
            // The delay length in milliseconds travels in the command's X-axis field.
            ncPODCommand.xAxis = milliseconds;
            ncPOD.machine.ncPOD.sendCommand(ncPODCommand);
            ncPOD.machine.waitForMoveDone();
        }

        public void eStop() {
            ncPOD.eStop();
        }

        public void log(string message) {
            ncPOD.Log.add(message);
        }

        public void messageBox(string message) {
            // Blocks the script until the dialog is closed.
            MessageBox.Show(message);
        }

        public ToolDefinition tool(int toolNumber) {
            // The number is used as its decimal string key, so tool 5 is looked up or created as
            // "5" through getOrCreateDefinition.
            return (ToolDefinition)ncPOD.tools.getOrCreateDefinition(toolNumber.ToString());
        }

        /// <summary>
        /// Unlike the moves, these send a bare command and return without waiting.
        /// </summary>
        public void restorePosition() {
            ncPOD.machine.ncPOD.sendSimpleCommand(usbCommandEnum.USBRETURNTOPOSITION);
        }

        public void savePosition() {
            ncPOD.machine.ncPOD.sendSimpleCommand(usbCommandEnum.USBSAVEPOSITION);
        }

    }
}
