/*
 * Base for labels bound to one machine axis. AxisId stores the matching entry of ncPOD.Axes and
 * reports that entry's Id back, starting at Axis0.
 */
namespace ncPOD_Sdk
{
    using ncPODNamespace;
    using System.ComponentModel;

    [DefaultProperty("AxisId")]
    public abstract class AxisLabel : MachineLabel {
        internal AxisState Axis;
            
        internal AxisLabel() {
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
