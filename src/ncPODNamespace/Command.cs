using System;
using System.Threading;

namespace ncPODNamespace
{
	/// <summary>
	/// Base of every command. A command's body runs on its own thread, holding the lock on the
	/// machine, so it never overlaps doAction or the status refresh except where it releases the
	/// lock itself (waitForMoveDone).
	/// </summary>
	public abstract class Command
	{
		internal Machine machine;
		private Thread thread;

		internal Command(Machine setMachine)
		{
			machine = setMachine;
		}

		public abstract bool IsReady { get; }

		public virtual bool IsRunning
		{
			get
			{
				return thread != null && thread.IsAlive;
			}
		}

		public bool IsReadyOrRunning
		{
			get
			{
				return IsReady || IsRunning;
			}
		}

		internal void StartThread(ThreadStart body)
		{
			thread = new Thread(delegate()
			{
				try
				{
					lock (machine)
					{
						try
						{
							body();
						}
						catch (Exception e)
						{
							machine.Log.add(e);
						}
					}
				}
				catch (SynchronizationLockException)
				{
					// Stopped while waitForMoveDone had released the lock.
				}
			});
			thread.IsBackground = true;
			thread.Start();
		}

		public void StopThread()
		{
			if (thread != null && thread.IsAlive)
			{
				thread.Abort();
			}
		}
	}
}
