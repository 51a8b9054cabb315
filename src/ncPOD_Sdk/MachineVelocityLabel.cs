/*
 * Label on a bisque background whose text is set to the machine's velocity string, in units, on
 * every status change.
 */
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace ncPOD_Sdk {
    public class MachineVelocityLabel : MachineLabel {
        public MachineVelocityLabel() {
            BackColor = Color.Bisque;
        }

        protected override void statusChanged() {
            base.statusChanged();
            Text = ncPOD.Status.VelocityInUnitsString;
        }
    }
}
