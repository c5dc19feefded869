/*
 * Runs either a backup of the open Access database's objects into an archive folder or a restore
 * of objects from that folder, with the mode fixed by Init. Init subscribes the form to the
 * agent's progress event, lists the folder's files in the log, and fills the object list from the
 * open database or from the folder. The Run button turns the selected list entries back into
 * object infos and passes them to the agent on a BackgroundWorker. The agent's Cancelled, Failed
 * and ErrorMessage values are copied into form fields, and the completion handler reads them to
 * report the outcome. Init must run before the form is shown, because every handler casts _agent
 * according to the mode it stores.
 */
using SelbeRia.ZALVOVAN.Utilities;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Access.PowerTools.AbstractionLayer;
using Access.PowerTools.Utilities;
using Access.PowerTools.Settings;
using Access.PowerTools.Database.Restore.Plug_In;
using Access.PowerTools.Database.BackUp.Plug_In;

namespace Access.PowerTools.GUI
{
 
    public partial class BackupRestoreForm : Form
    {
        /// <summary>
        /// Mode set by Init. True means backup, with _agent used as a BackUpAgent. False means
        /// restore, with _agent used as a RestoreAgent.
        /// </summary>
        bool _backUp;
        /// <summary>
        /// Held as object and cast with 'as' at each use, so its runtime type must match _backUp; a
        /// mismatched cast yields null.
        /// </summary>
        object _agent;
        /// <summary>
        /// Folder used by the file listing, the object list in restore mode, the description and
        /// the agent call. archiveFolderChanged keeps it in step with txtArchiveFolder.
        /// </summary>
        string _archiveFolder;
        /// <summary>
        /// Init sets this to -1. It is replaced only by a value in 1..2048 taken from the suffix
        /// box, and is then passed to RestoreDatabase.
        /// </summary>
        int _accessFormItemSuffix;
        /// <summary>
        /// Either "Backup" or "Restore". It is used in the start and finish log lines and in the
        /// closing message box.
        /// </summary>
        string _currentOperationName;
        /// <summary>
        /// Outcome flags and message. The worker writes them from the agent after the agent call,
        /// or worker_RunWorkerCompleted writes them when the worker threw. backupRestoreFinished
        /// reads them.
        /// </summary>
        bool _operationCancelled;
        bool _operationFailed;
        string _errorMessage;

        /// <summary>
        /// Built in cmdRun_Click from the selected list entries before the worker starts, then read
        /// by the worker.
        /// </summary>
        List<AccessDatabaseObjectInfo> _selectedObjects;
        
        public BackupRestoreForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each call adds another ReportProgressStatus subscription to the agent's event, so it is
        /// meant to be called once per form.
        /// </summary>
        public void Init(bool backUp, object agent, string archiveFolder)
        {
            _backUp = backUp;
            _agent = agent;
            _archiveFolder = archiveFolder;
            _accessFormItemSuffix = -1;
            if (_backUp)
            {
                (_agent as BackUpAgent).ReportProgressStatus += new EventHandler<Access.PowerTools.Utilities.RunProgressEventArgs>(ReportProgressStatus);
            }
            else
            {
                (_agent as RestoreAgent).ReportProgressStatus += new EventHandler<Access.PowerTools.Utilities.RunProgressEventArgs>(ReportProgressStatus);
            }
            // When this changes the text, TextChanged runs archiveFolderChanged with _backUp and
            // _archiveFolder already set. Its listing may find no folder yet, because the folder
            // is created just below.
            txtArchiveFolder.Text = archiveFolder;

            txtLog.Text = "";
            // Created here so the listing below and a restore-mode object list both find an
            // existing folder.
            if (!System.IO.Directory.Exists(archiveFolder))
            {
                System.IO.Directory.CreateDirectory(archiveFolder);
            }
            // Clears whatever the TextChanged handler wrote, so the file listing appears only
            // once.
            clearLog();
            listArchiveFolderFiles(archiveFolder);

            if (_backUp)
            {
                chkCompactCurrentDb.Visible = false;
                lblFormItemSuffixToSet.Visible = false;
                txtFormItemSuffixToSet.Visible = false;

                chkClearBackUpFolder.Checked = false;
                this.Text = Access.PowerTools.Settings.Globals.MESSAGE_CAPTION + " - Backup";
                cmdRun.Text = "&Run BackUp";
                grpObjectsToBackup.Text = "Select Objects to Backup";
            }
            else
            {
                // In restore mode the compact box takes the place of the hidden clear-folder box.
                chkCompactCurrentDb.Left = chkClearBackUpFolder.Left;
                chkCompactCurrentDb.Top = chkClearBackUpFolder.Top;

                chkClearBackUpFolder.Visible = false;
                chkCompactCurrentDb.Visible = true;

                this.Text = Globals.MESSAGE_CAPTION + " - Restore";
                cmdRun.Text = "&Run Restore";
                grpObjectsToBackup.Text = "Select Objects to Restore";
            }
            // showDescription reads cmdRun.Text, so it must come after the button caption is set
            // above.
            showDescription();
            listObjects(_backUp);
        }


