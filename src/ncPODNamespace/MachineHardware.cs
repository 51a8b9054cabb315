/*
 * Drives the SD card through the USB device: SdCardDevice tracks whether a card is latched and
 * valid, writes the reserved header blocks and reads them back to check them, SdCardMotionWriter
 * streams 16-byte motion commands into the blocks after the header, and SdCommand decodes one such
 * entry from a buffer. SdCardDevice moves between NotInserted, ValidationNeeded, Valid and
 * Invalid: latch is polled to detect insertion and removal, a header write sets ValidationNeeded,
 * and validate must run before IsValid means anything. Both writers open a file store that carries
 * its starting block, send 512-byte blocks, and then end the store.
 */
using System;

using UsbLibrary;

/*
 * This is the Namespace for all the Software parts that control
 * the Hardware of the ncPOD.
 */

namespace ncPODNamespace
{
    #region SdCardDevice
    /// <summary>
    /// Device that writes to and reads from the SD card.
    /// </summary>
    internal class SdCardDevice
    {
        /// <summary>
        /// Card life cycle: latch moves NotInserted to ValidationNeeded and back to NotInserted on
        /// removal, header writes set ValidationNeeded, and validate turns that into Valid or
        /// Invalid.
        /// </summary>
        SdCardDeviceEnum        state;

        Machine                 machine;

        /// <summary>
        /// Counts latch polls while no card is latched, so the latch command is resent only on
        /// every tenth poll; it is reset when the command goes out.
        /// </summary>
        int                     latchPollCounter;

        Log                     log;

        /// <summary>
        /// Write the buffer to the start of the SD card, one 512 byte block at a time.
        /// </summary>
        /// <param name="buffer"></param>
        private void writeHeaderBuffer(Buffer             buffer)
        {
            // Sends the buffer as a file store starting at block 0, in whole 512-byte blocks, so
            // its length must be a whole number of blocks: getByte throws past the end.
            byte[]                      dataBytes       = new byte[512];
            // The xAxis field carries the store's starting block number, here block 0 where the
            // header lives; the data blocks follow after the pause.
            NcPODCommand command                         = new NcPODCommand(usbCommandEnum.USBFILESTORE);
            command.xAxis       = 0;
            machine.ncPOD.sendCommand(command);
            machine.ncPOD.sleep(100);
            int                         startingByteNumber      = 0;
            while (startingByteNumber < buffer.Length)
            {
                // Fills one 512-byte block from the running offset, so startingByteNumber advances
                // by 512 per pass; a 1024-byte buffer goes out as two blocks.
                foreach (int index in Indices.Of(dataBytes))
                {
                    dataBytes[index]                            = buffer.getByte(startingByteNumber++);
                }
                machine.ncPOD.sendDataBuffer(dataBytes);
            }
            machine.ncPOD.sendSimpleCommand(usbCommandEnum.USBENDFILESTORE);
            // Anything written to the header area makes the earlier check meaningless, so the card
            // has to be validated again.
            state                       = SdCardDeviceEnum.ValidationNeeded;
        }

        internal void writeHeader(ncPODNamespace.SdCard.PartFile file)
        {
            // Clears the reserved header blocks before the part file header is written over them
            // from block 0.
            writeZerosInHeaderBlocks();
            writeHeaderBuffer(file.asBuffer());
        }

        /// <summary>
        /// Reads one block per command, with the block number in xAxis, then waits and pulls 512
        /// bytes from the data endpoint and appends them after resetting the buffer's stream;
        /// starting block 0 with blocks 3 reads blocks 0, 1 and 2.
        /// </summary>
        private void readBlocks(int startingBlockNumber, int blocks, Buffer buffer)
        {
            byte[]              dataBytes               = new byte[512];
            buffer.resetStream();
            for (int blockNumber = startingBlockNumber; blockNumber < startingBlockNumber + blocks; blockNumber++)
            {
                NcPODCommand command                    = new NcPODCommand(usbCommandEnum.USBREADSDBLOCK);
                command.xAxis                           = blockNumber;
                machine.ncPOD.sendCommand(command);
                machine.ncPOD.sleep(20);
                machine.ncPOD.dataEndpoint.read(dataBytes);
                foreach (int index in Indices.Of(dataBytes))
                {
                    buffer.add(dataBytes[index]);
                }
            }
        }
        #region Constructor

