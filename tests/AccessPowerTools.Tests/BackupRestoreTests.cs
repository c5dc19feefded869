/*
 * Tests BackUpAgent and RestoreAgent in two ways: through the dialogs the add-in's buttons open,
 * and by calling them directly on an AccessApplication from Host.Connect or Host.BackUp. Dialog
 * tests select every listed object and click Run. That work finishes asynchronously, so the helper
 * pumps the UI thread until one completion message box has been recorded. The direct tests cover
 * round trips, table create and refill, missing text data, the form ItemSuffix, cancelling between
 * objects, and how failures surface through Failed and ErrorMessage.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using Access.PowerTools.AbstractionLayer;
using Access.PowerTools.Database.BackUp.Plug_In;
using Access.PowerTools.Database.Restore.Plug_In;
using Xunit;

using AcObjectType = Access.AcObjectType;

namespace AccessPowerTools.Tests
{
    public class BackupRestoreTests
    {
        /// <summary>
        /// Selects every item and runs the dialog; Run is disabled until the work ends, and is
        /// enabled again once the single result message box has been recorded.
        /// </summary>
        private static void selectAllAndRun(Form form, Host host)
        {
            ListBox list = Host.Control<ListBox>(form, "lstObjects");
            for (int i = 0; i < list.Items.Count; i++)
            {
                list.SetSelected(i, true);
            }
            Button run = Host.Control<Button>(form, "cmdRun");
            run.PerformClick();
            Assert.False(run.Enabled);
            // The message box is only recorded when Host's timer ticks, so this UI thread must
            // keep pumping until it does.
            Host.PumpUntil(() => host.Messages.Count == 1);
            Assert.True(run.Enabled);
        }

        [Fact]
        public void BackupDialogClearsTheFolderAndWritesTheSelectedObjects()
        {
            Host host = new Host().WithObjects();
            Directory.CreateDirectory(host.BackUpFolder);
            File.WriteAllText(Path.Combine(host.BackUpFolder, "stray.txt"), "");
            string log = null;

            host.Click("Backup", form =>
            {
                // With this box checked, the backup empties the folder first, which is why
                // stray.txt is gone afterwards.
                Host.Control<CheckBox>(form, "chkClearBackUpFolder").Checked = true;
                selectAllAndRun(form, host);
                log = Host.Control<TextBox>(form, "txtLog").Text;
            });

            Assert.Equal(new[] { "BackUp into '" + host.BackUpFolder + "' folder finished OK." }, host.Messages);
            // The progress count runs to 12, matching the 12 objects the dialog lists.
            Assert.Contains("Exporting Table 'Customers' - 1 of 12...", log);
            Assert.Contains("Exporting Module 'Main' - 12 of 12...", log);
            string[] files = Directory.GetFiles(host.BackUpFolder).Select(Path.GetFileName).OrderBy(f => f).ToArray();
            // 16 files = 2 tables × 3 files (data .xml, Schema.xml, _TextData.txt) + 10 other
            // objects × 1 .txt.
            Assert.Equal(16, files.Length);
            Assert.DoesNotContain("stray.txt", files);
            Assert.Contains("TABLE_Sales_x002E_2024Schema.xml", files);
            Assert.Contains("QUERY_Another _x0028_2_x0029_.txt", files);
            // Table text data is quoted, comma-separated and begins with a header row.
            Assert.StartsWith("\"ID\",\"Name\"", File.ReadAllText(Path.Combine(host.BackUpFolder, "TABLE_Customers_TextData.txt")));
            Assert.Equal(host.ObjectText(AcObjectType.acReport, "Main"), File.ReadAllText(Path.Combine(host.BackUpFolder, "REPORT_Main.txt")));
        }

        [Fact]
        public void RestoreDialogRestoresAndCompacts()
        {
            Host source = new Host().WithObjects();
            string archive = Host.BackUp(source.Connect(), source.Folder);
            Host host = new Host();
            // Moving the archive into BackUpFolder makes the Restore dialog list it as soon as it
            // opens.
            Directory.Move(archive, host.BackUpFolder);

            host.Click("Restore", form =>
            {
                Host.Control<CheckBox>(form, "chkCompactCurrentDb").Checked = true;
                selectAllAndRun(form, host);
            });

            Assert.Equal(new[] { "Restore from '" + host.BackUpFolder + "' folder finished OK." }, host.Messages);
            // With compacting checked, only db.mdb is left once the restore finishes.
            Assert.Equal(new[] { "db.mdb" }, Directory.GetFiles(host.Folder).Select(Path.GetFileName));
            Assert.Equal(source.Connect().CurrentDatabase.AllObjects.Select(o => o.ObjectTypeAndName),
                host.Connect().CurrentDatabase.AllObjects.Select(o => o.ObjectTypeAndName));
            Assert.Equal(3, host.Rows("Customers"));
            Assert.Equal(source.ObjectText(AcObjectType.acModule, "Main"), host.ObjectText(AcObjectType.acModule, "Main"));
        }

        [Fact]
        public void RestoreDialogReportsAFailureOfItsWorker()
        {
            Host host = new Host();
            Directory.CreateDirectory(host.BackUpFolder);
            File.WriteAllText(Path.Combine(host.BackUpFolder, "MODULE_Main.txt"), "");

            host.Click("Restore", form =>
            {
                // Closing the database before Run makes the worker fail, and its exception text is
                // shown after "'Restore' failed: ".
                host.Access.CloseCurrentDatabase();
                selectAllAndRun(form, host);
            });

            Assert.Equal(new[] { "'Restore' failed: There is no current database open." }, host.Messages);
        }

        [Fact]
        public void CompactKeepsTheCallersCulture()
        {
            AccessApplication access = new Host().WithObjects().Connect();
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            try
            {
                // fr-FR stands in for any culture that differs from the default; compacting must
                // leave the caller's culture in place afterwards.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
                Assert.True(access.CompactCurrentDatabase());
                Assert.Equal("fr-FR", Thread.CurrentThread.CurrentCulture.Name);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = saved;
            }
        }

        [Fact]
        public void RoundTripGivesTheSameArchive()
        {
            Host source = new Host().WithObjects();
            string first = Host.BackUp(source.Connect(), source.Folder);
            Host host = new Host();
            RestoreAgent restore = new RestoreAgent(host.Connect());
            restore.RestoreDatabase(first);
            Assert.False(restore.Failed, restore.ErrorMessage);

            // The second backup comes from the restored database; it must give the same file names
            // with identical contents.
            string second = Host.BackUp(host.Connect(), host.Folder);

            string[] files = Directory.GetFiles(first).Select(Path.GetFileName).ToArray();
            Assert.Equal(files.OrderBy(f => f), Directory.GetFiles(second).Select(Path.GetFileName).OrderBy(f => f));
            foreach (string file in files)
            {
                Assert.Equal(File.ReadAllText(Path.Combine(first, file)), File.ReadAllText(Path.Combine(second, file)));
            }
        }

        [Fact]
        public void TableRestoreCreatesAMissingTableAndRefillsAnExistingOne()
        {
            Host source = new Host();
            source.AddTable("Customers", null, "Alfreds", "Bon app'", "Island");
            string archive = Host.BackUp(source.Connect(), source.Folder);
            List<AccessDatabaseObjectInfo> customers = new List<AccessDatabaseObjectInfo>
            {
                new AccessDatabaseObjectInfo(AccessDataBaseObjectTypeEnumeration.Table, "Customers")
            };

            Host missing = new Host();
            // The list limits the restore to Customers, which does not yet exist in this database.
            new RestoreAgent(missing.Connect()).RestoreDatabase(archive, customers, -1);
            Host existing = new Host();
            // Four old rows that the restore must replace; afterwards the table has 3 rows, not 7.
            existing.AddTable("Customers", null, "Old 1", "Old 2", "Old 3", "Old 4");
            new RestoreAgent(existing.Connect()).RestoreDatabase(archive, customers, -1);

            Assert.Equal(3, missing.Rows("Customers"));
            Assert.Equal(3, existing.Rows("Customers"));
            // Backing up the refilled table again gives the same table XML as the archive.
            Assert.Equal(File.ReadAllText(Path.Combine(archive, "TABLE_Customers.xml")), File.ReadAllText(Path.Combine(Host.BackUp(existing.Connect(), existing.Folder), "TABLE_Customers.xml")));
        }

        [Fact]
        public void MissingTextDataLeavesTheRestoredTableEmpty()
        {
            Host source = new Host();
            source.AddTable("Customers", null, "Alfreds");
            string archive = Host.BackUp(source.Connect(), source.Folder);
            // With its text data file removed, the table is still created without failing but has
            // no rows.
            File.Delete(Path.Combine(archive, "TABLE_Customers_TextData.txt"));
            Host host = new Host();

            RestoreAgent restore = new RestoreAgent(host.Connect());
            restore.RestoreDatabase(archive);

            Assert.False(restore.Failed, restore.ErrorMessage);
            Assert.Equal(0, host.Rows("Customers"));
        }

        [Fact]
        public void ItemSuffixIsWrittenIntoTheRestoredFormOnly()
        {
            Host source = new Host().WithObjects();
            string archive = Host.BackUp(source.Connect(), source.Folder);
            string archived = File.ReadAllText(Path.Combine(archive, "FORM_Main.txt"));
            Host host = new Host();

            new RestoreAgent(host.Connect()).RestoreDatabase(archive, RestoreAgent.GetObjectsListFromArchiveFolder(archive), 9);

            // Only the form takes the new suffix 9, while the report keeps 7; the archive's form
            // file is left unchanged.
            Assert.Contains("    ItemSuffix =9" + System.Environment.NewLine, host.ObjectText(AcObjectType.acForm, "Main"));
            Assert.Contains("    ItemSuffix =7", host.ObjectText(AcObjectType.acReport, "Main"));
            Assert.Equal(archived, File.ReadAllText(Path.Combine(archive, "FORM_Main.txt")));
        }

        [Fact]
        public void CancelStopsBetweenObjects()
        {
            Host host = new Host().WithObjects();
            string archive = Path.Combine(host.Folder, "archive");
            Directory.CreateDirectory(archive);

            BackUpAgent backup = new BackUpAgent(host.Connect());
            // Cancel is called from the first progress event, but the object in progress still
            // finishes, so the backup stops between objects without failing.
            backup.ReportProgressStatus += (sender, e) => backup.Cancel();
            backup.BackUpDatabase(archive);
            Assert.True(backup.Cancelled);
            Assert.False(backup.Failed);
            // Three files are left, the count a single table produces above.
            Assert.Equal(3, Directory.GetFiles(archive).Length);

            Host target = new Host();
            RestoreAgent restore = new RestoreAgent(target.Connect());
            restore.ReportProgressStatus += (sender, e) => restore.Cancel();
            restore.RestoreDatabase(archive);
            Assert.True(restore.Cancelled);
            // The cancelled restore leaves only the first archived object in the target.
            Assert.Equal(new[] { "Table - Customers" }, target.Connect().CurrentDatabase.AllObjects.Select(o => o.ObjectTypeAndName));
        }

        [Fact]
        public void FailuresAreReportedThroughFailedAndErrorMessage()
        {
            Host host = new Host().WithObjects();
            string archive = Host.BackUp(host.Connect(), host.Folder);

            BackUpAgent backup = new BackUpAgent(host.Connect());
            // Asking for an object missing from the database sets Failed, with a message naming
            // the type and name.
            backup.BackUpDatabase(archive, new List<AccessDatabaseObjectInfo> { new AccessDatabaseObjectInfo(AccessDataBaseObjectTypeEnumeration.Form, "Gone") });
            Assert.True(backup.Failed);
            Assert.Equal("Can't find object to backup Form => Gone", backup.ErrorMessage);

            List<AccessDatabaseObjectInfo> listed = RestoreAgent.GetObjectsListFromArchiveFolder(archive);
            // The list was read before this delete, so the restore asks for a file that is gone,
            // and the error names that file.
            File.Delete(Path.Combine(archive, "MACRO_Main.txt"));
            RestoreAgent restore = new RestoreAgent(new Host().Connect());
            restore.RestoreDatabase(archive, listed, -1);
            Assert.True(restore.Failed);
            Assert.Contains("MACRO_Main.txt", restore.ErrorMessage);
        }
    }
}