        /// <summary>
        /// Appends a header, a blank line and a numbered list of the paths from Directory.GetFiles
        /// to the log. It does nothing if the folder is missing. For example, two files give "...
        /// has 2 files:" followed by "01. path" and "02. path".
        /// </summary>
        private void listArchiveFolderFiles(string archiveFolder)
        {
            if (!System.IO.Directory.Exists(archiveFolder))
            {
                return;
            }
            string[] fileNames = System.IO.Directory.GetFiles(archiveFolder);
            int filesCount = 0;
            if (fileNames != null)
            {
                filesCount = fileNames.Length;
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendLine(string.Format("Archive Folder '{0}' has {1} files:", archiveFolder, filesCount));
            sb.AppendLine("");
            if (filesCount > 0)
            {
                int i = 0;
                foreach(string s in fileNames)
                {
                    i++;
                    // {0:00} pads the counter to two digits, so 7 shows as "07" and 123 shows as
                    // "123".
                    sb.AppendLine(string.Format("{0:00}. {1}", i, s));
                }

            }
            addText(sb.ToString());
        }

        private void clearLog()
        {
            txtLog.Text = "";
        }

        private void addText(string text)
        {
            // The newline goes before the text, so the first append after clearLog starts on the
            // log's second line.
            txtLog.Text = txtLog.Text + Environment.NewLine + text;
        }


        /// <summary>
        /// The list holds ObjectTypeAndName strings, not objects. cmdRun_Click rebuilds
        /// AccessDatabaseObjectInfo values from these same strings.
        /// </summary>
        private void listObjects(bool backupFlag)
        {
            if (backupFlag)
            {
                lstObjects.Items.Clear();
                // Backup offers every object of the database currently open in Access.
                AccessApplication accessApplication = new AccessApplication();
            
            
                foreach (AccessDatabaseObjectInfo accessDatabaseObjectInfo in  accessApplication.CurrentDatabase.AllObjects)
                {
                    lstObjects.Items.Add(accessDatabaseObjectInfo.ObjectTypeAndName);
                }
            }
            else
            {
                lstObjects.Items.Clear();
                
                if (!System.IO.Directory.Exists(_archiveFolder))
                {
                    return;
                }

                // Restore offers only the objects that RestoreAgent finds in the archive folder's
                // files.
                List<AccessDatabaseObjectInfo> objectsList = RestoreAgent.GetObjectsListFromArchiveFolder(_archiveFolder);

                foreach (AccessDatabaseObjectInfo accessDatabaseObjectInfo in objectsList)
                {
                    lstObjects.Items.Add(accessDatabaseObjectInfo.ObjectTypeAndName);
                }
            }
        }

        /// <summary>
        /// The "&amp;" is removed because it marks the access key in the button caption and is not
        /// shown as text.
        /// </summary>
        private void showDescription()
        {
            if (_backUp)
            {
                txtDescription.Text = string.Format("[{0}] button will backup currently selected database objects into '{1}' folder", cmdRun.Text.Replace("&", ""), _archiveFolder);
            }
            else
            {
                txtDescription.Text = string.Format("[{0}] button will restore database objects from '{1}' folder files. ATTENTION: existing objects will be replaced with their contents from source files.", cmdRun.Text.Replace("&", ""), _archiveFolder);
            }
        }

        /// <summary>
        /// Runs a backup or a restore, as the mode is. The flags are reset first because the worker
        /// only overwrites them when the agent call returns.
        /// </summary>
        private void cmdRun_Click(object sender, EventArgs e)
        {
            _operationCancelled = false;
            _operationFailed = false;
            _errorMessage = "";

            if (lstObjects.SelectedItems == null || lstObjects.SelectedItems.Count <= 0)
            {
                Utilities.Dialogs.ShowErrorMessage("There are no any objects selected to " + (_backUp ? "Backup" : "Restore"));
                return;
            }
            try
            {

                _selectedObjects = new List<AccessDatabaseObjectInfo>();
                // Each item is cast to string, which holds because listObjects adds only strings.
                foreach (string item in lstObjects.SelectedItems)
                {
                    AccessDatabaseObjectInfo accessDatabaseObjectInfo = new AccessDatabaseObjectInfo(item);
                    _selectedObjects.Add(accessDatabaseObjectInfo);
                }



                // Restore needs an existing folder. The ApplicationException is caught below and
                // shown as an error box.
                if (!_backUp)
                {
                    if (!System.IO.Directory.Exists(_archiveFolder))
                    {
                        throw new ApplicationException(string.Format("Archive folder '{0}' doesn't exist", _archiveFolder));
                    }
                }
                if (!_backUp)
                {
                    
                    // An empty box leaves _accessFormItemSuffix unchanged. For example, "abc" gets
                    // the non-numeric warning, "0" or "3000" gets the range warning, and "12" is
                    // stored.
                    if (!string.IsNullOrEmpty(txtFormItemSuffixToSet.Text))
                    {
                        int accessFormItemSuffix;
                        if (!int.TryParse(txtFormItemSuffixToSet.Text, out accessFormItemSuffix))
                        {
                            Utilities.Dialogs.ShowWarningMessage(string.Format("Non numeric value form MS Access Form ItemSuffix = '{0}'", txtFormItemSuffixToSet.Text));
                            // These early returns come before any control is changed, so Run stays
                            // enabled and no worker starts.
                            return;
                        }
                        if (accessFormItemSuffix <= 0 || accessFormItemSuffix > 2048)
                        {
                            Utilities.Dialogs.ShowWarningMessage(string.Format("MS Access Form ItemSuffix's value should be between 1 and 2048", txtFormItemSuffixToSet.Text));
                            return;
                        }

                        _accessFormItemSuffix = accessFormItemSuffix;
                    }
                }
                System.Threading.Thread.Sleep(100);

                _currentOperationName = "Backup";
                if (!_backUp)
                {
                    _currentOperationName = "Restore";
                }
                started(_currentOperationName);
                
                txtLog.Text = "";

                // Refresh paints the Cancel button right away, before the worker starts. Run stays
                // disabled until the worker has finished.
                cmdRun.Enabled = false;
                cmdCancel.Visible = true;
                cmdCancel.Refresh();

                // Returns at once. The worker's completion handler later re-enables Run and hides
                // Cancel.
                runBackupRestoreThread();
            }



            catch (ApplicationException ex)
            {
                // Puts the controls back in their idle state, because the exception may come after
                // Run was disabled and Cancel shown.
                cmdRun.Enabled = true;
                cmdCancel.Visible = false;
                this.Cursor = Cursors.Default;

                Utilities.Dialogs.ShowErrorMessage(ex.Message);
            }
            catch (Exception ex)
            {
                cmdRun.Enabled = true;
                cmdCancel.Visible = false;
                this.Cursor = Cursors.Default;
                Utilities.Dialogs.ShowErrorMessage(ex.Message);
            }

        }

        /// <summary>
        /// Runs on the UI thread from RunWorkerCompleted. It resets the bar, logs the outcome,
        /// restores the controls and shows exactly one message box. Cancellation takes precedence
        /// over failure, and failure over success.
        /// </summary>
        private void backupRestoreFinished()
        {
            toolStripProgressBar1.Value = 0;
            finished(_currentOperationName, _operationCancelled, _operationFailed);

            cmdRun.Enabled = true;
            cmdCancel.Visible = false;

            this.Cursor = Cursors.Default;

            this.Visible = true;

            if (_operationCancelled)
            {
                Utilities.Dialogs.ShowWarningMessage(string.Format("'{0}' cancelled.", _currentOperationName));
            }
            else if (_operationFailed)
            {
                Utilities.Dialogs.ShowErrorMessage(string.Format("'{0}' failed: {1}", _currentOperationName, _errorMessage));
            }
            else
            {
                if (_backUp)
                {
                    Utilities.Dialogs.ShowInfoMessage(string.Format("BackUp into '{0}' folder finished OK.", _archiveFolder));
                }
                else
                {
                    Utilities.Dialogs.ShowInfoMessage(string.Format("Restore from '{0}' folder finished OK.", _archiveFolder));
                }
            }
        }

        private void runBackupRestoreThread()
        {
            this.Cursor = Cursors.WaitCursor;
            // A new worker is made for each run and is not kept in a field. The Cancel button
            // therefore stops work through the agent's Cancel, not through the worker.
            System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
            worker.DoWork += new System.ComponentModel.DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerCompleted +=
                new System.ComponentModel.RunWorkerCompletedEventHandler(
            worker_RunWorkerCompleted);

            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
            worker.RunWorkerAsync();
        }

        //This event handler is where the actual work is done.
        private void worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            backupRestore();
        }

