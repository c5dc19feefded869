/*
 * Drives a running Access application through COM for the add-in. It can start, quit, open, close
 * and compact the current database, list its forms, reports, macros, modules, tables and queries,
 * and write objects to backup files or read them back. The start, quit, open, close and compact
 * methods switch the thread culture to en-US around their Access calls and restore the saved
 * culture in a finally block; they log exceptions and return false instead of throwing. The object
 * list and the AccessDatabase wrapper are cached in fields: closing or compacting clears them, and
 * GetObjectsList rebuilds them from the DAO containers. DAO objects are released with
 * Marshal.ReleaseComObject once they have been read.
 */
using System;
using System.IO;
using System.Reflection;
using System.ComponentModel;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.InteropServices;
using System.Globalization;

using SelbeRia.ZALVOVAN.Utilities;

using Access.PowerTools.AbstractionLayer;
using Access.PowerTools.Settings;
using Access.PowerTools.GUI;

namespace Access.PowerTools.Add_In.Engine
{
    /// <summary>
    /// Implements IHostComunicationBridge over one Access.Application held in _application, which
    /// is set either by SetHostApplication or by StartHostApplication.
    /// </summary>
    public class AddInCommunicationBridge : IHostComunicationBridge
	{
        
        #region nested types

        /// <summary>
        /// Numeric values of Access XML import and export constants, passed to the late-bound
        /// InvokeMember calls in SaveAsText and LoadFromText.
        /// </summary>
        public enum AcImportXMLOption
        {
            acStructureOnly = 0,
            acStructureAndData = 1,
            acAppendData = 2
        }

        public enum AcExportXMLObjectType
        {
            acExportTable = 0,
            acExportQuery = 1,
            acExportForm = 2,
            acExportReport = 3,
            acExportServerView = 7,
            acExportStoredProcedure = 9,
            acExportFunction = 10
        }

        public enum AcExportXMLEncoding
        {
            acUTF8 = 0,
            acUTF16 = 1
        }

        /// <summary>
        /// Bit flags: each value is a power of two, so several can be combined with |. Only
        /// acExportAllTableAndFieldProperties is passed in this class.
        /// </summary>
        public enum AcExportXMLOtherFlags
        {
            acEmbedSchema = 1,
            acExcludePrimaryKeyAndIndexes = 2,
            acRunFromServer = 4,
            acLiveReportSource = 8,
            acPersistReportML = 16,
            acExportAllTableAndFieldProperties = 32
        }

        #endregion


        #region private fields & properties
        /// <summary>
        /// Culture saved by setThreadCultureInfo. It holds a single value, so a nested set
        /// overwrites the outer caller's saved culture with en-US (see CompactCurrentDatabase).
        /// </summary>
        private CultureInfo _savedCultureInfo = null;
		
		/// <summary>
		/// Access instance that every call goes to. It is null until SetHostApplication or
		/// StartHostApplication runs.
		/// </summary>
		private Access.Application _application = null;

        /// <summary>
        /// Path of the open database, as last passed to OpenCurrentDatabase or read from the host
        /// when empty. CompactCurrentDatabase uses it to find the file on disk.
        /// </summary>
        private string _currentDatabaseFullPath = null;

        /// <summary>
        /// Lazily created wrapper. It is set to null on close or compact, so the next
        /// CurrentDatabase read builds a new one.
        /// </summary>
        private AccessDatabase _database = null;
        /// <summary>
        /// Object list built by refreshObjectsList. It is null after a close, a compact or a failed
        /// refresh.
        /// </summary>
        private List<AccessDatabaseObjectInfo> _objects = null;
        #endregion

        #region private methods
		/// <summary>
		/// Switches the calling thread to en-US and keeps the previous culture for
		/// restoreThreadCultureInfo. Callers pair the two in try/finally.
		/// </summary>
		private void setThreadCultureInfo()
		{
			Thread thread = Thread.CurrentThread;
			_savedCultureInfo = thread.CurrentCulture;
			thread.CurrentCulture = new CultureInfo("en-US");
		}

		private void restoreThreadCultureInfo()
		{
			Thread.CurrentThread.CurrentCulture = _savedCultureInfo;
		}
        #endregion


		#region IHostComunicationBridge Implementation

