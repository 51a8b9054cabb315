/*
 * Base for buttons bound to one machine axis. Setting AxisId stores that axis's state object from
 * ncPOD.Axes, and the getter reads its Id back.
 */
namespace ncPOD_Sdk
{
    using ncPODNamespace;
    using System.ComponentModel;

    [DefaultProperty("AxisId")]
    public abstract class AxisButton : MachineButton {
        internal AxisState Axis;
        internal AxisButton() {
            AxisId = ncPOD_Sdk.AxisId.Axis0;
        }

        [Category("ncPOD")]
        public AxisId AxisId{
            get {
                return (AxisId)Axis.Id;
            }
            set {
                Axis = ncPOD.Axes[(int)value];
            }
        }
    }
}
