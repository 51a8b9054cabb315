/*
 * Tests script loading, part-location storage and the debug log window. The script and debug tests
 * run on the shared UI thread after Ui.operational. The part-location test runs directly against
 * options.cfg.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ncPOD_Sdk;
using ncPODNamespace;
using Xunit;

namespace Tests
{
    public class ScriptLogAndIniTests
    {
        [Fact]
        public void aLoadedScriptMovesTheMachineAndAnotherReplacesIt()
        {
            Ui.run(delegate
            {
                Ui.operational();
                int from = ncPOD.Log.NextSerialNumber;
                // scriptLoaded runs while loading, so its moves, delay, log call and tool lookup
                // all happen inside this doAction.
                ncPOD.doAction(null, () => ncPOD.loadScript(
                    "function scriptLoaded() {\n" +
                    "  ncPOD.absoluteMove('0.7 in', '', '', '', '', '');\n" +
                    "  ncPOD.relativeMove('', '0.05 in', '', '', '', '');\n" +
                    "  ncPOD.delay(200);\n" +
                    "  ncPOD.log('tool ' + ncPOD.tool(2).Name);\n" +
                    "}\n" +
                    "function macro1() { ncPOD.log('first script'); }\n"));
                // Checked without waiting, so the moves are already finished when doAction
                // returns. 0.7 in gives 28000 and 0.05 in gives 2000, the same 40000 per inch on
                // both axes.
                Assert.Equal(28000, ncPOD.Axes[0].CurrentSteps);
                Assert.Equal(2000, ncPOD.Axes[1].CurrentSteps);
                Assert.True(Ui.logged(from, "USBDELAY x 200"));
                Assert.True(Ui.logged(from, "tool 2"));
                // Asking the script for tool 2 leaves a tool named "2" in the collection.
                Assert.NotNull(ncPOD.tools["2"]);
                ncPOD.doAction(null, () => ncPOD.loadScript("function scriptLoaded() { ncPOD.log('second script'); }"));
                // The second script defines no macro1, so calling macro 1 must not run the first
                // script's version.
                ncPOD.doAction(null, () => ncPOD.machine.callMacro(1));
                Assert.True(Ui.logged(from, "second script"));
                Assert.False(Ui.logged(from, "first script"));
            });
        }

        [Fact]
        public void aPartLocationRoundTripsAndAMissingFileGivesZeros()
        {
            // Without options.cfg, load returns zero for all three coordinates.
            File.Delete(Path.Combine(Application.StartupPath, "options.cfg"));
            PartLocation missing = PartLocation.load();
            Assert.Equal(new[] { 0.0, 0.0, 0.0 }, new[] { missing.x, missing.y, missing.z });
            new PartLocation { x = 1.5, y = -2.25, z = 0.125 }.save();
            PartLocation loaded = PartLocation.load();
            Assert.Equal(new[] { 1.5, -2.25, 0.125 }, new[] { loaded.x, loaded.y, loaded.z });
        }

        [Fact]
        public void theDebugWindowListsEachLogEntryOnceAndLetsGoWhenClosed()
        {
            Ui.run(delegate
            {
                Ui.operational();
                int from = ncPOD.Log.NextSerialNumber;
                ncPOD.Log.add("before the window");
                // The first 13 characters of each entry's text are dropped, so only the message is
                // compared.
                Assert.Equal(new[] { "before the window" }, ncPOD.Log.from(from).Select(e => e.ToString().Substring(13)).ToArray());
                Form debug = new global::Machine.Debug.DebugForm();
                debug.Show();
                ncPOD.Log.add("entry one");
                ncPOD.doAction(null, delegate { });
                ncPOD.doAction(null, delegate { });
                // The list box is found by its position in the form's layout.
                ListBox list = (ListBox)debug.Controls[0].Controls[0].Controls[2];
                // The entry must appear exactly once, even after two more actions have run while
                // the window is open.
                Assert.Single(list.Items.Cast<object>().Where(item => item.ToString().EndsWith(" entry one")));
                debug.Close();
                ncPOD.doAction(null, delegate { });
                // After the window closes, a further action and 300 ms of pumping must still leave
                // the machine operational.
                Ui.pump(300);
                Assert.Equal("Machine is operational", ncPOD.Alerts.Text);
            });
        }
    }
}
