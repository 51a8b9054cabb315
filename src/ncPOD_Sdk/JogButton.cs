/*
 * Button that jogs its axis by a set distance and speed. Pressing it starts a jog. In Momentary
 * style, releasing it stops the jog, and the button stays disabled until the next status change.
 */
namespace ncPOD_Sdk
{
    using ncPODNamespace;
    using System.ComponentModel;

    public class JogButton : AxisButton {
        private Mm distance = new Mm();
        private JogStyle jogStyle;
        private MmPerSec velocity = new MmPerSec();

        public JogButton() {
        }

        protected override void mouseDown() {
            base.mouseDown();
            if (jogStyle == JogStyle.Momentary) {
                Enabled = false;
            }
            // Distance in mm times steps per mm gives steps, e.g. 2.5 mm at 400 steps/mm is 1000
            // steps.
            startJog((double)distance * (double)Axis.Definition.StepPerMm);
        }

        protected void startJog(double jogDistance) {
            ncPOD.Log.add("jogDistance " + jogDistance.ToString());

            // Only this axis gets a non-zero entry, so every other axis stays at 0.
            int[] jogDistanceArray = new int[ncPOD.Axes.Length];
            jogDistanceArray[Axis.Id] = (int) System.Math.Round(jogDistance);
            // Velocity becomes steps per second scaled by the global fraction, e.g. 10 mm/s at 400
            // steps/mm with a fraction of 0.5 gives 2000. The result is then cast to ushort.
            double setVelocity = (double)velocity * (double)Axis.Definition.StepPerMm * ncPOD.JogVelocityFraction;
            ncPOD.Commands.Jog.Start(jogDistanceArray, (ushort)setVelocity);
        }

        protected override void mouseUp() {
            if (jogStyle == JogStyle.Momentary) {
                ncPOD.Commands.Jog.Stop();
            }
        }

        protected override void statusChanged() {
            base.statusChanged();
            if (jogStyle == JogStyle.Momentary) {
                Enabled = ncPOD.Commands.Jog.IsReadyOrRunning;
            } else {
                Enabled = ncPOD.Commands.Jog.IsReady;
            }
        }

        public double StepsPerSecond{
            set {
                // Converts steps/s to mm/s for Velocity, e.g. 4000 at 400 steps/mm stores 10 mm/s.
                // It reads the axis, so AxisId must already be set.
                Velocity = string.Format("{0} mm/s", value / (double)Axis.Definition.StepPerMm);
            }
        }

        [Category("ncPOD")]
        public string Distance{
            get { return distance.FormattedString; }
            set { distance.FormattedString = value; }
        }

        [Category("ncPOD")]
        public JogStyle Style{
            get { return jogStyle; }
            set { jogStyle = value; }
        }

        [Category("ncPOD")]
        public string Velocity{
            get { return velocity.FormattedString; }
            set { velocity.FormattedString = value; }
        }
    }
}
