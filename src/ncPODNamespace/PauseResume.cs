/*
 * Each of these commands is ready only while an SD-card or template run is in progress. Pause
 * needs the machine not paused and Resume needs it paused, so at most one is ready at a time. Do
 * forwards to the machine without checking IsReady.
 */
namespace ncPODNamespace {
  public class Pause: Command {
    internal Pause(Machine setMachine)
      : base(setMachine) {
    }

    public override bool IsReady {
      get {
        return !machine.Status.IsPaused && (machine.Commands.RunSdCard.IsRunning || machine.Commands.RunTemplate.IsRunning);
      }
    }

    public void Do() {
      machine.pause();
    }
  }

  public class Resume: Command {
    internal Resume(Machine setMachine)
      : base(setMachine) {
    }

    public override bool IsReady {
      get {
        return machine.Status.IsPaused && (machine.Commands.RunSdCard.IsRunning || machine.Commands.RunTemplate.IsRunning);
      }
    }

    public void Do() {
      machine.resume();
    }
  }
}
