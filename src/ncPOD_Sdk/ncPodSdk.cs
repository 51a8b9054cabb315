namespace ncPOD_Sdk
{
   //
   // Types
   //
   public delegate void ActionHandler();

   ///////////////////////////////////////////////////////////////////////////
   /// <summary>Id for each axis.</summary>
   public enum AxisId
   {
      /// <summary>
      /// Six axes, numbered 0 to 5; the underlying int value of each member equals its axis number.
      /// </summary>
      Axis0, Axis1, Axis2, Axis3, Axis4, Axis5 
   }

   ///////////////////////////////////////////////////////////////////////////
   /// <summary>Commands that may be sent asynchronously to a Machine.</summary>
   public enum CommandSelector
   {
      /// <summary>
      /// These are the commands that may be sent to a Machine asynchronously, apart from the normal
      /// command sequence.
      /// </summary>
      EmergencyStop, Pause, Resume, Run
   }

   ///////////////////////////////////////////////////////////////////////////
   /// <summary>Settings style for CoordinateStyle settings.</summary>
   public enum CoordinateStyle
   {
      /// <summary>Machine motion coordinates referred to machine zero.</summary>
      MachineCoordinates,

      /// <summary>The values of offsets determined by setting coordinates, for example,
      /// a likely Machine coordinate might be 112.34, but it may be offset by some
      /// amount from the part by setting a mark a the part, say that it's 12.34, so
      /// then the part coordinate reads as 100.0.</summary>
      OffsetCoordinates,

      /// <summary>Coordinates referred to the part template.</summary>
      PartCoordinates
   }

   ///////////////////////////////////////////////////////////////////////////
   /// <summary>Common values for direction.</summary>
   public enum Direction
   {
      /// <summary>
      /// Positive is the default value of this enum, because it is 0.
      /// </summary>
      Positive, Negative
   }

   ///////////////////////////////////////////////////////////////////////////
   /// <summary>For those machines, Static for example, that have to work with different
   /// styles of jog switches, we introduce an enum for that flavor.</summary>
   public enum JogStyle
   {
      /// <summary>Motion begins when you turn the switch, but once begun you may move
      /// the switch off center, and motion will go on until stopped.</summary>
      Discrete,

      /// <summary>If you go off the switch, the motion stops.</summary>
      Momentary
   }

   ///////////////////////////////////////////////////////////////////////////
   /// <summary>Output id for each output.</summary>
   public enum OutputId
   {
      /// <summary>
      /// Five outputs, numbered 0 to 4; as with AxisId, the underlying value of each member equals
      /// its index.
      /// </summary>
      Output0, Output1, Output2, Output3, Output4
   }
} // ncPOD_Sdk
