/*
 * Drives AccessApplication through AutomationCommunicationBridge instead of the add-in's bridge,
 * against databases built by Host. The start helper installs a fresh bridge in the static
 * Globals.HostApplication before it creates each AccessApplication, so the newest caller's bridge
 * replaces any earlier one. The tests cover starting, opening, closing and quitting; listing
 * objects from a file and from the open database; the files a backup writes; restoring into
 * missing and existing tables; and compacting in place.
 */
using System.IO;
using System.Linq;

using Access.PowerTools.AbstractionLayer;
using Access.PowerTools.Add_In.Engine;
using Access.PowerTools.Database.Restore.Plug_In;
using Access.PowerTools.Settings;
using SelbeRia.ZALVOVAN.Utilities;
using Xunit;

namespace AccessPowerTools.Tests
{
    public class AutomationTests
    {
        /// <summary>
        /// This is every object WithObjects creates, except the temporary "~TMPCLP1". Unlike the
        /// Backup dialog's list, it includes the linked table.
        /// </summary>
        private static readonly string[] _objects =
        {
            "Table - Customers", "Table - Linked", "Table - Sales.2024",
            "Query - Another (2)", "Query - Main", "Form - Another (2)", "Form - Main",
            "Report - Another (2)", "Report - Main", "Macro - Another (2)", "Macro - Main",
            "Module - Another (2)", "Module - Main"
        };

        /// <summary>
        /// Sets the bridge before constructing AccessApplication. Both starting the host and
        /// opening the file must return true.
        /// </summary>
        private static AccessApplication start(string databasePath)
        {
            Globals.HostApplication = new AutomationCommunicationBridge();
            AccessApplication access = new AccessApplication();
            Assert.True(access.StartHostApplication());
            Assert.True(access.OpenCurrentDatabase(databasePath));
            return access;
        }

        [Fact]
        public void StartsOpensClosesAndQuits()
        {
            Host host = new Host();
            // LogFullPath is static, so it is saved here and restored in finally so that other
            // tests keep their log location.
            string savedPath = SimpleLogWriter.LogFullPath;
            SimpleLogWriter.LogFullPath = Path.Combine(host.Folder, "log.txt");
            try
            {
                Globals.HostApplication = new AutomationCommunicationBridge();
                AccessApplication access = new AccessApplication();
                Assert.True(access.StartHostApplication());

                // Opening a file that does not exist returns false and logs a line beginning
                // "OpenCurrentDatabase: ".
                Assert.False(access.OpenCurrentDatabase(Path.Combine(host.Folder, "missing.mdb")));
                Assert.Contains("OpenCurrentDatabase: ", File.ReadAllText(SimpleLogWriter.LogFullPath));
                Assert.True(access.OpenCurrentDatabase(host.DatabasePath));
                Assert.Equal(host.DatabasePath, access.CurrentDatabase.FullPath);
                Assert.Equal("Microsoft Access", access.Name);
                Assert.Equal("16.0", access.Version);
                Assert.True(access.CloseCurrentDatabase());
                Assert.True(access.QuitHostApplication());
            }
            finally
            {
                SimpleLogWriter.LogFullPath = savedPath;
            }
        }

        [Fact]
        public void ListsTheObjectsOfAFileAndOfTheOpenDatabase()
        {
            Host host = new Host().WithObjects();

            AccessApplication access = start(host.DatabasePath);

            // GetObjectsInfo reads by file path, and its order is not checked, so both sides are
            // sorted; the open database's list below is compared in its own order.
            Assert.Equal(_objects.OrderBy(o => o), ((AutomationCommunicationBridge)Globals.HostApplication).GetObjectsInfo(host.DatabasePath).Select(o => o.ObjectTypeAndName).OrderBy(o => o));
            Assert.Equal(_objects, access.CurrentDatabase.AllObjects.Select(o => o.ObjectTypeAndName));
        }

        [Fact]
        public void BackupWritesEveryTypeWithTheSchemaInTheTableFile()
        {
            Host host = new Host().WithObjects();

            string archive = Host.BackUp(start(host.DatabasePath), host.Folder);

            // With this bridge the backup makes 13 files for the 13 objects, for example 3 tables
            // plus 10 others. The table schema sits inside the table's .xml file.
            Assert.Equal(13, Directory.GetFiles(archive).Length);
            Assert.Contains("<xs:schema", File.ReadAllText(Path.Combine(archive, "TABLE_Sales_x002E_2024.xml")));
            // "(" and ")" are encoded as _x0028_ and _x0029_, and the space is kept; the macro
            // file holds exactly the text Access saves.
            Assert.Equal(host.ObjectText(Access.AcObjectType.acMacro, "Another (2)"), File.ReadAllText(Path.Combine(archive, "MACRO_Another _x0028_2_x0029_.txt")));
        }

        [Fact]
        public void RestoreBringsTheRowsIntoMissingAndExistingTables()
        {
            Host source = new Host().WithObjects();
            string archive = Host.BackUp(start(source.DatabasePath), source.Folder);

            Host missing = new Host();
            RestoreAgent restore = new RestoreAgent(start(missing.DatabasePath));
            restore.RestoreDatabase(archive);
            Assert.False(restore.Failed, restore.ErrorMessage);
            // The same file is restored a second time, now into tables that already exist; ending
            // with 3 rows shows the rows are replaced, not appended.
            AccessApplication existing = start(missing.DatabasePath);
            restore = new RestoreAgent(existing);
            restore.RestoreDatabase(archive);
            Assert.False(restore.Failed, restore.ErrorMessage);

            Assert.Equal(_objects, existing.CurrentDatabase.AllObjects.Select(o => o.ObjectTypeAndName));
            Host check = new Host();
            // A separate Host reads the result with its own Access instance, apart from the
            // bridges used for the restore.
            check.Access.OpenCurrentDatabase(missing.DatabasePath);
            Assert.Equal(3, check.Rows("Customers"));
            Assert.Equal(source.ObjectText(Access.AcObjectType.acQuery, "Main"), check.ObjectText(Access.AcObjectType.acQuery, "Main"));
        }

        [Fact]
        public void CompactReplacesTheFileWithItsCompactedCopy()
        {
            Host host = new Host().WithObjects();
            AccessApplication access = start(host.DatabasePath);

            Assert.True(access.CompactCurrentDatabase());

            // Only db.mdb remains in the folder, so the compacted copy has taken the file's place.
            Assert.Equal(new[] { "db.mdb" }, Directory.GetFiles(host.Folder).Select(Path.GetFileName));
            Assert.Equal(_objects.OrderBy(o => o), ((AutomationCommunicationBridge)Globals.HostApplication).GetObjectsInfo(host.DatabasePath).Select(o => o.ObjectTypeAndName).OrderBy(o => o));
        }
    }
}
