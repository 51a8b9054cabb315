/*
 * Button that performs one selected machine command: emergency stop, pause, resume or run from SD
 * card. It enables itself from that command's readiness.
 */
namespace ncPOD_Sdk
{
    using ncPODNamespace;
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;

    public class SimpleCommandButton : MachineButton {
        private CommandSelector selectedCommand;

        protected override void click() {
            base.click();
            switch (selectedCommand) {
                case CommandSelector.EmergencyStop:
                    ncPOD.eStop();
                    break;

                case CommandSelector.Pause:
                    ncPOD.Commands.Pause.Do();
                    break;

                case CommandSelector.Resume:
                    ncPOD.Commands.Resume.Do();
                    break;

                case CommandSelector.Run:
                    // When the part location is not locked, the user must confirm the tool
                    // position. Cancel returns without running.
                    if (!ncPOD.PartLocationLocked) {
                        String confirmString = "Is the tool in the correct position?";
                        if (MessageBox.Show(confirmString, confirmString, MessageBoxButtons.OKCancel) != DialogResult.OK) {
                            return;
                        }
                    }

                    ncPOD.Commands.RunSdCard.MoveToPartAndRun();
                    break;
            }
        }

        protected override void statusChanged() {
            base.statusChanged();
            // EmergencyStop has no case here, so status updates never change its Enabled state.
            switch (selectedCommand) {
                case CommandSelector.Pause:
                    Enabled = ncPOD.Commands.Pause.IsReady;
                    break;

                case CommandSelector.Resume:
                    Enabled = ncPOD.Commands.Resume.IsReady;
                    break;

                case CommandSelector.Run:
                    Enabled = ncPOD.Commands.RunSdCard.IsReady;
                    break;
            }
        }

        /// <summary>
        /// Read on each click and status change, so changing it at run time takes effect on the
        /// next event.
        /// </summary>
        [Category("ncPOD")]
        public CommandSelector SelectedCommand{
            get { return selectedCommand; }
            set { selectedCommand = value; }
        }
    }
}
