/*
 * Windows Forms controls that show and edit the machine's saved items and status.
 * SaveableItemsComboBox lists a SaveableItemsCollection's names in sorted order, keeps a selected
 * object in step with the selected name, saves the collection and rebuilds the list whenever the
 * collection raises Changed, and edits items on a copy in a modeless PropertyGrid dialog that
 * stores the copy only on Save. The definition, macro and tool boxes supply the collection and
 * rebuild their context menu each time it opens, running each action through ncPOD.doAction. The
 * status label, drop-down button and progress bar refresh from ncPOD.StatusChanged, and
 * DebugControl appends new log entries on each status change.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ncPOD_Sdk
{
    /// <summary>
    /// Abstract base class for MachineDefinition and Macro comboBoxes.
    /// </summary>
    public abstract class SaveableItemsComboBox : MachineComboBox
    {
        /// <summary>
        /// Kept so RemoveDependencies can unsubscribe the same delegate from collection.Changed.
        /// </summary>
        private System.EventHandler changedHandler;
        /// <summary>
        /// Makes the first statusChanged call do the one-time selection, subscription and fill.
        /// </summary>
        private bool                initialized = false;
        private bool                permitChangesToFactorySettings;
        
        #region        To complete derivation

        /// <summary>
        /// Read on every access, including subscribe and unsubscribe, so it has to return the same
        /// collection each time for RemoveDependencies to detach the handler.
        /// </summary>
        internal abstract
            ncPODNamespace.SaveableItemsCollection
                                collection { get; }
        
        #endregion     To complete derivation

        /// <summary>
        /// Setting the selection also moves the combo box to the item's name; derived boxes
        /// override the setter to react further.
        /// </summary>
        internal virtual ncPODNamespace.SaveableItem SelectedObject
        {
            get { return selectedObject; }
            set {
                selectedObject = value;
                updateComboBoxSelection();
            }
        }
        /// <summary>
        /// Handles every collection Changed event: saves the collection to its file, then rebuilds
        /// the list, which drops the selection if the item is gone.
        /// </summary>
        protected void collectionChanged()
        {
            collection.writeToFile();
            updateComboBox();
        }
        /// <summary>
        /// Asks for confirmation by name and deletes only on OK, returning whether it deleted so
        /// callers can clear anything that pointed at the item; the menus enable it only while
        /// something is selected.
        /// </summary>
        protected bool deleteSelectedObject()
        {
            string    question    = string.Format("Delete {0}?", SelectedObject.Name);
            bool      doit        = MessageBox.Show(question, question,
                                                MessageBoxButtons.OKCancel)
                                            == DialogResult.OK;
            if (doit)
            {
                SelectedObject.delete();
            }
            return doit;
        }
        internal void editObject(ncPODNamespace.SaveableItem item)
        {
            editObject(item, delegate(){});
        }
        internal void editObject(ncPODNamespace.SaveableItem item,
                                 ActionHandler               afterSaveDelegate)
        {
            // The grid edits a copy whose Collection is cleared, and the stored item is replaced
            // only when Save writes the copy into the collection under its name.
            ncPODNamespace.SaveableItem         copy        = item.copySaveableItem();
                                                copy.Collection = null;
            Form              dialog      = new Form();
            TableLayoutPanel    tlp         = new TableLayoutPanel();
            dialog.Controls.Add(tlp);
            tlp.Dock                        = DockStyle.Fill;
            tlp.ColumnCount                 = 1;
            tlp.ColumnStyles.   Add(new ColumnStyle());
            tlp.RowCount                    = 2;
            // Row 0 takes all spare height for the property grid; row 1 is sized to the button
            // row.
            tlp.RowStyles.      Add(new RowStyle(SizeType.Percent, 100.0f));
            tlp.RowStyles.      Add(new RowStyle());
            PropertyGrid  pg  = new PropertyGrid();
            tlp.Controls.   Add(pg);
            pg.Dock                         = DockStyle.Fill;
            pg.SelectedObject               = copy;
            pg.PropertySort                 = PropertySort.Alphabetical;
            dialog.Text                     = copy.Name;
            TableLayoutPanel    tlpb        = new TableLayoutPanel();
            tlp.Controls.   Add(tlpb);
            tlpb.Dock                       = DockStyle.Fill;
            tlpb.ColumnCount                = 2;
            tlpb.ColumnStyles.  Add(new ColumnStyle());
            tlpb.ColumnStyles.  Add(new ColumnStyle());
            tlpb.RowCount                   = 1;
            tlpb.RowStyles.     Add(new RowStyle());
            // Keeps the title on the name being typed; Save unsubscribes it before the copy is
            // stored.
            System.EventHandler         nameChangedHandler      =
                delegate (object sender, EventArgs e) {
                    dialog.Text = copy.Name;
                };
            copy.NameChanged += nameChangedHandler;                                     
            Button buttonSave       = new Button();
            tlpb.Controls.  Add(buttonSave);
            buttonSave.AutoSize     = true;
            buttonSave.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            buttonSave.Text         = "Save";
            // Save rejects a blank name and, unless factory changes are permitted, the name
            // "Factory Settings"; otherwise the copy is stored under its current name.
            buttonSave.Click       += delegate (object sender, EventArgs e) {
                if (copy.Name == "")
                {
                    MessageBox.Show("Name cannot be blank");
                    return;
                }
                if (!PermitChangesToFactorySettings && copy.Name == "Factory Settings")
                {
                    MessageBox.Show("Name cannot be \"Factory Settings\"");
                    return;
                }
                copy.NameChanged            -= nameChangedHandler;
                // Assigns the field rather than SelectedObject, so a derived setter such as the
                // definition box's does not run here; afterSaveDelegate is where callers do that
                // work.
                selectedObject               = copy;
                collection[copy.Name]        = copy;
                // Marks this close as intended so FormClosing does not ask again.
                closing                      = true;
                dialog.Close();
                // Runs after the dialog has been closed and the copy stored.
                afterSaveDelegate();
            };
            Button buttonDiscard    = new Button();
            tlpb.Controls.  Add(buttonDiscard);
            buttonDiscard.AutoSize      = true;
            buttonDiscard.AutoSizeMode  = AutoSizeMode.GrowAndShrink;
            buttonDiscard.Text          = "Discard Changes";
            buttonDiscard.Click        += delegate (object sender, EventArgs e) {
                string  question    = "Discard Changes?";
                if (MessageBox.Show(question, question,
                                    MessageBoxButtons.OKCancel)
                    == DialogResult.OK)
                {
                    closing         = true;
                    dialog.Close();
                }
            };
            // A close by other means asks first and cancels on anything but OK; the flag is
            // cleared on every close attempt, so the next dialog starts unmarked.
            dialog.FormClosing         +=
                delegate (object sender, FormClosingEventArgs e) {
                    if (!closing)
                    {
                        string  question    = "Discard Changes?";
                        if (MessageBox.Show(question, question,
                                            MessageBoxButtons.OKCancel)
                            != DialogResult.OK)
                        {
                            e.Cancel        = true;
                        }
                    }
                    closing             = false;
                };
            // Shown modeless, so editObject returns before the user saves; afterSaveDelegate is
            // the only way callers act on the saved result.
            dialog.TopMost      = true;
            dialog.Show();
        }
        protected virtual void menuOpening(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }
        /// <summary>
        /// Name shown when nothing is selected; the base returns null, which leaves the list
        /// without a selection.
        /// </summary>
        protected virtual string nullSelectionName
        {
            get { return null; }
        }
        /// <summary>
        /// The first call selects the collection's default, subscribes to Changed and fills the
        /// list; exceptions from that first fill are swallowed and the control stays as it is.
        /// </summary>
        protected override void statusChanged()
        {
            base.statusChanged();
            if (!initialized)
            {
                initialized = true;
                selectedObject = collection.Default;
                changedHandler = delegate (object sender, EventArgs e) {
                    collectionChanged();
                };
                collection.Changed  += changedHandler;
                try
                {
                    updateComboBox();
                }
                catch
                {
                }
            }
        }
        protected void updateComboBox()
        {
            // A selection no longer in the collection is cleared through the SelectedObject
            // setter, so derived boxes also see the change.
            if (!collection.Contains(SelectedObject))
            {
                SelectedObject          = null;
            }
            this.Items.Clear();
            List<string> names = new List<string>(collection.Names);
                         // Names are sorted with the default string comparison, independent of the
                         // collection's order.
                         names.Sort();
            foreach (string name in names)
            {
                this.Items.Add(name);
            }
            updateComboBoxSelection();
        }
        protected void updateComboBoxSelection()
        {
            string    selectedObjectName      = (SelectedObject == null ?
                                                     nullSelectionName
                                                   : SelectedObject.Name);
            // Assigned only on a real change; when it does raise SelectedValueChanged, the handler
            // finds the names equal and does nothing.
            if ((string)SelectedItem != selectedObjectName)
            {
                SelectedItem                = selectedObjectName;
            }
        }
        internal SaveableItemsComboBox()
        {
            // DropDownList allows only listed names to be chosen, with no typed text.
            this.DropDownStyle      = ComboBoxStyle.DropDownList;
            this.FormattingEnabled  = true;
            this.Size               = new System.Drawing.Size(150, this.Size.Height);
            this.ContextMenuStrip   = new ContextMenuStrip();
            this.ContextMenuStrip.Opening       +=
                new System.ComponentModel.CancelEventHandler(this.menuOpening);
            // A name picked by the user is looked up in the collection and becomes SelectedObject;
            // the comparison stops the round trip when the change came from
            // updateComboBoxSelection.
            this.SelectedValueChanged          +=
                delegate (object sender, EventArgs e) {
                    string    selectedName      = (string)SelectedItem;
                    if (selectedName != (SelectedObject == null ?
                                                null : SelectedObject.Name))
                    {
                        SelectedObject        = (selectedName == null ?
                                                     null : collection[selectedName]);
                    }
                };
        }
        /// <summary>
        /// Detaches from collection.Changed so the collection stops calling back into this control.
        /// </summary>
        public override void RemoveDependencies()
        {
            base.RemoveDependencies();
            collection.Changed  -= changedHandler;
        }
        [System.ComponentModel.Category("ncPOD")]
        public bool PermitChangesToFactorySettings
        {
            get { return permitChangesToFactorySettings; }
            set { permitChangesToFactorySettings = value; }
        }
        /// <summary>
        /// Shared by every edit dialog this control opens; it is set on Save or Discard and reset
        /// once the close it marks has run.
        /// </summary>
        private bool                closing                 = false;
        /// <summary>
        /// Backing field for SelectedObject; editObject's Save and the derived setter assign it
        /// directly.
        /// </summary>
        internal ncPODNamespace.SaveableItem    selectedObject;
    }
            /// <summary>
            /// Manage the active MachineDefinition.
            /// </summary>
    public class MachineDefinitionComboBox : SaveableItemsComboBox
    {
        #region Database access

        #region        Definition Properties

        internal override ncPODNamespace.SaveableItemsCollection
                                collection
        {
            // Lists the machine definitions.
            get { return ncPOD.definitions; }
        }
        #endregion     Definition Properties

        #endregion Database access
        #region Event handling

        /// <summary>
        /// Rebuilt on each opening so the Enabled states match the current selection; each Enabled
        /// assignment applies to the item added just before it.
        /// </summary>
        protected override void menuOpening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ContextMenuStrip            cms         = this.ContextMenuStrip;
            cms.Items.Clear();
            cms.Items.Add("Create new definition", null,
                          delegate (object sender2, EventArgs e2) {
                              ncPOD.doAction(this, delegate () {
                                  editObject(collection.createNewItem(),
                                      new ActionHandler(delegate()
                                          {
                                              // Once a new definition is saved, it is both the
                                              // selection and the active definition.
                                              ncPOD.Definition    = (ncPODNamespace.MachineDefinition)SelectedObject;
                                          }));
                              });
                          });
            cms.Items.Add("Edit", null,
                          delegate (object sender2, EventArgs e2) {
                              ncPOD.doAction(this, delegate () {
                                  // The active definition is replaced by the saved copy only if
                                  // the edited item was the active one, compared by reference, so
                                  // another item with the same name does not count.
                                  ncPODNamespace.SaveableItem previous = SelectedObject;
                                  editObject(SelectedObject,
                                      new ActionHandler(delegate()
                                          {
                                              if (previous != null
                                                  &&
                                                  object.ReferenceEquals(previous, ncPOD.Definition))
                                              {
                                                  ncPOD.Definition
                                                                  = (ncPODNamespace.MachineDefinition)SelectedObject;
                                              }
                                          }));
                              });
                          });
            cms.Items[cms.Items.Count - 1].Enabled  =    (SelectedObject != null);
            cms.Items.Add("Delete", null,
                          delegate (object sender2, EventArgs e2) {
                              ncPOD.doAction(this, delegate() { deleteSelectedObject(); });
                          });
            // "Factory Settings" can be deleted only when changes to factory settings are
            // permitted.
            cms.Items[cms.Items.Count - 1].Enabled  =    (SelectedObject != null)
                                                      && (   PermitChangesToFactorySettings
                                                          || (SelectedObject.Name != "Factory Settings"));
            e.Cancel                    = false;
        }
        protected override string nullSelectionName
        {
            // With nothing selected the list shows "Factory Settings".
            get { return "Factory Settings"; }
        }
        /// <summary>
        /// Overrides only the setter; every selection change, including the clear in
        /// updateComboBox, also becomes the active definition, so clearing the selection sets it to
        /// null.
        /// </summary>
        internal override ncPODNamespace.SaveableItem SelectedObject
        {
            set {
                selectedObject      = value;
                updateComboBoxSelection();
                ncPOD.Definition    = (ncPODNamespace.MachineDefinition)SelectedObject;
            }
        }

        protected override void statusChanged()
        {
            base.statusChanged();
            // Disabled whenever notBusyForNewDefinition says the definition must not change now.
            this.Enabled    = ncPOD.Status.notBusyForNewDefinition();
        }

        #endregion Event handling
    }

            /// <summary>
            /// Manage the active Macro.
            /// </summary>
    public class MacrosComboBox : SaveableItemsComboBox
    {
        #region Database access

        #region        Macro Properties

        internal override ncPODNamespace.SaveableItemsCollection
                                collection
        {
            // Lists the saved macros.
            get { return ncPOD.macros; }
        }
        #endregion     Macro Properties

        #endregion Database access
        #region Event handling

        /// <summary>
        /// Same rebuild pattern as the definition menu; Run also needs the jog command to report
        /// ready.
        /// </summary>
        protected override void menuOpening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ContextMenuStrip            cms         = this.ContextMenuStrip;
            cms.Items.Clear();
            cms.Items.Add("Create new macro", null,
                          delegate (object sender2, EventArgs e2) {
                              ncPOD.doAction(this, delegate () {
                                  // The one-argument overload passes an empty after-save action,
                                  // since nothing depends on which macro is active.
                                  editObject(collection.createNewItem());
                              });
                          });
            cms.Items.Add("Edit", null,
                          delegate (object sender2, EventArgs e2) {
                              ncPOD.doAction(this, delegate () {
                                  editObject(SelectedObject);});
                          });
            cms.Items[cms.Items.Count - 1].Enabled  =    (SelectedObject != null);
            cms.Items.Add("Delete", null,
                          delegate (object sender2, EventArgs e2) {
                              ncPOD.doAction(this, delegate() { deleteSelectedObject(); });
                          });
            cms.Items[cms.Items.Count - 1].Enabled  =    (SelectedObject != null);
            // A "-" entry becomes a separator between editing and running.
            cms.Items.Add("-");
            cms.Items.Add("Run", null,
                          delegate (object sender2, EventArgs e2) {
                              ncPOD.doAction(this, delegate() {
                                  ncPOD.runMacro((ncPODNamespace.Macro)SelectedObject);});
                          });
            cms.Items[cms.Items.Count - 1].Enabled = (SelectedObject != null) && ncPOD.Commands.Jog.IsReady;
            e.Cancel                    = false;
        }
        #endregion Event handling
    }

            /// <summary>
            /// Manage the active Tool.
            /// </summary>
    public class ToolsComboBox : SaveableItemsComboBox
    {
        #region Database access

        #region        Tool Properties

        internal override ncPODNamespace.SaveableItemsCollection
                                collection
        {
            // Lists the tool definitions.
            get { return ncPOD.tools; }
        }
        #endregion     Tool Properties
        #endregion Database access.

        #region Event handling
        protected override void menuOpening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ContextMenuStrip            cms         = this.ContextMenuStrip;
            cms.Items.Clear();
            cms.Items.Add("Create new tool", null,
                          delegate (object sender2, EventArgs e2) {
                              ncPOD.doAction(this, delegate () {
                                  editObject(collection.createNewItem());
                              });
                          });
            cms.Items.Add("Edit", null,
                          delegate (object sender2, EventArgs e2) {
                              ncPOD.doAction(this, delegate () {
                                  // As with definitions, the saved copy becomes the current tool
                                  // only if the edited item was the current tool by reference.
                                  ncPODNamespace.SaveableItem previous  = SelectedObject;
                                  editObject(SelectedObject,
                                      delegate() {
                                          if (   previous != null
                                              && object.ReferenceEquals(previous, ncPOD.Tool))
                                          {
                                              ncPOD.Tool    = (ncPODNamespace.ToolDefinition)SelectedObject;
                                          }
                                      });
                              });
                          });
            cms.Items[cms.Items.Count - 1].Enabled  =    (SelectedObject != null);
            cms.Items.Add("Delete", null,
                          delegate (object sender2, EventArgs e2) {
                              ncPOD.doAction(this, delegate () {
                                  // Captured before deleting, because a collection change can
                                  // clear SelectedObject through updateComboBox; the current tool
                                  // is cleared only if it was the deleted item.
                                  ncPODNamespace.SaveableItem   backup    = SelectedObject;
                                  if (deleteSelectedObject())
                                  {
                                      if (object.ReferenceEquals(backup, ncPOD.Tool))
                                      {
                                          ncPOD.Tool        = null;
                                      }
                                  }
                              });
                          });
            cms.Items[cms.Items.Count - 1].Enabled  =    (SelectedObject != null);
            cms.Items.Add("-");
            cms.Items.Add("View Tool", null,
                          delegate (object sender2, EventArgs e2) {
                              // Makes the selection the current tool without opening the editor.
                              ncPOD.doAction(this, delegate() { ncPOD.Tool    = (ncPODNamespace.ToolDefinition)SelectedObject;});
                          });
            cms.Items[cms.Items.Count - 1].Enabled = (SelectedObject != null);
            e.Cancel                    = false;
        }
        #endregion Event handling
    }

        /// <summary>
        /// The status bar alert widget.
        /// </summary>
    public class MachineAlertsStatusLabel : ToolStripStatusLabel
    {
        #region Event handling

        /// <summary>
        /// Copies the alert text and colour only when they differ from what is shown.
        /// </summary>
        private void statusChanged()
        {
            if (this.Text != ncPOD.Alerts.Text)
            {
                Text        = ncPOD.Alerts.Text;
            }
            if (this.BackColor != ncPOD.Alerts.Color)
            {
                BackColor   = ncPOD.Alerts.Color;
            }
        }
        #endregion Event handling

        public MachineAlertsStatusLabel()
        {
            // Refreshes on every status change raised by ncPOD.
            ncPOD.StatusChanged += new ActionHandler(statusChanged);
            this.Font            = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold);
        }
    }

        /// <summary>
        /// The status bar About and help box.
        /// </summary>
    public class MachineToolStripDropDownButton : ToolStripDropDownButton
    {
        #region Event handling

        /// <summary>
        /// The menu-item array last shown; a rebuild is triggered by a new array reference, not by
        /// changed contents.
        /// </summary>
        private System.Windows.Forms.ToolStripItem[]    current     = null;

        private void statusChanged()
        {
            if (!object.ReferenceEquals(ncPOD.Alerts.MenuItems, current))
            {
                current                 = ncPOD.Alerts.MenuItems;
                // A rebuild clears the menu, re-adds the alert items with a separator when there
                // are any, and ends with About.
                this.DropDownItems.Clear();
                if (ncPOD.Alerts.MenuItems != null)
                {
                    this.DropDownItems.AddRange(ncPOD.Alerts.MenuItems);
                    this.DropDownItems.Add("-");
                }
                this.DropDownItems.Add("About", null,
                    delegate (object sender, EventArgs e) {
                        ncPOD.doAction(null,
                            delegate () {
                                ncPODControlPanel.AboutForm    aboutForm   = new ncPODControlPanel.AboutForm();
                                // If reading the status or filling the labels throws, the form is
                                // still shown.
                                try
                                {
                                    // Splits the four-digit firmware number into decimal digits:
                                    // 2135 gives 2, 1, 3 and 5, shown as 2.1.3.5.
                                    int                         firmVer     = ncPOD.firmwareStatus.firmwareVersion;
                                    int                         verNumber   = firmVer / 1000;
                                                                firmVer    -= verNumber * 1000;
                                    int                         verPart     = firmVer / 100;
                                                                firmVer    -= verPart * 100;
                                    int                         verInc      = firmVer / 10;
                                                                firmVer    -= verInc * 10;
                                    int                         verReg      = firmVer;
                                                                aboutForm.lblSerialNumber.Text   = string.Format("Serial Number {0}", ncPOD.loaderStatus.hardwareSerialNumber.ToString());
                                                                aboutForm.lblFirmVersion.Text    = string.Format("Firmware Version {0}.{1}.{2}.{3}", verNumber, verPart, verInc, verReg); 
                                }
                                catch {}
                                aboutForm.Show();
                            });
                    });
            }
        }
        #endregion Event handling

        public MachineToolStripDropDownButton()
        {
            ncPOD.StatusChanged += new ActionHandler(statusChanged);
        }
    }

        /// <summary>
        /// Shows the progress of a firmware update, compile, SD card run or template run.
        /// </summary>
    public class MachineToolStripProgressBar : ToolStripProgressBar
    {
        #region Event handling

        private void statusChanged()
        {
            // Shows the first running command in this order: firmware update, compile, SD card
            // run, template run; 0 when none runs.
            if (ncPOD.Commands.UpdateFirmware.IsRunning)
            {
                Value                   = ncPOD.Commands.UpdateFirmware.PercentComplete;
            }
            else if (ncPOD.Commands.CompileToSdCard.IsRunning)
            {
                Value                   = ncPOD.Commands.CompileToSdCard.PercentComplete;
            }
            else if (ncPOD.Commands.RunSdCard.IsRunning)
            {
                Value                   = ncPOD.Commands.RunSdCard.PercentComplete;
            }
            else if (ncPOD.Commands.RunTemplate.IsRunning)
            {
                Value                   = ncPOD.Commands.RunTemplate.PercentComplete;
            }
            else
            {
                Value                   = 0;
            }
        }
        #endregion Event handling

        public MachineToolStripProgressBar()
        {
            ncPOD.StatusChanged += new ActionHandler(statusChanged);
        }
    }

    #region Debug
    ///<summary>
    ///Debugging help.
    ///</summary>
    class DebugControl : MachinePanel
    {
        private System.Windows.Forms.ListBox     logListBox;
        /// <summary>
        /// Serial number of the first log entry not yet added to the list.
        /// </summary>
        private int                 nextSerialNumber    = 0;
        #region Event handling
        protected override void statusChanged()
        {
            base.statusChanged();
            // Adds only entries from nextSerialNumber on, then moves it to the log's next number,
            // so later calls start after what was already added.
            foreach (ncPODNamespace.LogEntry  logEntry in ncPOD.Log.from(this.nextSerialNumber))
            {
                logListBox.Items.Add(logEntry);
            }
            nextSerialNumber    = ncPOD.Log.NextSerialNumber;
        }
        #endregion Event handling

        #region Construction

        internal DebugControl()
        {
            initialize();
        }

        private void initialize()
        {
            TableLayoutPanel    tlp         = new TableLayoutPanel();
            this.Controls.Add(tlp);
            // Layout is suspended while controls are added and resumed at the end without forcing
            // an immediate layout pass.
            tlp.SuspendLayout();
            tlp.ColumnCount                 = 1;
            tlp.ColumnStyles.   Add(new ColumnStyle());
            tlp.Dock                        = DockStyle.Fill;
            tlp.RowCount                    = 2;
            tlp.RowStyles.      Add(new RowStyle());
            tlp.RowStyles.      Add(new RowStyle());
            System.Windows.Forms.Label   label1   = new CoordinateLabel();
            // Label in row 0, button in row 1, log list below them.
            tlp.Controls.   Add(label1,      0, 0);
            label1.AutoSize                 = true;
            label1.Text                     = "Debug";
            Button              button      = new Button();
            tlp.Controls.   Add(button,      0, 1);
            button.AutoSize                 = true;
            button.Text                     = "Zero SD Card";
            button.Click                   += delegate (object sender, EventArgs e) {
                ncPOD.zeroSdCard();
            };

            #region Logging to the debug panel

            logListBox                              = new ListBox();
            tlp.Controls.   Add(logListBox,  0, 2);
            logListBox.Dock                         = DockStyle.Fill;
            logListBox.Font                         = new System.Drawing.Font("Courier New", 12);
            logListBox.HorizontalScrollbar          = true;
            // Clears the list only; nextSerialNumber is not reset, so cleared entries do not come
            // back.
            logListBox.DoubleClick                 += delegate (object sender, EventArgs e) {
                                                              logListBox.Items.Clear();
                                                       };
            #endregion Logging to the debug panel


            tlp.ResumeLayout(false);
        }
        #endregion Construction

    }
    #endregion Debug
}
