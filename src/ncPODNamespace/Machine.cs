/*
 * Holds the host-side model of one machine and drives it through an NcPODDevice. Property setters
 * push settings such as engagement, feed rate override and acceleration to the device when
 * connected. Motion helpers send move commands and then block until the move finishes. A Windows
 * Forms timer, and every call through doAction, refreshes status under a lock on the Machine:
 * positions are read, axis steps, homed flag, velocity and part location are updated, a pending
 * host macro is queued, alerts are recomputed and StatusChanged is raised. Any exception during a
 * refresh disconnects the device, and FirmwareUpdater writes an embedded bitmap to the device
 * block by block in loader mode before reconnecting.
 */
using System;
using System.IO;
using System.Threading;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Design;
using ncPODNamespace;
using ncPOD_Sdk;

namespace ncPODNamespace
{
   public class Machine
   {
         private ConnectionModeEnum connectionMode;
         internal ConnectionModeEnum ConnectionMode {get { return connectionMode;} set { connectionMode = value;}}

         private bool debugEnabled;
         internal bool CompileDebugEnabled  {get { return debugEnabled;}set { debugEnabled = value;}}

         private MachineDefinition definition;

         internal Axes Axes;

         internal NcPODDevice ncPOD;

         internal SdCardDevice sdCard;
         internal Commands Commands;

         internal MachineStatus Status;
         internal ToolDefinition[] toolDefinitions;
         internal OutputState[] outputStates;

         internal Alerts Alerts;

         internal Log Log;

         internal MmPerSec velocity;

         private bool disengaged;
         /// <summary>
         /// The flag is stored even when disconnected; it is sent as USBENGAGE only while
         /// connected, with xAxis 1 for disengaged and 0 for engaged, and connect re-sends it.
         /// </summary>
         internal bool Disengaged {
            get { return disengaged;}
            set { disengaged = value;  
               if(Status.IsConnected) {
                  NcPODCommand command = new NcPODCommand(usbCommandEnum.USBENGAGE);
                  command.xAxis = (disengaged ? 1 : 0);
                  ncPOD.sendCommand(command);
               }
            }
         }
      private int feedRateOverride;
      private int commandedFeedRateOverride;
      internal int FRO {
         get { return feedRateOverride;}
         set { 
            // Clamps to the range 25..100 before anything is sent, so 10 becomes 25 and 150
            // becomes 100.
            if(value < 25) { feedRateOverride = 25;}
            else if(value > 100) { feedRateOverride = 100;}
            else {feedRateOverride = value;}
            if(Status.IsConnected) {
               // Maps 25..100 onto the device's 0..249 scale and back, so
               // commandedFeedRateOverride is the percentage left after truncation: 60 gives
               // (35/75)*249 = 116.2, sent as 116, which maps back to 116/249*75+25 = 59.9, stored
               // as 59; it is only updated here while connected.
               int newFRO = (int)((feedRateOverride - 25.0) / 75.0 * 249);
               commandedFeedRateOverride = (int)((((double)newFRO) / 249) * 75 + 25);
               Log.add(String.Format("feedRateOverride {0} commanded {1}", feedRateOverride, commandedFeedRateOverride));
               NcPODCommand command = new NcPODCommand(usbCommandEnum.USBOVERRIDE);
               command.velocity = newFRO;
               ncPOD.sendCommand(command);
            }
         }
       }
      
      private Image image;
      internal Image Image {
         get { return image;} 
         set { image = value;}}

