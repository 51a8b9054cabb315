using System.Windows.Forms;

namespace ncPODNamespace
{
	public class CompileToSdCard : Command
	{
		private GCodeCompiler compiler;

		internal CompileToSdCard(Machine setMachine)
			: base(setMachine)
		{
		}

		internal int PercentComplete
		{
			get
			{
				// compiler is null until the first compile. Checking IsRunning first gives 0 in
				// that case instead of dereferencing null.
				if (IsRunning)
				{
					return compiler.percentComplete;
				}
				return 0;
			}
		}

		public override bool IsReady
		{
			get
			{
				return machine.Status.IsSdCardReadyForCompile;
			}
		}

		public override bool IsRunning
		{
			get
			{
				// The compiler object is kept after it finishes, so RequestStop and stopCompiler
				// still reach the last compiler.
				return compiler != null && !compiler.done;
			}
		}

		/// <summary>
		/// Returns "" when the dialog is cancelled.
		/// </summary>
		public string SelectFileName()
		{
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.Filter = "G-code files (*.nc;*.ngc;*.tap;*.txt)|*.nc;*.ngc;*.tap;*.txt|All files (*.*)|*.*";
			// A cancelled dialog gives an empty string, never null.
			return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : "";
		}

		public void CompileToSDCard(string fileName, string workingDirectoryPath, string executablePath)
		{
			// The readiness check comes before the compiler field is replaced.
			machine.require(IsReady);
			compiler = new GCodeCompiler(machine, fileName, machine.CompileDebugEnabled, workingDirectoryPath, executablePath);
			StartThread(compiler.compileToSDCardThreadStart);
		}

		public void RequestStop()
		{
			if (compiler != null)
			{
				compiler.requestStop = true;
			}
		}

		internal void stopCompiler()
		{
			if (compiler != null)
			{
				compiler.stop();
			}
		}
	}

	public class RunSdCard : Command
	{
		internal RunSdCard(Machine setMachine)
			: base(setMachine)
		{
		}

		internal int PercentComplete
		{
			get
			{
				return machine.Commands.RunTemplate.PercentComplete;
			}
		}

		public override bool IsReady
		{
			get
			{
				return machine.Status.IsSdCardValid && machine.Status.IsMachineReady;
			}
		}

		private bool IsFileRunning
		{
			get
			{
				// Only the file-running bit of the firmware status is tested.
				return (machine.ncPOD.firmwareStatus.stat & StatusEnum.STATFILERUNNING) != 0;
			}
		}

		private void runThreadStart()
		{
			// The same velocity as the other host-commanded moves.
			machine.moveToPartLocation(15000);
			NcPODCommand c = new NcPODCommand(usbCommandEnum.USBRUNFILE);
			// xAxis carries the block to start from: the file's records follow the blocks reserved
			// for its header.
			c.xAxis = SdCard.PartFile.blocksReservedForHeader;
			machine.ncPOD.sendCommand(c);
			// The run lasts through pauses and host-macro waits, until the file ends.
			do
			{
				// The loop always waits once before the first check, then keeps waiting while the
				// status still shows the file running.
				machine.waitForMoveDone();
			} while (IsFileRunning);
		}

		public void MoveToPartAndRun()
		{
			machine.require(IsReady);
			StartThread(runThreadStart);
		}
	}
}
