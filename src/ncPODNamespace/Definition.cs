/*
 * Holds the serializable machine configuration. MachineDefinition carries the axis array, display
 * precision and output list. Axis keeps each axis's limits, home settings, speeds and step ratio
 * as unit-bearing values entered as strings. Output names a switchable output and its on/off
 * labels. Setting Axes checks the count and name uniqueness, setting DisplayNumberOfDecimalPlaces
 * rebuilds the format string used to print positions, and setting Outputs renumbers each Id by
 * position. The copy constructors build new Axis and Output objects element by element for
 * copySaveableItem.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ncPODNamespace {
  [Serializable]
  public class MachineDefinition : SaveableItem {

    private Axis[] axes;

    /// <summary>
    /// The first three slots are then replaced with X, Y and Z, so this needs at least three axes.
    /// For example, 4 gives X, Y, Z and Axis3, with Y limited to 5 in and Z to the range -6 in to 0
    /// in.
    /// </summary>
    private void setDefaults(int numberOfAxes) {
      Axis[] newAxes = new Axis[numberOfAxes];
      for (int ix = 0; ix < numberOfAxes; ix++) {
        newAxes[ix] = new Axis("Axis" + ix.ToString());
      }
      newAxes[0] = new Axis("X");
      newAxes[1] = new Axis("Y");
      newAxes[1].LimitMax = "5 in";
      newAxes[2] = new Axis("Z");
      newAxes[2].LimitMin = "-6 in";
      newAxes[2].LimitMax = "0 in";
      Axes = newAxes;
      // This goes through the property so precisionFormatString is built as well.
      DisplayNumberOfDecimalPlaces = 4;
      // Assigning through Outputs gives the spindle Id 0.
      Outputs = new Output[1] { new Output { Name = "Spindle", OffLabel = "Spindle Off", OnLabel = "Spindle On"} };
    }

    internal MachineDefinition() {
      setDefaults(3);
    }

    internal MachineDefinition(int numberOfAxes) {
      setDefaults(numberOfAxes);
    }

    /// <summary>
    /// The copy takes precisionFormatString directly instead of through
    /// DisplayNumberOfDecimalPlaces, so it matches the source without being rebuilt.
    /// </summary>
    private MachineDefinition(MachineDefinition another): base() {
      name = another.name;
      axes = new Axis[another.axes.Length];
      for (int ix = 0; ix < axes.Length; ix++) {
        axes[ix] = new Axis(another.axes[ix]);
      }
      displayNumberOfDecimalPlaces = another.displayNumberOfDecimalPlaces;
      outputs = new Output[another.outputs.Length];
      for (int ix = 0; ix < outputs.Length; ix++) {
        outputs[ix] = new Output(another.outputs[ix]);
      }
      precisionFormatString = another.precisionFormatString;
    }

    internal override SaveableItem copySaveableItem() {
      return new MachineDefinition(this);
    }

    internal int AccelerationParameter {
      get {
        // The largest velocity and the largest acceleration may come from different axes. For
        // example, a velocity quantity of 2 and an acceleration quantity of 10 give 2/10 = 0.2,
        // then 32/0.2 = 160, truncated to an int.
        return (int)(32 / (MaxVelocityInMmPerSec / MaxAccelerationInMmPerSecPerSec));
      }
    }

    public Axis[] Axes { 
      get {
        return axes;
      }
      set {
        validateAxisDefinitions(value);
        axes = value;
      }
    }

    private static void validateAxisDefinitions(Axis[] value) {
      // Length is checked first, before names are read, so a wrong count is reported even when
      // names also repeat.
      if (value.Length < Machine.MinNumberOfAxes || value.Length > Machine.MaxNumberOfAxes) {
        throw new ArgumentOutOfRangeException("Number Of Axes", value.Length, string.Format("Number of axes must be between {0} and {1}", Machine.MinNumberOfAxes, Machine.MaxNumberOfAxes));
      }
      // Names are compared with the dictionary's default case-sensitive comparer, so "X" and "x"
      // both pass. The first repeated name stops validation and leaves the previous axes in place.
      Dictionary<string, bool> names = new Dictionary<string, bool>();
      foreach (Axis axis in value) {
        if (names.ContainsKey(axis.AxisName)) {
          throw new ArgumentOutOfRangeException("AxisName", axis.AxisName, "AxisName must be unique");
        } else {
          names.Add(axis.AxisName, true);
        }
      }
    }

    private int displayNumberOfDecimalPlaces;

    internal int DisplayNumberOfDecimalPlaces { 
      get {
        return displayNumberOfDecimalPlaces;
      }
      set {
        displayNumberOfDecimalPlaces = value;
        // For example, 4 gives "{0:F4} {1}", so 1.5 and "in" format as "1.5000 in", four fixed
        // decimals followed by the unit; the value is placed at slot 0 and the unit at slot 1.
        precisionFormatString = "{0:F" + displayNumberOfDecimalPlaces.ToString() + "} {1}";
      }
    }

    internal double MaxAccelerationInMmPerSecPerSec {
      get {
        // Because the maximum starts at 0, the result is the largest Quantity across axes, or 0
        // when none is positive.
        double max = 0;
        for (int ix = 0; ix < Axes.Length; ix++) {
          max = Math.Max(max, Axes[ix].maxAcceleration.Quantity);
        }
        return max;
      }
    }

    internal double MaxVelocityInMmPerSec {
      get {
        double max = 0;
        for (int ix = 0; ix < Axes.Length; ix++) {
          max = Math.Max(max, Axes[ix].maxVelocity.Quantity);
        }
        return max;
      }
    }

    private string precisionFormatString;

    internal string PrecisionFormatString {
      get {
        return precisionFormatString;
      }
    }

    private Output[] outputs;

    public Output[] Outputs { 
      get {
        return outputs;
      }
      set {
        outputs = value;
        // Each Id is overwritten with its array index, so three outputs become 0, 1 and 2
        // regardless of the Ids they carried in.
        for (int ix = 0; ix < outputs.Length; ix++) {
          outputs[ix].Id = ix;
        }
      }
    }
  }

  [Serializable]
  public class Axis {
    /// <summary>
    /// These are internal rather than private so MachineDefinition can read Quantity across axes
    /// for its maxima.
    /// </summary>
    internal MmPerSecPerSec maxAcceleration;

    internal MmPerSec maxVelocity;

    private string name;

    /// <summary>
    /// The defaults go through the same string setters as user entries, so each unit object
    /// receives them in text form such as "40000 step/in".
    /// </summary>
    private void setDefaults() {
      maxAcceleration = new MmPerSecPerSec();
      maxAcceleration.NegativeEnabled = false;
      maxVelocity = new MmPerSec();
      maxVelocity.NegativeEnabled = false;
      name = "EnterAxisName";
      StepRatio = "40000 step/in";
      LimitMin = "0 in";
      LimitMax = "12 in";
      Home = "0 in";
      HomeOffset = "0 in";
      HomeSearchVelocity = "1 in/min";
      MaxVelocity = "10.0 in/min";
      MaxAcceleration = "50.0 in/s/s";
    }

    internal StepPerMm StepPerMm {
      get {
        return stepPerMm;
      }
    }

    internal string EnteredUnitString {
      get {
        // Both the unit string and the conversion are borrowed from the LimitMin value, so every
        // displayed position for this axis uses whatever unit that limit holds.
        return limits.Min.EnteredUnitString;
      }
    }

    internal double inEnteredUnits(double value) {
      return limits.Min.inEnteredUnits(value);
    }

    internal Extent Limits {
      get {
        return limits;
      }
    }

    Mm home = new Mm();
    Mm homeOffset = new Mm();
    MmPerSec homeSearchVelocity = new MmPerSec();
    Extent limits = new Extent();
    StepPerMm stepPerMm = new StepPerMm();

    internal Axis() {
      setDefaults();
    }

    /// <summary>
    /// Every unit value is copied into a new instance rather than shared, and setDefaults is not
    /// run.
    /// </summary>
    internal Axis(Axis another) {
      home = new Mm(another.home);
      homeOffset = new Mm(another.homeOffset);
      homeSearchVelocity = new MmPerSec(another.homeSearchVelocity);
      limits = new Extent(another.limits);
      maxAcceleration = new MmPerSecPerSec(another.maxAcceleration);
      maxVelocity = new MmPerSec(another.maxVelocity);
      name = another.name;
      stepPerMm = new StepPerMm(another.stepPerMm);
    }

    /// <summary>
    /// Full defaults are applied first, then only the name is replaced.
    /// </summary>
    internal Axis(string setName) {
      setDefaults();
      name = setName;
    }

    public string AxisName {
      get {
        return name;
      }
      set {
        name = value;
      }
    }

    public string Home {
      get {
        return home.FormattedString;
      }
      set {
        home.FormattedString = value;
      }
    }

    public string HomeOffset {
      get {
        return homeOffset.FormattedString;
      }
      set {
        homeOffset.FormattedString = value;
      }
    }

    public string HomeSearchVelocity {
      get {
        return homeSearchVelocity.FormattedString;
      }
      set {
        homeSearchVelocity.FormattedString = value;
      }
    }

    public string LimitMax {
      get {
        return limits.Max.FormattedString;
      }
      set {
        limits.Max.FormattedString = value;
      }
    }

    public string LimitMin {
      get {
        return limits.Min.FormattedString;
      }
      set {
        limits.Min.FormattedString = value;
      }
    }

    public string MaxAcceleration {
      get {
        return maxAcceleration.FormattedString;
      }
      set {
        maxAcceleration.FormattedString = value;
      }
    }

    public string MaxVelocity {
      get {
        return maxVelocity.FormattedString;
      }
      set {
        maxVelocity.FormattedString = value;
      }
    }

    public double MaxVelocityInStepsPerSecond {
      get {
        return maxVelocity * stepPerMm;
      }
    }

    public string StepRatio {
      get {
        return stepPerMm.FormattedString;
      }
      set {
        stepPerMm.FormattedString = value;
      }
    }

    public override string ToString() {
      return AxisName;
    }
  }

  [Serializable]
  public class Output {
    /// <summary>
    /// Used to map from algorithm that calculates output state to
    /// state opcode which requires axis bit values.
    /// </summary>
    internal int Id;

    private string name;
    private string onLabel;
    private string offLabel;

    internal Output() {
      // Going through the setters turns each empty string into its placeholder. A new Output
      // therefore starts as "Enter Output Name" with labels "On" and "Off".
      OffLabel = "";
      OnLabel = "";
      Name = "";
    }

    /// <summary>
    /// Fields are copied directly, bypassing the setters' empty-string substitution.
    /// </summary>
    internal Output(Output another) {
      Id = another.Id;
      name = another.name;
      onLabel = another.onLabel;
      offLabel = another.offLabel;
    }

    public string OffLabel {
      get {
        return offLabel;
      }
      set {
        offLabel = value;
        // Only an exact empty string is replaced; null is kept as it is.
        if (offLabel == "") {
          offLabel = "Off";
        }
      }
    }

    public string OnLabel {
      get {
        return onLabel;
      }
      set {
        onLabel = value;
        if (onLabel == "") {
          onLabel = "On";
        }
      }
    }

    public string Name {
      get {
        return name;
      }
      set {
        name = value;
        if (name == "") {
          name = "Enter Output Name";
        }
      }
    }

    public override string ToString() {
      return Name;
    }

  }
}
