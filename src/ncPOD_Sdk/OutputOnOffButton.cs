/*
 * Button that flips its output's state on click and shows the on or off label for the current
 * state.
 */
namespace ncPOD_Sdk
{
    using ncPODNamespace;
    using System.Windows.Forms;

    public class OutputOnOffButton : OutputButton {
        public OutputOnOffButton() {
            base.AutoSizeMode = AutoSizeMode.GrowOnly;
        }

        protected override void click() {
            this.OutputState.State = !this.OutputState.State;
            // Called directly so the label changes at once instead of waiting for a machine status
            // event.
            statusChanged();
        }

        protected override void statusChanged() {
            base.statusChanged();
            Enabled = ncPOD.Commands.Jog.IsReadyOrRunning;
            // A null label formats to an empty string, and Text is assigned only when the label
            // differs.
            string labelString = string.Format("{0}", OutputState.State ? OutputState.Definition.OnLabel : OutputState.Definition.OffLabel);
            if (labelString != Text) {
                Text = labelString;
            }
        }
    }
}