      private bool initializeEnabled;
      internal bool InitializeEnabled {
         get { return initializeEnabled;} 
         set { initializeEnabled = value;}}
      /// <summary>
      /// Runs a script routine named "macro" plus the number, so 3 gives macro3, with no arguments;
      /// the two log entries bracket the call.
      /// </summary>
      internal void callMacro(int macroNumber) {
          string macroName = "macro" + macroNumber.ToString();
          this.Log.add("calling " + macroName);
          object[] paramsArray = new object[0];
          ncPOD_Sdk.ncPOD.scriptControl.Run(macroName,ref paramsArray);
          this.Log.add("macro done");
      }
      // Synch of the host-macro wait whose macro has been called, or -1 while not waiting.
      private long macroCalledForSynch = -1;
      // The macro runs later on the UI thread, outside this refresh, so the status timer keeps
      // ticking while its moves are waited for.
      private void callMacroOnceForWait() {
         // Leaving the wait clears the remembered synch, so the next wait calls its macro even if
         // its synch repeats; within one wait the macro is queued only once per synch value.
         if(!Status.IsWaiting) {
            macroCalledForSynch = -1;
         } else if(macroCalledForSynch != Status.Synch) {
            macroCalledForSynch = Status.Synch;
            // The macro number is captured from firmwareStatus.range before queuing, so later
            // status reads cannot change it; the queued call goes through doAction for locking,
            // logging and a refresh.
            int macroNumber = ncPOD.firmwareStatus.range;
            ncPOD_Sdk.ncPOD.form.BeginInvoke(new ActionHandler(delegate { doAction(null, delegate { callMacro(macroNumber); }); }));
         }
      }
      private bool enabled;
      internal bool Enabled {
         get { return enabled;}
         set {
            // Only a real change does anything, so assigning the same value again skips the
            // connect and the refresh.
            if(value != enabled) {
               enabled = value; 
               if(enabled &&
                  connectionMode  == ConnectionModeEnum.Automatic &&
                  !this.Status.IsConnected &&
                  !this.InitializeEnabled)
               {
                  // Connects on enabling only in Automatic mode when not connected and not
                  // initializing; in firmware mode the definition's acceleration is then pushed,
                  // as the Definition setter also does.
                  connect();
                  if(this.Status.IsFirmwareMode) {
                     ncPOD.accelerationParameter = definition.AccelerationParameter;
                     ncPOD.setIndependentAcceleration();
                  }
               }
               // Runs on both enable and disable; refreshStatusAndRaiseEvent also starts or stops
               // the periodic timer to match Enabled.
               refreshStatusAndRaiseEvent();
            }
         }
      }
      private bool partLocationLocked;
      internal bool PartLocationLocked {get { return partLocationLocked;}set { partLocationLocked = value;}}

      private DateTime statusUpdateTime;
      private bool periodicRefreshStatusEnabled;
      internal bool PeriodicRefreshStatusEnabled {
         get { return periodicRefreshStatusEnabled;} 
         set { periodicRefreshStatusEnabled = value;}}

      private System.Windows.Forms.Timer periodicRefreshTimer;
      private void periodicRefreshTimer_Tick(object sender, EventArgs e) 
      {
         // While periodic refresh is off the timer still ticks but each tick does nothing; the
         // lock serialises ticks with doAction and with the motion waits, which release it while
         // sleeping.
         if(periodicRefreshStatusEnabled) {
            lock(this) {
               // Reconnects on every tick while disconnected in Automatic mode, so a lost device
               // is retried at the 1000 ms disconnected interval.
               if(!Status.IsConnected && this.connectionMode == ConnectionModeEnum.Automatic && !this.InitializeEnabled) {
                  connect();
               }
               refreshStatusAndRaiseEvent();
            }
         }
      }

      /// <summary>
      /// Axis positions in mm and the firmware synch from the previous refresh; only the first
      /// MaxNumberOfVelocityDimensions axes are kept.
      /// </summary>
      private double[] previousPositionsForVelocity;
      private uint previousSynchForVelocity;

      private bool isHomeMonitored;
      internal bool IsHomeMonitored {
         get { return isHomeMonitored;} 
         set { isHomeMonitored = value;
            //if homes are not being monitored then they are no longer relevant for the purposes of calculating relative move
            //however, if homes are being monitored, we don't know if they are still homed or not.
            if(!isHomeMonitored) {  Status.IsHomed = true;}
         }
      }

