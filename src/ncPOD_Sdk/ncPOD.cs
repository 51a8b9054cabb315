/*
 * Static entry point that owns the one Machine instance and exposes its axes, commands, status and
 * settings to the controls and to scripts. The static constructor creates the machine and relays
 * its DefinitionChanged and StatusChanged events to the static ActionHandler events the Machine*
 * controls subscribe to. StartOperation must be called with the main form before use. It hooks
 * form closing and Ctrl+D, loads the definition, tool and macro files from the application folder,
 * selects the default definition, and signals a status change so every subscribed control
 * refreshes.
 */
namespace ncPOD_Sdk
{
    using ncPODNamespace;
    using System;
    using System.Windows.Forms;

    public class ncPOD {
        private static Form debugForm;
        internal static MachineDefinitionsCollection definitions;
        public static Form form;
        public static bool OkToCloseForm;
        internal static Machine machine;
        internal static MacrosCollection macros;
        internal static ToolDefinitionsCollection tools;
        private static ActionHandler StatusChangedEvent;
        private static ActionHandler DefinitionChangedEvent;
        internal static MSScriptControl.IScriptControl scriptControl;

        /// <summary>
        /// On close, asks for confirmation unless OkToCloseForm is set. A cancelled dialog keeps
        /// the form open, and any close that proceeds calls eStop first.
        /// </summary>
        internal static void addFormClosingHandler(){
            ncPOD.form.FormClosing += delegate(object sender, FormClosingEventArgs e) {
                if (!OkToCloseForm) {
                    String confirmString = "Close " + ncPOD.form.Text + "?";
                    if (MessageBox.Show(confirmString, confirmString, MessageBoxButtons.OKCancel) != DialogResult.OK) {
                        e.Cancel = true;
                        return;
                    }
                }

                eStop();
            };
        }

        internal static void addControlDHandler() {
            // KeyPreview makes the form receive key presses before the focused control, so the
            // shortcut works wherever focus is.
            ncPOD.form.KeyPreview = true;
            ncPOD.form.KeyPress += delegate(object sender, KeyPressEventArgs e) {
                // ^D
                if (e.KeyChar == (char)4) {
                    // Only one debug window exists at a time. FormClosed clears the field, so the
                    // next shortcut opens a new one.
                    if (debugForm == null) {
                        debugForm = new global::Machine.Debug.DebugForm();
                        debugForm.FormClosed += delegate(object sender2, FormClosedEventArgs e2) {
                            debugForm = null;
                        };
                        debugForm.Show();
                    }
                }
            };
        }

        /// <summary>
        /// These properties read or write the current machine on each access. Disengaged and
        /// Enabled are write-only.
        /// </summary>
        public static Axes Axes{
            get { return ncPOD.machine.Axes; }
        }

        public static Commands Commands{
            get { return ncPOD.machine.Commands; }
        }

        public static MachineDefinition Definition{
            get { return ncPOD.machine.Definition; }
            internal set { ncPOD.machine.Definition = value; }
        }

        /// <summary>
        /// Custom accessors keep handlers in a private delegate field. Combine and Remove return
        /// new delegates, so the field is reassigned each time.
        /// </summary>
        public static event ActionHandler DefinitionChanged{
            add{
                ncPOD.DefinitionChangedEvent = (ActionHandler) Delegate.Combine(ncPOD.DefinitionChangedEvent, value);
            }
            remove{
                ncPOD.DefinitionChangedEvent = (ActionHandler) Delegate.Remove(ncPOD.DefinitionChangedEvent, value);
            }
        }

        public static bool Disengaged{
            set { ncPOD.machine.Disengaged = value; }
        }

        public static bool InitializeEnabled{
            get { return ncPOD.machine.InitializeEnabled; }
            set { ncPOD.machine.InitializeEnabled = value; }
        }

        /// <summary>
        /// Hands the control and action to the machine. The button, combo box and menu actions in
        /// these controls all go through here.
        /// </summary>
        public static void doAction(Control control, ncPODNamespace.ActionHandler actionHandler) {
            ncPOD.machine.doAction(control, actionHandler);
        }

        public static bool Enabled{
            set { ncPOD.machine.Enabled = value; }
        }

        public static int FRO{
            get { return ncPOD.machine.FRO; }
            set { ncPOD.machine.FRO = value; }
        }

        public static bool IsHomeMonitored{
            get { return ncPOD.machine.IsHomeMonitored; }
            set { ncPOD.machine.IsHomeMonitored = value; }
        }