        //This event handler deals with the results of the background operation.
        private void worker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // RunWorkerCompleted is raised on the UI thread that started the worker, so controls
            // can be touched directly here. An exception thrown by backupRestore fails the
            // operation.
            if (e.Error != null)
            {
                _operationFailed = true;
                _errorMessage = e.Error.Message;
            }
            backupRestoreFinished();
        }

        /// <summary>
        /// Runs on the worker thread. The agent's outcome is copied into the form fields only after
        /// its call returns; an exception here reaches worker_RunWorkerCompleted as e.Error.
        /// </summary>
        private void backupRestore()
        {
            AccessApplication accessApplication = new AccessApplication();
            try
            {

                if (_backUp)
                {
                    if (!System.IO.Directory.Exists(_archiveFolder))
                    {
                        System.IO.Directory.CreateDirectory(_archiveFolder);
                    }
                    // The folder is emptied only when the box is ticked, and before the agent
                    // writes its files.
                    if (chkClearBackUpFolder.Checked)
                    {
                        FilesAndFolders.ClearFolder(_archiveFolder);
                    }
                    

                    BackUpAgent backupAgent = _agent as BackUpAgent;

                    backupAgent.BackUpDatabase(_archiveFolder, _selectedObjects);

                    _operationCancelled = backupAgent.Cancelled;
                    _operationFailed = backupAgent.Failed;
                    _errorMessage = backupAgent.ErrorMessage;
                }
                else
                {

                    // Local steps use a scale of 6: 1 at start, 4 before the agent call, 5 before
                    // compacting and 6 when done. The agent's own events can set other values on
                    // the same bar in between.
                    reportLocalProgress("Starting current database restore operation", 1, 6);

                    // In simulation mode the folder named by Globals.RestoredFilesFolder is
                    // emptied before the restore.
                    if (Globals.SimulationModeOn)
                    {
                        FilesAndFolders.ClearFolder(Globals.RestoredFilesFolder);
                    }
                    RestoreAgent restoreAgent = _agent as RestoreAgent;
                    string filePath = accessApplication.CurrentDatabase.FullPath;

                    reportLocalProgress("Restoring current database...", 4, 6);

                    restoreAgent.RestoreDatabase(_archiveFolder, _selectedObjects, _accessFormItemSuffix);

                    _operationCancelled = restoreAgent.Cancelled;
                    _operationFailed = restoreAgent.Failed;
                    _errorMessage = restoreAgent.ErrorMessage;

                    // Compacting happens only after a restore that was neither cancelled nor
                    // failed, and only when the compact box is ticked.
                    if (!_operationCancelled && !_operationFailed)
                    {
                        if (CompactDbAfterRestore)
                        {
                            reportLocalProgress("Compacting current database...", 5, 6);
                            // The form is hidden while compacting; backupRestoreFinished shows it
                            // again. This runs on the worker thread, so the form is hidden on the UI thread.
                            this.Invoke((MethodInvoker)delegate { this.Visible = false; });
                            accessApplication.CompactCurrentDatabase();
                            reportLocalProgress("Database restore operation finished OK.", 6, 6);
                        }
                    }
                }
            }
            finally
            {
                accessApplication = null;
            }
        }

