/*
 * Base for buttons that follow machine status. Each instance subscribes to ncPOD.StatusChanged.
 * Its click, mouse-down and mouse-up events pass through ncPOD.doAction to virtual hooks that
 * subclasses override.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace ncPOD_Sdk
{
    public abstract class MachineButton : Button {
        internal MachineButton() {
            ncPOD.StatusChanged += new ActionHandler(statusChanged);
            Click += new EventHandler(delegate(object sender, EventArgs e) {
                ncPOD.doAction(this, delegate() {
                    click();
                });
            });
            MouseDown += new MouseEventHandler(delegate(object sender, MouseEventArgs e) {
                ncPOD.doAction(this, delegate() {
                    mouseDown();
                });
            });
            MouseUp += new MouseEventHandler(delegate(object sender, MouseEventArgs e) {
                ncPOD.doAction(this, delegate() {
                    mouseUp();
                });
            });
        }
        /// <summary>
        /// The static event holds a reference to this button, so call this before discarding the
        /// button. Removing a newly built delegate works because delegates compare by target and
        /// method.
        /// </summary>
        public void RemoveDependencies() {
            ncPOD.StatusChanged -= new ActionHandler(statusChanged);
        }

        protected virtual void statusChanged() {
        }

        protected virtual void click() {
        }
        protected virtual void mouseDown() {
        }
        protected virtual void mouseUp() {
        }
    }
}
