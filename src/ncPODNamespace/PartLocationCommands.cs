namespace ncPODNamespace
{
	public class MoveToPartLocation : Command
	{
		/// <summary>
		/// This stays zero until StepsPerSecond is set. The property is write-only, and Run passes
		/// whatever value it holds at the time.
		/// </summary>
		private int stepsPerSecond;

		internal MoveToPartLocation(Machine setMachine)
			: base(setMachine)
		{
		}

		public override bool IsReady
		{
			get
			{
				return machine.Status.IsSdCardValid && machine.Status.IsMachineReady;
			}
		}

		public void Run()
		{
			StartThread(delegate()
			{
				machine.moveToPartLocation(stepsPerSecond);
			});
		}

		public int StepsPerSecond
		{
			set
			{
				stepsPerSecond = value;
			}
		}
	}

	public class UnlockPartPosition : Command
	{
		internal UnlockPartPosition(Machine setMachine)
			: base(setMachine)
		{
		}

		public override bool IsReady
		{
			get
			{
				return machine.PartLocationLocked;
			}
		}

		/// <summary>
		/// The next status refresh copies the live positions into the part location.
		/// </summary>
		public void Unlock()
		{
			machine.PartLocationLocked = false;
		}
	}
}
