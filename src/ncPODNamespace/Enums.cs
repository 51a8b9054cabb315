namespace ncPODNamespace
{
   using System;

   // AckEnum should probably not have Hungarian prefix ACK because it is not the ACK byte, but
   // contains bytes that can be acked with ACK.
   public enum AckEnum : byte
   {
      /// <summary>
      /// These values are protocol bytes and must match what the controller sends; renumbering any
      /// of them breaks decoding.
      /// </summary>
      ACKOK = 0x01,
      ACKFAILED = 0x02,

      // Unnamed in the protocol, but is triggered when an unknown command is sent that
      // asks for no other response.  Don't actually expect to see this value.
      ACKUNKNOWNCOMMAND = 0x05,

      ACKCOMMANDISALREADYINPROGRESS = 0x0D,
      ACKBUFFERNOTREADY = 0x14,

      // Indicates that the machine is waiting for an SD burn to complete.
      ACKBURNWAITING = 0x19,

      // Possible burn states reported as labels.
      ACKBURNING = 0x1A,
      ACKBURNT = 0x1B,
      ACKBURNERROR = 0x1C,

      ACKUNKNOWN = 0x2D,

      /// <summary>
      /// Entries from 50 onward are in decimal and share their values with sdCommandEnum, so an
      /// acknowledgement can name the SD command it refers to.
      /// </summary>
      ACKCOMMENT = 50,
      ACKSETOVERRIDETABLE = 60,
      ACKSETINTERPSCALE = 62,
      ACKSETINDEPENDENTACCEL = 63,
      ACKSETINTERPSLEWRATE = 75,
      ACKSETINDEPENDENTSLEWRATE = 76,
      ACKLINEARPOSITIONMOVEXYZ = 100,
      ACKLINEARPOSITIONMOVEABC = 101,
      ACKCOORDINATEDVELOCITYMOVEXYZ = 102,
      ACKCOORDINATEDVELOCITYMOVEXYZABC = 103,
      ACKVELOCITYMOVE = 105,
      ACKPAUSE = 152,
      ACKINDEPENDENTHOME = 157,
      ACKDELAY = 159,
      ACKSETCOORDSXYZ = 160,
      ACKSETCOORDSABC = 161,
      ACKSETPROBE = 162,
      ACKINTERPHOMEXYZ = 165,
      ACKINTERPHOMEABC = 166,
      ACKOUTPUT = 175,
      ACKOUTPUT_PWM = 176,
      ACKWAITFORINPUT = 181,
      ACKFINISHMOVE = 201,
      ACKWAITING = 253,
      ACKMOVEINPROGRESS = 254,
      ACKFILEEND = 255,
   } // enum AckEnum

   public delegate void ActionHandler();

   internal enum CompilerOutputEnum
   {
      Nop,
      Position,
      Spindle,
      Wait,
   } // enum CompilerOutputEnum

   internal enum ConnectionModeEnum
   {
      Automatic,
      Manual,
   } // enum ConnectionModeEnum

   public enum MacroActionEnum
   {
      AbsoluteMove,
      Continue,
      Delay,
      RelativeMove,
      SavePosition,
      RestorePosition,
   } // enum MacroAction

   internal enum NcPODModeEnum
   {
      Disconnected,
      Loader,
      Firmware,
   } // enum NcPODModeEnum

   internal enum SdCardDeviceEnum
   {
      NotInserted,
      ValidationNeeded,
      Valid,
      Invalid,
   } // enum SdCardDeviceEnum


   /// <summary>
   /// Enumerated type of commands that appear in the sd card.
   /// 
   /// Tricky to match to host command set: for example, there are at least two different
   /// 101 commands for host and sd card: LinearPositionMoveABC and
   /// LinearPositionMoveXYZABC, so there's no way to have one-to-one relationship between
   /// the two command sets. sdCommandEnum is based on information in the Machine Controller
   /// Interface Specification 2011-11-21, Revision 9.  It's not clear that this table has
   /// been updated since late 2011, but we'll assume so.
   /// </summary>
   internal enum sdCommandEnum : byte
   {
      /// <summary>
      /// Each value is the byte that begins a command stored on the SD card, so the values must
      /// match the controller's file format exactly.
      /// </summary>
      SDCOMMENT = 50,
      SDSETOVERRIDETABLE = 60,
      SDSETINTERPSCALE = 62,
      SDSETINDEPENDENTACCEL = 63,
      SDSETINTERPSLEWRATE = 75,
      SDSETINDEPENDENTSLEWRATE = 76,
      SDLINEARPOSITIONMOVEXYZ = 100,
      SDLINEARPOSITIONMOVEABC = 101,
      SDCOORDINATEDVELOCITYMOVEXYZ = 102,
      SDCOORDINATEDVELOCITYMOVEABC = 103,
      SDVELOCITYMOVE = 105, // sd card does not support command 104
      SDPAUSE = 152,
      SDINDEPENDENTHOME = 157,
      SDDELAY = 159,
      SDSETCOORDSXYZ = 160,
      SDSETCOORDSABC = 161,
      SDSETPROBE = 162,
      SDINTERPHOMEXYZ = 165,
      SDINTERPHOMEABC = 166,
      SDOUTPUT = 175,
      SDOUTPUT_PWM = 176,
      SDWAITFORINPUT = 181,
      /// <summary>
      /// This entry has no ACK counterpart in AckEnum.
      /// </summary>
      SDWAITFORHOSTMACRO = 182,
      /// <summary>
      /// These are written in hex; 0xFF is 255 and 0xC9 is 201, the same values as ACKFILEEND and
      /// ACKFINISHMOVE.
      /// </summary>
      SDFILEEND = 0xFF,
      SDFINISHMOVE = 0xC9,
      SDRETURNTOMACROPOSITION = 0xE2,
      SDSAVEPOSITION = 0xE3,
      SDRETURNTOPOSITION = 0xE4,
      SDJUMPTOMACRO = 0xE5,
      SDRETURNFROMMACRO = 0xE6,
   } // sdCommandEnum

   // Specific Machines report differnet STATUSs, Eased has 16 defined states, Static have 9,
   // but only 4 defines so far.  For simplicity at this time we are just simply defining 16
   // states with no conflicts.
   [FlagsAttribute]
   public enum StatusEnum : ushort
   {
      /// <summary>
      /// Each status is a single bit of a 16-bit word, so several can be set at once; test them
      /// with bitwise AND or HasFlag, not equality.
      /// </summary>
      STATSDCARDNOTLATCHED = 0x0001,
      STATESTOPSWITCHHIT = 0x0002,
      STATPROBEHIT = 0x0004,
      STATPAUSED = 0x0008,
      STATFILERUNNING = 0x0010,
      STATINTERPOLATEDMOVEINPROGRESS = 0x0020,
      STATMOVEINPROGRESS = 0x0040,
      STATPOWEREDON = 0x0080,
      STATSCANNING = 0x0100,
      STATWAITING = 0x0200,
   }  // enum StatusEnum


   /// <summary>
   /// These are command bytes sent to the controller over USB, and their values must match the
   /// firmware.
   /// </summary>
   public enum usbCommandEnum : byte
   {
      USBPREPAREBURN = 0x01,
      USBBURN = 0x02,
      USBRUNMODE = 0x04,
      USBBOOTMODE = 0x06,
      USBFILESTORE = 0x0C,
      USBENDFILESTORE = 0x0D,
      USBRUNFILE = 0x0E,
      USBSDCARDLATCH = 0x16,
      USBSIMMODE = 0x19,
      USBENGAGE = 0x1A,
      USBSETINDEPENDENTACCEL = 0x3F,
      USBLINEARPOSITIONMOVEXYZABC = 0x65,
      USBRELATIVELINEARPOSITIONMOVEXYZABC = 0x6A,
      USBREADSDBLOCK = 0x82,
      USBCONTINUE = 0x97,
      USBPAUSE = 0x98,
      USBOVERRIDE = 0x9A,
      USBDELAY = 0x9F,
      USBSETCOORDSXYZABC = 0xA0,
      USBINTERPHOME = 0xA5,
      USBOUTPUT = 0xAF,
      USBESTOP = 0xC8,
      /// <summary>
      /// Several codes share their value with an SD card command; for example 0xC9 is also
      /// SDFINISHMOVE, and 0xE3 and 0xE4 are also the save and return-to-position codes.
      /// </summary>
      USBFINISHMOVE = 0xC9,
      USBSAVEPOSITION = 0xE3,
      USBRETURNTOPOSITION = 0xE4,
   } // enum usbCommandEnum
} // namespace ncPODNamespace
