/*
 * Plain data records exchanged with the ncPOD controller: status read back from the loader and
 * from running firmware, and the command that callers fill and pass to sendCommand. Axis values
 * sit in arrays of Machine.MaxNumberOfAxes slots, and the named accessors map x, y, z, a, b, c to
 * slots 0 to 5.
 */
using System;

namespace ncPODNamespace
{
	internal class NcPODLoaderStatus
	{
		internal uint hardwareSerialNumber;
		internal uint firmwareLoaderInstallationDate;
		internal uint firmwareLoaderVersion;
		internal AckEnum ack;
	}

	public class NcPODFirmwareStatus
	{
		public uint synch;
		public Byte outio;
		public Byte inio;
		public StatusEnum stat;
		public AckEnum ack;
		public ushort range;

		// to make sure we don't get stale status
		public uint sequenceNumber;

		public ushort firmwareVersion;

		public int[] axes = new int[Machine.MaxNumberOfAxes] ;
		public int[] fractionalSteps = new int[Machine.MaxNumberOfAxes] ;

		/// <summary>
		/// The input byte is bit-inverted with ~ before printing, and both I/O bytes print in hex.
		/// </summary>
		public override string ToString()
		{
			return string.Format("{0} {1} out {2:X} in {3:X} firmware {4}", "updateTime?", stat, outio, (byte)~inio, firmwareVersion);
		}


	}

	public class NcPODCommand
	{
		public usbCommandEnum commandEnum;
		public uint synch;	// used to check frequent updates
        public int velocity;
		public UInt16 loc;
		public uint sequenceNumber;
		public int[] axes = new int[Machine.MaxNumberOfAxes] ;

		public NcPODCommand() {}

		public NcPODCommand(usbCommandEnum setCom)
		{
			commandEnum = setCom;
		}

		public int xAxis
		{
			get { return axes[0]; }
			set { axes[0] = value; }
		}

		public int yAxis
		{
			get { return axes[1]; }
			set { axes[1] = value; }
		}

		public int zAxis
		{
			get { return axes[2]; }
			set { axes[2] = value; }
		}

		public int aAxis
		{
			get { return axes[3]; }
			set { axes[3] = value; }
		}

		public int bAxis
		{
			get { return axes[4]; }
			set { axes[4] = value; }
		}

		public int cAxis
		{
			get { return axes[5]; }
			set { axes[5] = value; }
		}
	}

	 
}