        private bool CompactDbAfterRestore
        {
            get
            {
                return chkCompactCurrentDb.Checked;
            }
        }

        /// <summary>
        /// Writes a prefixed line to SimpleLogWriter. For example, step 5 of 6 gives "CompactDb:  -
        /// [5/6] - Compacting current database...".
        /// </summary>
        private void trace(string message)
        {
            string traceCategory = "CompactDb: ";
            string tracedMessage = string.Format("{0} - {1}", traceCategory, message);

            SimpleLogWriter.WriteLogLine(tracedMessage);
        }


        /// <summary>
        /// currentCountValue must lie in 0..maxCountValue, because the value goes straight into the
        /// progress bar.
        /// </summary>
        private void reportLocalProgress(string message, int currentCountValue, int maxCountValue)
        {
            // Routed through ReportProgressStatus like the agent's events, so calls made from the
            // worker are moved to the UI thread.
            Utilities.RunProgressEventArgs eventArguments = new Utilities.RunProgressEventArgs();
            eventArguments.Message = message;
            eventArguments.CurrentCountValue = currentCountValue;
            eventArguments.MaxCountValue = maxCountValue;

            ReportProgressStatus(this, eventArguments);

            trace(string.Format("[{0}/{1}] - {2}", currentCountValue, maxCountValue, message));
        }