      private ToolDefinition tool;
      internal ToolDefinition Tool {
         get { return tool;} 
         set { tool = value;
            // Raises StatusChanged directly, without a refresh.
            OnStatusChanged(new EventArgs());
         }}

      private double jogVelocityFraction;
      internal double JogVelocityFraction {
         get { return jogVelocityFraction;} 
         set { jogVelocityFraction = value;}}

      internal bool SimulateFirmwareFailure {
         get { return ncPOD.SimulateFirmwareFailure;}
         set { ncPOD.SimulateFirmwareFailure = value;}}

      internal void moveToPartLocation(int stepsPerSecond) 
      {
        NcPODCommand command = new NcPODCommand(usbCommandEnum.USBLINEARPOSITIONMOVEXYZABC);
        // Positions are converted from mm to whole steps by rounding, so 12.34 mm at 80 steps per
        // mm gives 987.2, sent as 987; the first two axes move first and the call blocks until
        // they finish.
        command.axes[0] = (int)Math.Round(Axes[0].PartLocationInMm * Axes[0].Definition.StepPerMm);
        command.axes[1] = (int)Math.Round(Axes[1].PartLocationInMm * Axes[1].Definition.StepPerMm);
        command.velocity = stepsPerSecond;
        ncPOD.sendCommand(command);
        waitForMoveDone();

        // The same command object is reused, so the second move keeps the first two axis targets
        // and adds axis 2; the caller must hold the lock on this machine because waitForMoveDone
        // releases and retakes it.
        command.axes[2] = (int)Math.Round(Axes[2].PartLocationInMm * Axes[2].Definition.StepPerMm);
        command.velocity = stepsPerSecond;
        ncPOD.sendCommand(command);
        waitForMoveDone();
    }

      internal void moveToZero()
      {
         NcPODCommand command = new NcPODCommand(usbCommandEnum.USBLINEARPOSITIONMOVEXYZABC);
         // Every configured axis is sent to step 0 at a fixed 15000 steps per second.
         foreach(AxisState axis in Axes) {command.axes[axis.Id] = 0;}
         command.velocity = 15000;
         ncPOD.sendCommand(command);
         waitForMoveDone();
      }
      internal void moveToHomeSwitches(int stepsPerSecond)
      {
        NcPODCommand command;
        // Homes in two stages, axis 2 first and then axes 0 and 1, each with a large signed step
        // target; IsHomed is set only after both moves finish, and an exception from either leaves
        // it unchanged.
        command = new NcPODCommand(usbCommandEnum.USBINTERPHOME);
        command.axes[0] = 0;
        command.axes[1] = 0;
        command.axes[2] = -1000000;
        command.velocity = stepsPerSecond;
        ncPOD.sendCommand(command);
        waitForMoveDone();

        command = new NcPODCommand(usbCommandEnum.USBINTERPHOME);
        command.axes[0] = 1000000;
        command.axes[1] = -1000000;
        command.velocity = stepsPerSecond;
        ncPOD.sendCommand(command);
        waitForMoveDone();
        Status.IsHomed = true;
      }


