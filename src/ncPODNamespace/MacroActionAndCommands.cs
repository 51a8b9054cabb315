/*
 * Holds the steps of a machine macro and the commands that drive the ncPOD controller. A
 * MacroAction keeps one action kind plus editable text fields wrapped in EnabledProperty. Setting
 * Action decides which fields take input, and run turns the chosen kind into NcPODCommand objects
 * sent through machine.ncPOD, waiting where it moves or pauses. RunTemplate, MacroCommand and
 * UpdateFirmware check the Machine's status and then hand their work to StartThread, while Jog
 * sends its commands directly. PartFile writes and reads the XML header at the start of an SD-card
 * part file, and the change arrays carry a dirty flag that callers test and clear.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;

namespace ncPODNamespace
{
	/// <summary>
	/// Each field is a string-parsed Property inside an EnabledProperty, so a disabled field shows
	/// "-" and ignores assignments. For axes, move reaches the number through two InnerProperty
	/// levels: EnabledProperty, then OptionalProperty, then Mm.
	/// </summary>
	[Serializable]
	public class MacroAction
	{
		private MacroActionEnum action;
		internal Macro macro;
		/// <summary>
		/// Indexed by axis id. Only the ids in NcPODDevice.AxisIds get a wrapper, each holding an
		/// initially blank OptionalProperty, so an axis counts as not used until a distance is
		/// typed.
		/// </summary>
		private EnabledProperty[] axes;
		private EnabledProperty delay = new EnabledProperty(new Seconds());
		private EnabledProperty toolNumber = new EnabledProperty(new IntProperty());
		private EnabledProperty spindleOnOrOff = new EnabledProperty(new OnOrOffProperty());
		private EnabledProperty velocity = new EnabledProperty(new MmPerSec());

		/// <summary>
		/// Action is set last because the wrappers start disabled; AbsoluteMove then enables
		/// velocity and all axes, so a new action can be edited at once.
		/// </summary>
		public MacroAction()
		{
			axes = new EnabledProperty[Machine.MaxNumberOfAxes];
			foreach (int a in NcPODDevice.AxisIds)
			{
				axes[a] = new EnabledProperty(new OptionalProperty(new Mm()));
			}
			Action = MacroActionEnum.AbsoluteMove;
		}

		/// <summary>
		/// Gives an independent copy for editing: the Macro reference is shared, but every property
		/// wrapper is rebuilt, so changing the copy leaves another untouched.
		/// </summary>
		internal MacroAction(MacroAction another)
		{
			action = another.action;
			macro = another.macro;
			axes = new EnabledProperty[another.axes.Length];
			for (int i = 0; i < axes.Length; i++)
			{
				// Overload resolution picks EnabledProperty's copy constructor, so each wrapper is
				// cloned with its inner value and enabled flag.
				axes[i] = new EnabledProperty(another.axes[i]);
			}
			delay = new EnabledProperty(another.delay);
			toolNumber = new EnabledProperty(another.toolNumber);
			spindleOnOrOff = new EnabledProperty(another.spindleOnOrOff);
			velocity = new EnabledProperty(another.velocity);
		}

		internal void setMacro(Macro setMacro)
		{
			macro = setMacro;
		}

		/// <summary>
		/// Each action kind maps to one device request. Continue, RestorePosition and SavePosition
		/// send a bare command and return without waiting, while Delay and the two moves block in
		/// waitForMoveDone. Kinds not listed fall to default and send nothing.
		/// </summary>
		internal void run(Machine machine)
		{
			switch (action)
			{
				case MacroActionEnum.Continue:
					machine.ncPOD.sendSimpleCommand(usbCommandEnum.USBCONTINUE);
					break;
				case MacroActionEnum.Delay:
					NcPODCommand c = new NcPODCommand(usbCommandEnum.USBPAUSE);
					// The pause goes in milliseconds in the first axis slot: "1.5 s" parses to 1.5
					// s and sends 1500, and "250 ms" parses to 0.25 s and sends 250. The int cast
					// drops any fraction of a millisecond.
					c.xAxis = (int)((float)(Seconds)delay.InnerProperty * 1000);
					machine.ncPOD.sendCommand(c);
					machine.waitForMoveDone();
					break;
				case MacroActionEnum.AbsoluteMove:
					move(machine, usbCommandEnum.USBLINEARPOSITIONMOVEXYZABC, false);
					break;
				case MacroActionEnum.RelativeMove:
					move(machine, usbCommandEnum.USBRELATIVELINEARPOSITIONMOVEXYZABC, false);
					break;
				case MacroActionEnum.RestorePosition:
					machine.ncPOD.sendSimpleCommand(usbCommandEnum.USBRETURNTOPOSITION);
					break;
				case MacroActionEnum.SavePosition:
					machine.ncPOD.sendSimpleCommand(usbCommandEnum.USBSAVEPOSITION);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Builds one linear-move command for all axes: targets go from millimetres to steps per
		/// axis, then velocity is added and the call blocks until the move ends. relativeToPart
		/// shifts each used target by the part location minus the current position; run passes
		/// false.
		/// </summary>
		private void move(Machine machine, usbCommandEnum com, bool relativeToPart)
		{
			double[] moveTo = new double[Machine.MaxNumberOfAxes];
			foreach (int a in NcPODDevice.AxisIds)
			{
				// An axis that is unused or blank becomes 0 mm, so a relative move leaves it where it
				// is; an absolute move keeps its current steps below.
				moveTo[a] = axes[a].NotUsed ? 0 : (double)((Mm)axes[a].InnerProperty.InnerProperty);
				// For example, a part location of 10 mm, a position of 4 mm and an entered 2 mm
				// give a target of 2 + 10 − 4 = 8 mm.
				if (!axes[a].NotUsed && relativeToPart) moveTo[a] += machine.Axes[a].PartLocationInMm - machine.Axes[a].PositionInMm;
			}

			NcPODCommand c = new NcPODCommand(com);
			foreach (AxisState axis in machine.Axes)
			{
				// Converts mm to the nearest step. For example, 1.23456 mm at 10000 step/mm gives
				// 12346 steps.
				c.axes[axis.Id] = axes[axis.Id].NotUsed && com == usbCommandEnum.USBLINEARPOSITIONMOVEXYZABC ? axis.CurrentSteps : (int)Math.Round(moveTo[axis.Id] * (double)axis.Definition.StepPerMm);
			}
			// The velocity is turned into steps/s with the first axis's step ratio; a velocity left
			// at zero keeps 15000 steps/s.
			double mmPerSec = (double)(MmPerSec)velocity.InnerProperty;
			// For example, 5 mm/s at 10000 step/mm on axis 0 gives 50000 steps/s; the other axes'
			// ratios are not used.
			c.velocity = mmPerSec > 0 ? (int)(mmPerSec * (double)machine.Axes[0].Definition.StepPerMm) : 15000;
			machine.ncPOD.sendCommand(c);
			machine.waitForMoveDone();
		}

		public override string ToString()
		{
			return string.Format("{0}", action);
		}

		/// <summary>
		/// Every field is first disabled, which also sets its shown text to "-". Then only the
		/// fields the new kind uses are re-enabled: both moves get velocity and all axes, Delay
		/// gets delay, and toolNumber and spindleOnOrOff stay disabled. Values typed before a
		/// switch stay in the inner properties and show again once re-enabled.
		/// </summary>
		public MacroActionEnum Action
		{
			get
			{
				return action;
			}
			set
			{
				action = value;

				foreach (int i in NcPODDevice.AxisIds)
				{
					axes[i].Enabled = false;
				}
				delay.Enabled = false;
				toolNumber.Enabled = false;
				spindleOnOrOff.Enabled = false;
				velocity.Enabled = false;

				if (action == MacroActionEnum.AbsoluteMove || action == MacroActionEnum.RelativeMove)
				{
					velocity.Enabled = true;
					foreach (int i in NcPODDevice.AxisIds)
					{
						axes[i].Enabled = true;
					}
				}
				else if (action == MacroActionEnum.Delay)
				{
					delay.Enabled = true;
				}
			}
		}

		/// <summary>
		/// While the kind is not Delay, the getter shows "-" and a set is dropped. When enabled,
		/// text that is not a number with s, min or ms throws ArgumentOutOfRangeException.
		/// </summary>
		public String Delay
		{
			set
			{
				delay.FormattedString = value;
			}
			get
			{
				return delay.FormattedString;
			}
		}

		public String Velocity
		{
			set
			{
				velocity.FormattedString = value;
			}
			get
			{
				return velocity.FormattedString;
			}
		}

		/// <summary>
		/// Axis0 to Axis5 address fixed slots 0 to 5. A blank string marks the axis unused; other
		/// text must be a length in mm or in.
		/// </summary>
		public String Axis0
		{
			set
			{
				axes[0].FormattedString = value;
			}
			get
			{
				return axes[0].FormattedString;
			}
		}

		public String Axis1
		{
			set
			{
				axes[1].FormattedString = value;
			}
			get
			{
				return axes[1].FormattedString;
			}
		}

		public String Axis2
		{
			set
			{
				axes[2].FormattedString = value;
			}
			get
			{
				return axes[2].FormattedString;
			}
		}

		public String Axis3
		{
			set
			{
				axes[3].FormattedString = value;
			}
			get
			{
				return axes[3].FormattedString;
			}
		}

		public String Axis4
		{
			set
			{
				axes[4].FormattedString = value;
			}
			get
			{
				return axes[4].FormattedString;
			}
		}

		public String Axis5
		{
			set
			{
				axes[5].FormattedString = value;
			}
			get
			{
				return axes[5].FormattedString;
			}
		}
	}

	/// <summary>
	/// Starts dirty, so the first check reports a change. A write sets the flag only when the new
	/// value differs, and it stays set until a caller stores false in Changed.
	/// </summary>
	class ChangeArray
	{
		private double[] values;
		private bool changed = true;

		internal ChangeArray(int length)
		{
			values = new double[length];
		}

		internal double this[int index]
		{
			get
			{
				return values[index];
			}
			set
			{
				if (value != values[index]) changed = true;
				values[index] = value;
			}
		}

		internal bool Changed
		{
			get
			{
				return changed;
			}
			set
			{
				changed = value;
			}
		}
	}

	/// <summary>
	/// Uses the same dirty-flag rule as ChangeArray, with an extent counted as different when its
	/// Min or Max differs.
	/// </summary>
	class ExtentChangeArray
	{
		private ExtentAsDoubles[] values;
		private bool changed = true;

		internal ExtentChangeArray(int length)
		{
			values = new ExtentAsDoubles[length];
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = new ExtentAsDoubles(0, 0);
			}
		}

		internal ExtentAsDoubles this[int index]
		{
			get
			{
				return values[index];
			}
			set
			{
				if (value.Min != values[index].Min || value.Max != values[index].Max) changed = true;
				values[index] = value;
			}
		}

		internal bool Changed
		{
			get
			{
				return changed;
			}
			set
			{
				changed = value;
			}
		}
	}

	/// <summary>
	/// Runs the SD-card part file as a full job on a worker thread. StepsPerSecond should be set
	/// before Run, because the homing and positioning moves read it and it holds 0 until set.
	/// </summary>
	public class RunTemplate : Command
	{
		int stepsPerSecond;

		internal RunTemplate(Machine setMachine)
			:base(setMachine)
		{
		}

		/// <summary>
		/// Reports progress only while the machine is operational and the firmware shows a file
		/// running, and 0 otherwise. The firmware synch counter is divided by Status.MachiningTime
		/// and scaled to a truncated percent.
		/// </summary>
		internal int PercentComplete
		{
			get
			{
				if (machine.Status.IsOperational && (machine.ncPOD.firmwareStatus.stat & StatusEnum.STATFILERUNNING) != 0)
				{
					return (int)((double)machine.ncPOD.firmwareStatus.synch / machine.Status.MachiningTime * 100.0);
				}
				return 0;
			}
		}

		public override bool IsReady
		{
			get
			{
				return machine.Status.IsSdCardValid && machine.Status.IsMachineReady;
			}
		}

		/// <summary>
		/// The order is fixed: home, zero the controller positions, move to the part location, run
		/// the file, then home again. Each wait keeps the next request from being sent while a move
		/// is still running.
		/// </summary>
		private void runTemplateThreadStart()
		{
			machine.moveToHomeSwitches(stepsPerSecond);
			machine.ncPOD.setPositionsToZero();
			machine.waitForMoveDone();
			machine.moveToPartLocation(stepsPerSecond);
			machine.waitForMoveDone();

			NcPODCommand c = new NcPODCommand(usbCommandEnum.USBRUNFILE);
			// The file start is given in blocks. The header takes PartFile.blocksReservedForHeader
			// blocks, so execution starts at block 6.
			c.xAxis = SdCard.PartFile.blocksReservedForHeader;
			machine.ncPOD.sendCommand(c);
			machine.waitForMoveDone();
			machine.moveToHomeSwitches(stepsPerSecond);
		}

		/// <summary>
		/// Run checks only that the SD card is valid, while IsReady also asks for a ready machine.
		/// </summary>
		public void Run()
		{
			machine.require(machine.Status.IsSdCardValid);
			StartThread(runTemplateThreadStart);
		}

		public int StepsPerSecond
		{
			set
			{
				stepsPerSecond = value;
			}
		}
	}

	/// <summary>
	/// Run requires a ready machine and then runs the whole macro through StartThread, so the
	/// caller returns before the macro ends.
	/// </summary>
	public class MacroCommand : Command
	{
		internal MacroCommand(Machine setMachine)
			: base(setMachine)
		{
		}

		public override bool IsReady
		{
			get
			{
				return machine.Status.notBusy();
			}
		}

		internal void Run(Macro macro)
		{
			machine.require(machine.Status.IsMachineReady);
			StartThread(delegate { macro.run(machine); });
		}
	}
}

namespace ncPODNamespace.SdCard
{
	/// <summary>
	/// Describes the header kept in the first six 512-byte blocks of a part file: 6 × 512 = 3072
	/// bytes, which is also the address where motion commands start. asBuffer writes the fields as
	/// indented XML into a buffer of that size, and fromBuffer reads them back into this object.
	/// </summary>
	class PartFile
	{
		internal const int blocksReservedForHeader = 6;
		private DateTime date;
		private int motionCommandsStartingAddress;
		private Extent[] extents;
		private TimeSpan machiningTime;
		private TimeSpan compileTime;

		private int headerSize()
		{
			return addressOfBlock(blocksReservedForHeader);
		}

		private int addressOfBlock(int blockNumber)
		{
			return blockNumber * 512;
		}

		internal Buffer headerBufferWithZeros()
		{
			return new Buffer(headerSize());
		}

		/// <summary>
		/// Dated today, with one Extent per axis indexed by axis id, so fromBuffer can fill bounds
		/// by the axisNumber attribute.
		/// </summary>
		internal PartFile(Machine machine)
		{
			date = DateTime.Today;
			motionCommandsStartingAddress = addressOfBlock(blocksReservedForHeader);
			extents = new Extent[machine.Axes.Length];
			foreach (AxisState axis in machine.Axes)
			{
				extents[axis.Id] = new Extent();
			}
		}

		internal Extent[] Extents
		{
			set
			{
				extents = value;
			}
		}

		internal TimeSpan MachiningTime
		{
			set
			{
				machiningTime = value;
			}
			get
			{
				return machiningTime;
			}
		}

		internal TimeSpan CompileTime
		{
			set
			{
				compileTime = value;
			}
			get
			{
				return compileTime;
			}
		}

		/// <summary>
		/// Closing the writer in finally flushes the XML into the StringWriter before its text is
		/// read. Numbers and the date use the current culture's formatting, which matches the
		/// parsing in fromBuffer.
		/// </summary>
		internal Buffer asBuffer()
		{
			StringWriter output = new StringWriter();
			XmlTextWriter xmlOutput = new XmlTextWriter(output);
			try
			{
				xmlOutput.Formatting = Formatting.Indented;
				xmlOutput.WriteStartDocument();
				xmlOutput.WriteStartElement("SdCard");
				xmlOutput.WriteAttributeString("date", date.ToShortDateString());
				xmlOutput.WriteAttributeString("motionCommandsStartingAddress", motionCommandsStartingAddress.ToString());
				xmlOutput.WriteAttributeString("machiningTime", machiningTime.ToString());
				xmlOutput.WriteAttributeString("compileTime", compileTime.ToString());
				{
					xmlOutput.WriteStartElement("Extents");
					foreach (int v in Indices.Of(extents))
					{
						xmlOutput.WriteStartElement("Extent");
						xmlOutput.WriteAttributeString("axisNumber", v.ToString());
						xmlOutput.WriteAttributeString("lowerInMm", extents[v].Min.Quantity.ToString());
						xmlOutput.WriteAttributeString("upperInMm", extents[v].Max.Quantity.ToString());
						xmlOutput.WriteEndElement();
					}
					xmlOutput.WriteEndElement();
				}
				xmlOutput.WriteEndElement();
				xmlOutput.WriteEndDocument();
			}
			finally
			{
				xmlOutput.Close();
			}
			Buffer result = new Buffer(headerSize());
			result.fromString(output.ToString());
			return result;
		}

		/// <summary>
		/// Scans every element: SdCard carries the four header attributes, and each Extent sets the
		/// bounds for its axisNumber; other elements are skipped. A missing attribute or an
		/// axisNumber outside the extents array makes the parse calls or the indexing throw. A null
		/// XmlResolver keeps the reader from fetching external resources the document names.
		/// </summary>
		internal void fromBuffer(Buffer buffer)
		{
			StringReader input = new StringReader(buffer.asString());
			XmlTextReader xmlInput = new XmlTextReader(input);
			xmlInput.XmlResolver = null;
			while (xmlInput.Read())
			{
				if (xmlInput.NodeType == XmlNodeType.Element)
				{
					if (xmlInput.Name == "SdCard")
					{
						date = DateTime.Parse(xmlInput.GetAttribute("date"));
						motionCommandsStartingAddress = int.Parse(xmlInput.GetAttribute("motionCommandsStartingAddress"));
						machiningTime = TimeSpan.Parse(xmlInput.GetAttribute("machiningTime"));
						compileTime = TimeSpan.Parse(xmlInput.GetAttribute("compileTime"));
					}
					if (xmlInput.Name == "Extent")
					{
						int axisNumber = int.Parse(xmlInput.GetAttribute("axisNumber"));
						double lowerInMm = double.Parse(xmlInput.GetAttribute("lowerInMm"));
						double upperInMm = double.Parse(xmlInput.GetAttribute("upperInMm"));
						extents[axisNumber].Min.Quantity = lowerInMm;
						extents[axisNumber].Max.Quantity = upperInMm;
					}
				}
			}
		}
	}
}

namespace ncPODNamespace
{
	/// <summary>
	/// IsReady also accepts a disconnected machine when InitializeEnabled is set. In that case
	/// Update connects to the loader first, so firmware can be loaded on a device reached only
	/// through its loader.
	/// </summary>
	public class UpdateFirmware : Command
	{
		private FirmwareUpdater updater;

		internal UpdateFirmware(Machine setMachine)
			: base(setMachine)
		{
		}

		internal int PercentComplete
		{
			get
			{
				if (IsRunning)
				{
					return updater.percentComplete;
				}
				return 0;
			}
		}

		public override bool IsReady
		{
			get
			{
				return machine.InitializeEnabled || machine.Status.IsConnected;
			}
		}

		/// <summary>
		/// IsRunning is true from Update until the updater sets done. Before the first Update it is
		/// false, which also keeps PercentComplete at 0.
		/// </summary>
		public override bool IsRunning
		{
			get
			{
				return updater != null && !updater.done;
			}
		}

		public void Update()
		{
			machine.require(machine.Status.IsConnected || machine.InitializeEnabled);
			if (!machine.Status.IsConnected)
			{
				machine.ncPOD.connectOnlyToLoader();
			}
			// A fresh updater is made on each call, so progress and done restart each time.
			updater = new FirmwareUpdater(machine.Log, machine.ncPOD);
			StartThread(updater.updateFirmwareThreadStart);
		}
	}

	/// <summary>
	/// Start and ZeroCoordinates need a machine that is not busy and throw
	/// InvalidOperationException otherwise. Stop skips that check, so it can be sent while a jog is
	/// moving.
	/// </summary>
	public class Jog : Command
	{
		internal Jog(Machine setMachine)
			: base(setMachine)
		{
		}

		private void requireReady()
		{
			if (!IsReady)
			{
				throw new InvalidOperationException("Machine must be joggable to use this function");
			}
		}

		public override bool IsReady
		{
			get
			{
				return machine.Status.notBusy();
			}
		}

		/// <summary>
		/// distances are raw step counts per axis, copied into slots from 0 upward; axes not listed
		/// stay at 0. An array longer than Machine.MaxNumberOfAxes throws IndexOutOfRangeException.
		/// The command is sent without waiting for the move.
		/// </summary>
		public void Start(int[] distances, ushort Velocity)
		{
			requireReady();
			NcPODCommand c = new NcPODCommand(usbCommandEnum.USBRELATIVELINEARPOSITIONMOVEXYZABC);
			c.velocity = Velocity;
			for (int i = 0; i < distances.Length; i++)
			{
				c.axes[i] = distances[i];
			}
			machine.ncPOD.sendCommand(c);
		}

		/// <summary>
		/// A move in progress counts as a jog only when the SD-card run is not running, so file
		/// execution is not reported as jogging.
		/// </summary>
		public override bool IsRunning
		{
			get
			{
				return machine.Status.IsMoveInProgress && !machine.Commands.RunSdCard.IsRunning;
			}
		}

		public void Stop()
		{
			machine.ncPOD.sendSimpleCommand(usbCommandEnum.USBFINISHMOVE);
		}

		/// <summary>
		/// Sets the coordinate of every axis id to 0 in one command, with loc set to 63.
		/// </summary>
		public void ZeroCoordinates()
		{
			requireReady();
			NcPODCommand c = new NcPODCommand(usbCommandEnum.USBSETCOORDSXYZABC);
			foreach (int a in NcPODDevice.AxisIds)
			{
				c.axes[a] = 0;
			}
			c.loc = 63;
			machine.ncPOD.sendCommand(c);
		}
	}
}
