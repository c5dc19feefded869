/*
 * Drives an Access instance and DAO to open, close, compact and list the objects of an Access
 * database, and to export or import single objects as text or XML files. StartHostApplication
 * creates the Access instance that the host-facing members call through, so it runs first.
 * OpenCurrentDatabase or GetObjectsInfo records the path that CompactCurrentDatabase later works
 * on. The object listing is read from the DAO containers and cached in _objects, with an
 * AccessDatabase wrapper in _database; both are built lazily and dropped on close or compaction.
 * The start, quit, open, close and compact calls switch the thread culture to en-US and restore it
 * in a finally block.
 */
using System;
using System.Collections.Generic;

using System.IO;

using DAO;
using Access.PowerTools.AbstractionLayer;

using _Application = Access._Application;
using ApplicationClass = Access.ApplicationClass;
using AcQuitOption = Access.AcQuitOption;
using AcSysCmdAction = Access.AcSysCmdAction;
using AcObjectType = Access.AcObjectType;
using Missing = System.Reflection.Missing;

using System.Reflection;
using System.Globalization;
using System.Threading;

using SelbeRia.ZALVOVAN.Utilities;

namespace Access.PowerTools.Add_In.Engine
{
    /// <summary>
    /// Keeps one Access instance, one saved culture and one cached listing in fields, so every call
    /// on an instance shares that state.
    /// </summary>
    public class AutomationCommunicationBridge : IHostComunicationBridge
    {
    //
    // Access Exported XML types defined in HLP file
    //    
        public enum AcExportXMLObjectType
        {
            /// <summary>
            /// Unnumbered members take 0 to 3 in order, so acExportForm is 2; the value reaches the
            /// host unchanged through the late-bound call.
            /// </summary>
            acExportTable,
            acExportQuery,
            acExportForm,
            acExportReport,
            acExportServerView = 7,
            acExportStoredProcedure = 9,
            acExportFunction = 10
        };

        public enum AcExportXMLOtherFlags
        {
            /// <summary>
            /// Each member is a separate bit, so several can be ORed into the single flags argument
            /// of ExportXML.
            /// </summary>
            acEmbedSchema = 1,
            acExcludePrimaryKeyAndIndexes = 2,
            acRunFromServer = 4,
            acLiveReportSource = 8,
            acPersistReportML = 16,
            acExportAllTableAndFieldProperties = 32
        }

        public enum AcExportXMLEncoding
        {
            acUTF8 = 0,
            acUTF16 = 1
        }

        public enum AcImportXMLOption
        {
            acStructureOnly,
            acStructureAndData,
            acAppendData
        }
    //
    // Variables
    //    
        private CultureInfo _savedCultureInfo;
        /// <summary>
        /// Reads the path from the database open in Access each time, not from
        /// _currentDatabaseFullPath; the DAO reference is dropped once its Name is read.
        /// </summary>
        string IHostComunicationBridge.CurrentDatabaseFullPath
        {
            get
            {
                DAO.Database dbs = _application.CurrentDb();
                string fullPath = dbs.Name;
                dbs = null;
                return fullPath;
            }
        }


        private Access.Application _application;
        /// <summary>
        /// Set by OpenCurrentDatabase and GetObjectsInfo and read only by CompactCurrentDatabase,
        /// so compaction works on whichever path was given last.
        /// </summary>
        private string _currentDatabaseFullPath;     // Currently open dtabase
        /// <summary>
        /// Built lazily by initDatabase and set to null on close or compaction, which makes the
        /// next access build it again.
        /// </summary>
        private AccessDatabase _database;
        /// <summary>
        /// Listing from the last initDatabase; GetObjectsList hands out copies of it.
        /// </summary>
        private List<AccessDatabaseObjectInfo> _objects;

    //
    // Routines
    //
        private void setThreadCultureInfo()
        {
            Thread thisThread = Thread.CurrentThread;
            _savedCultureInfo = thisThread.CurrentCulture;
            // The previous culture is kept first so the finally blocks can put it back even when
            // the host call throws.
            thisThread.CurrentCulture = new CultureInfo("en-US");
        }
        private void restoreThreadCultureInfo()
        {
            Thread thisThread = Thread.CurrentThread;
            thisThread.CurrentCulture = _savedCultureInfo;
        }