		public void SetHostApplication(object app)
		{
			// The as cast leaves _application null, rather than throwing, when the object is not
			// an Access.Application.
			this._application = app as Access.Application;
		}
		
		public bool StartHostApplication()
		{
			try
			{
				setThreadCultureInfo();

				// start our application
                _application = new Access.ApplicationClass();
                _application.Visible = true;

                return true;
            }
			catch(Exception ex)
			{
				SimpleLogWriter.WriteLogLine("StartHostApplication: " + ex.Message);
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

                // acQuitSaveNone quits without saving pending changes to open objects.
                _application.Quit(Access.AcQuitOption.acQuitSaveNone);

				return true;
            }
			catch(Exception ex)
			{
				SimpleLogWriter.WriteLogLine("QuitHostApplication: " + ex.Message);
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

                // Stored before the open call, so the field holds this path even if opening fails.
                _currentDatabaseFullPath = databaseFullPath;

                // Opens the database
				object [] args = { databaseFullPath, false, System.Reflection.Missing.Value };

				// Late-bound call with the path, Exclusive set to false and the password left
				// Missing, so the database is opened shared.
				_application.GetType().InvokeMember("OpenCurrentDatabase", BindingFlags.IgnoreCase
					| BindingFlags.InvokeMethod | BindingFlags.IgnoreReturn | BindingFlags.Public | BindingFlags.Instance, null, _application, args);
			
				return true;
			}
			catch( Exception ex)
			{
				SimpleLogWriter.WriteLogLine("OpenCurrentDatabase: " + ex.Message);
				return false;
			}
			finally
			{
				restoreThreadCultureInfo();
			}
		}

        /// <summary>
        /// Fills the path from the open database only when no path is stored. A stored path is kept
        /// even if the host now has another database open.
        /// </summary>
        private void setLocalCurrentDbFullPath()
        {
            if (string.IsNullOrEmpty(_currentDatabaseFullPath))
            {
                _currentDatabaseFullPath = iHostBridge.CurrentDatabaseFullPath;
            }
        }

        
        public bool CloseCurrentDatabase()
		{
			try
			{
				setThreadCultureInfo();
                // Read before closing, because the host can only report the path while the
                // database is open.
                setLocalCurrentDbFullPath();
                _application.CloseCurrentDatabase();

                // The cached list and wrapper describe the closed database, so both are dropped.
                _objects = null;
                _database = null;

				return true;
			}
			catch(Exception ex)
			{
				SimpleLogWriter.WriteLogLine("CloseCurrentDatabase: " + ex.Message);
				return false;
			}
			finally
			{
				restoreThreadCultureInfo();
			}
		}

		/// <summary>
		/// Writes each compaction step to both the log and the console, with a CompactDb prefix.
		/// </summary>
		private void trace(string message)
		{
			string prefix = "CompactDb: ";
			string tracemsg = string.Format("{0} - {1}",prefix, message);
			SimpleLogWriter.WriteLogLine(tracemsg);
			System.Console.WriteLine(tracemsg);
		}

