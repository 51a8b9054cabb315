/*
 * Compiles a g-code file into motion commands on the ncPOD SD card by running an external
 * interpreter process and reading its standard output. compileToSDCardThreadStart drives the work.
 * open writes the ini file, resets per-axis step state, starts the process and skips output up to
 * the motion marker. getCompilerOutput turns lines into position, spindle, wait or no-op objects,
 * and the loop converts positions into velocity commands through SdCardMotionWriter. close always
 * runs last and sets the volatile done flag, while percentComplete and requestStop let another
 * thread poll progress and ask for a stop.
 */
namespace ncPODNamespace
{
    using System.Diagnostics;
    using System.IO;
    using System.Text.RegularExpressions;
    using System.Text;
    using Org.Mentalis.Files;

    /*
        Compiles gcode in fileName using emc2's rs274 interpreter.  Output is saved to card using SdCardMotionWriter.
    */

    class GCodeCompiler
    {
        private string fileName;
        private bool debug;
        private System.DateTime compileStartTime;
        private string executablePath;
        private int motionIdCompleted;
        private int totalNumberOfSourceLines;
        private SdCardMotionWriter sdCardWriter;
        /// <summary>
        /// Raw interpreter positions in mm. Both arrays start at zero, so the recorded range always
        /// contains 0: positions from 5 to 10 mm give min 0 and max 10.
        /// </summary>
        private double[] doubleExtentsMax;
        private double[] doubleExtentsMin;
        private Extent[] extents;
        private Machine machine;
        private Process process;
        private StreamReader output;


        /// <summary>
        /// These are default process settings, and open overrides the redirection and shell flags
        /// from the debug option before each start.
        /// </summary>
        private void InitializeComponent()
        {
            process = new Process();
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.Domain = "";
            process.StartInfo.LoadUserProfile = false;
            process.StartInfo.Password = null;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.StandardErrorEncoding = null;
            process.StartInfo.StandardOutputEncoding = null;
            process.StartInfo.UserName = "";
            process.StartInfo.UseShellExecute = false;
        }

        /// <summary>
        /// Counts lines by reading to the end. An empty file gives 0, and a last line without a
        /// newline still counts. The reader is closed even if reading throws.
        /// </summary>
        private int numberOfLinesInFile(string fileName)
        {
            int rc = 0;
            StreamReader sr = new StreamReader(fileName);
            try
            {
                while (!sr.EndOfStream)
                {
                    sr.ReadLine();
                    rc++;
                }
            }
            finally
            {
                sr.Close();
            }
            return rc;
        }
        internal GCodeCompiler(Machine setMachine, string setFileName, bool setDebug, string setWorkingDirectoryPath, string setExecutablePath)
        {
            InitializeComponent();
            machine = setMachine;
            fileName = setFileName;
            workingDirectoryPath = setWorkingDirectoryPath;
            executablePath = setExecutablePath;
            debug = setDebug;
        }

        string workingDirectoryPath;
        internal volatile int percentComplete;

        internal void updateStatus()
        {
            // Casting to float before dividing keeps the fraction: motion id 250 against 1000
            // source lines gives 25. Values past the line count are clamped to 100.
            float percent = (float)motionIdCompleted / totalNumberOfSourceLines * 100;
            percentComplete = System.Math.Min((int)percent, 100);
        }


