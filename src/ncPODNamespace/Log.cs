using System;
using System.Collections.Generic;

namespace ncPODNamespace
{
	/// <summary>
	/// The machine's log. Entries have serial numbers from 0 in the order they are added; any thread may
	/// add, and readers take the entries from a serial number on.
	/// </summary>
	public class Log
	{
		private List<LogEntry> entries = new List<LogEntry>();

		public void add(string text)
		{
			lock (entries)
			{
				entries.Add(new LogEntry(text));
			}
		}

		public void add(Exception e)
		{
			add(e.ToString());
		}

		public int NextSerialNumber
		{
			get
			{
				lock (entries)
				{
					return entries.Count;
				}
			}
		}

		public LogEntry[] from(int serialNumber)
		{
			lock (entries)
			{
				return entries.GetRange(serialNumber, entries.Count - serialNumber).ToArray();
			}
		}
	}

	public class LogEntry
	{
		private DateTime time = DateTime.Now;
		private string text;

		internal LogEntry(string setText)
		{
			text = setText;
		}

		public override string ToString()
		{
			return string.Format("{0:HH:mm:ss.fff} {1}", time, text);
		}
	}
}