    //
    // IHostComunicationBridge members
    //
        public bool StartHostApplication()
        {
            try
            {
                setThreadCultureInfo();

                // Creates the Access instance that the host-facing members call through.
                _application = new ApplicationClass();
                _application.Visible = true;
                return true;
            }
            catch (Exception e)
            {
                // Failures are logged and reported as false rather than thrown, and the finally
                // block still restores the culture.
                SimpleLogWriter.WriteLogLine("StartHostApplication: " + e.Message);
                return false;
            }
            finally
            {
                restoreThreadCultureInfo();
            }
        }

        public bool QuitHostApplication()
        {
            try
            {
                setThreadCultureInfo();
                // acQuitSaveNone quits the host without saving changes to open objects.
                _application.Quit(AcQuitOption.acQuitSaveNone);
                return true;
            }
            catch (Exception e)
            {
                SimpleLogWriter.WriteLogLine("QuitHostApplication: " + e.Message);
                return false;
            }
            finally
            {
                restoreThreadCultureInfo();
            }
        }

        public bool OpenCurrentDatabase(string databaseFullPath)
        {
            try
            {
                setThreadCultureInfo();

                // The path is recorded before the call, so it stays set even when opening fails.
                _currentDatabaseFullPath = databaseFullPath;
                // Arguments are the path, false for a non-exclusive open and Missing for the
                // password; the call is late-bound by name with IgnoreCase.
                object[] args = new object[3] { databaseFullPath, false, Missing.Value };
                _application.GetType().InvokeMember(
                    "OpenCurrentDatabase",
                    BindingFlags.InvokeMethod | BindingFlags.IgnoreReturn | BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance,
                    null, _application, args);

                return true;
            }
            catch (Exception e)
            {
                SimpleLogWriter.WriteLogLine("OpenCurrentDatabase: " + e.Message);
                return false;
            }
            finally
            {
                restoreThreadCultureInfo();
            }
        }

        public bool CloseCurrentDatabase()
        {
            try
            {
                setThreadCultureInfo();
                _application.CloseCurrentDatabase();
                
                // Dropping both caches makes the next CurrentDatabase or GetObjectsList call list
                // the objects again.
                _objects = null;
                _database = null;

                GC.Collect();

                return true;
            }
            catch (Exception e)
            {
                SimpleLogWriter.WriteLogLine("CloseCurrentDatabase: " + e.Message);
                return false;
            }
            finally
            {
                restoreThreadCultureInfo();
            }
        }

        public bool CompactCurrentDatabase()
        {
            DAO.DBEngine dbEngine = null;

            try
            {
                dbEngine = new DAO.DBEngine();

                // CloseCurrentDatabase saves and restores the culture itself, so it runs before
                // this method's own save and the single saved culture is not overwritten; its
                // false result is not checked.
                CloseCurrentDatabase();
                setThreadCultureInfo();
                System.Threading.Thread.Sleep(100);

                string folderPath = Path.GetDirectoryName(_currentDatabaseFullPath);
                string fileName = Path.GetFileName(_currentDatabaseFullPath);
                // The compacted copy always goes to the fixed name "~tempDb.mdb" in the same
                // folder. A file of that name left by an earlier compaction that failed is removed
                // first.
                string compactedFileFullPath = Path.Combine(folderPath, "~tempDb.mdb");
                File.Delete(compactedFileFullPath);

                Console.WriteLine("Compacting...");
                // The same connect string is passed as the locale of the compacted copy and of the
                // source, so the compacted file gets this locale.
                object srcLocale = ";LANGID=0x0409;CP=1252;COUNTRY=0";
                object dstLocale = ";LANGID=0x0409;CP=1252;COUNTRY=0";
                object options = Type.Missing;
                dbEngine.CompactDatabase(_currentDatabaseFullPath, compactedFileFullPath, dstLocale, options, srcLocale);

                // Example: for C:\Data\app.mdb the compacted copy is C:\Data\~tempDb.mdb and the
                // original is renamed to C:\Data\~app.mdb, freeing the name for the copy; if
                // ~app.mdb already exists the first move throws, the original stays in place and
                // false is returned.
                string fullPath = Path.Combine(folderPath, "~" + fileName);
                Console.WriteLine("Moving...");
                File.Move(_currentDatabaseFullPath, fullPath);
                File.Move(compactedFileFullPath, _currentDatabaseFullPath);
                Console.WriteLine("Deleting...");
                // If a step after the first move throws, the original remains under the ~ name and
                // the method returns false.
                File.Delete(fullPath);

                // The database is not reopened here; clearing the caches makes the next access
                // rebuild the listing.
                _objects = null;
                _database = null;

                return true;
            }
            catch (Exception e)
            {
                SimpleLogWriter.WriteLogLine("CompactCurrentDatabase: " + e.Message);
                SimpleLogWriter.WriteLogLine("CompactCurrentDatabase: " + e.StackTrace);
                return false;
            }
            finally
            {
                restoreThreadCultureInfo();
            }
        }

