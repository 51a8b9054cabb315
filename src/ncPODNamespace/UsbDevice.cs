/*
 * Wraps the native USB calls in UsbLibrary.Functions. UsbDevice owns one handle, and UsbEndpoint
 * objects made from it do fixed-size bulk reads and writes through that handle. open must come
 * before any transfer, and close releases the interface and the handle. SimulateFailure makes each
 * transfer throw before it touches the device.
 */
using System;
using UsbLibrary;

namespace ncPODNamespace
{
	public class UsbDevice
	{
		public Log Log;
		internal IntPtr handle = IntPtr.Zero;
		private bool has_usb_init_been_called = false;

		public UsbDevice()
		{
		}

		internal bool IsOpen
		{
			get
			{
				return handle != IntPtr.Zero;
			}
		}

		/// <summary>
		/// Throws if already open, so close must come first when reopening. usb_open is given
		/// IntPtr.Zero, and a zero handle back means no device was opened.
		/// </summary>
		public void open()
		{
			if (IsOpen)
			{
				throw new ApplicationException("UsbDevice.open already open");
			}
			if (!has_usb_init_been_called) // apparently this can't be called more than once
			{
				Log.add("usb_init");
				Functions.usb_init();
				has_usb_init_been_called = true;
			}

			Log.add("usb_open");
			DateTime beginTime = DateTime.Now;
			handle = Functions.usb_open(IntPtr.Zero);
			Log.add(string.Format("usb_open: {0} {1}", IsOpen, (DateTime.Now - beginTime)));
			if (!IsOpen) throw new ApplicationException("Cannot open ncPOD");
		}

		/// <summary>
		/// The nested finally blocks run usb_close even if releasing interface 0 throws, and clear
		/// the handle even if closing throws, so IsOpen turns false in every case.
		/// </summary>
		public void close()
		{
			Log.add("UsbDevice.close");
			if (handle != IntPtr.Zero)
			{
				try
				{
					Functions.usb_release_interface(handle, 0);
				}
				finally
				{
					try
					{
						Functions.usb_close(handle);
					}
					finally
					{
						handle = IntPtr.Zero;
					}
				}
			}
		}

		public UsbEndpoint endpoint(int endpointNumber, int bufferSize)
		{
			return new UsbEndpoint(this, endpointNumber, bufferSize);
		}

		private bool simulateFailure;
		internal bool SimulateFailure
		{
			get
			{
				return simulateFailure;
			}
			set
			{
				simulateFailure = value;
				Log.add(string.Format("UsbDevice.SimulateFailure {0}", simulateFailure));
			}
		}

		internal void checkSimulatedFailure()
		{
			if (SimulateFailure)
				throw new ApplicationException("Simulated device failure");
		}
	}

	public class UsbEndpoint
	{
		private const int readTimeoutInMilliseconds = 300;
		private const int writeTimeoutInMilliseconds = 300;
		private UsbDevice device;
		private int endpointNumber;
		private int bufferSize;

		void readOrWrite(bool isRead, Byte[] byteArray)
		{
			device.checkSimulatedFailure();

			if (byteArray.Length != BufferSize) throw new ArgumentOutOfRangeException(
				"byteArray", byteArray.Length,
				string.Format("UsbDevice: buffer size must be {0}", BufferSize));

			int count;

			if (isRead)
			{
				// Adding 128 sets the direction bit of the USB endpoint address, which selects the
				// IN endpoint with the same number.
				count = Functions.usb_bulk_read(
					device.handle, endpointNumber + 128,
					byteArray, readTimeoutInMilliseconds);
			}
			else
			{
				count = Functions.usb_bulk_write(
					device.handle, endpointNumber,
					byteArray, writeTimeoutInMilliseconds);
			}

			// Any count other than the full buffer length, including a transfer cut off by the 300
			// ms timeout, throws InvalidOperationException with the library's error text.
			if (count != byteArray.Length)
			{
				String errstr = Functions.usb_strerror();
				throw new InvalidOperationException(string.Format(
					"USB Library: {0} endpoint {1} bytes {2}: {3}",
					isRead ? "usb_bulk_read" : "usb_bulk_write", endpointNumber, count, errstr));
			}
		}

		internal UsbEndpoint(UsbDevice setDevice, int setEndpointNumber, int setBufferSize)
		{
			device = setDevice;
			endpointNumber = setEndpointNumber;
			bufferSize = setBufferSize;
		}

		public int BufferSize
		{
			get
			{
				return bufferSize;
			}
		}

		public void read(byte[] byteArray)
		{
			readOrWrite(true, byteArray);
		}

		public void write(byte[] byteArray)
		{
			readOrWrite(false, byteArray);
		}
	}
}