        /// <summary>
        /// Agent events and reportLocalProgress can arrive on the worker thread; Invoke runs the
        /// update on the UI thread and blocks the caller until it is done. While the form is hidden
        /// for compacting it has no handle to invoke on, and the update is made directly.
        /// </summary>
        private void ReportProgressStatus(object sender, Utilities.RunProgressEventArgs e)
        {
            if (txtLog.InvokeRequired && txtLog.IsHandleCreated)
            {
                // Invoke blocks the calling thread until the UI thread has updated the bar and the
                // log.
                object[] args = { sender, e };

                txtLog.Invoke(new ReportProgressStatusDelegate(ReportProgressStatusInvoke), args);
                return;
            }

            // It's on the same thread, no need for Invoke
            ReportProgressStatusInvoke(sender, e);
        }

        private delegate void ReportProgressStatusDelegate(object sender, Utilities.RunProgressEventArgs e);

        /// <summary>
        /// Maximum is set before Value so the value fits the new range. The newest message goes on
        /// top, prefixed with the current time as HH:mm:ss.fff.
        /// </summary>
        private void ReportProgressStatusInvoke(object sender, Utilities.RunProgressEventArgs e)
        {
            toolStripProgressBar1.Minimum = 0;
            toolStripProgressBar1.Maximum = e.MaxCountValue;
            toolStripProgressBar1.Value = e.CurrentCountValue;
            txtLog.Text = string.Format("{0:HH:mm:ss.fff}: ", DateTime.Now) + e.Message + System.Environment.NewLine + txtLog.Text;
            // Refresh repaints the log at once instead of waiting for the next paint message.
            txtLog.Refresh();

            // A short pause after each update. When the call came through Invoke, the worker also
            // waits for it.
            System.Threading.Thread.Sleep(10);
        }


