/*
 * Label that shows one axis position as machine, part or offset coordinates, chosen by
 * CoordinateStyle, and offers a right-click menu to zero it. The menu is rebuilt each time it
 * opens, so the axis name and the enabled items match the current status. Its actions run through
 * ncPOD.doAction.
 */
namespace ncPOD_Sdk
{
    using ncPODNamespace;
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;

    public class CoordinateLabel : AxisLabel {
        private CoordinateStyle coordinateStyle;

        public CoordinateLabel() {
            ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip();
            ContextMenuStrip.Opening += menuOpening;
        }

        private bool IsMachine {
            get {
                return coordinateStyle == ncPOD_Sdk.CoordinateStyle.MachineCoordinates;
            }
        }
        private bool IsOffset {
            get {
                return coordinateStyle == ncPOD_Sdk.CoordinateStyle.OffsetCoordinates;
            }
        }
        private bool IsPart {
            get {
                return coordinateStyle == ncPOD_Sdk.CoordinateStyle.PartCoordinates;
            }
        }

        private void menuOpening(object sender, System.ComponentModel.CancelEventArgs e) {
            ContextMenuStrip contextMenu = ContextMenuStrip;
            contextMenu.Items.Clear();
            contextMenu.Items.Add(string.Format("Zero {0} Coordinate", Axis.Definition.AxisName), null, delegate(object sender2, EventArgs e2) {
                ncPOD.doAction(this, delegate() {
                    // IsPart is read when the item is clicked, not when the menu was built. Part
                    // style copies the part position, while other styles zero the firmware
                    // position of this axis.
                    if (IsPart) {
                        Axis.CopyPartPosition();
                    } else {
                        ncPOD.setPositionToZero(Axis.Id);
                    }
                });
            });
            // && binds tighter than ||, so the item is enabled in part style when unlock is ready,
            // or in machine style when the machine is operational. Offset style fails both tests,
            // which leaves the item disabled.
            contextMenu.Items[contextMenu.Items.Count - 1].Enabled = IsPart && ncPOD.Commands.UnlockPartPosition.IsReady || IsMachine && ncPOD.Status.IsOperational;

            contextMenu.Items.Add("Zero All Coordinates", null, delegate(object sender2, EventArgs e2) {
                ncPOD.doAction(this, delegate() {
                    if (IsPart) {
                        ncPOD.Commands.UnlockPartPosition.Unlock();
                    } else {
                        ncPOD.setPositionsToZero();
                    }
                });
            });
            contextMenu.Items[contextMenu.Items.Count - 1].Enabled = IsPart && ncPOD.Commands.UnlockPartPosition.IsReady || IsMachine && ncPOD.Status.IsOperational;

            // The strip is empty when it first opens, and WinForms raises Opening with Cancel
            // already set for an empty strip. Clearing it lets the freshly added items show.
            e.Cancel = false;
        }

        protected override void statusChanged() {
            base.statusChanged();
            // Text is refreshed from the axis state on every status change, and each string is
            // already in the entered units.
            switch (coordinateStyle) {
                case ncPOD_Sdk.CoordinateStyle.MachineCoordinates:
                    Text = Axis.PositionInEnteredUnitsString;
                    break;

                case ncPOD_Sdk.CoordinateStyle.PartCoordinates:
                    Text = Axis.PartPositionInEnteredUnitsString;
                    break;

                case ncPOD_Sdk.CoordinateStyle.OffsetCoordinates:
                    Text = Axis.OffsetPositionInEnteredUnitsString;
                    break;
            }
        }

        [Category("ncPOD")]
        public CoordinateStyle CoordinateStyle{
            get { return coordinateStyle; }
            set { coordinateStyle = value; }
        }
    }
}