        internal SdCardDevice(Machine setMachine)
        {
            machine                             = setMachine;
            log                                 = machine.Log;
            latchPollCounter                    = 0;
            state                               = SdCardDeviceEnum.NotInserted;
        }

        #endregion

        internal void erase()
        {
            // Writes a newly constructed part file header, then opens a motion writer and closes
            // it at once, so only end-of-file entries follow the header.
            writeHeader(new SdCard.PartFile(machine));
            new       SdCardMotionWriter(machine.ncPOD).close();
        }

        internal void latch()
        {
            switch (state)
            {
                // While no card is latched, a latched status moves the state to ValidationNeeded;
                // otherwise every tenth poll asks the device to latch again.
                case SdCardDeviceEnum.NotInserted:
                    if (machine.Status.IsSdCardLatched)
                    {
                        state   = SdCardDeviceEnum.ValidationNeeded;
                    }
                    else
                    {
                        latchPollCounter++;
                        if (latchPollCounter >= 10)
                        {
                            latchPollCounter    = 0;
                            machine.ncPOD.sendSimpleCommand(usbCommandEnum.USBSDCARDLATCH);
                        }
                    }
                    break;
                // In every other state only removal is watched for; validity is left to validate.
                default:
                    if (machine.Status.IsSdCardNotLatched)
                    {
                        log                     .add("SD card removed");
                        state                   = SdCardDeviceEnum.NotInserted;
                    }
                    break;
            }
        }

        internal bool               IsValid
        {
            get { // call Validate first to ensure the state
                  // is meaningful
                return (state == SdCardDeviceEnum.Valid);
            }
        }

        internal void validate()
        {
            // Only a pending validation is acted on, so repeated calls do nothing until the next
            // header write or insertion.
            if (state == SdCardDeviceEnum.ValidationNeeded)
            {

                try
                {
                    doValidate();
                    log         .add("SD card is valid");
                    state       = SdCardDeviceEnum.Valid;
                }
                catch
                {
                    // Any exception from reading or parsing the header marks the card Invalid
                    // instead of propagating.
                    state       = SdCardDeviceEnum.Invalid;
                    log         .add("SD card is invalid");
                }
            }
        }

        /// <summary>
        /// The card counts as valid when the reserved header blocks can be read and parsed by
        /// PartFile.fromBuffer; a failure shows up as an exception, which validate catches.
        /// </summary>
        private void doValidate()
        {
               SdCard.PartFile      header    = new SdCard.PartFile(
                                                              machine);
               Buffer              headerBuffer   = header.headerBufferWithZeros();
               readBlocks (0, SdCard.PartFile.blocksReservedForHeader, headerBuffer);
            header.fromBuffer(headerBuffer);
        }

        internal void writeZerosInHeaderBlocks()
        {
            // Writes a zero-filled header buffer from block 0, which also sets ValidationNeeded.
            writeHeaderBuffer(new SdCard.PartFile(machine).headerBufferWithZeros());
        }

    }

    /// <summary>
    /// This handles the effort of writing
    /// the motion commands to the SD card.
    /// <para>
    /// It does this by keeping a 512 byte (4096 bit) buffer, that is
    /// reversed via an instance of the ReversedBuffer class.
    /// </para>
    /// </summary>
    internal class SdCardMotionWriter
    {
        /// <summary>
        /// Collects command bytes until a full 512-byte block is ready to send.
        /// </summary>
        private ReversedBuffer         buffer;
        private NcPODDevice            ncPOD;
        /// <summary>
        /// Counts the commands added; each command records the count from before its own increment,
        /// so the first command carries 0.
        /// </summary>
        internal  uint                synch               = 0;

        /// <summary>
        /// Runs the delegate that appends one command's bytes, advances synch, and sends the block
        /// once the buffer is full; a partial block stays buffered until more commands or
        /// addEndOfFile fill it.
        /// </summary>
        private void addCommand(Code code)
        {
            code();
            synch++;
            if (buffer.Full)
            {
                ncPOD.sendDataBuffer(buffer.ByteArray);
                buffer.resetStream();
            }
        }