        /// <summary>
        /// Compacts the open database by closing it, compacting the file into a temporary copy with
        /// DAO, swapping the files and reopening the database. For C:\Data\app.mdb, the copy is
        /// C:\Data\~tempDb.mdb. The original is renamed to C:\Data\~app.mdb, the copy takes the
        /// original name, and the renamed original is deleted.
        /// </summary>
        public bool CompactCurrentDatabase()
		{
			DAO.DBEngineClass dbEngine = null;
			// The nested close and open calls save and restore the culture themselves, so the
			// caller's culture is kept here and put back at the end.
			CultureInfo callerCultureInfo = Thread.CurrentThread.CurrentCulture;
			try
			{
				trace("Starting current db compaction...");

                // The DBEngine is released right after compaction, and again in finally if an
                // exception left it set.
                dbEngine = new DAO.DBEngineClass();

				setThreadCultureInfo();
                
                // The path must be known before closing, since it is read from the open database
                // when no path is stored.
                setLocalCurrentDbFullPath();

				trace("CurrentDatabaseFullPath = " + _currentDatabaseFullPath);
				
				trace("Closing...");
				string currentDbFullPath = _currentDatabaseFullPath;

				CloseCurrentDatabase();

				Thread.Sleep(100);
				
				string currentDbFolder = Path.GetDirectoryName(currentDbFullPath);
				string currentDbName = Path.GetFileName(currentDbFullPath);
				
				// Fixed temporary name in the same folder as the database.
				string tempDbName = "~tempDb.mdb";
				string tempDbFullPath = Path.Combine(currentDbFolder, tempDbName);

				string backUpDbName = "~" + currentDbName;
				
				//Compact to tmp db 
				trace("currentDbFolder = " + currentDbFolder);
				trace("currentDbName = " + currentDbName);
				trace("tempDbFullPath = " + tempDbFullPath);

				trace("Compacting...");
				object srcLocale = ";LANGID=0x0409;CP=1252;COUNTRY=0";
				object dstLocale = ";LANGID=0x0409;CP=1252;COUNTRY=0";
				object options = Type.Missing;

				// A temporary file left by an earlier compaction that failed is removed first.
				File.Delete(tempDbFullPath);
				// Writes the compacted copy to tempDbFullPath. The source file is still unchanged
				// at this point.
				dbEngine.CompactDatabase(currentDbFullPath, tempDbFullPath, dstLocale, options, srcLocale);
				if (dbEngine != null)
				{
					Marshal.ReleaseComObject(dbEngine);
				}
				dbEngine = null;

				string backupDBFullPath = Path.Combine(currentDbFolder, backUpDbName);

				trace("Moving...");
				// The original is renamed first so the compacted copy can take its path. If the
				// second move throws, the original remains under the ~ name.
				File.Move(currentDbFullPath, backupDBFullPath);
				File.Move(tempDbFullPath, currentDbFullPath);

				trace("Deleting...");
				// Once the copy is in place, the renamed original is deleted, so no backup file
				// remains.
				File.Delete(backupDBFullPath);

                //destroy access bridge content
                _objects = null;
                _database = null;

				trace("Reopening current database '" + currentDbFullPath + "'...");
				// Reopening also stores currentDbFullPath in _currentDatabaseFullPath and sets the
				// thread culture again.
				OpenCurrentDatabase(currentDbFullPath);

				trace("Current db compaction completed.");

				return true;
			}
			catch(Exception ex)
			{
				SimpleLogWriter.WriteLogLine("CompactCurrentDatabase: " + ex.Message);
				SimpleLogWriter.WriteLogLine("CompactCurrentDatabase: " + ex.StackTrace);
				return false;
			}
			finally
			{
				if (dbEngine != null)
				{
					Marshal.ReleaseComObject(dbEngine);
				}
				dbEngine = null;
				
				// The nested close and open calls have left en-US in _savedCultureInfo, so the
				// caller's culture is put back in the field before restoring.
				_savedCultureInfo = callerCultureInfo;
				restoreThreadCultureInfo();
			}
        }

        string IHostComunicationBridge.ApplicationName
        {
            get { return this._application.Name;}
        }

        string IHostComunicationBridge.ApplicationVersion
        {
            get {
                object missing = Type.Missing;
                // SysCmd with acSysCmdAccessVer returns the Access version as a string. The two
                // unused arguments are passed as Missing.
                return (string)this._application.SysCmd(AcSysCmdAction.acSysCmdAccessVer, missing, missing);
            }
        }


        /// <summary>
        /// Lets the class call its own explicitly implemented interface members through this.
        /// </summary>
        private IHostComunicationBridge iHostBridge
        {
            get { return this; }
            
        }

        AccessDatabase IHostComunicationBridge.CurrentDatabase
		{
			get 
			{
                // Built on first read, and again after close, compact or a refresh has replaced or
                // cleared it.
                if (_database == null)
                {
                    initDatabase();
                }
                return _database; 
            }
        }

        string IHostComunicationBridge.CurrentDatabaseFullPath
        {
            get {

                // Fetches the DAO database only to read its Name, which is the file path, and
                // releases it at once.
                DAO.Database dbs = this._application.CurrentDb();
                string path = dbs.Name;
                Marshal.ReleaseComObject(dbs);
                dbs = null;

                return path ; 
            }
        }

