// Stand-in for the USB driver library (libusb-style calls) and the ncPOD controller behind it.
// A plain simulation that lets the host code run; it is not the real device.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace UsbLibrary
{
    public static class Functions
    {
        private const int axisCount = 6;

        private static readonly object sync = new object();
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static long simulatedMs;
        private static double programMs;    // advances by the override fraction each millisecond
        private static string lastError = "";

        // Controller state, kept across open/close.
        private static bool loaderMode, latched, paused, waiting, running, interpolating, disengaged;
        private static uint lastSequence;
        private static byte outio, ack;
        private static ushort range;
        private static int delayMs, independentAccel;
        private static double speedScale = 1.0;
        private static readonly double[] position = new double[axisCount];
        private static readonly double[] target = new double[axisCount];
        private static readonly double[] speed = new double[axisCount];
        private static double[] savedPosition;

        // SD card (512-byte blocks) and the file run.
        private static readonly Dictionary<int, byte[]> card = new Dictionary<int, byte[]>();
        private static readonly byte[] emptyBlock = new byte[512];
        private static int storeBlock = -1, requestedBlock = -1;
        private static long runOffset;
        private static uint runSynch;
        private static readonly short[] frac = new short[axisCount];

        // Loader.
        private static uint burnAddress;
        private static byte[] burnData;
        private static bool expectBurnData;

        public static void usb_init()
        {
            tick();
        }

        public static IntPtr usb_open(IntPtr device)
        {
            tick();
            // Any device argument gives the same handle 1 here. libusb opens the given device and
            // returns null when it cannot.
            return (IntPtr)1;
        }

        public static int usb_close(IntPtr handle)
        {
            tick();
            return 0;
        }

        public static int usb_release_interface(IntPtr handle, int interfaceNumber)
        {
            tick();
            return 0;
        }

        /// <summary>
        /// The timeout is ignored here, and transfers return at once. libusb waits up to the
        /// timeout in milliseconds.
        /// </summary>
        public static int usb_bulk_read(IntPtr handle, int endpoint, byte[] bytes, int timeout)
        {
            lock (sync)
            {
                advanceTime();
                if (!checkTransfer("usb_bulk_read", handle, endpoint, bytes, 129, 130))
                    return -1;
                Array.Clear(bytes, 0, bytes.Length);
                if (endpoint == 129)
                {
                    writeStatus(bytes);
                    return bytes.Length;
                }
                if (requestedBlock < 0)
                {
                    lastError = "usb_bulk_read: no SD block requested";
                    return -1;
                }
                Array.Copy(cardBlock(requestedBlock), bytes, 512);
                requestedBlock = -1;
                return bytes.Length;
            }
        }

        public static int usb_bulk_write(IntPtr handle, int endpoint, byte[] bytes, int timeout)
        {
            lock (sync)
            {
                advanceTime();
                if (!checkTransfer("usb_bulk_write", handle, endpoint, bytes, 1, 2))
                    return -1;
                if (endpoint == 1)
                {
                    executeCommand(bytes);
                }
                else if (loaderMode && expectBurnData)
                {
                    burnData = (byte[])bytes.Clone();
                    expectBurnData = false;
                }
                else if (!loaderMode && storeBlock >= 0)    // otherwise data writes are ignored
                {
                    card[storeBlock++] = (byte[])bytes.Clone();
                }
                return bytes.Length;
            }
        }

        public static string usb_strerror()
        {
            lock (sync)
            {
                return lastError;
            }
        }

        private static void tick()
        {
            lock (sync)
            {
                advanceTime();
            }
        }

        private static bool checkTransfer(string call, IntPtr handle, int endpoint, byte[] bytes, int endpoint64, int endpoint512)
        {
            int size = endpoint == endpoint64 ? 64 : endpoint == endpoint512 ? 512 : -1;
            string problem = handle == IntPtr.Zero ? "device not open"
                : size < 0 ? "invalid endpoint " + endpoint
                : bytes == null || bytes.Length != size ? string.Format("endpoint {0} needs a {1}-byte buffer", endpoint, size)
                : null;
            if (problem != null)
                lastError = call + ": " + problem;
            return problem == null;
        }

        private static uint readLE(byte[] b, int at, int count)
        {
            uint value = 0;
            for (int i = count - 1; i >= 0; i--)
                value = (value << 8) | b[at + i];
            return value;
        }

        private static void writeLE(byte[] b, int at, uint value, int count)
        {
            for (int i = 0; i < count; i++)
                b[at + i] = (byte)(value >> (8 * i));
        }

        private static byte[] cardBlock(int block)
        {
            byte[] data;
            return card.TryGetValue(block, out data) ? data : emptyBlock;
        }

        // Catch the simulation up with real time, one millisecond at a time.
        private static void advanceTime()
        {
            for (long now = clock.ElapsedMilliseconds; simulatedMs < now; simulatedMs++)
                stepOneMs();
        }

        private static void stepOneMs()
        {
            long wholeProgramMs = (long)programMs;
            programMs += speedScale;
            if (paused)
                return;
            if (delayMs > 0)
                delayMs--;
            for (int i = 0; i < axisCount; i++)
            {
                double distance = target[i] - position[i];
                double step = Math.Abs(speed[i]) * speedScale / 1000.0;
                if (Math.Abs(distance) <= step)
                    position[i] = target[i];
                else
                    position[i] += Math.Sign(distance) * step;
            }
            if (running && !waiting && (long)programMs > wholeProgramMs)
                runRecord();
        }

        // Executes the 16-byte big-endian record at runOffset.
        private static void runRecord()
        {
            byte[] block = cardBlock((int)(runOffset / 512));
            int at = (int)(runOffset % 512);
            runSynch = ((uint)block[at + 1] << 16) | ((uint)block[at + 2] << 8) | block[at + 3];
            switch (block[at])
            {
                case 105:
                    for (int i = 0; i < axisCount; i++)
                    {
                        short velReg = (short)((block[at + 4 + 2 * i] << 8) | block[at + 5 + 2 * i]);
                        int steps = 0;
                        for (int k = 0; k < 75; k++)
                        {
                            frac[i] = (short)(frac[i] + velReg);
                            if (frac[i] < 0)
                            {
                                frac[i] &= 0x7fff;
                                steps += velReg > 0 ? 1 : -1;
                            }
                        }
                        position[i] += steps;
                        target[i] = position[i];
                    }
                    break;
                case 182:
                    range = (ushort)((block[at + 4] << 8) | block[at + 5]);
                    interpolating = false;
                    waiting = true;
                    return;     // stays on this record until CONTINUE
                case 0xFF:
                    running = interpolating = false;
                    return;
            }
            runOffset += 16;
        }

        private static void writeStatus(byte[] b)
        {
            b[0] = (byte)(loaderMode ? 1 : 2);
            writeLE(b, 1, 1234567, 4);          // hardware serial number
            if (loaderMode)
            {
                writeLE(b, 5, 20110101, 4);     // loader installation date
                writeLE(b, 9, 100, 4);          // loader version
                b[13] = ack;
                return;
            }
            bool moving = delayMs > 0;
            for (int i = 0; i < axisCount; i++)
                moving |= position[i] != target[i];
            int stat = (latched ? 0 : 0x0001) | (paused ? 0x0008 : 0) | (running ? 0x0010 : 0)
                | (interpolating ? 0x0020 : 0) | (moving ? 0x0040 : 0) | 0x0080 | (waiting ? 0x0200 : 0);
            writeLE(b, 5, running ? runSynch : (uint)programMs, 4);
            b[9] = outio;
            writeLE(b, 11, (uint)stat, 2);
            b[13] = ack;
            writeLE(b, 14, range, 2);
            writeLE(b, 16, lastSequence, 4);
            writeLE(b, 20, 2004, 2);            // firmware version
            for (int i = 0; i < axisCount; i++)
                writeLE(b, 22 + 4 * i, (uint)(int)Math.Round(position[i]), 4);
        }

        private static void executeCommand(byte[] b)
        {
            byte command = b[0];
            lastSequence = readLE(b, 1, 4);
            int velocity = (int)readLE(b, 5, 4);
            int loc = (int)readLE(b, 9, 2);
            int[] axes = new int[axisCount];
            for (int i = 0; i < axisCount; i++)
                axes[i] = (int)readLE(b, 11 + 4 * i, 4);
            int x = axes[0];

            // Firmware commands are ignored in loader mode and loader commands in firmware mode.
            bool loaderCommand = command == 0x01 || command == 0x02;
            if (loaderCommand != loaderMode && command != 0x04 && command != 0x06)
                return;
            switch (command)
            {
                case 0x01:                              // PREPAREBURN: the next data write is the burn data
                    burnAddress = (uint)x;
                    expectBurnData = true;
                    ack = 0;
                    return;
                case 0x02:                              // BURN
                    ack = 0x1B;
                    return;
                case 0x04:                              // RUNMODE, BOOTMODE
                case 0x06:
                    loaderMode = command == 0x06;
                    break;
                case 0x0C: storeBlock = x; break;
                case 0x0D: storeBlock = -1; break;
                case 0x82: requestedBlock = x; break;
                case 0x16: latched = true; break;
                case 0x1A: disengaged = x == 1; break;
                case 0x3F: independentAccel = x; break;
                case 0x9F: delayMs = Math.Max(0, x); break;
                case 0xE3: savedPosition = (double[])position.Clone(); break;
                case 0x0E:                              // RUNFILE
                    runOffset = (long)x * 512;
                    runSynch = 0;
                    running = interpolating = true;
                    waiting = false;
                    Array.Clear(frac, 0, axisCount);
                    break;
                case 0x65:                              // absolute / relative move
                case 0x6A:
                    for (int i = 0; i < axisCount; i++)
                    {
                        target[i] = command == 0x65 ? axes[i] : position[i] + axes[i];
                        speed[i] = velocity;
                    }
                    break;
                case 0x9A:                              // OVERRIDE: 0..249 -> 25..100 %
                    speedScale = (Math.Max(0, Math.Min(249, velocity)) / 249.0 * 75 + 25) / 100.0;
                    break;
                case 0xC8:                              // ESTOP
                case 0xC9:                              // FINISHMOVE
                    Array.Copy(position, target, axisCount);
                    if (command == 0xC8)
                    {
                        running = interpolating = paused = waiting = false;
                        delayMs = 0;
                    }
                    break;
                case 0xA5:                              // INTERPHOME: home switches sit at step 0
                    for (int i = 0; i < axisCount; i++)
                    {
                        if (axes[i] != 0)
                        {
                            target[i] = 0;
                            speed[i] = velocity;
                        }
                    }
                    break;
                case 0xA0:                              // SETCOORDS
                    for (int i = 0; i < axisCount; i++)
                        if ((loc & (1 << i)) != 0)
                            position[i] = target[i] = axes[i];
                    break;
                case 0x98:                              // PAUSE
                    if (x > 0)
                        delayMs = x;
                    else
                        paused = true;
                    break;
                case 0x97:                              // CONTINUE
                    paused = false;
                    if (waiting)
                    {
                        waiting = false;
                        interpolating = true;
                        runOffset += 16;
                    }
                    break;
                case 0xAF:                              // OUTPUT
                    outio = (byte)((outio & ~x) | (axes[1] & x));
                    break;
                case 0xE4:                              // RETURNTOPOSITION
                    if (savedPosition != null)
                    {
                        Array.Copy(savedPosition, position, axisCount);
                        Array.Copy(savedPosition, target, axisCount);
                    }
                    break;
            }
            ack = (byte)(loaderMode ? 0 : 0x01);
        }
    }
}
