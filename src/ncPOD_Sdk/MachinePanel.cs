/*
 * Base for panels that receive every ncPOD status change through an overridable hook.
 * RemoveDependencies unsubscribes so the static event no longer references the panel.
 */
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace ncPOD_Sdk
{
    public abstract class MachinePanel : Panel {
        internal MachinePanel() {
            ncPOD.StatusChanged += new ActionHandler(statusChanged);
        }
        public void RemoveDependencies() {
            ncPOD.StatusChanged -= new ActionHandler(statusChanged);
        }

        protected virtual void statusChanged() {
        }
    }
}
