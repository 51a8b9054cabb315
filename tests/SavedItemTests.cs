/*
 * Tests that machine definitions, tools and macros persist and take effect. Each body runs through
 * Ui.run on the shared UI thread, first calling Ui.start or Ui.operational. Persistence is checked
 * by reading a new collection object from the .dat file and comparing it with what was stored.
 * State held in the static ncPOD carries from one test to the next, so the tests reset what they
 * change before returning.
 */
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ncPOD_Sdk;
using ncPODNamespace;
using Xunit;

namespace Tests
{
    public class SavedItemTests
    {
        [Fact]
        public void aSavedDefinitionSurvivesReloadBecomesTheDefinitionAndCanBeDeleted()
        {
            Ui.run(delegate
            {
                Ui.start();
                MachineDefinitionComboBox combo = new MachineDefinitionComboBox();
                ncPOD.doAction(null, delegate { });
                ncPOD.definitions["Four axes"] = new MachineDefinition(4) { Name = "Four axes" };
                // The collection read back from the file already holds the new definition,
                // although this test never calls a write method after assigning into
                // ncPOD.definitions.
                MachineDefinition reloaded = (MachineDefinition)new MachineDefinitionsCollection(Ui.file("machine_definitions.dat"))["Four axes"];
                Assert.Equal(4, reloaded.Axes.Length);
                // Choosing the name in the combo box makes it the active definition, which is why
                // ncPOD.Axes grows to four.
                combo.SelectedItem = "Four axes";
                Assert.Equal(4, ncPOD.Axes.Length);
                // Deleting the active definition falls back to Factory Settings with three axes,
                // and the file keeps only that one entry.
                ncPOD.definitions["Four axes"].delete();
                Assert.Equal("Factory Settings", ncPOD.Definition.Name);
                Assert.Equal(3, ncPOD.Axes.Length);
                Assert.Equal(new[] { "Factory Settings" }, new MachineDefinitionsCollection(Ui.file("machine_definitions.dat")).Names.ToArray());
                combo.RemoveDependencies();
            });
        }

        [Fact]
        public void viewingAToolTakesItsLengthOffsetFromTheOffsetCoordinate()
        {
            Ui.run(delegate
            {
                Ui.start();
                ToolsComboBox combo = new ToolsComboBox();
                // Axis2, shown in offset coordinates, is the label whose text must reflect the
                // tool's length offset.
                CoordinateLabel z = new CoordinateLabel { AxisId = AxisId.Axis2, CoordinateStyle = CoordinateStyle.OffsetCoordinates };
                ncPOD.doAction(null, delegate { });
                ToolDefinition tool = (ToolDefinition)ncPOD.tools.createNewItem();
                Assert.Equal("Tool 1", tool.Name);
                // The length is set under a culture that uses a comma for decimals. The later
                // -0.5000 in check shows that "0.5 in" still reads as one half there. The original
                // culture is restored before any text is formatted.
                CultureInfo culture = Thread.CurrentThread.CurrentCulture;
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                tool.LengthOffset = "0.5 in";
                Thread.CurrentThread.CurrentCulture = culture;
                // Storing the tool writes tool_definitions.dat, which the check on the new
                // collection below confirms.
                ncPOD.tools[tool.Name] = tool;
                combo.SelectedItem = "Tool 1";
                // The menu is shown, the item clicked and the menu closed, in the same order a
                // user would follow.
                combo.ContextMenuStrip.Show(Ui.form, Point.Empty);
                combo.ContextMenuStrip.Items.Cast<System.Windows.Forms.ToolStripItem>().Single(item => item.Text == "View Tool").PerformClick();
                combo.ContextMenuStrip.Close();
                Assert.Same(tool, ncPOD.Tool);
                // A 0.5 in length offset on the current tool shows as -0.5000 in on the offset
                // coordinate.
                Assert.Equal("-0.5000 in", z.Text);
                Assert.Equal("Tool 1", new ToolDefinitionsCollection(Ui.file("tool_definitions.dat"))["Tool 1"].Name);
                // After one edit is saved, closing the next edit's window still asks to discard.
                edit(combo)[0].PerformClick();
                Button[] second = edit(combo);
                bool asked = false;
                // Closing the edit window opens a modal prompt that blocks this thread, so a
                // second thread looks for it. That thread polls up to 100 times at 50 ms
                // intervals, about five seconds in all. It stops at the first poll where
                // closeMessageBoxes finds a box, which also sets asked.
                Thread closer = new Thread(delegate() { for (int i = 0; i < 100 && !(asked = Ui.closeMessageBoxes()); i++) Thread.Sleep(50); });
                closer.Start();
                second[0].FindForm().Close();
                // Joined only after Close returns, which happens once the prompt has been
                // dismissed.
                closer.Join();
                Assert.True(asked);
                // Clicks Save in the second edit window.
                second[0].PerformClick();
                // Clears the current tool so it does not remain set in the static ncPOD for later
                // tests.
                ncPOD.Tool = null;
                combo.RemoveDependencies();
            });
        }