        private void writeIniFile()
        {
            // The file goes into the working directory, which open also sets as the process
            // working directory, so the relative "-ini ncpod.ini" argument finds it.
            IniReader ir = new IniReader(workingDirectoryPath + @"\ncpod.ini");

            ir.Section = "EMC";
            ir.Write("MACHINE", "NCPOD");
            ir.Write("DEBUG", "0x00000003");

            ir.Section = "EMCIO";
            ir.Write("TOOL_TABLE", "ncPOD.tbl");

            ir.Section = "EMCMOT";
            ir.Write("BASE_PERIOD", 1000000);		//BASE_PERIOD must be nonzero.
            ir.Write("SERVO_PEIOD", 1000000);
            ir.Write("TRAJ_PERIOD", 10000000);

            ir.Section = "RS274NGC";
            ir.Write("PARAMETER_FILE", "ncpod.var");

            ir.Section = "TASK";
            ir.Write("CYCLE_TIME", -1);

            ir.Section = "TRAJ";
            ir.Write("AXES", machine.Axes.Length);
            StringBuilder coordinates = new StringBuilder();
            // Each axis name is followed by a space, so axes X, Y and Z give "X Y Z ".
            foreach (AxisState axis in machine.Axes)
            {
                coordinates.Append(axis.Definition.AxisName);
                coordinates.Append(" ");
            }
            ir.Write("COORDINATES", coordinates.ToString());
            ir.Write("LINEAR_UNITS", "1.0");
            ir.Write("ANGULAR_UNITS", "1.0");
            ir.Write("CYCLE_TIME", "0.001");
            ir.Write("DEFAULT_VELOCITY", 1);
            ir.Write("MAX_VELOCITY", machine.Definition.MaxVelocityInMmPerSec.ToString());
            ir.Write("DEFAULT_ACCELERATION", 1);
            ir.Write("MAX_ACCELERATION", machine.Definition.MaxAccelerationInMmPerSecPerSec.ToString());

            foreach (AxisState axis in machine.Axes)
            {
                ir.Section = "AXIS_" + axis.Id.ToString();
                ir.Write("TYPE", "LINEAR");
                ir.Write("UNITS", "1.0");
                ir.Write("MAX_VELOCITY", ((double)axis.Definition.maxVelocity).ToString());
                ir.Write("MAX_ACCELERATION", ((double)axis.Definition.maxAcceleration).ToString());
                ir.Write("BACKLASH", "0.000");
            }
        }

        private void open(string fileName, bool debug)
        {
            writeIniFile();
            motionIdCompleted = 0;
            totalNumberOfSourceLines = numberOfLinesInFile(fileName);
            // These arrays are indexed by axis Id, so Ids must run from 0 to Axes.Length - 1.
            extents = new Extent[machine.Axes.Length];
            doubleExtentsMax = new double[machine.Axes.Length];
            doubleExtentsMin = new double[machine.Axes.Length];
            foreach (AxisState ax in machine.Axes)
            {
                extents[ax.Id] = new Extent();
                // The card's file runs from wherever the machine is, so each compile counts its
                // steps from zero.
                ax.resetStepCompiler();
            }

            // Backslashes become forward slashes and the path is wrapped in double quotes, so
            // C:\parts\a.ngc is passed as "C:/parts/a.ngc".
            process.StartInfo.Arguments = @"-ini ncpod.ini " + '\u0022' + fileName.Replace('\\', '/') + '\u0022';
            process.StartInfo.RedirectStandardError = !debug;
            process.StartInfo.RedirectStandardInput = !debug;
            process.StartInfo.RedirectStandardOutput = !debug;
            process.StartInfo.UseShellExecute = debug;
            process.StartInfo.FileName = executablePath;
            process.StartInfo.WorkingDirectory = workingDirectoryPath;

            process.Start();
            output = process.StandardOutput;
            // Lines before the exact marker "BEGIN MOTION " (trailing space included) are
            // discarded. If the marker never appears, the stream is left at its end and the
            // compile loop reads nothing more.
            string line = "";
            while (!output.EndOfStream && line != "BEGIN MOTION ")
                line = output.ReadLine();
            sdCardWriter = new SdCardMotionWriter(machine.ncPOD);
        }

        internal void stop()
        {
            if (process != null && !process.HasExited)
            {
                // Exceptions from Kill are swallowed, for example when the process exits between
                // the check and the call.
                try
                {
                    process.Kill();
                }
                catch { }
            }
        }

        internal void close()
        {
            try
            {
                stop();
                // If open failed before creating the writer, this call throws. The catch below
                // then skips the header and extents, and done is still set.
                sdCardWriter.close();
                if (machine.StoreProgram)
                {
                    ncPODNamespace.SdCard.PartFile p = new ncPODNamespace.SdCard.PartFile(machine);
                    p.Extents = extents;
                    // synch is treated as milliseconds, and the int cast applies before the
                    // integer division: 125000 becomes 125 seconds, which is 00:02:05.
                    p.MachiningTime = new System.TimeSpan(0, 0, (int)sdCardWriter.synch / 1000);
                    machine.Status.MachiningTime = sdCardWriter.synch;
                    p.CompileTime = System.DateTime.Now - compileStartTime;
                    machine.sdCard.writeHeader(p);
                }
                foreach (AxisState ax in machine.Axes)
                {
                    ax.PartExtent = extents[ax.Id];
                }
            }
            catch { }
            // This is set after the catch, so done becomes true even when finalizing fails.
            done = true;
        }

