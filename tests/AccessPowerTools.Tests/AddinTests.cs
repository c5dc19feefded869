/*
 * Exercises the add-in through Host, which creates a test folder with db.mdb, connects an
 * AddinModule to an Access application, and clicks command bar buttons by caption on a shared UI
 * thread. Each test clicks "About", "Backup" or "Restore" and then checks one of three things: the
 * dialog passed to its callback, the message boxes recorded in host.Messages, or the bridge left
 * in the static Globals.HostApplication. Because Globals.HostApplication outlives a single test,
 * the first test clears it before clicking. The last test writes and removes the add-in's key
 * under the current user's registry hive.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using Access.PowerTools.AbstractionLayer;
using Access.PowerTools.Add_In;
using Access.PowerTools.Add_In.Engine;
using Access.PowerTools.Settings;
using AddinExpress.MSO;
using Microsoft.Win32;
using Xunit;

namespace AccessPowerTools.Tests
{
    public class AddinTests
    {
        [Fact]
        public void FirstClickStoresTheBridgeAndDisconnectReleasesIt()
        {
            Host host = new Host();
            // Clearing it means the later IsType assertion can only pass if this click stored the
            // bridge, not a value left by an earlier test.
            Globals.HostApplication = null;

            host.Click("About");
            Assert.IsType<AddInCommunicationBridge>(Globals.HostApplication);

            // Disconnecting is expected to reset the shared Globals.HostApplication to null.
            host.Addin.DisconnectFromHost();
            Assert.Null(Globals.HostApplication);
        }

        [Fact]
        public void BackupWithNoDatabaseWarns()
        {
            // Host(false) creates db.mdb but never opens it, so the add-in runs with no current
            // database.
            Host host = new Host(false);

            // The callback fails the test if any form other than a message box opens; Host.Click
            // rethrows that failure on this thread.
            host.Click("Backup", form => Assert.Fail("no dialog expected"));

            Assert.Equal(new[] { "There is no current DB opened." }, host.Messages);
            // With no open database, the bridge returns null rather than an empty list.
            Assert.Null(((IHostComunicationBridge)Globals.HostApplication).GetObjectsList());
        }

        [Fact]
        public void BackupListsTheDatabaseObjectsInTheBackUpFolderDialog()
        {
            Host host = new Host().WithObjects();
            string[] items = null;
            string title = null;

            host.Click("Backup", form =>
            {
                items = Host.Items(form);
                title = form.Text;
                Assert.Equal(host.BackUpFolder, Host.Control<TextBox>(form, "txtArchiveFolder").Text);
            });

            // Opening the Backup dialog creates the BackUp folder, and its folder box shows that
            // path.
            Assert.True(Directory.Exists(host.BackUpFolder));
            Assert.EndsWith(" - Backup", title);
            // WithObjects also adds "Linked" and "~TMPCLP1", yet neither appears, so this dialog
            // leaves linked and temporary tables out; items are grouped by type, with "Another
            // (2)" before "Main" in each group.
            Assert.Equal(new[]
            {
                "Table - Customers", "Table - Sales.2024",
                "Query - Another (2)", "Query - Main", "Form - Another (2)", "Form - Main",
                "Report - Another (2)", "Report - Main", "Macro - Another (2)", "Macro - Main",
                "Module - Another (2)", "Module - Main"
            }, items);
        }

        [Fact]
        public void RestoreListsTheObjectsOfTheArchiveFiles()
        {
            Host host = new Host();
            Directory.CreateDirectory(host.BackUpFolder);
            // "." is stored as _x002E_ in file names; one table owns three files (data,
            // Schema.xml, _TextData.txt) yet is listed once, and the expected order follows object
            // type rather than this array's order.
            foreach (string file in new[] { "TABLE_Sales_x002E_2024.xml", "TABLE_Sales_x002E_2024Schema.xml",
                "TABLE_Sales_x002E_2024_TextData.txt", "MODULE_Main.txt", "FORM_Main.txt" })
            {
                File.WriteAllText(Path.Combine(host.BackUpFolder, file), "");
            }
            string[] items = null;

            host.Click("Restore", form => items = Host.Items(form));

            Assert.Equal(new[] { "Table - Sales.2024", "Form - Main", "Module - Main" }, items);
        }

        [Fact]
        public void AboutShowsTitleAndVersion()
        {
            Host host = new Host();

            host.Click("About");

            // The About box shows a single message: the title, a newline, then the version.
            Assert.Equal(new[] { Globals.APPLICATION_TITLE + Environment.NewLine + Globals.APPLICATION_VERSION }, host.Messages);
        }

        [Fact]
        public void DialogControlsFollowTheFolderSelectAllAndCheckTheirInput()
        {
            Host host = new Host();
            string other = Path.Combine(host.Folder, "other");
            Directory.CreateDirectory(other);
            File.WriteAllText(Path.Combine(other, "MACRO_Start.txt"), "");
            bool closed = false;

            host.Click("Restore", form =>
            {
                // BackUpFolder was never created here, so the list starts empty.
                Assert.Empty(Host.Items(form));
                // Changing the folder text reloads the list and logs the file count, for example 1
                // file giving "Macro - Start".
                Host.Control<TextBox>(form, "txtArchiveFolder").Text = other;
                Assert.Contains("Archive Folder '" + other + "' has 1 files:", Host.Control<TextBox>(form, "txtLog").Text);
                Assert.Equal(new[] { "Macro - Start" }, Host.Items(form));

                Button run = Host.Control<Button>(form, "cmdRun");
                run.PerformClick();
                // PumpUntil runs DoEvents on this UI thread, so Host's timer can record the
                // message box while the callback still holds the thread.
                Host.PumpUntil(() => host.Messages.Count == 1);

                ListBox list = Host.Control<ListBox>(form, "lstObjects");
                // OnDoubleClick is protected and reached by reflection; a double-click selects all
                // items, which is just one here.
                typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { EventArgs.Empty });
                Assert.Single(list.SelectedItems);

                TextBox itemSuffix = Host.Control<TextBox>(form, "txtFormItemSuffixToSet");
                // "abc" is rejected as non-numeric and 2049 as outside the range 1 to 2048, each
                // with its own message.
                itemSuffix.Text = "abc";
                run.PerformClick();
                Host.PumpUntil(() => host.Messages.Count == 2);
                itemSuffix.Text = "2049";
                run.PerformClick();
                Host.PumpUntil(() => host.Messages.Count == 3);

                form.FormClosed += (sender, e) => closed = true;
                Host.Control<Button>(form, "cmdClose").PerformClick();
            });

            Assert.Equal(new[]
            {
                "There are no any objects selected to Restore",
                "Non numeric value form MS Access Form ItemSuffix = 'abc'",
                "MS Access Form ItemSuffix's value should be between 1 and 2048"
            }, host.Messages);
            Assert.True(closed);
        }

        [Fact]
        public void RegisterAndUnregisterTheAddinKey()
        {
            // The key is named after the module's full type name, under the Access add-ins key of
            // ADXAddinModule.
            string key = ADXAddinModule.ACCESS_ADDINS_KEY + @"\Access.PowerTools.Add-In.AddinModule";

            AddinModule.AddinRegister(typeof(AddinModule));
            using (RegistryKey registered = Registry.CurrentUser.OpenSubKey(key))
            {
                Assert.NotNull(registered);
            }

            AddinModule.AddinUnregister(typeof(AddinModule));
            // After unregistering, OpenSubKey returns null because the key is removed.
            Assert.Null(Registry.CurrentUser.OpenSubKey(key));
        }
    }
}