        /// <summary>
        /// Initiate a SD card writer.
        /// </summary>
        internal SdCardMotionWriter(NcPODDevice             setNcPOD)
        {
            this.ncPOD          = setNcPOD;
            buffer              = new ReversedBuffer(512);
            NcPODCommand command = new NcPODCommand(usbCommandEnum.USBFILESTORE);
            // Motion data starts at the first block after the reserved header blocks, and the
            // store stays open until close ends it.
            command.xAxis = SdCard.PartFile.blocksReservedForHeader;
            this.ncPOD.sendCommand(command);
            setNcPOD.sleep(100);
        }

        internal void addEndOfFile()
        {
            // An end-of-file entry is SdCommand.Length (16) bytes of 0xFF.
            Code                    codeEOF     = delegate () {
                for (int i = 0; i < SdCommand.Length; i++)
                {
                    buffer.add((byte)0xFF);
                }
            };
            // Adds end-of-file entries until a block has just been sent and the buffer is empty
            // again, which pads the last block; at least one entry is written, so an empty buffer
            // is filled with a whole block of them.
            do
            {
                addCommand(codeEOF);
            }
            while (!buffer.Empty);
        }

        /// <summary>
        /// Layout: command byte, 24-bit synch, then one short per axis id; axes beyond velRegs, or
        /// every axis when velRegs is null, get 0.
        /// </summary>
        internal void addVelocityCommand(short[] velRegs)
        {
            addCommand(
                delegate () {
                                   buffer.add((byte)sdCommandEnum.SDVELOCITYMOVE);
                                   buffer.add24(this.synch);
                                   foreach (int axis in NcPODDevice.AxisIds)
                                   {
                                       buffer   .add(
                                           ((velRegs != null) && (axis < velRegs.Length))
                                             ? velRegs[axis]
                                             : (short) 0);
                                   }
                });
        }

        /// <summary>
        /// Command byte, 24-bit synch, statusNumber and five zero shorts make 1 + 3 + 2 + 10 = 16
        /// bytes, one SdCommand.Length.
        /// </summary>
        internal void addWaitCommand(short statusNumber)
        {
            addCommand(
                delegate () {
                                   buffer.add((byte)sdCommandEnum.SDWAITFORHOSTMACRO);
                                   buffer.add24(synch);
                                   buffer.add(statusNumber);
                                   buffer.add((short)0);
                                   buffer.add((short)0);
                                   buffer.add((short)0);
                                   buffer.add((short)0);
                                   buffer.add((short)0);
                });
        }

        /// <summary>
        /// A velocity command with every axis set to 0.
        /// </summary>
        internal void addZeroVelocityCommand()
        {
            addVelocityCommand(null);
        }

        /// <summary>
        /// Finishes the store: pads and flushes the last block, then ends the file store opened by
        /// the constructor.
        /// </summary>
        internal void close()
        {
            addEndOfFile();
            this.ncPOD.sendSimpleCommand(usbCommandEnum.USBENDFILESTORE);
        }

        /// <summary>
        /// Appends one command's bytes to buffer.
        /// </summary>
        private delegate void Code();
    }

    /// <summary>
    /// One 16 byte command as stored on the SD card.
    /// </summary>
    internal class SdCommand
    {
        internal const int          Length              = 16;

        private Buffer              sdCommandBuffer;

        /// <summary>
        /// Copies the 16 bytes that start at the byte offset index, so entry n of a block starts at
        /// n × 16.
        /// </summary>
        internal SdCommand(Buffer buffer, int index)
        {
            sdCommandBuffer                     = new Buffer(Length);
            foreach (int offset in Indices.Of(sdCommandBuffer))
            {
                sdCommandBuffer.add(buffer.getByte(index + offset));
            }
        }

        internal sdCommandEnum      Command
        {
            get { return (sdCommandEnum)sdCommandBuffer.getByte(0); }
        }

        internal bool               IsEndOfFile
        {
            // An end-of-file entry is recognised by its command byte alone.
            get { return this.Command == sdCommandEnum.SDFILEEND; }
        }

        internal uint               Synch
        {
            // The 24-bit count stored right after the command byte, in bytes 1 to 3.
            get { return sdCommandBuffer.getUInt24(1); }
        }
    }
    #endregion SdCardDevice
}