      private void determineVelocity() 
      {
         // Computes only when the synch has advanced since the saved state; otherwise velocity
         // keeps its last value and no division by zero occurs.
         if(ncPOD.firmwareStatus.synch > previousSynchForVelocity) 
         {
            double sumOfSquares = 0.0;
            for(int i = 0; i < Axes.Length && i < Machine.MaxNumberOfVelocityDimensions; i++) {
               //use square of distance moved, method for any number of axes
               sumOfSquares += System.Math.Pow((Axes[i].PositionInMm - previousPositionsForVelocity[i]), 2);
            }
            // Euclidean distance over the first three axes, so moves of 3 mm and 4 mm give 5 mm;
            // over a synch difference of 100 that is 0.05, times 1000 gives 50, then scaled by
            // commandedFeedRateOverride, so 59 gives 29.5.
            double distanceTraversed = System.Math.Sqrt(sumOfSquares);

            double timeTraversed = ncPOD.firmwareStatus.synch - previousSynchForVelocity;
            double velocityInMmPerMillisecond = distanceTraversed / timeTraversed;
            velocity.Quantity = velocityInMmPerMillisecond * 1000 * commandedFeedRateOverride / 100.0;
         }
      }
      private void saveCurrentStateForVelocity() 
      {
         for(int i = 0; i < Axes.Length && i < Machine.MaxNumberOfVelocityDimensions; i++) {
            previousPositionsForVelocity[i] = Axes[i].PositionInMm;
         }
         previousSynchForVelocity = ncPOD.firmwareStatus.synch;
      }
      private void refreshStatus(bool componentEnabled) 
      {
         statusUpdateTime = System.DateTime.Now;
         // Nothing is read unless enabled and connected; only the update time is recorded.
         if(componentEnabled && Status.IsConnected) {
            if(this.ncPOD.IsFirmwareMode) {
               // In firmware mode the SD card is latched before the read and validated after; the
               // velocity snapshot must be taken before readStatus so the saved positions and
               // synch belong to the previous refresh.
               sdCard.latch();
               bool originallyMoveInProgress = Status.IsMoveInProgress;
               this.saveCurrentStateForVelocity();

               ncPOD.readStatus();
               bool positionChanged = false;
               foreach(AxisState axis in Axes) {
                  // positionChanged becomes true if any axis's reported steps differ from its
                  // stored count, which is compared before being overwritten.
                  positionChanged |= (ncPOD.firmwareStatus.axes[axis.Id] != axis.CurrentSteps);
                  axis.CurrentSteps = ncPOD.firmwareStatus.axes[axis.Id];
               }
         
               // A position change seen while no move was in progress, both before and after the
               // read, clears the homed flag when homes are monitored.
               if(this.IsHomeMonitored && !originallyMoveInProgress && !Status.IsMoveInProgress) {
                  if(positionChanged) {Status.IsHomed = false;}
               }
               this.determineVelocity();

               // While unlocked, part positions follow the current positions on every refresh.
               if(!PartLocationLocked) {
                  foreach(AxisState axis in Axes) {axis.CopyPartPosition();}
               }
               sdCard.validate();
               callMacroOnceForWait();
            }
            else {
               // Outside firmware mode only the status is read; axes, velocity, SD card and macros
               // are left untouched.
               ncPOD.readStatus();
            }
         }
      }
      internal void refreshStatusAndRaiseEvent() {
         try {
            refreshStatus(Enabled);
            this.Alerts.determineTextAndColor();
            // Polls every 100 ms while connected and no SD card compile is running, otherwise
            // every 1000 ms.
            periodicRefreshTimer.Interval = (Status.IsConnected && !this.Commands.CompileToSdCard.IsRunning) ? 100 : 1000;
            periodicRefreshTimer.Enabled = Enabled;
            OnStatusChanged(new EventArgs());
         } catch(System.Exception) {
            // Any failure, including one thrown by a StatusChanged handler, closes the device; the
            // exception is not rethrown.
            disconnect();
         }
      }
      /// <summary>
      /// Throws ApplicationException when the condition is false; doAction catches and logs it when
      /// the call runs inside it.
      /// </summary>
      internal void require(bool value) {if(!value) {throw new System.ApplicationException();}}
      /// <summary>
      /// Must be called while holding the lock on this machine, or Monitor.Exit throws; the lock is
      /// released during each 100 ms sleep so timer ticks and other actions can run, and polling
      /// continues with no timeout until IsMoveInProgress is false.
      /// </summary>
      internal void waitForMoveDone() {
         bool moveInProgress;
         do {
            System.Threading.Monitor.Exit(this);		
            ncPOD.sleepNoLog(100);
            System.Threading.Monitor.Enter(this);
            moveInProgress = this.Status.IsMoveInProgress;
         } while(moveInProgress);
         this.Log.add("move done");
      }
      /// <summary>
      /// The device is closed before the SD card compiler is stopped.
      /// </summary>
      internal void close() {
         disconnect();
         Commands.CompileToSdCard.stopCompiler();
      }
      //--- constructor
      internal Machine(MachineDefinition definition) {initialize(definition);}

