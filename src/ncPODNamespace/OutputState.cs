/*
 * Mirrors one machine output. Reading State tests its mask bit in the latest firmware status outio
 * field. Writing State sends a USBOUTPUT command whose first slot selects that bit and whose
 * second slot carries its new value.
 */
namespace ncPODNamespace {
  public class OutputState {
    private int id;
    private int mask;
    private Machine machine;

    internal OutputState(Machine setMachine, int setId) {
      machine = setMachine;
      id = setId;
      mask = NcPODDevice.maskForAxisId(id);
    }

    public bool State {
      get {
        return ((machine.ncPOD.firmwareStatus.outio & mask) != 0);
      }
      set {
        NcPODCommand command = new NcPODCommand(usbCommandEnum.USBOUTPUT);
        command.axes[0] = mask;
        command.axes[1] = value ? mask : 0;
        machine.ncPOD.sendCommand(command);
      }
    }

    public int Id { 
      get {
        return id;
      }
    }

    public Output Definition { 
      get {
        return machine.Definition.Outputs[id];
      }
    }
  }
}
