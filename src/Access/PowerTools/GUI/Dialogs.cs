/*
 * Creates the backup/restore form, passes it the mode, agent and folder through Init, then shows
 * it modally.
 */
namespace Access.PowerTools.GUI
{
    public class Dialogs
    {
        public static void DisplayBackupRestoreDialog(bool backUp, object agent, string archiveFolder)
        {
            BackupRestoreForm frmRunBackupRestore = new BackupRestoreForm();
            frmRunBackupRestore.Init(backUp, agent, archiveFolder);

            frmRunBackupRestore.ShowDialog();
        }
        
    }
}
