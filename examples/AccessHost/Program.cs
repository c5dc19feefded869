/*
 * Runs the add-in outside a real Office session in one of two modes. In automation mode,
 * automation() drives Access through the add-in's abstraction layer, backing up, restoring and
 * compacting the database and printing each result. Otherwise Main connects an AddinModule to a
 * new Access object, clicks the command bar button named by the second argument, and pumps
 * messages until the forms it opened are closed. The exit code is 0 only when that button was
 * found or, in automation mode, when neither backup nor restore failed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using Access.PowerTools.AbstractionLayer;
using Access.PowerTools.Add_In;
using Access.PowerTools.Add_In.Engine;
using Access.PowerTools.Database.BackUp.Plug_In;
using Access.PowerTools.Database.Restore.Plug_In;
using Access.PowerTools.Settings;

using AddinExpress.MSO;

namespace AccessHost
{
    /// <summary>
    /// Does Access's part on the stand-ins: starts Access with a database, loads the add-in, clicks
    /// one of its command bar buttons and unloads it.
    /// </summary>
    public class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            // This is checked before the count of two, so a three-argument call that does not
            // start with "automation" falls through to the usage message.
            if (args.Length == 3 && args[0] == "automation")
            {
                return automation(args[1], args[2]);
            }
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: AccessHost <database file> <Backup|Restore|About>");
                Console.WriteLine("       AccessHost automation <database file> <archive folder>");
                return 1;
            }

            Access.ApplicationClass access = new Access.ApplicationClass();
            access.Visible = true;
            // A missing file is reported and the run goes on with no database open, rather than
            // asking Access to open a path that isn't there.
            if (File.Exists(args[0]))
            {
                access.OpenCurrentDatabase(args[0]);
            }
            else
            {
                Console.WriteLine("No file '{0}': Access runs with no database open.", args[0]);
            }

            AddinModule addin = new AddinModule();
            // The add-in gets the Access object as its host before its buttons are searched and
            // clicked.
            addin.ConnectToHost(access);

            ADXCommandBarButton button = null;
            foreach (Component component in addin.GetContainer().Components)
            {
                ADXCommandBarButton commandBarButton = component as ADXCommandBarButton;
                if (commandBarButton != null)
                {
                    Console.WriteLine("Button: {0}", commandBarButton.Caption);
                    // The ampersand that marks a caption's access key is dropped and case is
                    // ignored, so "&Backup" matches "backup". The loop does not stop at a match,
                    // so if two captions match, the last one is clicked.
                    if (string.Compare(commandBarButton.Caption.Replace("&", ""), args[1], true) == 0)
                    {
                        button = commandBarButton;
                    }
                }
            }

            if (button != null)
            {
                Console.WriteLine("Clicking {0}...", button.Caption);
                // Like Access, go on handling messages until each form that the add-in opened is
                // closed: the Restore dialog hides itself while it compacts, which ends its
                // ShowDialog before the dialog is closed.
                HashSet<Form> forms = new HashSet<Form>();
                int openForms = 0;
                // The timer fires only while messages are pumped, inside a modal dialog's loop or
                // the DoEvents loop below. Each tick adds the forms it hasn't seen yet and hooks
                // their FormClosed to count them down.
                System.Windows.Forms.Timer watch = new System.Windows.Forms.Timer { Interval = 50 };
                watch.Tick += (sender, e) =>
                {
                    foreach (Form form in Application.OpenForms)
                    {
                        if (forms.Add(form))
                        {
                            openForms++;
                            form.FormClosed += (closedSender, closedEvent) => openForms--;
                        }
                    }
                };
                watch.Start();
                button.PerformClick();
                // If no tick has seen a form by the time PerformClick returns, openForms is still
                // 0 and this wait is skipped.
                while (openForms > 0)
                {
                    Application.DoEvents();
                    // The short sleep keeps the wait from spinning at full CPU between batches of
                    // messages.
                    Thread.Sleep(10);
                }
                watch.Dispose();
            }
            else
            {
                Console.WriteLine("No button '{0}'.", args[1]);
            }

            // Unloads the add-in while Access is still running, then quits without saving changes
            // to open objects.
            addin.DisconnectFromHost();
            access.Quit(Access.AcQuitOption.acQuitSaveNone);
            return button != null ? 0 : 1;
        }

        /// <summary>
        /// Drives Access from outside through AutomationCommunicationBridge: starts it, opens the
        /// database, lists, backs up, restores and compacts it, and quits.
        /// </summary>
        private static int automation(string databasePath, string archiveFolder)
        {
            // Globals gets the bridge as its host application before AccessApplication is created.
            // The same bridge is also used directly below to list the file's objects.
            Globals.Init();
            AutomationCommunicationBridge bridge = new AutomationCommunicationBridge();
            Globals.HostApplication = bridge;
            AccessApplication access = new AccessApplication();

            access.StartHostApplication();
            // If the database can't be opened, Access is still quit before returning 1.
            if (!access.OpenCurrentDatabase(databasePath))
            {
                Console.WriteLine("Can't open '{0}'.", databasePath);
                access.QuitHostApplication();
                return 1;
            }
            Console.WriteLine("{0} {1}", access.Name, access.Version);
            // Lists the objects twice: once as the bridge reports them for the file path, and once
            // as the open database's AllObjects gives them.
            foreach (AccessDatabaseObjectInfo info in bridge.GetObjectsInfo(databasePath))
            {
                Console.WriteLine("GetObjectsInfo: {0}", info.ObjectTypeAndName);
            }
            foreach (AccessDatabaseObjectInfo info in access.CurrentDatabase.AllObjects)
            {
                Console.WriteLine("AllObjects: {0}", info.ObjectTypeAndName);
            }

            // CreateDirectory does nothing when the archive folder already exists.
            Directory.CreateDirectory(archiveFolder);
            BackUpAgent backup = new BackUpAgent(access);
            backup.ReportProgressStatus += (sender, e) => Console.WriteLine(e.Message);
            backup.BackUpDatabase(archiveFolder);
            Console.WriteLine("Backup: {0}", backup.Failed ? "failed: " + backup.ErrorMessage : "finished OK.");

            RestoreAgent restore = new RestoreAgent(access);
            restore.ReportProgressStatus += (sender, e) => Console.WriteLine(e.Message);
            // Restores from the folder the backup just wrote to, whether or not the backup failed.
            restore.RestoreDatabase(archiveFolder);
            Console.WriteLine("Restore: {0}", restore.Failed ? "failed: " + restore.ErrorMessage : "finished OK.");

            // The compact result is printed but does not change the exit code, which depends only
            // on backup and restore.
            Console.WriteLine("Compact: {0}", access.CompactCurrentDatabase() ? "finished OK." : "failed.");
            access.QuitHostApplication();
            return backup.Failed || restore.Failed ? 1 : 0;
        }
    }
}
