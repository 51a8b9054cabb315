using System;
using System.Threading;
using System.Windows.Forms;

namespace ncPODNamespace
{
    /// <summary>
    /// Host side of the ncPOD USB protocol. Commands go to endpoint 1 as one 64-byte buffer each,
    /// status comes back from the same endpoint, and SD card and firmware data travel through
    /// endpoint 2 in 512-byte blocks. Command and status integers are little-endian (Buffer).
    /// </summary>
    internal class NcPODDevice
    {
        internal static readonly int[] AxisIds = { 0, 1, 2, 3, 4, 5 };

        internal static int maskForAxisId(int id)
        {
            return 1 << id;
        }

        private const int commandEndpointNumber = 1;
        private const int dataEndpointNumber = 2;
        private const int commandBufferSize = 64;

        internal UsbDevice device;
        private UsbEndpoint commandEndpoint;
        internal UsbEndpoint dataEndpoint;
        internal NcPODFirmwareStatus firmwareStatus = new NcPODFirmwareStatus();
        internal NcPODLoaderStatus loaderStatus = new NcPODLoaderStatus();
        internal int accelerationParameter;
        private NcPODModeEnum mode = NcPODModeEnum.Disconnected;
        private uint sequenceNumber;
        private Machine machine;
        private Thread uiThread;

        internal NcPODDevice(Machine setMachine)
        {
            machine = setMachine;
            // The machine is created on the thread that runs the form and its status timer.
            uiThread = Thread.CurrentThread;
            device = new UsbDevice();
            device.Log = machine.Log;
            commandEndpoint = device.endpoint(commandEndpointNumber, commandBufferSize);
            dataEndpoint = device.endpoint(dataEndpointNumber, 512);
        }

        internal bool IsDeviceOpen
        {
            get { return device.IsOpen; }
        }

        internal bool IsFirmwareMode
        {
            get { return IsDeviceOpen && mode == NcPODModeEnum.Firmware; }
        }

        internal bool IsLoaderMode
        {
            get { return IsDeviceOpen && mode == NcPODModeEnum.Loader; }
        }

        internal bool SimulateFirmwareFailure
        {
            get { return device.SimulateFailure; }
            set { device.SimulateFailure = value; }
        }

        private void open()
        {
            device.open();
            try
            {
                readStatus();
            }
            catch
            {
                close();
                throw;
            }
        }

        /// <summary>
        /// Opens the device; if its loader is running, starts the firmware.
        /// </summary>
        internal void connect()
        {
            open();
            if (IsLoaderMode)
            {
                sendSimpleCommand(usbCommandEnum.USBRUNMODE);
            }
        }

        internal void connectOnlyToLoader()
        {
            open();
            if (IsFirmwareMode)
            {
                enterLoaderMode();
            }
        }

        internal void enterLoaderMode()
        {
            sendSimpleCommand(usbCommandEnum.USBBOOTMODE);
        }

        internal void close()
        {
            device.close();
            mode = NcPODModeEnum.Disconnected;
        }

        /// <summary>
        /// Byte 0 of the status is the mode and bytes 1-4 the hardware serial number; the rest is
        /// the firmware's or the loader's status.
        /// </summary>
        internal void readStatus()
        {
            Buffer buffer = new Buffer(commandBufferSize);
            commandEndpoint.read(buffer.ByteArray);
            mode = (NcPODModeEnum)buffer.getByte();
            loaderStatus.hardwareSerialNumber = buffer.getUInt32();
            if (mode == NcPODModeEnum.Firmware)
            {
                firmwareStatus.synch = buffer.getUInt32();
                firmwareStatus.outio = buffer.getByte();
                firmwareStatus.inio = buffer.getByte();
                firmwareStatus.stat = (StatusEnum)buffer.getUInt16();
                firmwareStatus.ack = (AckEnum)buffer.getByte();
                firmwareStatus.range = buffer.getUInt16();
                firmwareStatus.sequenceNumber = buffer.getUInt32();
                firmwareStatus.firmwareVersion = buffer.getUInt16();
                foreach (int id in AxisIds)
                {
                    firmwareStatus.axes[id] = buffer.getInt32();
                }
            }
            else
            {
                loaderStatus.firmwareLoaderInstallationDate = buffer.getUInt32();
                loaderStatus.firmwareLoaderVersion = buffer.getUInt32();
                loaderStatus.ack = (AckEnum)buffer.getByte();
            }
        }

        internal void sendCommand(NcPODCommand command)
        {
            command.sequenceNumber = ++sequenceNumber;
            machine.Log.add(string.Format("{0} x {1} velocity {2}", command.commandEnum, command.xAxis, command.velocity));
            Buffer buffer = new Buffer(commandBufferSize);
            buffer.add((byte)command.commandEnum);
            buffer.add(command.sequenceNumber);
            buffer.add(command.velocity);
            buffer.add(command.loc);
            foreach (int id in AxisIds)
            {
                buffer.add(command.axes[id]);
            }
            commandEndpoint.write(buffer.ByteArray);
            // The status is read straight after each command, so what follows a command never
            // reads a status from before it.
            readStatus();
        }

        internal void sendSimpleCommand(usbCommandEnum commandEnum)
        {
            sendCommand(new NcPODCommand(commandEnum));
        }

        internal void sendDataBuffer(byte[] data)
        {
            dataEndpoint.write(data);
        }

        internal void setIndependentAcceleration()
        {
            NcPODCommand command = new NcPODCommand(usbCommandEnum.USBSETINDEPENDENTACCEL);
            command.xAxis = accelerationParameter;
            sendCommand(command);
        }

        internal void setPositionToZero(int axisId)
        {
            NcPODCommand command = new NcPODCommand(usbCommandEnum.USBSETCOORDSXYZABC);
            command.loc = (ushort)maskForAxisId(axisId);
            sendCommand(command);
        }

        internal void setPositionsToZero()
        {
            NcPODCommand command = new NcPODCommand(usbCommandEnum.USBSETCOORDSXYZABC);
            foreach (int id in AxisIds)
            {
                command.loc |= (ushort)maskForAxisId(id);
            }
            sendCommand(command);
        }

        /// <summary>
        /// Lets the UI thread take the machine for a moment during a long command.
        /// </summary>
        internal void shareMachine()
        {
            Monitor.Exit(machine);
            sleepNoLog(10);
            Monitor.Enter(machine);
        }

        internal void sleep(int milliseconds)
        {
            machine.Log.add(string.Format("sleep {0}", milliseconds));
            sleepNoLog(milliseconds);
        }

        /// <summary>
        /// On the UI thread the form's pending events, the status timer among them, keep running.
        /// </summary>
        internal void sleepNoLog(int milliseconds)
        {
            if (Thread.CurrentThread != uiThread)
            {
                Thread.Sleep(milliseconds);
                return;
            }
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }
    }
}