        /// <summary>
        /// Checks that Access has a current DAO database, but any failure is swallowed. Because the
        /// finally block always creates a new AccessDatabase wrapper, _database is set even when no
        /// database is open.
        /// </summary>
        private void initDatabase()
        {
            DAO.Database dbs = null;

            try
            {
                dbs = this._application.CurrentDb();
                if (dbs == null)
                {
                    throw new ApplicationException(string.Format("AddInCommunicationBridge.initDatabase: CurrentDatabase is not available, dbs = null"));
                }
            }
            catch
            { 
            }
            finally 
            {
                if (dbs != null)
                {
                    Marshal.ReleaseComObject(dbs);
                }
                dbs = null;

                _database = new AccessDatabase(this);
                
            }
            
        }

        /// <summary>
        /// Rebuilds _objects from the DAO containers. If that fails, _objects is cleared, so no
        /// stale list is returned. The cached wrapper is always replaced.
        /// </summary>
        private void refreshObjectsList()
        {
            DAO.Database dbs = null;

            try
            {
                dbs = this._application.CurrentDb();
                if (dbs == null)
                {
                    throw new ApplicationException(string.Format("AddInCommunicationBridge.refreshObjectsList: CurrentDatabase is not available, dbs = null"));
                }

                _objects = getAllObjectsInfo(dbs);
            }
            catch
            {
                _objects = null;
            }
            finally
            {
                if (dbs != null)
                {
                    Marshal.ReleaseComObject(dbs);
                }
                dbs = null;

                _database = new AccessDatabase(this);  
            }
        }

		/// <summary>
		/// Each call rebuilds the list. initDatabase only ensures that a wrapper exists before
		/// refreshObjectsList replaces it.
		/// </summary>
		List<AccessDatabaseObjectInfo> IHostComunicationBridge.GetObjectsList()
        {
            if (_database == null)
            { 
                initDatabase();
            }
            
            refreshObjectsList();
            return _objects; 
        }


        /// <summary>
        /// Returns false when no wrapper is available; otherwise the wrapper's lookup by type and
        /// name decides.
        /// </summary>
        bool IHostComunicationBridge.ObjectExists(AccessDataBaseObjectTypeEnumeration  objectType, string objectName)
        {
            AccessDatabase dbs = iHostBridge.CurrentDatabase;
            
            if(dbs == null)
            {
                return false;
            }

            AccessDatabaseObjectInfo objInfo = dbs.GetObjectInfo(objectType, objectName);
            return objInfo != null;

        }

        void IHostComunicationBridge.SaveAsText(AccessDataBaseObjectTypeEnumeration objectType, string objectName, string backUpFileFullPath)
        {
            AccessDatabase dbs = iHostBridge.CurrentDatabase;
            AccessDatabaseObjectInfo objInfo = dbs.GetObjectInfo(objectType, objectName);

            RunTimeAssert.NotNull(objInfo, string.Format("Can't find object to backup {0} => {1}", objectType, objectName));

            // Non-table objects go to Access SaveAsText. A table is written as three files in the
            // folder of backUpFileFullPath: its data as XML at backUpFileFullPath, its schema as
            // XML, and a delimited text copy. The last two are named by AccessDatabaseObjectInfo.
            if (objectType != AccessDataBaseObjectTypeEnumeration.Table)
            {

                // The cast maps by numeric value, so AccessDataBaseObjectTypeEnumeration values
                // must equal the matching AcObjectType values.
                this._application.SaveAsText((AcObjectType)objectType, objectName, backUpFileFullPath);
            }
            else 
            {
                string outputDirPath = Path.GetDirectoryName(backUpFileFullPath) + Path.DirectorySeparatorChar;
                string fileName = AccessDatabaseObjectInfo.GetBackUpFileNameForObjectSchema(objectType, objectName);

                // ExportXML arguments in order: object type, source name, data target, schema
                // target, presentation and image targets (Missing), encoding, flags, then where
                // condition and additional data (Missing).
                object[] args = {
                                AcExportXMLObjectType.acExportTable ,
                                objectName ,
                                backUpFileFullPath , 
                                outputDirPath + fileName ,
                                System.Reflection.Missing.Value ,
                                System.Reflection.Missing.Value ,
                                AcExportXMLEncoding.acUTF8 , 
                                AcExportXMLOtherFlags.acExportAllTableAndFieldProperties,
                                System.Reflection.Missing.Value ,
                                System.Reflection.Missing.Value 
                                };

                _application.GetType().InvokeMember("ExportXML", BindingFlags.IgnoreCase
                    | BindingFlags.InvokeMethod | BindingFlags.IgnoreReturn | BindingFlags.Public | BindingFlags.Instance, null, _application, args);

                fileName = AccessDatabaseObjectInfo.GetBackUpFileNameForDelimitedTextExport(objectType, objectName);
                Access.DoCmd doCmd = _application.DoCmd;
                // Delimited export with a header row (HasFieldNames true), giving a plain text
                // copy of the rows beside the XML files.
                doCmd.TransferText(Access.AcTextTransferType.acExportDelim, 
                    Type.Missing, 
                    objectName,
                    outputDirPath + fileName,
                    true,
                    Type.Missing,
                    Type.Missing);
            }

        }