        private bool getCompilerOutput(out CompilerOutput command)
        {
            command = null;
            string errorLine = null;

            // Reads lines until one yields a command, an ERROR line is seen, or output ends. Lines
            // that match nothing are skipped.
            while (errorLine == null && !output.EndOfStream && command == null)
            {
                string outString = output.ReadLine();
                try
                {
                    // Each line is first tried as a position line. Field k of the space split is
                    // parsed as invariant mm for the axis with Id k and scaled to steps, so "1.5
                    // 2.0 -0.25 " at 200 steps per mm gives 300, 400 and -50. A bad or missing
                    // field throws, and the catch sends the line on to the other tests.
                    CompilerPositionOutput pos = new CompilerPositionOutput();
                    string[] posS = outString.Split(' ');
                    pos.positions = new double[machine.Axes.Length];
                    foreach (AxisState axis in machine.Axes)
                    {
                        double d = double.Parse(posS[axis.Id], System.Globalization.CultureInfo.InvariantCulture);
                        pos.positions[axis.Id] = d * (double)axis.Definition.StepPerMm;
                        doubleExtentsMin[axis.Id] = System.Math.Min(doubleExtentsMin[axis.Id], d);
                        doubleExtentsMax[axis.Id] = System.Math.Max(doubleExtentsMax[axis.Id], d);
                    }
                    command = pos;
                    continue;
                }
                catch (System.Exception) { }
                // An ERROR line ends reading and is thrown below as an ApplicationException whose
                // message starts with "compile ".
                if (Regex.IsMatch(outString, "^ERROR")) errorLine = outString;
                else if (outString == "SPINDLE ON ")
                {
                    CompilerSpindleOutput s = new CompilerSpindleOutput();
                    s.onOff = true;
                    command = s;
                }
                else if (outString == "SPINDLE OFF ")
                {
                    CompilerSpindleOutput s = new CompilerSpindleOutput();
                    s.onOff = false;
                    command = s;
                }
                else if (Regex.IsMatch(outString, @"TOOLCHANGE (\d+)"))
                {
                    CompilerWaitOutput w = new CompilerWaitOutput();
                    Match m = Regex.Match(outString, @"TOOLCHANGE (\d+)");
                    w.statusNumber = short.Parse(m.Groups[1].Captures[0].ToString());
                    command = w;
                }
                else if (Regex.IsMatch(outString, "motion.id", RegexOptions.IgnoreCase))
                {
                    Match m = Regex.Match(outString, "motion id (\\d+)");
                    if (m.Success)
                    {
                        int i = int.Parse(m.Groups[1].Captures[0].ToString());
                        if (i != 0)
                        {
                            motionIdCompleted = i;
                            updateStatus();
                        }
                    }
                    command = new CompilerNopOutput();
                }
            }
            if (command != null) return true;
            if (errorLine != null) throw new System.ApplicationException(string.Format("compile {0}", errorLine));
            // Reached only at end of output with no error line. A nonzero exit code throws;
            // otherwise false ends the compile loop.
            process.WaitForExit();
            if (process.ExitCode != 0) throw new System.ApplicationException("compile was not successful");
            return false;
        }

        internal volatile bool requestStop;
        internal volatile bool done;