        string IHostComunicationBridge.ApplicationName
        { 
            get 
            {
                return _application.Name;
            }
        }

        string IHostComunicationBridge.ApplicationVersion
        {
            get
            {
                object missing = System.Reflection.Missing.Value;
                // SysCmd with acSysCmdAccessVer returns the host's version; the cast throws if the
                // result is not a string.
                object result = _application.SysCmd(AcSysCmdAction.acSysCmdAccessVer, missing, missing);
                return (string)result;
            }
        }

        /// <summary>
        /// Exposes this object as the interface so the explicitly implemented members can be called
        /// from inside the class.
        /// </summary>
        private IHostComunicationBridge iHostBridge
        {
            get { return this; }
        }

        AccessDatabase IHostComunicationBridge.CurrentDatabase
        {
            get 
            {
                // Stays null when initDatabase could not build the wrapper, and each later access
                // tries again.
                if (_database == null)
                {
                    initDatabase();
                }

                return _database;
            }
        }

        /// <summary>
        /// Initialize _database based on the _application.CurrentDb();
        /// </summary>
        private void initDatabase()
        {
            DAO.Database dbs = null;

            try
            {
                // Any exception from CurrentDb or from the listing is swallowed by the empty
                // catch, leaving _database null.
                dbs = _application.CurrentDb();
                if (dbs == null)
                {
                    throw new ApplicationException(string.Format(
                        "AutomationCommunicationBridge.initDatabase: CurrentDatabase is not available, dbs = null"));
                }

                _objects = getAllObjectsInfo(dbs);
                // The wrapper is created only when the listing succeeded, so CurrentDatabase is
                // null while no database is available and the next access tries again.
                _database = new AccessDatabase(this);
            }
            catch { }
            finally
            {
                dbs = null;
            }
        }

        List<AccessDatabaseObjectInfo> IHostComunicationBridge.GetObjectsList()
        {
            // Builds the listing on first use, as CurrentDatabase does.
            if (_database == null)
            {
                initDatabase();
            }

            // A copy, as AccessDatabase sorts the list it gets while callers may be enumerating it.
            return new List<AccessDatabaseObjectInfo>(_objects);
        }

        bool IHostComunicationBridge.ObjectExists(AccessDataBaseObjectTypeEnumeration objectType, string objectName)
        {
            // A null database, meaning none is open or the listing failed, counts as the object
            // not existing.
            AccessDatabase dbs = iHostBridge.CurrentDatabase;
            if (dbs == null)
            {
                return false;
            }

            AccessDatabaseObjectInfo objectInfo = dbs.GetObjectInfo(objectType, objectName);
            return objectInfo != null;
        }

        /// <summary>
        /// Backs up an Access object to a file.
        /// </summary>
        void IHostComunicationBridge.SaveAsText(AccessDataBaseObjectTypeEnumeration objectType, string objectName, string backUpFileFullPath)
        {
            // The object has to be in the cached listing, and this check is made before anything
            // is written.
            AccessDatabase dbs = iHostBridge.CurrentDatabase; 
            AccessDatabaseObjectInfo objectInfo = dbs.GetObjectInfo(objectType, objectName);

            RunTimeAssert.NotNull(objectInfo, string.Format("Can't find object to backup {0} => {1}", 
                objectType, objectName));

            // Everything but tables goes through the host's SaveAsText; the cast keeps the numeric
            // value, so each enumeration member used must carry the same number as its
            // AcObjectType counterpart.
            if (objectType != AccessDataBaseObjectTypeEnumeration.Table)
            {
                _application.SaveAsText((AcObjectType)objectType, objectName, backUpFileFullPath);
            }
            else
            {
                // The separator is appended so the schema file name can be joined by plain
                // concatenation, e.g. C:\Backup\ followed by the schema name.
                string backUpFolderPath = Path.GetDirectoryName(backUpFileFullPath) + Path.DirectorySeparatorChar;

                string schemaFileName = AccessDatabaseObjectInfo.GetBackUpFileNameForObjectSchema(objectType, objectName);

                // ExportXML arguments: the data goes to backUpFileFullPath; acEmbedSchema puts the
                // schema into it too, so no schema file is written. With UTF-8, acEmbedSchema and
                // acExportAllTableAndFieldProperties together give 1 | 32 = 33. The trailing
                // optional arguments are passed as Missing.
                object[] args = new object[10] { AcExportXMLObjectType.acExportTable, objectName, backUpFileFullPath, 
                 backUpFolderPath + schemaFileName, null, null, 
                 AcExportXMLEncoding.acUTF8,  AcExportXMLOtherFlags.acEmbedSchema | AcExportXMLOtherFlags.acExportAllTableAndFieldProperties,
                 Missing.Value, Missing.Value};

                // Late-bound by name, so a wrong argument count or type fails only at run time,
                // with an exception thrown from the reflection call.
                _application.GetType().InvokeMember(
                    "ExportXML",
                    BindingFlags.InvokeMethod | BindingFlags.IgnoreReturn | BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance,
                    null, _application, args);
            }
        }