        /// <summary>
        /// Opens the selected item's edit window from the combo box menu; returns its Save and
        /// Discard buttons.
        /// </summary>
        private static Button[] edit(SaveableItemsComboBox combo)
        {
            combo.ContextMenuStrip.Show(Ui.form, Point.Empty);
            combo.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(item => item.Text == "Edit").PerformClick();
            combo.ContextMenuStrip.Close();
            // The edit window is taken to be the most recently opened form.
            Form dialog = Application.OpenForms.Cast<Form>().Last();
            // The Save and Discard buttons are found by their fixed position in the layout. Any
            // change to that layout, or a control there that is not a Button, breaks this cast.
            return dialog.Controls[0].Controls[1].Controls.Cast<Button>().ToArray();
        }

        [Fact]
        public void aSavedMacroKeepsItsActionsAndRunsThem()
        {
            Ui.run(delegate
            {
                Ui.operational();
                Macro macro = (Macro)ncPOD.macros.createNewItem();
                macro.Actions = new[]
                {
                    new MacroAction { Action = MacroActionEnum.RelativeMove, Axis2 = "0.25 mm" },
                    new MacroAction { Action = MacroActionEnum.AbsoluteMove, Axis0 = "1 mm", Axis1 = "0.5 mm", Velocity = "0.1 in/s" },
                    new MacroAction { Action = MacroActionEnum.Delay, Delay = "0.2 s" },
                    new MacroAction { Action = MacroActionEnum.RelativeMove, Axis0 = "0.5 mm" },
                };
                // Unlike the definition above, the macro collection is written to disk explicitly
                // before it is reloaded.
                ncPOD.macros[macro.Name] = macro;
                ncPOD.macros.writeToFile();
                Macro reloaded = (Macro)new MacrosCollection(Ui.file("macros.dat"))[macro.Name];
                // Only the action kinds, in their stored order, are compared after the reload.
                Assert.Equal(new[] { MacroActionEnum.RelativeMove, MacroActionEnum.AbsoluteMove, MacroActionEnum.Delay, MacroActionEnum.RelativeMove }, reloaded.Actions.Select(a => a.Action).ToArray());
                // Ui.logged only searches entries from this serial number onward, so log lines
                // left by earlier tests cannot match.
                int from = ncPOD.Log.NextSerialNumber;
                ncPOD.doAction(null, () => ncPOD.runMacro(reloaded));
                // The macro keeps running after doAction returns, so events are pumped until it
                // stops.
                Ui.waitFor(() => !ncPOD.Commands.Macro.IsRunning);
                // Starting from zero, the absolute move gives x 1 and the later relative move adds
                // 0.5, so x ends at 1.5. Y ends at 0.5, and z at 0.25 from the first relative
                // move.
                Assert.Equal(1.5, ncPOD.Axes[0].PositionInMm, 2);
                Assert.Equal(0.5, ncPOD.Axes[1].PositionInMm, 2);
                Assert.Equal(0.25, ncPOD.Axes[2].PositionInMm, 2);
                Assert.True(Ui.logged(from, " x 1575 velocity 4000"));
            });
        }
    }
}
