namespace ncPODNamespace
{
   using System;
   using System.IO.Ports;
   using System.Threading;
   using System.Windows.Forms;
   using UsbLibrary;
   using ncPOD_Sdk;

   /// <summary>
   /// Minimum and maximum distance along one axis, held as Mm values. The Max and Min setters keep
   /// min no greater than max.
   /// </summary>
   [Serializable]
   public class Extent
   {
      Mm max;
      Mm min;
      internal Extent()
      {
         max = new Mm();
         min = new Mm();
      }

      // Default copy constructor.
      internal Extent(Extent another)
      {
         // Copies both bounds into new Mm objects, so the copy does not share them with the
         // source.
         max = new Mm(another.max);
         min = new Mm(another.min);
      }

      internal ExtentAsDoubles DistancesInMm
      {
         get
         {
            return new ExtentAsDoubles((double)min, (double)max);
         }
      }

      /// <summary>
      /// Widens the extent so it covers x; a value already inside leaves both bounds unchanged.
      /// </summary>
      internal void includeMm(double x)
      {
         min.Quantity = Math.Min((double)min, x);
         max.Quantity = Math.Max((double)max, x);
      }

      internal Mm Max
      {
         get
         {
            return max;
         }

         // Setting a max below the current min pulls min down to a copy of it, so the extent
         // collapses to that single value.
         set
         {
            max = value;
            // The bounds are compared as floats, so values that differ only past float precision
            // count as equal and do not trigger the clamp.
            if ((float)min > (float)max)
            {
               min = new Mm(max);
            }
         }
      }

      internal Mm Min
      {
         get
         {
            return min;
         }

         // Setting a min above the current max raises max to a copy of it.
         set
         {
            min = value;
            if ((float)min > (float)max)
            {
               max = new Mm(min);
            }
         }
      }

      /// <summary>
      /// Never negative while the setters above keep min at or below max; for example min 2 and max
      /// 10 give 8.
      /// </summary>
      internal double WidthInMm
      {
         get
         {
            return (double)max - (double)min;
         }
      }
   }


   // Experimental alternative Extent class to avoid having lots of type conversions in
   // unit tests.
   class ExtentAsDoubles
   {
      double min;
      double max;
      /// <summary>
      /// No ordering is enforced here, so min may be greater than max.
      /// </summary>
      internal ExtentAsDoubles(double setMin, double setMax)
      {
         min = setMin;
         max = setMax;
      }

      internal double Min
      {
         get { return min; }
         set { min = value; }
      }

      internal double Max
      {
         get { return max; }
         set { max = value; }
      }
   }

   public class MoveToHomeSwitches : Command
   {
      private int stepsPerSecond;

      internal MoveToHomeSwitches(Machine setMachine)
         : base(setMachine)
      {
      }

      /// <summary>
      /// Homing may start only when the SD card is valid and the machine reports ready.
      /// </summary>
      public override bool IsReady
      {
         get
         {
            return this.machine.Status.IsSdCardValid && this.machine.Status.IsMachineReady;
         }
      }

      /// <summary>
      /// Homing runs on a command thread, so Run returns before the move finishes. It uses the
      /// StepsPerSecond value set before the call.
      /// </summary>
      public void Run()
      {
         this.StartThread(new ThreadStart(delegate()
         {
            this.machine.moveToHomeSwitches(stepsPerSecond);
         }));
      }

      public int StepsPerSecond
      {
         set { this.stepsPerSecond = value; }
      }
   } // MoveToHomeSwitches
} // namespace ncPODNamespace