      private void initialize(MachineDefinition definition) 
      {
         // Construction order matters: Status must exist before IsHomeMonitored is set, and the
         // Definition setter runs last because it uses Status, ncPOD, Axes and Alerts and raises
         // DefinitionChanged.
         if(definition == null) {
            throw new System.ArgumentOutOfRangeException("Cannot have a null machine definition");
         }
         Axes = new Axes(this);
         outputStates = new OutputState[MaxNumberOfOutputs];
         for(int i = 0; i < MaxNumberOfOutputs; i++) {outputStates[i] = new OutputState(this,i);}
         Status = new MachineStatus(this);
         this.Log = new Log();
         periodicRefreshStatusEnabled = true;
         CompileDebugEnabled = false;
         storeProgram = true;
         disengaged = false;
         // Written to the field directly so nothing is sent during construction; connect later
         // applies it through FRO.
         feedRateOverride = 100;
         jogVelocityFraction = 1.0;
         this.IsHomeMonitored = false;

         // The timer is created but not started; refreshStatusAndRaiseEvent enables it once
         // Enabled is set.
         periodicRefreshTimer = new System.Windows.Forms.Timer();
         periodicRefreshTimer.Tick += new EventHandler(periodicRefreshTimer_Tick);

         Commands = new Commands(this);
         Alerts = new Alerts(this);
		  ncPOD = new NcPODDevice(this);
		  sdCard = new SdCardDevice(this);

         connectionMode = ConnectionModeEnum.Automatic;
         velocity = new MmPerSec();
         previousPositionsForVelocity = new double[MaxNumberOfVelocityDimensions];
         toolDefinitions = new ToolDefinition[0];
        

         this.Alerts.determineTextAndColor();
         this.Definition = definition; //causes notification
      }
      
      internal void connect() {
         // Errors are logged and swallowed, so callers must check Status.IsConnected; in firmware
         // mode the self-assignments of FRO and Disengaged re-send the stored override and
         // engagement to the device.
         try {
            ncPOD.connect();
            if(Status.IsFirmwareMode) {
               Status.determineFirmwareIsAcceptable();
               this.FRO = this.FRO;
               this.Disengaged = this.Disengaged;
            }
         } catch(System.Exception e) {
            this.Log.add(e);
         }
      }

      internal event EventHandler DefinitionChanged;
      internal void disconnect() {ncPOD.close();}
      /// <summary>
      /// Runs an action under the lock on this machine with a wait cursor on the optional control;
      /// exceptions are logged rather than thrown, the cursor is always restored and status is
      /// always refreshed, with refresh errors also logged.
      /// </summary>
      internal void doAction(System.Windows.Forms.Control control, ActionHandler actionHandler) {
         lock(this) {
            try {
               if(control != null) {control.Cursor = System.Windows.Forms.Cursors.WaitCursor;}
               actionHandler();
            } catch(System.Exception ex) { 
               this.Log.add(ex);
            } finally {
               if(control != null) {control.Cursor = System.Windows.Forms.Cursors.Default;}
               try {refreshStatusAndRaiseEvent();}
               catch(System.Exception ex) {this.Log.add(ex);}
            }
         }
      }
      /// <summary>
      /// The stop is sent only when enabled and connected; eStop stops command threads even when no
      /// stop was sent.
      /// </summary>
      internal void doEStop() {if(enabled && Status.IsConnected) {ncPOD.sendSimpleCommand(usbCommandEnum.USBESTOP);}}
      internal void eStop() {doEStop(); Commands.StopThreads();}
      /// <summary>
      /// The SD card operations require the card to be latched, and pause and resume require an
      /// operational status; otherwise require throws before anything is sent.
      /// </summary>
      internal void eraseSdCard() {require(!Status.IsSdCardNotLatched); sdCard.erase();}
      internal void pause() {require(Status.IsOperational); ncPOD.sendSimpleCommand(usbCommandEnum.USBPAUSE);}
      internal void resume() {require(Status.IsOperational); ncPOD.sendSimpleCommand(usbCommandEnum.USBCONTINUE);}
      internal void simulatePowerOn() {ncPOD.device.SimulateFailure = false;}
      internal event System.EventHandler StatusChanged;
      private void OnDefinitionChanged(EventArgs e) {
         if(DefinitionChanged != null) {
            DefinitionChanged(this, e);
         }
      }

