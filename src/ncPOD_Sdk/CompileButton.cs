namespace ncPOD_Sdk
{
    using ncPODNamespace;
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;

    public class CompileButton : MachineButton {
        private string executablePath;
        private string workingDirectoryPath;

        public CompileButton() {
            executablePath = Application.StartupPath + @"\gcodecompiler\gcodecompiler.exe";
            workingDirectoryPath = Application.StartupPath + @"\gcodecompiler";
        }

        protected override void click() {
            base.click();

            String gCodeFileName = ncPOD.Commands.CompileToSdCard.SelectFileName();
            // An empty name from the file selection means no file was chosen, so nothing is
            // compiled.
            if (gCodeFileName != "") {
                ncPOD.Commands.CompileToSdCard.CompileToSDCard(gCodeFileName, workingDirectoryPath, executablePath);
            }
        }

        protected override void statusChanged() {
            base.statusChanged();
            // Re-evaluated on every status change, so the button is usable only while the compile
            // command reports ready.
            Enabled = ncPOD.Commands.CompileToSdCard.IsReady;
        }

        [Category("ncPOD")]
        public string ExecutablePath{
            get { return executablePath; }
            set { executablePath = value; }
        }

        [Category("ncPOD")]
        public string WorkingDirectoryPath{
            get { return workingDirectoryPath; }
            set { workingDirectoryPath = value; }
        }
    }
}