        /// <summary>
        /// Restores one object from backup files. Non-table objects use Access LoadFromText. A
        /// missing table is created and filled from the schema XML file. An existing table is
        /// emptied and then filled from the same file in append mode. If the table still has no
        /// rows, the delimited text file is imported as a fallback.
        /// </summary>
        void IHostComunicationBridge.LoadFromText(AccessDataBaseObjectTypeEnumeration objectType, string objectName, string backUpFileFullPath)
        {
            AccessDatabaseObjectInfo objInfo = iHostBridge.CurrentDatabase.GetObjectInfo(objectType, objectName);
            string strSql = "";
            
            // Obtained before the try block, but released in its finally along with doCmd.
            DAO.Database dbs = this._application.CurrentDb();
            Access.DoCmd doCmd = null; 

            try
            {
                if (objInfo == null)
                {
                    objInfo = new AccessDatabaseObjectInfo(objectType, objectName);
                }

                if (objectType != AccessDataBaseObjectTypeEnumeration.Table)
                {
                    this._application.LoadFromText((AcObjectType)objectType, objectName, backUpFileFullPath);
                }
                else
                {
                    string dirPath = Path.GetDirectoryName(backUpFileFullPath);
                    string fileName = AccessDatabaseObjectInfo.GetBackUpFileNameForObjectSchema(objectType, objectName);
                    
                    if (!tableExists(dbs, objectName))
                    {

                        object[] args = { Path.Combine(dirPath, fileName), AcImportXMLOption.acStructureAndData };
                        _application.GetType().InvokeMember("ImportXML", BindingFlags.IgnoreCase
                            | BindingFlags.InvokeMethod | BindingFlags.IgnoreReturn | BindingFlags.Public | BindingFlags.Instance, null, _application, args);

                    }
                    else 
                    {
                        // All rows are deleted first so that acAppendData does not add the backup
                        // rows on top of the existing ones.
                        strSql = string.Format("delete * from [{0}]", safeObjectName(objectName));
                        object affected = Type.Missing;
                        dbs.Execute(strSql, affected);

                        object[] args = { Path.Combine(dirPath, fileName), AcImportXMLOption.acAppendData };
                        _application.GetType().InvokeMember("ImportXML", BindingFlags.IgnoreCase
                            | BindingFlags.InvokeMethod | BindingFlags.IgnoreReturn | BindingFlags.Public | BindingFlags.Instance, null, _application, args);
                    }

                    // The row count after the XML import decides whether the text fallback runs.
                    bool hasData = objectHasData(dbs, objectName);
                    if (!hasData)
                    {
                        fileName = AccessDatabaseObjectInfo.GetBackUpFileNameForDelimitedTextExport(objectType, objectName);
                        try
                        {
                            doCmd = _application.DoCmd;
                            doCmd.TransferText(Access.AcTextTransferType.acImportDelim,
                                Type.Missing,
                                objectName,
                                Path.Combine(dirPath, fileName),
                                true,
                                Type.Missing,
                                Type.Missing);
                        }
                        catch(Exception ex)
                        {
                            // The logged message is the inner exception's message, then " *** ",
                            // then the outer message; it is only the outer message when there is
                            // no inner one. Import errors are logged and not rethrown.
                            string exMsg = "";
                            if (ex.InnerException != null)
                            {
                                exMsg = ex.InnerException.Message;
                            }
                            if (!string.IsNullOrEmpty(exMsg))
                            {
                                exMsg = exMsg + " *** " + ex.Message;
                            }
                            else
                            {
                                exMsg = ex.Message;
                            }
                            SimpleLogWriter.WriteLogLine(exMsg);
                            Console.WriteLine(exMsg);

                        }
                        finally
                        {
                            // doCmd is set to null here, so the outer finally does not release it
                            // a second time.
                            if (doCmd != null)
                            {
                                Marshal.ReleaseComObject(doCmd);
                            }
                            doCmd = null;
                        }
                    }
                 
                    Console.WriteLine("{0}: {1} rows imported.", objectName, objectRowsCount(dbs, objectName));
                }
            }
            finally
            {
                if (doCmd != null)
                {
                    Marshal.ReleaseComObject(doCmd);
                }
                doCmd = null;
                if (dbs != null)
                {
                    Marshal.ReleaseComObject(dbs);
                }
                dbs = null;
            }
            
        }

