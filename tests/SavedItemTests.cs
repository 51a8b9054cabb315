using System.Drawing;
using System.Linq;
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
                MachineDefinition reloaded = (MachineDefinition)new MachineDefinitionsCollection(Ui.file("machine_definitions.dat"))["Four axes"];
                Assert.Equal(4, reloaded.Axes.Length);
                combo.SelectedItem = "Four axes";
                Assert.Equal(4, ncPOD.Axes.Length);
                ncPOD.definitions["Four axes"].delete();
                Assert.Equal("Factory Settings", ncPOD.Definition.Name);
                Assert.Equal(3, ncPOD.Axes.Length);
                Assert.Equal(new[] { "Factory Settings" }, new MachineDefinitionsCollection(Ui.file("machine_definitions.dat")).Names.ToArray());
                combo.RemoveDependencies();
            });
        }

        [Fact]
        public void viewingAToolShowsItsLengthOffsetInTheOffsetCoordinate()
        {
            Ui.run(delegate
            {
                Ui.start();
                ToolsComboBox combo = new ToolsComboBox();
                CoordinateLabel z = new CoordinateLabel { AxisId = AxisId.Axis2, CoordinateStyle = CoordinateStyle.OffsetCoordinates };
                ncPOD.doAction(null, delegate { });
                ToolDefinition tool = (ToolDefinition)ncPOD.tools.createNewItem();
                Assert.Equal("Tool 1", tool.Name);
                tool.LengthOffset = "1 in";
                ncPOD.tools[tool.Name] = tool;
                combo.SelectedItem = "Tool 1";
                combo.ContextMenuStrip.Show(Ui.form, Point.Empty);
                combo.ContextMenuStrip.Items.Cast<System.Windows.Forms.ToolStripItem>().Single(item => item.Text == "View Tool").PerformClick();
                combo.ContextMenuStrip.Close();
                Assert.Same(tool, ncPOD.Tool);
                Assert.Equal("1.0000 in", z.Text);
                Assert.Equal("Tool 1", new ToolDefinitionsCollection(Ui.file("tool_definitions.dat"))["Tool 1"].Name);
                ncPOD.Tool = null;
                combo.RemoveDependencies();
            });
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
                    new MacroAction { Action = MacroActionEnum.AbsoluteMove, Axis0 = "1 mm", Axis1 = "0.5 mm" },
                    new MacroAction { Action = MacroActionEnum.Delay, Delay = "0.2 s" },
                    new MacroAction { Action = MacroActionEnum.RelativeMove, Axis0 = "0.5 mm" },
                };
                ncPOD.macros[macro.Name] = macro;
                ncPOD.macros.writeToFile();
                Macro reloaded = (Macro)new MacrosCollection(Ui.file("macros.dat"))[macro.Name];
                Assert.Equal(new[] { MacroActionEnum.AbsoluteMove, MacroActionEnum.Delay, MacroActionEnum.RelativeMove }, reloaded.Actions.Select(a => a.Action).ToArray());
                ncPOD.doAction(null, () => ncPOD.runMacro(reloaded));
                Ui.waitFor(() => !ncPOD.Commands.Macro.IsRunning);
                Assert.Equal(1.5, ncPOD.Axes[0].PositionInMm, 2);
                Assert.Equal(0.5, ncPOD.Axes[1].PositionInMm, 2);
            });
        }
    }
}