        void IHostComunicationBridge.LoadFromText(AccessDataBaseObjectTypeEnumeration objectType, string objectName, string backUpFileFullPath)
        {
            AccessDatabaseObjectInfo objectInfo = iHostBridge.CurrentDatabase.GetObjectInfo(objectType, objectName);
            // DAO handle on the database open in Access, used to test for the table and to empty
            // it.
            DAO.Database dao_dbLocalDataBase = _application.CurrentDb();

            if (objectInfo == null)
            {
                objectInfo = new AccessDatabaseObjectInfo(objectType, objectName);
            }

            if (objectType != AccessDataBaseObjectTypeEnumeration.Table)
            {
                // Non-table objects are loaded by the host under the given name, with the same
                // numeric cast as in SaveAsText.
                _application.LoadFromText((AcObjectType)objectType, objectName, backUpFileFullPath);
            }
            else
            {
                // A missing table is created from the data file, which holds its embedded schema.
                // For an existing table, its rows are deleted and then appended from the file,
                // which keeps its structure and relations.
                if (tableExists(dao_dbLocalDataBase, objectName) == false)
                {
                    // SaveAsText exports with acEmbedSchema, so the data file holds the table's
                    // structure too and no separate schema file is written.
                    object[] args = new object[2] {
                        backUpFileFullPath, 
                        AcImportXMLOption.acStructureAndData};

                    _application.GetType().InvokeMember(
                        "ImportXML",
                        BindingFlags.InvokeMethod | BindingFlags.IgnoreReturn | BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance,
                        null, _application, args);
                }
                else
                {
                    // The name is bracketed so names with spaces work, e.g. delete * from [Order
                    // Details].
                    string strSql = string.Format("delete * from [{0}]", objectName);
                    object recordsAffected = Missing.Value;
                    // The rows are deleted before the import runs, so if ImportXML then throws,
                    // the table is left empty.
                    dao_dbLocalDataBase.Execute(strSql, recordsAffected);

                    // acAppendData adds the file's rows to the emptied table.
                    object[] args = new object[2] { 
                        backUpFileFullPath, 
                        AcImportXMLOption.acAppendData };

                    _application.GetType().InvokeMember(
                        "ImportXML",
                        BindingFlags.InvokeMethod | BindingFlags.IgnoreReturn | BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance,
                        null, _application, args);
                }
            }
        }

        public List<AccessDatabaseObjectInfo> GetObjectsInfo(string accessDbFullPath)
        {
            object missing = System.Reflection.Missing.Value;
            object readOnly = false;
            object password = null;

            // Recording the path here makes a later CompactCurrentDatabase work on this file.
            _currentDatabaseFullPath = accessDbFullPath;

            DAO.DBEngine dbEngine = null;
            DAO.Database dbs = null;

            try
            {
                dbEngine = new DAO.DBEngine();
                // Opens the file through a separate DAO engine, not through the Access instance,
                // with readOnly false.
                dbs = dbEngine.OpenDatabase(accessDbFullPath, missing, readOnly, password);

                // The listing goes only to the caller; the shared _objects is not filled with it,
                // apart from becoming an empty list if it was null.
                return getAllObjectsInfo(dbs);
            }
            catch (Exception e)
            {
                // Example: inner "File not found" and outer "Exception has been thrown" give "File
                // not found", a line "====", then the outer message.
                string message = "";
                if (e.InnerException != null)
                {
                    message = e.InnerException.Message;
                }
                if (string.IsNullOrEmpty(message) == false)
                {
                    message = message + System.Environment.NewLine + "====" + System.Environment.NewLine;
                }
                message += e.Message;

                SimpleLogWriter.WriteLogLine("AutomationCommunicationBridge.GetObjectsInfo: " + message);
                // throw; rethrows the original exception with its stack trace once the message is
                // logged.
                throw;
            }
            finally
            {
                // The DAO database is closed whether or not the listing succeeded.
                if (dbs != null)
                {
                    dbs.Close();
                }
                dbs = null;
                dbEngine = null;

                GC.Collect();
            }
        }

