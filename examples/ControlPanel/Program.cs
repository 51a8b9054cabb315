using System;
using System.IO;
using System.Windows.Forms;
using ncPOD_Sdk;

namespace ControlPanel
{
    /// <summary>
    /// A customer's control panel: it places the kit's controls and starts the machine.
    /// </summary>
    internal class ControlPanelForm : Form
    {
        /// <summary>
        /// Controls are added before ncPOD.StartOperation(this) is called further down, so every
        /// kit control is on the form when it is passed in.
        /// </summary>
        internal ControlPanelForm()
        {
            Text = "ncPOD Control Panel";
            Width = 760;
            Height = 420;
            StatusStrip statusStrip = new StatusStrip();
            statusStrip.Items.Add(new MachineAlertsStatusLabel());
            statusStrip.Items.Add(new MachineToolStripDropDownButton { Text = "ncPOD" });
            statusStrip.Items.Add(new MachineToolStripProgressBar());
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill };
            // Each axis gets two labels in turn: the default style, then part coordinates.
            foreach (AxisId axis in new AxisId[] { AxisId.Axis0, AxisId.Axis1, AxisId.Axis2 })
            {
                panel.Controls.Add(new CoordinateLabel { AxisId = axis, Width = 110 });
                panel.Controls.Add(new CoordinateLabel { AxisId = axis, CoordinateStyle = CoordinateStyle.PartCoordinates, Width = 110 });
            }
            // Only Z gets an offset-coordinate label, because tool length offsets apply to Z's
            // offset coordinate.
            panel.Controls.Add(new CoordinateLabel { AxisId = AxisId.Axis2, CoordinateStyle = CoordinateStyle.OffsetCoordinates, Width = 110 });
            panel.Controls.Add(new MachineVelocityLabel { Width = 130 });
            // A flow break on the last control added ends the row, so the jog buttons start on a
            // new line.
            panel.SetFlowBreak(panel.Controls[panel.Controls.Count - 1], true);
            addJogButton(panel, "X+", AxisId.Axis0, "0.5 in", JogStyle.Discrete);
            addJogButton(panel, "X-", AxisId.Axis0, "-0.5 in", JogStyle.Discrete);
            addJogButton(panel, "Y+", AxisId.Axis1, "0.5 in", JogStyle.Discrete);
            addJogButton(panel, "Y-", AxisId.Axis1, "-0.5 in", JogStyle.Discrete);
            addJogButton(panel, "Z+", AxisId.Axis2, "0.25 in", JogStyle.Discrete);
            // Unlike the other jogs, Z- uses the Momentary style and a distance of 6 in rather
            // than a fixed 0.25 in step.
            addJogButton(panel, "Z-", AxisId.Axis2, "-6 in", JogStyle.Momentary);
            panel.Controls.Add(new OutputOnOffButton { Width = 100 });
            panel.SetFlowBreak(panel.Controls[panel.Controls.Count - 1], true);
            panel.Controls.Add(new CompileButton { Text = "Compile" });
            foreach (CommandSelector command in new CommandSelector[] { CommandSelector.Run, CommandSelector.Pause, CommandSelector.Resume, CommandSelector.EmergencyStop })
            {
                panel.Controls.Add(new SimpleCommandButton { SelectedCommand = command, Text = command.ToString() });
            }
            panel.SetFlowBreak(panel.Controls[panel.Controls.Count - 1], true);
            panel.Controls.Add(new MachineDefinitionComboBox());
            panel.Controls.Add(new MacrosComboBox());
            panel.Controls.Add(new ToolsComboBox());
            // The panel is added before the status strip. WinForms docks the last-added control
            // first, so the strip takes the bottom edge and the filling panel gets only what
            // remains.
            Controls.Add(panel);
            Controls.Add(statusStrip);

            ncPOD.StartOperation(this);
            string macrosFile = Path.Combine(Application.StartupPath, "macros.js");
            // macros.js is optional: when it is missing next to the executable, no script is
            // loaded and the panel still starts.
            if (File.Exists(macrosFile))
            {
                ncPOD.doAction(null, delegate { ncPOD.loadScript(File.ReadAllText(macrosFile)); });
            }
        }

        private static void addJogButton(FlowLayoutPanel panel, string text, AxisId axis, string distance, JogStyle style)
        {
            // All jog buttons share the same 10 in/min velocity and width. Only text, axis,
            // distance and style differ.
            panel.Controls.Add(new JogButton { Text = text, AxisId = axis, Distance = distance, Velocity = "10 in/min", Style = style, Width = 50 });
        }

        /// <summary>
        /// Windows Forms needs a single-threaded apartment, for example for OpenFileDialog, which
        /// CompileToSdCard shows.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.Run(new ControlPanelForm());
        }
    }
}