        /// <summary>
        /// A value and maximum of 0 leave the progress bar empty.
        /// </summary>
        private void started(string operationName)
        {
            Utilities.RunProgressEventArgs eventArguments = new Utilities.RunProgressEventArgs();
            eventArguments.CurrentCountValue = 0;
            eventArguments.MaxCountValue = 0;
            eventArguments.Message = operationName + " started.";

            ReportProgressStatus(this, eventArguments);
        }

        /// <summary>
        /// Chooses the log line with the same precedence as backupRestoreFinished: cancelled, then
        /// failed with _errorMessage, then finished.
        /// </summary>
        private void finished(string operationName, bool cancelled, bool failed)
        {
            Utilities.RunProgressEventArgs eventArguments = new Utilities.RunProgressEventArgs();
            eventArguments.CurrentCountValue = 0;
            eventArguments.MaxCountValue = 0;
            if (cancelled)
            {
                eventArguments.Message = operationName + " cancelled.";
            }
            else if (failed)
            {
                eventArguments.Message = operationName + " failed: " + _errorMessage;
            }
            else
            {
                eventArguments.Message = operationName + " finished.";
            }
            
            ReportProgressStatus(this, eventArguments);
        }
        /// <summary>
        /// cmdClose is also the form's CancelButton, so pressing Esc triggers this same handler.
        /// </summary>
        private void cmdClose_Click(object sender, EventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                Utilities.Dialogs.ShowErrorMessage(ex.Message);
            }
        }


        /// <summary>
        /// Opens the browser at the current folder if it exists, or otherwise at the Personal
        /// special folder. On OK the text box is updated, which raises TextChanged, and
        /// archiveFolderChanged is then called again directly.
        /// </summary>
        private void cmdSelectBackUpRestoreFolder_Click(object sender, EventArgs e)
        {
            if (_backUp)
            {
                selectBackUpRestoreFolderDialog.Description = "Select BackUp Folder";
            }
            else
            {
                selectBackUpRestoreFolderDialog.Description = "Select Restore Folder";
            }
            if (System.IO.Directory.Exists(_archiveFolder))
            {
                selectBackUpRestoreFolderDialog.SelectedPath = _archiveFolder;
            }
            else
            {
                selectBackUpRestoreFolderDialog.RootFolder = System.Environment.SpecialFolder.Personal;
            }


            selectBackUpRestoreFolderDialog.ShowNewFolderButton = true;
            DialogResult dr = selectBackUpRestoreFolderDialog.ShowDialog(this);
            if (dr == DialogResult.OK)
            {
                txtArchiveFolder.Text = selectBackUpRestoreFolderDialog.SelectedPath;
                archiveFolderChanged();
            }
        }

        /// <summary>
        /// Copies the text box into _archiveFolder and rebuilds the log listing and the
        /// description. The object list is reloaded only in restore mode, because the backup list
        /// comes from the open database and not from the folder.
        /// </summary>
        private void archiveFolderChanged()
        {
            _archiveFolder = txtArchiveFolder.Text;
            clearLog();
            listArchiveFolderFiles(_archiveFolder);
            if (!_backUp)
            {
                listObjects(_backUp);
            }
            showDescription();
        }

        /// <summary>
        /// Only asks the agent to stop. The worker still completes normally, and the cancelled
        /// outcome comes from the agent's Cancelled flag.
        /// </summary>
        private void cmdCancel_Click(object sender, EventArgs e)
        {
            if (_backUp)
            {
                (_agent as BackUpAgent).Cancel();
            }
            else
            {
                (_agent as RestoreAgent).Cancel();
            }
            System.Threading.Thread.Sleep(10);
        }


        /// <summary>
        /// A double-click anywhere in the list selects every item.
        /// </summary>
        private void lstObjects_DoubleClick(object sender, EventArgs e)
        {
            if (lstObjects.Items != null)
            {
                for (int counter = 0; counter < lstObjects.Items.Count; counter++)
                {
                    lstObjects.SetSelected(counter, true); 
                }
            }
        }

        /// <summary>
        /// Raised on every edit, so typing a path re-lists the log each time.
        /// </summary>
        private void txtArchiveFolder_TextChanged(object sender, EventArgs e)
        {
            archiveFolderChanged();
        }
    }
}
