/*
 * Base for buttons tied to one output. OutputId stores the matching entry from ncPOD.OutputStates
 * and reads its Id back, starting at Output0.
 */
namespace ncPOD_Sdk
{
    using ncPODNamespace;
    using System.ComponentModel;

    [DefaultProperty("OutputId")]
    public abstract class OutputButton : MachineButton {
        internal OutputState OutputState;
        
        internal OutputButton() {
            OutputId = ncPOD_Sdk.OutputId.Output0;
        }

        [Category("ncPOD")]
        public OutputId OutputId{
            get {
                return (OutputId)OutputState.Id;
            }
            set {
                OutputState = ncPOD.OutputStates[(int)value];
            }
        }
    }
}