        internal void compileToSDCardThreadStart()
        {
            try
            {
                // The greedy pattern strips everything up to the last backslash, so
                // C:\parts\bracket.ngc shows as bracket.ngc.
                machine.Status.CompileStatisticsText = Regex.Replace(fileName, @".*\\", "");
                compileStartTime = System.DateTime.Now;
                int lineCount = 0;

                open(fileName, debug);
                CompilerOutput command;
                int countNoLock = 0;
                // requestStop is checked before each read, so a stop takes effect after the
                // current command has been handled.
                while (!requestStop && getCompilerOutput(out command))
                {
                    countNoLock++;
                    // Monitor.Exit throws unless this thread holds the lock on machine, so the
                    // thread must own that lock by this point.
                    if (countNoLock == 100)
                    {
                        /*
                     Locking is done by the main gui thread at irregular times.
                     This is done to allow the gui to monitor the machine status while it is compiling code to SD card.
                     In this thread we need to lock the machine object periodically to allow acquisition of the machine lock by the parent thread.
                    */
                        countNoLock = 0;
                        System.Threading.Monitor.Exit(machine);
                        System.Threading.Monitor.Enter(machine);
                    }

                    if (command.Type == CompilerOutputEnum.Position)
                    {
                        CompilerPositionOutput pos = (CompilerPositionOutput)command;
                        // Positions that leave every velocity register at zero are only counted.
                        // Three of them followed by a moving position write three zero-velocity
                        // commands and then one velocity command. Counted positions left at the
                        // end of output are never written.
                        bool velRegsAreZero = true;
                        foreach (AxisState axis in machine.Axes)
                        {
                            axis.compilerMoveTo(pos.positions[axis.Id]);
                            velRegsAreZero &= (axis.VelReg == 0);
                        }
                        if (velRegsAreZero)
                        {
                            lineCount++;
                        }
                        else
                        {
                            for (int i = 0; i < lineCount; i++)
                                sdCardWriter.addZeroVelocityCommand();
                            lineCount = 0;
                            sdCardWriter.addVelocityCommand(machine.Axes.VelRegs);
                        }
                    }
                    else if (command.Type == CompilerOutputEnum.Wait)
                    {
                        // Pending zero-velocity positions are not flushed first, so they are
                        // written after this wait.
                        sdCardWriter.addWaitCommand(((CompilerWaitOutput)command).statusNumber);
                    }
                    else if (command.Type == CompilerOutputEnum.Spindle)
                    {
                        // A spindle change writes one pending zero-velocity command, if there is
                        // one, in place of that counted position.
                        if (lineCount > 0)
                        {
                            lineCount--;
                            sdCardWriter.addZeroVelocityCommand();
                        }
                    }
                }
                // Index i matches axis Id, and each extent takes the raw mm maximum and minimum.
                for (int i = 0; i < machine.Axes.Length; i++)
                {
                    extents[i].includeMm(doubleExtentsMax[i]);
                    extents[i].includeMm(doubleExtentsMin[i]);
                }
                // Set to 100 whenever the loop exits without an exception, including an exit
                // through requestStop.
                percentComplete = 100;
                machine.Status.CompileStatisticsText += " " + new System.TimeSpan(0, 0, (int)sdCardWriter.synch / 1000).ToString();
            }
            catch (System.Exception err)
            {
                System.Windows.Forms.MessageBox.Show(err.Message);
                machine.Log.add(err);
                // On failure the statistics are cleared; close still runs, but positions reach the
                // extents only after the read loop, so a failure during it publishes zero extents.
                machine.Status.CompileStatisticsText = "";
            }
            finally
            {
                close();
            }
        }
    }

    /// <summary>
    /// Type tags each interpreter output so the compile loop can branch on it and cast to the
    /// matching subclass.
    /// </summary>
    abstract class CompilerOutput
    {
        abstract internal CompilerOutputEnum Type { get; }
    }

    class CompilerNopOutput : CompilerOutput
    {
        internal override CompilerOutputEnum Type
        {
            get { return CompilerOutputEnum.Nop; }
        }
    }

    class CompilerPositionOutput : CompilerOutput
    {
        internal int time;
        internal double[] positions;
        internal override CompilerOutputEnum Type
        {
            get { return CompilerOutputEnum.Position; }
        }
    }

    class CompilerSpindleOutput : CompilerOutput
    {
        internal bool onOff;
        internal override CompilerOutputEnum Type
        {
            get { return CompilerOutputEnum.Spindle; }
        }
    }

    class CompilerWaitOutput : CompilerOutput
    {
        /// <summary>
        /// The number from a TOOLCHANGE line, written to the card as a wait command.
        /// </summary>
        internal short statusNumber;
        internal override CompilerOutputEnum Type
        {
            get { return CompilerOutputEnum.Wait; }
        }
    }
}
