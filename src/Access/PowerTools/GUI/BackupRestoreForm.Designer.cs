namespace Access.PowerTools.GUI
{
    partial class BackupRestoreForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripProgressBar1 = new System.Windows.Forms.ToolStripProgressBar();
            this.cmdRun = new System.Windows.Forms.Button();
            this.txtLog = new System.Windows.Forms.TextBox();
            this.cmdClose = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.txtArchiveFolder = new System.Windows.Forms.TextBox();
            this.selectBackUpRestoreFolderDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.cmdSelectBackUpRestoreFolder = new System.Windows.Forms.Button();
            this.chkClearBackUpFolder = new System.Windows.Forms.CheckBox();
            this.txtDescription = new System.Windows.Forms.TextBox();
            this.lstObjects = new System.Windows.Forms.ListBox();
            this.grpObjectsToBackup = new System.Windows.Forms.GroupBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.lblFormItemSuffixToSet = new System.Windows.Forms.Label();
            this.txtFormItemSuffixToSet = new System.Windows.Forms.TextBox();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.chkCompactCurrentDb = new System.Windows.Forms.CheckBox();
            this.statusStrip1.SuspendLayout();
            this.grpObjectsToBackup.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripProgressBar1});
            this.statusStrip1.Location = new System.Drawing.Point(0, 478);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(902, 22);
            this.statusStrip1.TabIndex = 0;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripProgressBar1
            // 
            this.toolStripProgressBar1.Name = "toolStripProgressBar1";
            this.toolStripProgressBar1.Size = new System.Drawing.Size(880, 16);
            // 
            // cmdRun
            // 
            this.cmdRun.Location = new System.Drawing.Point(702, 364);
            this.cmdRun.Name = "cmdRun";
            this.cmdRun.Size = new System.Drawing.Size(91, 23);
            this.cmdRun.TabIndex = 1;
            this.cmdRun.Text = "&Run BackUp";
            this.cmdRun.UseVisualStyleBackColor = true;
            this.cmdRun.Click += new System.EventHandler(this.cmdRun_Click);
            // 
            // txtLog
            // 
            this.txtLog.Location = new System.Drawing.Point(6, 19);
            this.txtLog.Multiline = true;
            this.txtLog.Name = "txtLog";
            this.txtLog.ReadOnly = true;
            this.txtLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtLog.Size = new System.Drawing.Size(578, 277);
            this.txtLog.TabIndex = 3;
            // 
            // cmdClose
            // 
            this.cmdClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cmdClose.Location = new System.Drawing.Point(799, 364);
            this.cmdClose.Name = "cmdClose";
            this.cmdClose.Size = new System.Drawing.Size(91, 23);
            this.cmdClose.TabIndex = 4;
            this.cmdClose.Text = "Close";
            this.cmdClose.UseVisualStyleBackColor = true;
            this.cmdClose.Click += new System.EventHandler(this.cmdClose_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 13);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(78, 13);
            this.label1.TabIndex = 5;
            this.label1.Text = "&Archive Folder:";
            // 
            // txtArchiveFolder
            // 
            this.txtArchiveFolder.Location = new System.Drawing.Point(97, 10);
            this.txtArchiveFolder.Name = "txtArchiveFolder";
            this.txtArchiveFolder.Size = new System.Drawing.Size(762, 20);
            this.txtArchiveFolder.TabIndex = 6;
            this.txtArchiveFolder.TextChanged += new System.EventHandler(this.txtArchiveFolder_TextChanged);
            // 
            // cmdSelectBackUpRestoreFolder
            // 
            this.cmdSelectBackUpRestoreFolder.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.cmdSelectBackUpRestoreFolder.Location = new System.Drawing.Point(858, 9);
            this.cmdSelectBackUpRestoreFolder.Name = "cmdSelectBackUpRestoreFolder";
            this.cmdSelectBackUpRestoreFolder.Size = new System.Drawing.Size(32, 20);
            this.cmdSelectBackUpRestoreFolder.TabIndex = 7;
            this.cmdSelectBackUpRestoreFolder.Text = "...";
            this.cmdSelectBackUpRestoreFolder.UseVisualStyleBackColor = true;
            this.cmdSelectBackUpRestoreFolder.Click += new System.EventHandler(this.cmdSelectBackUpRestoreFolder_Click);
            // 
            // chkClearBackUpFolder
            // 
            this.chkClearBackUpFolder.AutoSize = true;
            this.chkClearBackUpFolder.Location = new System.Drawing.Point(12, 364);
            this.chkClearBackUpFolder.Name = "chkClearBackUpFolder";
            this.chkClearBackUpFolder.Size = new System.Drawing.Size(195, 17);
            this.chkClearBackUpFolder.TabIndex = 8;
            this.chkClearBackUpFolder.Text = "&Clear Archive Folder Before Backup";
            this.chkClearBackUpFolder.UseVisualStyleBackColor = true;
            // 
            // txtDescription
            // 
            this.txtDescription.Location = new System.Drawing.Point(12, 405);
            this.txtDescription.Multiline = true;
            this.txtDescription.Name = "txtDescription";
            this.txtDescription.ReadOnly = true;
            this.txtDescription.Size = new System.Drawing.Size(878, 54);
            this.txtDescription.TabIndex = 9;
            // 
            // lstObjects
            // 
            this.lstObjects.FormattingEnabled = true;
            this.lstObjects.Location = new System.Drawing.Point(6, 19);
            this.lstObjects.Name = "lstObjects";
            this.lstObjects.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.lstObjects.Size = new System.Drawing.Size(264, 277);
            this.lstObjects.TabIndex = 10;
            this.lstObjects.DoubleClick += new System.EventHandler(this.lstObjects_DoubleClick);
            // 
            // grpObjectsToBackup
            // 
            this.grpObjectsToBackup.Controls.Add(this.lstObjects);
            this.grpObjectsToBackup.Location = new System.Drawing.Point(12, 44);
            this.grpObjectsToBackup.Name = "grpObjectsToBackup";
            this.grpObjectsToBackup.Size = new System.Drawing.Size(281, 306);
            this.grpObjectsToBackup.TabIndex = 11;
            this.grpObjectsToBackup.TabStop = false;
            this.grpObjectsToBackup.Text = "Select Objects to Backup";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.txtLog);
            this.groupBox1.Location = new System.Drawing.Point(299, 44);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(590, 306);
            this.groupBox1.TabIndex = 12;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Log";
            // 
            // lblFormItemSuffixToSet
            // 
            this.lblFormItemSuffixToSet.AutoSize = true;
            this.lblFormItemSuffixToSet.Location = new System.Drawing.Point(314, 364);
            this.lblFormItemSuffixToSet.Name = "lblFormItemSuffixToSet";
            this.lblFormItemSuffixToSet.Size = new System.Drawing.Size(155, 13);
            this.lblFormItemSuffixToSet.TabIndex = 13;
            this.lblFormItemSuffixToSet.Text = "Access &Form ItemSuffix To Set:";
            // 
            // txtFormItemSuffixToSet
            // 
            this.txtFormItemSuffixToSet.Location = new System.Drawing.Point(475, 361);
            this.txtFormItemSuffixToSet.Name = "txtFormItemSuffixToSet";
            this.txtFormItemSuffixToSet.Size = new System.Drawing.Size(37, 20);
            this.txtFormItemSuffixToSet.TabIndex = 14;
            // 
            // cmdCancel
            // 
            this.cmdCancel.Location = new System.Drawing.Point(605, 364);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(91, 23);
            this.cmdCancel.TabIndex = 15;
            this.cmdCancel.Text = "Cancel";
            this.cmdCancel.UseVisualStyleBackColor = true;
            this.cmdCancel.Visible = false;
            this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
            // 
            // chkCompactCurrentDb
            // 
            this.chkCompactCurrentDb.AutoSize = true;
            this.chkCompactCurrentDb.Location = new System.Drawing.Point(62, 382);
            this.chkCompactCurrentDb.Name = "chkCompactCurrentDb";
            this.chkCompactCurrentDb.Size = new System.Drawing.Size(150, 17);
            this.chkCompactCurrentDb.TabIndex = 16;
            this.chkCompactCurrentDb.Text = "&Compact Db After Restore";
            this.chkCompactCurrentDb.UseVisualStyleBackColor = true;
            // 
            // BackupRestoreForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cmdClose;
            this.ClientSize = new System.Drawing.Size(902, 500);
            this.Controls.Add(this.chkCompactCurrentDb);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.txtFormItemSuffixToSet);
            this.Controls.Add(this.lblFormItemSuffixToSet);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.grpObjectsToBackup);
            this.Controls.Add(this.txtDescription);
            this.Controls.Add(this.chkClearBackUpFolder);
            this.Controls.Add(this.cmdSelectBackUpRestoreFolder);
            this.Controls.Add(this.txtArchiveFolder);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cmdClose);
            this.Controls.Add(this.cmdRun);
            this.Controls.Add(this.statusStrip1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BackupRestoreForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Access PowerTools Test";
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.grpObjectsToBackup.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripProgressBar toolStripProgressBar1;
        private System.Windows.Forms.Button cmdRun;
        private System.Windows.Forms.TextBox txtLog;
        private System.Windows.Forms.Button cmdClose;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtArchiveFolder;
        private System.Windows.Forms.FolderBrowserDialog selectBackUpRestoreFolderDialog;
        private System.Windows.Forms.Button cmdSelectBackUpRestoreFolder;
        private System.Windows.Forms.CheckBox chkClearBackUpFolder;
        private System.Windows.Forms.TextBox txtDescription;
        private System.Windows.Forms.ListBox lstObjects;
        private System.Windows.Forms.GroupBox grpObjectsToBackup;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label lblFormItemSuffixToSet;
        private System.Windows.Forms.TextBox txtFormItemSuffixToSet;
        private System.Windows.Forms.Button cmdCancel;
        private System.Windows.Forms.CheckBox chkCompactCurrentDb;
    }
}