        public static double JogVelocityFraction{
            get { return ncPOD.machine.JogVelocityFraction; }
            set { ncPOD.machine.JogVelocityFraction = value; }
        }

        /// <summary>
        /// Each call releases the previous script engine (where it is a COM object) and builds a fresh one, so functions
        /// from an earlier script never linger. The script must define scriptLoaded, which runs at
        /// once after the code is added.
        /// </summary>
        public static void loadScript(string script) {
            if (scriptControl != null && System.Runtime.InteropServices.Marshal.IsComObject(scriptControl)) {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(scriptControl);
            }

            scriptControl = new MSScriptControl.ScriptControlClass();
            // AllowUI false stops the script engine from showing its own dialogs.
            scriptControl.AllowUI = false;
            scriptControl.Language = "JScript";
            // Scripts reach the macro methods through the global name ncPOD.
            scriptControl.AddObject("ncPOD", new ncPODForMacros(), false);
            scriptControl.AddCode(script);

            // Run takes its arguments by reference, so an empty array stands for no arguments.
            object[] args = {};
            scriptControl.Run("scriptLoaded", ref args);
        }

        public static Log Log{
            get { return ncPOD.machine.Log; }
        }

        public static bool PartLocationLocked{
            get { return ncPOD.machine.PartLocationLocked; }
            set { ncPOD.machine.PartLocationLocked = value; }
        }

        /// <summary>
        /// Returns the machine's own array, so callers index it directly, as OutputButton does.
        /// </summary>
        public static OutputState[] OutputStates{
            get { return ncPOD.machine.outputStates; }
        }

        public static void StartOperation(Form setForm) {
            // The form is stored first because both handlers below dereference ncPOD.form.
            ncPOD.form = setForm;
            addFormClosingHandler();
            addControlDHandler();

            definitions = new MachineDefinitionsCollection(Application.StartupPath + @"\machine_definitions.dat");
            tools = new ToolDefinitionsCollection(Application.StartupPath + @"\tool_definitions.dat");
            macros = new MacrosCollection(Application.StartupPath + @"\macros.dat");

            Definition = (MachineDefinition)definitions.Default;
            // Forces one status broadcast so all subscribed controls fill in their text and
            // enabled state before any real change arrives.
            machine.SignalStatusChanged();
        }

        public static MachineStatus Status{
            get { return ncPOD.machine.Status; }
        }

        public static event ActionHandler StatusChanged{
            add{
                ncPOD.StatusChangedEvent = (ActionHandler) Delegate.Combine(ncPOD.StatusChangedEvent, value);
            }
            remove{
                ncPOD.StatusChangedEvent = (ActionHandler) Delegate.Remove(ncPOD.StatusChangedEvent, value);
            }
        }

        public static ToolDefinition Tool{
            get { return ncPOD.machine.Tool; }
            internal set { ncPOD.machine.Tool = value; }
        }

        // Pass-throughs to the machine and its NcPODDevice
        internal static Alerts Alerts {
            get { return machine.Alerts; }
        }

        /// <summary>
        /// Used by the form-closing handler, the stop button and the macro API.
        /// </summary>
        internal static void eStop() {
            machine.eStop();
        }

        internal static NcPODFirmwareStatus firmwareStatus {
            get { return machine.ncPOD.firmwareStatus; }
        }

        internal static NcPODLoaderStatus loaderStatus {
            get { return machine.ncPOD.loaderStatus; }
        }

        internal static void runMacro(Macro macro) {
            machine.Commands.Macro.Run(macro);
        }

        internal static void setPositionToZero(int axisId) {
            machine.ncPOD.setPositionToZero(axisId);
        }

        internal static void setPositionsToZero() {
            machine.ncPOD.setPositionsToZero();
        }

        internal static void zeroSdCard() {
            machine.zeroSdCard();
        }

        /// <summary>
        /// Runs on first use of any ncPOD member, so the machine exists before any control reads
        /// Axes or subscribes to StatusChanged.
        /// </summary>
        static ncPOD() {
            machine = new Machine(new MachineDefinition(3));
            machine.DefinitionChanged += delegate(object sender, EventArgs e) {
                // The null checks skip raising the event when nothing has subscribed yet.
                if (ncPOD.DefinitionChangedEvent != null) {
                    ncPOD.DefinitionChangedEvent();
                }
            };
            machine.StatusChanged += delegate(object sender, EventArgs e) {
                if (ncPOD.StatusChangedEvent != null) {
                    ncPOD.StatusChangedEvent();
                }
            };
        }

    }
}
