/*
 * Builds one instance of each machine command when a Machine creates it, passing them all that
 * same Machine. It exposes them as read-only properties, so every caller reaches the same
 * instances and the state each one holds, such as whether it is running. StopThreads is the
 * shutdown path that asks the threaded commands to stop before the main thread exits.
 */
namespace ncPODNamespace
{
   public class Commands
   {
      private CompileToSdCard compileToSdCard;
      private Jog jog;
      private Machine machine;
      private MacroCommand macro;
      private MoveToHomeSwitches moveToHomeSwitches;
      private MoveToPartLocation moveToPartLocation;
      private Pause pause;
      private Resume resume;
      private RunSdCard runSdCard;
      private RunTemplate runTemplate;
      private UnlockPartPosition unlockPartPosition;
      private UpdateFirmware updateFirmware;

      /// <summary>
      /// This is internal, so only code inside the assembly, such as the owning Machine, can create
      /// the command set. Each command keeps a reference to the machine rather than to this object.
      /// </summary>
      internal Commands(Machine setMachine)
      {
         this.machine = setMachine;

         this.moveToHomeSwitches = new MoveToHomeSwitches(this.machine);
         this.moveToPartLocation = new MoveToPartLocation(this.machine);
         this.runSdCard = new RunSdCard(this.machine);
         this.runTemplate = new RunTemplate(this.machine);
         this.compileToSdCard = new CompileToSdCard(this.machine);
         this.jog = new Jog(this.machine);
         this.updateFirmware = new UpdateFirmware(this.machine);
         this.unlockPartPosition = new UnlockPartPosition(this.machine);
         // Pause and Resume read RunSdCard and RunTemplate back through machine.Commands when
         // checking IsReady. That lookup therefore depends on this instance being the one the
         // machine exposes.
         this.pause = new Pause(this.machine);
         this.resume = new Resume(this.machine);
         this.macro = new MacroCommand(this.machine);
      }

      public MacroCommand Macro
      {
         get { return this.macro; }
      }


      public Pause Pause
      {
         get { return this.pause; }
      }

      public Resume Resume
      {
         get { return this.resume; }
      }

      public MoveToHomeSwitches MoveToHomeSwitches
      {
         get { return this.moveToHomeSwitches; }
      }

      public MoveToPartLocation MoveToPartLocation
      {
         get { return this.moveToPartLocation; }
      }

      public RunSdCard RunSdCard
      {
         get { return this.runSdCard; }
      }

      public RunTemplate RunTemplate
      {
         get { return this.runTemplate; }
      }

      public UnlockPartPosition UnlockPartPosition
      {
         get { return this.unlockPartPosition; }
      }

      public CompileToSdCard CompileToSdCard
      {
         get { return this.compileToSdCard; }
      }

      public Jog Jog
      {
         get { return this.jog; }
      }

      public UpdateFirmware UpdateFirmware
      {
         get { return this.updateFirmware; }
      }

      // Request to stop all command threads (when main thread wants to go away).
      public void StopThreads()
      {
         // CompileToSdCard is asked through RequestStop while the others use StopThread. Jog,
         // UnlockPartPosition, Pause and Resume are not stopped here.
         this.CompileToSdCard.RequestStop();
         this.Macro.StopThread();
         this.moveToHomeSwitches.StopThread();
         this.MoveToPartLocation.StopThread();
         this.runSdCard.StopThread();
         this.RunTemplate.StopThread();
         this.updateFirmware.StopThread();
      }
   }
}