        /// <summary>
        /// Removes every ']' so a name cannot close the [..] identifier early in the SQL built from
        /// it. For example, "a]b" becomes "ab", which then names a different table.
        /// </summary>
        private static string safeObjectName(string objectName)
        {
            return objectName == null ? null : objectName.Replace("]", "");
        }

        private bool objectHasData(DAO.Database dbs, string objectName)
        {
            return objectRowsCount(dbs, objectName) > 0;
        }


        /// <summary>
        /// Counts rows by opening a forward-only snapshot of SELECT COUNT(*) and reading its first
        /// field. A null recordset gives 0. The field, the Fields collection and the recordset are
        /// all released in finally.
        /// </summary>
        private int objectRowsCount(DAO.Database dbs, string objectName)
        {
            int count = 0;

            string strSql = string.Format("select count(*) from [{0}]", safeObjectName(objectName));

            DAO.Recordset rs = null;
            DAO.Fields fields = null;
            DAO.Field fld = null;
            try
            {
                rs = dbs.OpenRecordset(strSql, 
                    DAO.RecordsetTypeEnum.dbOpenSnapshot,
                    DAO.RecordsetOptionEnum.dbForwardOnly,
                    Type.Missing);
                
                
                if (rs != null)
                {
                    fields = rs.Fields;
                    fld = fields[0];
                    count= (int) fld.Value;
                    rs.Close();
                }
            
            }
            finally
            {
                if (fld != null)
                {
                    Marshal.ReleaseComObject(fld);
                }
                fld = null;

                if (fields != null)
                {
                    Marshal.ReleaseComObject(fields);
                }
                fields = null;
                
                if (rs != null)
                {
                    Marshal.ReleaseComObject(rs);
                }
                rs = null;

            }
            return count;
 
        }

        /// <summary>
        /// Appends one entry per document in the container, each with the given type; a null
        /// container adds nothing. Each document is released as soon as its name is read, and
        /// finally releases the document in hand if an exception stops the loop.
        /// </summary>
        private void getContainerObjects(AccessDataBaseObjectTypeEnumeration objectType, DAO.Container container, ref List<AccessDatabaseObjectInfo> list)
        {
            DAO.Documents docs = null;
            DAO.Document doc = null;

            try
            {
                if (container != null)
                {
                    docs = container.Documents;
                    
                    for(int n = 0; n < docs.Count; n ++)
                    {
						doc = docs[n];
                        AccessDatabaseObjectInfo info = new AccessDatabaseObjectInfo(objectType, doc.Name);
                        Marshal.ReleaseComObject(doc);
                        doc = null;
                        list.Add(info);
                    }
                }
            }
            finally
            {
                if (doc != null)
                {
                    Marshal.ReleaseComObject(doc);
                }
                if (docs != null)
                {
                    Marshal.ReleaseComObject(docs);
                }

                docs = null;
                
            }
        }

