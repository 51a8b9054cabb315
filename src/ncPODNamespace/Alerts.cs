/*
 * Turns a Machine's connection, firmware, SD card, homing and running-command state into one
 * status message, a background color and an optional set of menu actions for the UI.
 * determineTextAndColor tests the conditions in a fixed priority order and stores the first match
 * in private fields. Text, Color and MenuItems return those fields unchanged until the next call.
 * The boolean alert properties read Machine.Status and Machine.Commands, and the method consults
 * them through Machine.Alerts.
 */
namespace ncPODNamespace
{
using System.Windows.Forms;

    public class Alerts
    {
        /// <summary>
        /// Rebuilds the menu only when the text changes for the alerts that carry actions
        /// (all but firmware initialization), so menu
        /// items already handed to the UI are not replaced on every poll.
        /// </summary>
        internal void determineTextAndColor()
        {
            // With no machine nothing below can be read, so the fields get a prompt and no
            // actions.
            if (Machine == null)
            {
                text = "Please set machine property";
                color = System.Drawing.Color.White;
                menuItems = null;
                return;
            }

            // A disabled machine takes precedence over every other alert, and the early return
            // skips all later checks.
            if (!Machine.Enabled)
            {
                if (text != "Machine is not enabled")
                {
                    text = "Machine is not enabled";
                    color = System.Drawing.Color.Red;
                    // The lambda reads the Machine field when the item is clicked and routes the
                    // change through doAction.
                    menuItems = new ToolStripMenuItem[1] { new ToolStripMenuItem("Enable machine", null, (sender, e) => Machine.doAction(null, () => { Machine.Enabled = true; })) };
                }
                return;
            }

            // Branch order sets priority. For example, a machine that is disconnected and also has
            // no SD card shows the power and USB message, because that test comes first.
            if (Machine.InitializeEnabled)
            {
                text = "ncPOD Firmware Initialization Enabled";
                color = System.Drawing.Color.Pink;
                menuItems = new ToolStripMenuItem[1] { new ToolStripMenuItem("Update Firmware", null, (sender, e) => Machine.doAction(null, () => { Machine.Commands.UpdateFirmware.Update(); })) };
            }
            else if (Machine.Alerts.NcPODHasNoPowerOrUsbCableIsNotConnected)
            {
                text = "Please check ncPOD power and USB cable";
                color = System.Drawing.Color.Pink;
                menuItems = null;
            }
            else if (Machine.Alerts.LoaderIsActive)
            {
                text = "Presently in loader mode";
                color = System.Drawing.Color.LimeGreen;
                menuItems = null;
            }
            else if (Machine.Alerts.FirmwareIsOutOfDate)
            {
                // The comparison uses the current firmwareIsOutOfDateText, so a change in that
                // text also builds new menu items.
                if (text != Machine.Status.firmwareIsOutOfDateText)
                {
                    text = Machine.Status.firmwareIsOutOfDateText;
                    color = System.Drawing.Color.Pink;
                    menuItems = new ToolStripMenuItem[2];
                    menuItems[0] = new ToolStripMenuItem("Update Firmware", null, (sender, e) => Machine.doAction(null, () => { Machine.Commands.UpdateFirmware.Update(); }));
                    // Marking the firmware acceptable makes FirmwareIsOutOfDate false, so later
                    // calls fall through to the SD card and homing checks.
                    menuItems[1] = new ToolStripMenuItem("Accept Firmware As It Is", null, (sender, e) => Machine.doAction(null, () => { Machine.Status.IsFirmwareAcceptable = true; }));
                }
            }
            else if (Machine.Alerts.SdCardIsNotInserted)
            {
                text = "Please insert SD card";
                color = System.Drawing.Color.Yellow;
                menuItems = null;
            }
            else if (Machine.Alerts.SdCardIsNotValid)
            {
                if (text != "SD card is invalid")
                {
                    text = "SD card is invalid";
                    color = System.Drawing.Color.Pink;
                    menuItems = new ToolStripMenuItem[1] { new ToolStripMenuItem("Erase SD Card", null, (sender, e) => Machine.doAction(null, () => { Machine.eraseSdCard(); })) };
                }
            }
            else if (Machine.Alerts.MachineIsNotHomed)
            {
                text = "Machine is ready to be homed";
                color = System.Drawing.Color.PaleTurquoise;
                menuItems = null;
            }
            else if (Machine.Commands.RunSdCard.IsRunning || Machine.Commands.RunTemplate.IsRunning)
            {
                text = "Running part file";
                color = System.Drawing.Color.CornflowerBlue;
                menuItems = null;
            }
            else if (Machine.Commands.CompileToSdCard.IsRunning)
            {
                text = "Compiling part file";
                color = System.Drawing.Color.CornflowerBlue;
                menuItems = null;
            }
            else if (Machine.Commands.UpdateFirmware.IsRunning)
            {
                text = "Updating firmware";
                color = System.Drawing.Color.CornflowerBlue;
                menuItems = null;
            }
            else
            {
                text = "Machine is operational";
                color = System.Drawing.Color.PaleGreen;
                menuItems = null;
            }
        }

        /// <summary>
        /// Only stores the machine. Text stays null, Color stays empty and MenuItems stays null
        /// until determineTextAndColor runs.
        /// </summary>
        public Alerts(Machine setMachine)
        {
            Machine = setMachine;
        }

        /// <summary>
        /// These getters read through Machine without a null check, so they need a machine to have
        /// been passed to the constructor.
        /// </summary>
        public bool FirmwareIsOutOfDate
        {
            get { return !Machine.Status.IsFirmwareAcceptable; }
        }

        public bool LoaderIsActive
        {
            get { return Machine.Status.IsLoaderMode; }
        }

        public bool MachineIsNotHomed
        {
            // True only while jogging is ready or running and the machine has not been homed.
            get { return (Machine.Commands.Jog.IsReadyOrRunning && !Machine.Status.IsHomed); }
        }

        public bool NcPODHasNoPowerOrUsbCableIsNotConnected
        {
            get { return !Machine.Status.IsConnected; }
        }

        public bool SdCardIsNotInserted
        {
            get { return Machine.Status.IsSdCardNotLatched; }
        }

        public bool SdCardIsNotValid
        {
            get { return Machine.Status.IsSdCardNotValid; }
        }

        internal string Text
        {
            get { return text; }
        }

        internal System.Drawing.Color Color
        {
            get { return color; }
        }

        internal ToolStripMenuItem[] MenuItems
        {
            // Null means no actions. Otherwise the same array instance is returned until a branch
            // assigns a new one.
            get { return menuItems; }
        }

        System.Drawing.Color color;
        Machine Machine;
        ToolStripMenuItem[] menuItems;
        string text;
    }
}