        private void getContainerObjects(AccessDataBaseObjectTypeEnumeration objectType, DAO.Container container, ref List<AccessDatabaseObjectInfo> list)
        {
            // A null container adds nothing; otherwise one entry per document is appended in
            // collection order.
            if (container != null)
            {
                DAO.Documents documents = container.Documents;
                for (int i = 0; i < documents.Count; i++)
                {
                    DAO.Document document = documents[i];
                    AccessDatabaseObjectInfo aboi = new AccessDatabaseObjectInfo(objectType, document.Name);
                    document = null;

                    list.Add(aboi);
                }
            }
        }

        private List<AccessDatabaseObjectInfo> getAllObjectsInfo(DAO.Database dbs)
        {
            List<AccessDatabaseObjectInfo> list = new List<AccessDatabaseObjectInfo>();

            // Side effect on the shared cache: _objects becomes an empty list if it was null,
            // while the result is built separately in list.
            if (_objects == null)
            {
                _objects = new List<AccessDatabaseObjectInfo>();
            }

            DAO.Containers containers = dbs.Containers;
            for (int i = 0; i < containers.Count; i++)
            {
                DAO.Container container = containers[i];

                // Container names are compared case-insensitively; containers other than these
                // five are ignored, and the Scripts container yields macros.
                if (string.Compare(container.Name, "Forms", true) == 0)
                {
                    getContainerObjects(AccessDataBaseObjectTypeEnumeration.Form, container, ref list);
                }
                if (string.Compare(container.Name, "Reports", true) == 0)
                {
                    getContainerObjects(AccessDataBaseObjectTypeEnumeration.Report, container, ref list);
                }
                if (string.Compare(container.Name, "Scripts", true) == 0)
                {
                    getContainerObjects(AccessDataBaseObjectTypeEnumeration.Macro, container, ref list);
                }
                if (string.Compare(container.Name, "Modules", true) == 0)
                {
                    getContainerObjects(AccessDataBaseObjectTypeEnumeration.Module, container, ref list);
                }
                // The Tables container lists tables and queries together, so each name is sorted
                // by a TableDefs lookup.
                if (string.Compare(container.Name, "Tables", true) == 0)
                {
                    List<AccessDatabaseObjectInfo> tables = new List<AccessDatabaseObjectInfo>();
                    getContainerObjects(AccessDataBaseObjectTypeEnumeration.Table, container, ref tables);

                    foreach (AccessDatabaseObjectInfo info in tables)
                    {
                        // Names starting with ~ or MSys are left out, e.g. MSysObjects.
                        if (info.Name.StartsWith("~") == false && info.Name.StartsWith("MSys") == false)
                        {
                            // A name found in TableDefs is listed as a table; any other name from
                            // this container, such as a saved query, is listed as Query.
                            if (tableExists(dbs, info.Name))
                            {
                                list.Add(info);
                            }
                            else
                            {
                                AccessDatabaseObjectInfo aboi = new AccessDatabaseObjectInfo(AccessDataBaseObjectTypeEnumeration.Query,
                                    info.Name);
                                list.Add(aboi);
                            }
                        }
                    }
                }

                container = null;
            }

            return list;
        }

        /// <summary>
        /// Any failure of the lookup, not only a missing name, yields false.
        /// </summary>
        private bool tableExists(DAO.Database dbs, string tableName)
        {
            DAO.TableDefs tabledefs = null;
            DAO.TableDef tableDef = null;

            try
            {
                tabledefs = dbs.TableDefs;
                tableDef = tabledefs[tableName]; // in the case it fails to find the table, a System.Exception  is thrown
                return tableDef != null;
            }
            catch
            {
                return false;
            }
            finally
            {
                tableDef = null;
                tabledefs = null;
            }
        }
    }
}
