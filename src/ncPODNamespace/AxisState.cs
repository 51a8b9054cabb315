/*
 * Tracks the live state of each machine axis. A fixed pool of AxisState objects, sized to
 * Machine.MaxNumberOfAxes, is created once, and Axes exposes only the first `length` of them,
 * where length comes from the machine definition on reconfigure. Each AxisState holds a raw step
 * count, converts it to millimetres through its axis Definition, and derives part-relative and
 * tool-offset positions and formatted strings in entered units. Each axis also owns a
 * StepCompiler, and Axes.VelRegs gathers their velocity registers into one array indexed by axis
 * id. reconfigure must run before indexing or enumerating, because length starts at zero.
 */
using System;
using System.Drawing;

namespace ncPODNamespace {
  public class Axes {
    internal Axes(Machine setMachine) {
      machine = setMachine;
      // The pool is filled up to the maximum, so reconfigure can change the configured count
      // without reallocating. Objects beyond length stay allocated but are rejected by the indexer
      // and skipped by enumeration.
      axes = new AxisState[Machine.MaxNumberOfAxes];
      for (int ix = 0; ix < axes.Length; ix++) {
        axes[ix] = new AxisState(machine, ix);
      }
    }

    private Machine machine;

    private AxisState[] axes;

    private int length;

    /// <summary>
    /// Call this after machine.Definition changes. Until the first call, length is 0, so every id
    /// throws in the indexer and enumeration yields nothing.
    /// </summary>
    internal void reconfigure() {
      length = machine.Definition.Axes.Length;
    }
    
    public int Length { 
      get {
        return length;
      }
    }

    public AxisState this[int id] {
      get {
        // Only the upper bound is tested here. A negative id reaches the array access, which
        // throws IndexOutOfRangeException instead.
        if (id >= length) {
          throw new ArgumentOutOfRangeException("Axis Number", id, "Axis is not configured");
        }
        return axes[id];
      }
      set {
        if (id >= length) {
          throw new ArgumentOutOfRangeException("Axis Number", id, "Axis is not configured");
        }
        axes[id] = value;
      }
    }

    public System.Collections.IEnumerator GetEnumerator() {
      for (int ix = 0; ix < length; ix++) {
        yield return axes[ix];
      }
    }

    internal short[] VelRegs {
      get {
        // Each slot is filled at axis.Id rather than by loop position. With 3 configured axes,
        // slots 0, 1 and 2 receive the VelReg of axes 0, 1 and 2.
        short[] value = new short[Length];
        foreach (AxisState axis in this) {
          value[axis.Id] = axis.VelReg;
        }
        return value;
      }
    }
  }

  public class AxisState {
    /// <summary>
    /// Range 0-5
    /// </summary>
    private int id;

    private Machine machine;

    internal AxisState(Machine setMachine, int setId) {
      machine = setMachine;
      id = setId;
    }

    public Color Color {
      get {
        // This is the fallback for any id outside 0-5.
        Color value = Color.White;
        switch (id) {
          case 0:
            value = Color.Aqua;
            break;
          case 1:
            value = Color.Pink;
            break;
          case 2:
            value = Color.PaleGreen;
            break;
          case 3:
            value = Color.Yellow;
            break;
          case 4:
            value = Color.Beige;
            break;
          case 5:
            value = Color.DarkBlue;
            break;

        }
        return value;
      }
    }

    /// <summary>
    /// resetStepCompiler replaces this object with a new one rather than clearing it, so anything
    /// it accumulated from earlier compilerMoveTo calls is dropped.
    /// </summary>
    private StepCompiler stepCompiler = new StepCompiler();

    internal void resetStepCompiler() {
      stepCompiler = new StepCompiler();
    }

    internal void compilerMoveTo(double x) {
      stepCompiler.moveTo(x);
    }

    internal short VelReg {
      get {
        return stepCompiler.VelReg;
      }
    }

    private string doubleInUnitsString(double value) {
      return string.Format(
          machine.Definition.PrecisionFormatString,
          Definition.inEnteredUnits(value),
          Definition.EnteredUnitString);
    }

    public string OffsetPositionInEnteredUnitsString {
      get {
        // The position less the tool length offset, which is non-zero only on axis 2 when a tool
        // is set.
        return doubleInUnitsString(OffsetPositionInMm);
      }
    }

    public double OffsetPositionInMm {
      get {
        // Only axis 2 subtracts a tool length. With PositionInMm 10 and a tool LengthOffsetInMm of
        // 3 it returns 7. Every other axis, or axis 2 with no tool, returns PositionInMm
        // unchanged.
        double lengthOffsetInMm = (id == 2 && machine.Tool != null) ? machine.Tool.LengthOffsetInMm : 0;
        return PositionInMm - lengthOffsetInMm;
      }
    }

    private int currentSteps;

    internal int CurrentSteps {
      get {
        return currentSteps;
      }
      set {
        currentSteps = value;
      }
    }

    public int Id {
      get {
        return id;
      }
    }

    public double PositionInMm {
      get {
        // The axis definition is looked up on every read, so a changed StepRatio alters the
        // reported position of the same step count at once.
        return currentSteps / Definition.StepPerMm;
      }
    }

    public string PositionInEnteredUnitsString {
      get {
        return doubleInUnitsString(PositionInMm);
      }
    }

    private double partLocationInMm;

    public double PartLocationInMm {
      get {
        return partLocationInMm;
      }
      set {
        partLocationInMm = value;
      }
    }

    public double PartPositionInMm {
      get {
        // This is measured from the stored part location. Right after CopyPartPosition it reads 0,
        // and it then moves with the axis.
        return PositionInMm - partLocationInMm;
      }
    }

    public string PartPositionInEnteredUnitsString {
      get {
        return doubleInUnitsString(PartPositionInMm);
      }
    }

    private Extent partExtent = new Extent();

    public Extent PartExtent {
      get {
        return partExtent;
      }
      set {
        partExtent = value;
      }
    }

    public void CopyPartPosition() {
      partLocationInMm = PositionInMm;
    }

    /// <summary>
    /// This is fetched by Id from the machine's current definition on each call, so every position
    /// and unit conversion above follows definition changes without copying.
    /// </summary>
    public Axis Definition {
      get {
        return machine.Definition.Axes[Id];
      }
    }

    public Extent Limits {
      get {
        return Definition.Limits;
      }
    }
  }
}
