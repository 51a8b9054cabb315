/*
 * Checks that a fresh start with no saved files gives Factory Settings with three axes and a
 * machine that is not enabled.
 */
using ncPOD_Sdk;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void startingWithNoSavedFilesGivesFactorySettingsAndNotEnabled()
        {
            Ui.run(delegate
            {
                Ui.start();
                Assert.Equal("Factory Settings", ncPOD.Definition.Name);
                Assert.Equal(3, ncPOD.Axes.Length);
                Assert.Equal("Machine is not enabled", ncPOD.Alerts.Text);
            });
        }
    }
}