      /// <summary>
      /// Raises StatusChanged with null event arguments, so handlers must not rely on e.
      /// </summary>
      internal void SignalStatusChanged() {  //allows control to register its own change events
         OnStatusChanged(null);
      }

      private void OnStatusChanged(EventArgs e) {
         if (StatusChanged != null) {
            StatusChanged(this, e);
         }
      }
         internal bool StoreProgram {
            get { return storeProgram;}
            set { storeProgram = value;}}
         private bool storeProgram;

         internal void zeroSdCard() {require(!Status.IsSdCardNotLatched); sdCard.writeZerosInHeaderBlocks();}

      internal MachineDefinition Definition {
         get { return definition;} 
         set { definition = value;
            // Acceleration is pushed only in firmware mode; axes and alerts are then recomputed
            // for the new definition before DefinitionChanged listeners are told.
            if(this.Status.IsFirmwareMode) {
               ncPOD.accelerationParameter = definition.AccelerationParameter;
               this.ncPOD.setIndependentAcceleration();
            }
            Axes.reconfigure();
            Alerts.determineTextAndColor();
            OnDefinitionChanged(new EventArgs());
         }}

      internal const int ExpectedFirmwareVersion = 2004;
      public const double MillimetersPerInch = 25.4;
      public const int MinNumberOfAxes = 1;
      public const int MaxNumberOfAxes = 6;
      public const int MaxNumberOfOutputs = 8;
      /// <summary>
      /// Limits velocity to the first three axes and sizes previousPositionsForVelocity.
      /// </summary>
      public const int MaxNumberOfVelocityDimensions = 3;

      internal ToolDefinition[] ToolDefinitions {
         get { return toolDefinitions;} 
         set { toolDefinitions = value;}}
   } //end of Machine class



   /// <summary>
   /// done and percentComplete are volatile so progress can be read from a thread other than the
   /// one running updateFirmwareThreadStart.
   /// </summary>
   internal class FirmwareUpdater
   {
      Log log;
      NcPODDevice ncPOD;
      internal volatile bool done = false;
      internal volatile int percentComplete = 0;

      void ValidateROMImage() { }

      internal FirmwareUpdater(Log setLog, NcPODDevice setNcPOD)
      {
         log = setLog;
         ncPOD = setNcPOD;
      }