        /// <summary>
        /// Maps DAO containers by name, ignoring case: Forms, Reports, Scripts (as macros), Modules
        /// and Tables. Containers with any other name are skipped.
        /// </summary>
        private List<AccessDatabaseObjectInfo> getAllObjectsInfo(DAO.Database dbs)
        {
            List<AccessDatabaseObjectInfo> items = new List<AccessDatabaseObjectInfo>();

            // This only makes _objects non-null. The returned list is a separate one, which
            // refreshObjectsList assigns to _objects.
            if (_objects == null)
            {
                _objects = new List<AccessDatabaseObjectInfo>();
            }

            DAO.Containers containers = null;
            DAO.Container container = null;

			try
			{
				containers = dbs.Containers;
				
				for(int n = 0 ; n < containers.Count; n ++)
				{
					container = containers[n];
					
					if (string.Compare(container.Name, "Forms", true) == 0)
					{
                        getContainerObjects(AccessDataBaseObjectTypeEnumeration.Form, container, ref items);
					}
                    
					if (string.Compare(container.Name, "Reports", true) == 0)
					{
						getContainerObjects(AccessDataBaseObjectTypeEnumeration.Report, container, ref items);
					}

					if (string.Compare(container.Name, "Scripts", true) == 0)
					{
						getContainerObjects(AccessDataBaseObjectTypeEnumeration.Macro, container, ref items);
					}

					if (string.Compare(container.Name, "Modules", true) == 0)
					{
						getContainerObjects(AccessDataBaseObjectTypeEnumeration.Module, container, ref items);
					}


					// The Tables container also lists queries. Names starting with ~ or MSys are
					// skipped. A name that has a TableDef is kept as a table unless it is linked,
					// and a name without a TableDef is recorded as a query. For example,
					// MSysObjects is skipped, a local Orders table is kept, a linked table is
					// dropped, and qryTotals with no TableDef becomes a Query entry.
					if (string.Compare(container.Name, "Tables", true) == 0)
					{
						List<AccessDatabaseObjectInfo> tmp = new List<AccessDatabaseObjectInfo>();

						getContainerObjects(AccessDataBaseObjectTypeEnumeration.Table, container, ref tmp);

						foreach(AccessDatabaseObjectInfo info in tmp)
						{
							if (info.Name.StartsWith("~") || info.Name.StartsWith("MSys")) continue;
							
							if (tableExists(dbs, info.Name))
							{
								if (!isLinkedTable(dbs, info.Name))
								{
									items.Add(info);
								}
							}
							else
							{
								items.Add(new AccessDatabaseObjectInfo(AccessDataBaseObjectTypeEnumeration.Query, info.Name));
							}
						}

					
					}

                    // Each container is released before the next one is fetched; finally covers
                    // the one in hand if an exception occurs.
                    if (container != null)
                    {
                        Marshal.ReleaseComObject(container);
                    }

                    container = null;
				}
			}
            finally
			{ 
                if (container != null)
                {
                    Marshal.ReleaseComObject(container);
                }
                container = null; 
                
                if (containers != null)
                {
                    Marshal.ReleaseComObject(containers);
                }
                containers = null; 
            }

			return items; 
        }

        /// <summary>
        /// Any failure of the lookup by name gives false. The TableDef and the collection are
        /// released either way.
        /// </summary>
        private bool tableExists(DAO.Database dbs, string tableName)
        {
            DAO.TableDefs tableDefs = null;
            DAO.TableDef tableDef = null;
            bool result = false;

            try
            {
                tableDefs = dbs.TableDefs;
                tableDef = tableDefs[tableName];
                result = (tableDef != null);
            }
            catch
            {
                result = false;
            }
            finally
            {
                if (tableDef != null)
                {
                    Marshal.ReleaseComObject(tableDef);
                }
                tableDef = null;

                if (tableDefs != null)
                {
                    Marshal.ReleaseComObject(tableDefs);
                }
                tableDefs = null;
            }

            return result;
        }

        /// <summary>
        /// A table counts as linked when its Connect string is non-empty. A missing table or any
        /// lookup failure gives false.
        /// </summary>
        private bool isLinkedTable(DAO.Database dbs, string tableName)
        {
            DAO.TableDefs tableDefs = null;
            DAO.TableDef tableDef = null;
            
            try
            {
                tableDefs = dbs.TableDefs;
                tableDef = tableDefs[tableName];
                if(tableDef == null) return false;
                if (string.IsNullOrEmpty(tableDef.Connect))
                {
                    return false;
                }
                
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (tableDef != null)
                {
                    Marshal.ReleaseComObject(tableDef);
                }
                tableDef = null;

                if (tableDefs != null)
                {
                    Marshal.ReleaseComObject(tableDefs);
                }
                tableDefs = null;
            }
        }
        #endregion
    }
}
