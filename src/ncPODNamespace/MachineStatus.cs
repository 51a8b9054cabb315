/*
 * Derives the machine's readiness flags from the USB device, the latest firmware status word and
 * which long-running commands are running. The flags build on one another: IsConnected, then
 * IsFirmwareMode, then IsOperational, which adds an exact firmware version match and homing, and
 * IsMachineReady and IsSdCardReadyForCompile, which add the not-busy checks. Both status-bit
 * helpers return false outside firmware mode, so paired tests such as IsSdCardLatched and
 * IsSdCardNotLatched are both false there. isFirmwareAcceptable starts false and must be set by
 * determineFirmwareIsAcceptable or the setter before IsOperational can be true.
 */
using System;
using System.Windows.Forms;

namespace ncPODNamespace
{
    public class MachineStatus
    {
        #region Fields

        /// <summary>
        /// Only this exact version is accepted; older and newer versions are both rejected.
        /// </summary>
        private const int requiredFirmwareVersion   = 2004;

        private string  compileStatisticsText       = null;
        internal string firmwareIsOutOfDateText     = null;
        private Machine machine;
        internal volatile
                 uint   MachiningTime                = 0;
        private bool    isHomed                     = false;
                 bool   isFirmwareAcceptable         = false;

        #endregion Fields

        #region Construction

        internal MachineStatus(Machine          setMachine)
        {
            machine                             = setMachine;
        }

        #endregion Construction

        public string               CompileStatisticsText
        {
            get { return this.compileStatisticsText;  }
            set { compileStatisticsText = value;  }
        }

        internal bool               IsConnected
        {
            get { return this.machine.ncPOD.IsDeviceOpen;        }
        }

        internal bool               IsEStopImportant
        {
            get {
                return    this.machine.Commands.RunSdCard.IsRunning
                       || this.machine.Commands.RunTemplate.IsRunning
                       || this.machine.Commands.Macro.IsRunning;
            }
        }

        internal bool               IsFirmwareAcceptable
        {
             get       { return this.isFirmwareAcceptable;      }
             set       { this.isFirmwareAcceptable = value;     }
        }

        /// <summary>
        /// The message is built on every call, even when the versions match, so callers check
        /// IsFirmwareAcceptable before showing it.
        /// </summary>
        internal void                   determineFirmwareIsAcceptable()
        {
            this.IsFirmwareAcceptable   =    this.machine.ncPOD.firmwareStatus.firmwareVersion
                                          == requiredFirmwareVersion;
            this.firmwareIsOutOfDateText
                                        = string.Format(
                                            "Please update firmware to {0} (presently {1})",
                                            requiredFirmwareVersion,
                                            this.machine.ncPOD.firmwareStatus.firmwareVersion);
        }

        internal bool               IsFirmwareMode
        {
            get {
                return    IsConnected
                       && this.machine.ncPOD.IsFirmwareMode;
            }
        }

        internal bool           IsHomed
        {
            get     { return this.isHomed; }
            set     { this.isHomed = value;  }
        }

        /// <summary>
        /// The machine is operational and not busy.
        /// </summary>
        internal bool           IsMachineReady
        {
            get {
                return IsOperational && notBusy();
            }
        }

        internal bool           IsMoveInProgress
        {
            get {
                return statBitsAreNonZero(  StatusEnum.STATINTERPOLATEDMOVEINPROGRESS
                                          | StatusEnum.STATMOVEINPROGRESS);
            }
        }

        public bool IsOperational
        {
            get {
                return IsFirmwareMode
                       && this.isFirmwareAcceptable
                       && IsHomed;
            }
        }

        public bool     IsPaused
        {
            get { return statBitsAreNonZero(StatusEnum.STATPAUSED); }
        }

        public bool     IsWaiting
        {
            get { return statBitsAreNonZero(StatusEnum.STATWAITING); }
        }

        internal bool   IsLoaderMode
        {
            get { return IsConnected && this.machine.ncPOD.IsLoaderMode; }
        }

        internal bool   IsSdCardLatched
        {
            get {
                // False outside firmware mode, like IsSdCardNotLatched, so neither property is the
                // negation of the other.
                return statBitsAreZero(StatusEnum.STATSDCARDNOTLATCHED);
            }
        }

        internal bool   IsSdCardNotLatched
        {
            get {
                return statBitsAreNonZero(StatusEnum.STATSDCARDNOTLATCHED);
            }
        }

        internal bool   IsSdCardNotValid
        {
            // True only in firmware mode with a latched card that is not valid, including one
            // whose validation is still pending.
            get { return (   IsFirmwareMode
                       && IsSdCardLatched
                       && !IsSdCardValid);
            }
        }

        internal bool   notBusy()
        {
            // Adds the firmware-mode and version checks to notBusyForNewDefinition.
            return (   IsFirmwareMode
                    && isFirmwareAcceptable
                    && notBusyForNewDefinition());
        }

        internal bool   notBusyForNewDefinition()
        {
            // Outside firmware mode the status bits are ignored, so the device counts as not busy
            // while no macro or compile runs; in firmware mode any bit of the mask 0xFF7E that is
            // set means busy.
            return (   !this.machine.Commands.Macro.IsRunning
                    && !this.machine.Commands.CompileToSdCard.IsRunning
                    && (   !IsFirmwareMode
                        || statBitsAreZero((StatusEnum)0xFF7E)));
           }

        internal bool       IsSdCardReadyForCompile
        {
            get {
                return IsSdCardValid && notBusy();
            }
        }

        internal bool   IsSdCardValid
        {
            get {
                return IsConnected && this.machine.sdCard.IsValid;
            }
        }

        internal string StatusString
        {
            get { return this.machine.ncPOD.firmwareStatus.ToString(); }
        }

        internal uint               Synch
        {
            get { return this.machine.ncPOD.firmwareStatus.synch; }
        }

        private StatusEnum          statBits(StatusEnum    mask)
        {
            return this.machine.ncPOD.firmwareStatus.stat & mask;
        }

        private bool                statBitsAreNonZero(StatusEnum    mask)
        {
            // Both helpers return false outside firmware mode, so statBitsAreZero is not the
            // negation of statBitsAreNonZero.
            return    this.IsFirmwareMode
                   && statBits(mask) != 0;
        }

        private bool                statBitsAreZero(StatusEnum    mask)
        {
            return    this.IsFirmwareMode
                   && statBits(mask) == 0;
        }

        internal string             VelocityInUnitsString
        {
            get {
                // Shown in the first axis's entered unit per minute with two decimals, e.g. "12.50
                // mm/min" when that unit string is "mm".
                string      velocityUnitString      = machine.Axes[0].Definition.EnteredUnitString + "/min";
                return String.Format("{0:F2} {1}", machine.velocity.inUnits(velocityUnitString), velocityUnitString); 
            }
        }
    }
}
