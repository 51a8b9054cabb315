using System.Windows.Forms;

namespace Machine.Debug
{
    /// <summary>
    /// The Ctrl+D window: a DebugControl filling the form.
    /// </summary>
    public class DebugForm : Form
    {
        public DebugForm()
        {
            Text = "ncPOD Debug";
            Width = 600;
            Height = 500;
            ncPOD_Sdk.DebugControl debugControl = new ncPOD_Sdk.DebugControl();
            debugControl.Dock = DockStyle.Fill;
            Controls.Add(debugControl);
            // Each form creates its own DebugControl, so that control's dependencies are removed
            // when this form closes.
            FormClosed += delegate(object sender, FormClosedEventArgs e) {
                debugControl.RemoveDependencies();
            };
        }
    }
}