      private bool WriteImage(System.Drawing.Image image)
      {
         int offset = 0; //byte offset into imageBytes
         int dataIndex; //index into data
         ushort lineNumber; //line number read from the first two bytes of the record

         // Holds one 512-byte block and is reused for every record; a record skipped for a zero
         // line number leaves it unchanged.
         byte[] data = new byte[512];
         System.Drawing.Bitmap bmp;
         NcPODCommand burnCommand = new NcPODCommand();

         // The cast requires a Bitmap; pixels are locked as 8 bits per pixel so each byte in
         // imageBytes is one pixel index, copied out row by row including stride padding.
         bmp = (System.Drawing.Bitmap)image;

         System.Drawing.Rectangle rect = new System.Drawing.Rectangle();
         rect.X = 0;
         rect.Y = 0;
         rect.Width = bmp.Width;
         rect.Height = bmp.Height;

         //locks the bits into memory so it is accessible
         System.Drawing.Imaging.BitmapData bitmapData = bmp.LockBits ( rect, System.Drawing.Imaging.ImageLockMode.ReadWrite,
            System.Drawing.Imaging.PixelFormat.Format8bppIndexed); 	

         //address of first line of image in memory
         IntPtr scan0 = bitmapData.Scan0;							

         int numBytes = bitmapData.Stride*bmp.Height;
         byte[] imageBytes = new byte[numBytes];
         System.Runtime.InteropServices.Marshal.Copy(scan0,imageBytes,0,numBytes);
         bmp.UnlockBits(bitmapData);

         offset = 0;
         int batch = 0;
         // Only whole 576-byte records are processed and any shorter tail is ignored;
         // percentComplete is the offset's share of the image, so 5760 of 57600 gives 10.
         while(offset <= (imageBytes.GetLength(0) - 576))
         {
         
            percentComplete = (offset * 100) /imageBytes.GetLength(0);
         
            // The first two bytes of a record form a big-endian line number. A value of zero skips
            // the record without filling the data buffer.
            lineNumber = (ushort)(imageBytes[offset]*256);
            lineNumber += imageBytes[offset+1];

            if(lineNumber > 0) {

               dataIndex = 0;
               // Each record holds 16 rows, and each row's first two and last two bytes are
               // skipped with the rest copied; with a 34-pixel-wide bitmap a row advances 36
               // bytes, so 16 rows cover 576 bytes and fill all 512 data bytes, matching the skip
               // for a zero line number.
               for(int i = 0; i < 16; i++)
               {
                  offset = offset + 2;
                  for(int k = 2; k < bmp.Width; k++)
                  {
                     data[dataIndex] = imageBytes[offset];
                     offset = offset + 1;
                     dataIndex = dataIndex + 1;
                  }
                  offset = offset + 2;
               }
            } else {
               offset = offset + 576;
            } //end of if lineNumber > 0

            // Only line numbers from 0xC000 to 0xFE00 are burnt; other records are read and
            // discarded. The same command object is reused, so USBBURN carries the same xAxis line
            // number.
            if (lineNumber >= 0xc000 && lineNumber <= 0xfe00)
            {
               //send usbPrepareBurnCommand(xAddress => lineNumber)
               burnCommand.commandEnum = usbCommandEnum.USBPREPAREBURN;
               burnCommand.xAxis = lineNumber;
               ncPOD.sendCommand(burnCommand);

               //send usbSendBuffer(dataxchange[0..511])
               ncPOD.sendDataBuffer(data);

               //send USBBURN
               burnCommand.commandEnum = usbCommandEnum.USBBURN;
               ncPOD.sendCommand(burnCommand);

               bool acked = false;
               // Polls status up to 100 times for ACKBURNT; without it the write throws and stops
               // partway through the image.
               for(int i=0; !acked && i < 100; i++) {
                  ncPOD.readStatus();
                  acked = (this.ncPOD.loaderStatus.ack == ncPODNamespace.AckEnum.ACKBURNT);
               }
               if(!acked) {
                  throw new System.ApplicationException("failure to acknowledge firmware update");
               }
            }

            batch++;
            // ncPOD.shareMachine is called after every fifth record, whether burnt or not.
            if(batch == 5) {
               this.ncPOD.shareMachine();
               batch = 0;
            }
         }
         return true;
      }

      internal void updateFirmwareThreadStart()
      {
         try {
            // Switches to loader mode first when in firmware mode; any exception is logged rather
            // than rethrown, done is set in every outcome, and the device reconnects only after a
            // complete write.
            if(this.ncPOD.IsFirmwareMode) {
               this.ncPOD.enterLoaderMode();
            }
            System.IO.Stream imageStream;
            Assembly assem = Assembly.GetExecutingAssembly();
            imageStream = assem.GetManifestResourceStream("Machine.Resources.894676219.bmp");
            Image image =  Image.FromStream(imageStream);

            WriteImage(image);
            image.Dispose();
            imageStream.Dispose();
            this.ncPOD.close();
            this.ncPOD.connect();
         } catch(System.Exception e) {
            this.log.add(e);
         } finally {
            this.done = true;
         }
      }
   } //end of FirmwareUpdater
}
