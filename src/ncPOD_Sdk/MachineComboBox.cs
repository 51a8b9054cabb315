/*
 * Base for combo boxes that follow machine status. It is set 200 pixels wide and passes selection
 * changes through ncPOD.doAction to an overridable hook.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace ncPOD_Sdk
{
    public abstract class MachineComboBox : ComboBox {
        internal MachineComboBox() {
            ncPOD.StatusChanged += new ActionHandler(statusChanged);

            Size = new System.Drawing.Size(200, Size.Height);
            SelectedValueChanged += new EventHandler(delegate(object sender, EventArgs e) {
                ncPOD.doAction(this, delegate() {
                    selectedValueChanged();
                });
            });
        }
        /// <summary>
        /// Virtual so subclasses can also undo their own subscriptions; the base undoes only the
        /// status event.
        /// </summary>
        public virtual void RemoveDependencies() {
            ncPOD.StatusChanged -= new ActionHandler(statusChanged);
        }

        protected virtual void statusChanged() {
        }

        protected virtual void selectedValueChanged() {
        }
    }
}
