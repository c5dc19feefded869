using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using Access.PowerTools.AbstractionLayer;
using Access.PowerTools.Add_In;
using Access.PowerTools.Add_In.Engine;
using Access.PowerTools.Database.BackUp.Plug_In;
using Access.PowerTools.Settings;
using AddinExpress.MSO;
using Xunit;

namespace AccessPowerTools.Tests
{
    /// <summary>
    /// Does Access's part for the tests, as examples/AccessHost does: a database made through the
    /// Access stand-in, the add-in connected to its application, a button clicked, and each form
    /// that opens meanwhile handed to the test (message boxes are recorded and closed).
    /// </summary>
    public class Host
    {
        public Host(bool openDatabase = true)
        {
            Folder = TestFolder.Create();
            DatabasePath = Path.Combine(Folder, "db.mdb");
            File.WriteAllText(DatabasePath, "");
            Access = new Access.ApplicationClass();
            if (openDatabase)
            {
                Access.OpenCurrentDatabase(DatabasePath);
            }
            Addin = new AddinModule();
            Addin.ConnectToHost(Access);
            Messages = new List<string>();
        }

        public string Folder { get; private set; }
        public string DatabasePath { get; private set; }
        public Access.ApplicationClass Access { get; private set; }
        public AddinModule Addin { get; private set; }
        public List<string> Messages { get; private set; }

        public string BackUpFolder
        {
            get { return Path.Combine(Folder, "BackUp"); }
        }

        /// <summary>
        /// Tables (one with a name to encode, a linked one and a temporary one), and two objects
        /// of each other type.
        /// </summary>
        public Host WithObjects()
        {
            AddTable("Customers", null, "Alfreds", "Bon app', \"Paris\"", "Island");
            AddTable("Sales.2024", null, "January");
            AddTable("Linked", ";DATABASE=other.mdb", "x");
            AddTable("~TMPCLP1", null);
            foreach (Access.AcObjectType type in new[] { global::Access.AcObjectType.acQuery, global::Access.AcObjectType.acForm,
                global::Access.AcObjectType.acReport, global::Access.AcObjectType.acMacro, global::Access.AcObjectType.acModule })
            {
                AddObject(type, "Main", "Version =20\n    ItemSuffix =7\nName =\"Main\"\n");
                AddObject(type, "Another (2)", "Name =\"Another\"\n");
            }
            return this;
        }

        public void AddTable(string name, string connect, params string[] names)
        {
            DataTable table = new DataTable(name);
            table.Columns.Add("ID", typeof(int));
            table.Columns.Add("Name", typeof(string));
            if (connect != null)
            {
                table.ExtendedProperties["Connect"] = connect;
            }
            for (int i = 0; i < names.Length; i++)
            {
                table.Rows.Add(i + 1, names[i]);
            }
            string file = Path.Combine(TestFolder.Create(), "table.xml");
            table.WriteXml(file, XmlWriteMode.WriteSchema);
            Access.ImportXML(file, 1);
        }

        public void AddObject(Access.AcObjectType type, string name, string text)
        {
            string file = Path.Combine(TestFolder.Create(), "object.txt");
            File.WriteAllText(file, text);
            Access.LoadFromText(type, name, file);
        }

        /// <summary>
        /// Joins the parts as the add-in does: the bridge on the host's application in Globals, and
        /// an AccessApplication over it.
        /// </summary>
        public AccessApplication Connect()
        {
            AddInCommunicationBridge bridge = new AddInCommunicationBridge();
            bridge.SetHostApplication(Access);
            Globals.HostApplication = bridge;
            return new AccessApplication();
        }

        /// <summary>
        /// Backs up every object of the database into the folder "archive" of folder.
        /// </summary>
        public static string BackUp(AccessApplication access, string folder)
        {
            string archive = Path.Combine(folder, "archive");
            Directory.CreateDirectory(archive);
            BackUpAgent backup = new BackUpAgent(access);
            backup.BackUpDatabase(archive);
            Assert.False(backup.Failed, backup.ErrorMessage);
            return archive;
        }

        public string ObjectText(Access.AcObjectType type, string name)
        {
            string file = Path.Combine(TestFolder.Create(), "saved.txt");
            Access.SaveAsText(type, name, file);
            return File.ReadAllText(file);
        }

        public int Rows(string table)
        {
            return (int)Access.CurrentDb().OpenRecordset("select count(*) from [" + table + "]", null, null, null).Fields[0].Value;
        }

        public ADXCommandBarButton Button(string caption)
        {
            return Addin.GetContainer().Components.OfType<ADXCommandBarButton>()
                .Single(b => b.Caption.Replace("&", "") == caption);
        }

        private static Control _uiThread;

        /// <summary>
        /// Mono's Windows Forms hands the events of every thread to the first thread that used
        /// them, so all the tests share one UI thread, which runs a message loop.
        /// </summary>
        private static Control uiThread()
        {
            if (_uiThread == null)
            {
                ManualResetEvent ready = new ManualResetEvent(false);
                Thread thread = new Thread(() =>
                {
                    _uiThread = new Control();
                    _uiThread.CreateControl();
                    ready.Set();
                    Application.Run();
                });
                thread.IsBackground = true;
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                ready.WaitOne();
            }
            return _uiThread;
        }

        /// <summary>
        /// Clicks the command bar button on the UI thread. Each dialog that opens goes to onDialog
        /// there and is closed after it; each message box is recorded in Messages and closed.
        /// </summary>
        public void Click(string caption, Action<Form> onDialog = null)
        {
            Exception failure = null;
            ManualResetEvent done = new ManualResetEvent(false);
            uiThread().BeginInvoke((MethodInvoker)(() =>
            {
                HashSet<Form> handled = new HashSet<Form>();
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
                timer.Tick += (sender, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                    {
                        if (!form.Visible || !handled.Add(form))
                        {
                            continue;
                        }
                        if (form.GetType().Name == "MessageBoxForm")
                        {
                            Messages.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
                            form.Close();
                        }
                        else
                        {
                            form.BeginInvoke((MethodInvoker)(() =>
                            {
                                try
                                {
                                    if (onDialog != null)
                                    {
                                        onDialog(form);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    failure = ex;
                                }
                                form.Close();
                            }));
                        }
                    }
                };
                timer.Start();
                try
                {
                    Button(caption).PerformClick();
                }
                catch (Exception ex)
                {
                    failure = ex;
                }
                timer.Dispose();
                done.Set();
            }));
            if (!done.WaitOne(TimeSpan.FromMinutes(1)))
            {
                throw new TimeoutException("The click did not end.");
            }
            if (failure != null)
            {
                throw new Exception("Failed on the UI thread: " + failure.Message, failure);
            }
        }

        /// <summary>
        /// Handles the UI thread's messages until the condition holds.
        /// </summary>
        public static void PumpUntil(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    throw new TimeoutException("The condition did not come true.");
                }
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        public static T Control<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        public static string[] Items(Form form)
        {
            return Control<ListBox>(form, "lstObjects").Items.Cast<string>().ToArray();
        }
    }
}
