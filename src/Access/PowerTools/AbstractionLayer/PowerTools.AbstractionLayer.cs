/*
 * Wraps a host application reached through a bridge object and maps database objects to backup
 * file names. AccessApplication takes the bridge from Globals.HostApplication and forwards each
 * member call to it, while AccessDatabase turns the bridge's object list into a sorted list and
 * per-type dictionaries keyed by name. AccessDatabaseObjectInfo holds one object's type and name
 * and converts them to and from a "Type - Name" string and prefixed backup file names. Terminate
 * clears the bridge, so it has to be the last call on an AccessApplication.
 */
#region using

using System;
using System.Collections.Generic;

using Access.PowerTools.Settings;
using Access.PowerTools.Utilities;

using SelbeRia.ZALVOVAN.Utilities;

#endregion

namespace Access.PowerTools.AbstractionLayer
{
    public class AccessApplication
    {
        /// <summary>
        /// The raw host object is kept separately so Terminate can release it as a COM object;
        /// _iHost refers to the same object through the bridge interface.
        /// </summary>
        private object _hostApplicationBridge;

        /// <summary>
        /// Stays null when the host object does not implement IHostComunicationBridge, because of
        /// the "as" cast in the constructor; every forwarding member would then throw
        /// NullReferenceException.
        /// </summary>
        private IHostComunicationBridge _iHost;

        public AccessApplication()
        {
            _hostApplicationBridge = Globals.HostApplication ;
            _iHost = _hostApplicationBridge as IHostComunicationBridge ;
        }

        /// <summary>
        /// Releases the COM reference and then nulls both fields; the null check makes a second
        /// call harmless, but any forwarding member used afterwards has no bridge to call.
        /// </summary>
        public void Terminate()
        {
            if (_hostApplicationBridge != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(_hostApplicationBridge);
            }

            _hostApplicationBridge = null;
            _iHost = null;
        }

        /// <summary>
        /// Gets the name of the application.
        /// </summary>
        /// <value>The name.</value>
        public string Name 
        {
            get { return _iHost.ApplicationName; }
        }

        /// <summary>
        /// Gets the version of the application.
        /// </summary>
        /// <value>The version.</value>
        public string Version 
        {
            get { return _iHost.ApplicationVersion; } 
        }

        /// <summary>
        /// Gets a reference to the current database.
        /// </summary>
        /// <value>The current database.</value>
        public AccessDatabase  CurrentDatabase
        {
            // The database wrapper comes back from the bridge itself rather than being built here.
            get { return _iHost.CurrentDatabase; } 
        }

        public void SaveAsText(
            AccessDataBaseObjectTypeEnumeration objectType, string objectName, string backUpFileFullPath
            )
        {
            _iHost.SaveAsText(objectType, objectName, backUpFileFullPath); 
        }

        public void LoadFromText(AccessDataBaseObjectTypeEnumeration objectType, string objectName, string backUpFileFullPath)
        {
            _iHost.LoadFromText(objectType, objectName, backUpFileFullPath);
        }
        /// <returns>True if host application started, false otherwise</returns>
        public  bool StartHostApplication()
        {
            return _iHost.StartHostApplication(); 
        }
        /// <returns>True if host application quited, false otherwise</returns>
        public bool QuitHostApplication()
        {
            return _iHost.QuitHostApplication(); 
        }
        /// <param name="databaseFullPath"></param>
        /// <returns>True if database opened, false otherwise</returns>
        public bool OpenCurrentDatabase(string databaseFullPath)
        {
            return _iHost.OpenCurrentDatabase(databaseFullPath); 
        }
        /// <returns>True if database closed, false otherwise</returns>
        public  bool CloseCurrentDatabase()
        {
            return _iHost.CloseCurrentDatabase(); 
        }

        /// <returns>True if database compacted, false otherwise</returns>
        public bool CompactCurrentDatabase ()
        {
             return _iHost.CompactCurrentDatabase(); 
        }

    }//end class  AccessApplication

    /// <summary>
    /// The current database, reached through the host communication bridge.
    /// </summary>
    public class AccessDatabase
    {
        private IHostComunicationBridge _iHostBridge;
        
        private AccessDatabase()
        { }

        /// <summary>
        /// The only usable constructor, since the parameterless one is private, so every instance
        /// is tied to a bridge.
        /// </summary>
        public AccessDatabase(IHostComunicationBridge iHostBridge)
        {
            _iHostBridge = iHostBridge;
        }

        /// <summary>
        /// Gets a list of all objects in current database ordered by type then name
        /// </summary>
        public List<AccessDatabaseObjectInfo> AllObjects
        {
            get
            {
                // Each get calls the bridge again and sorts the returned list in place, so the
                // order is fixed here and not by the bridge.
                List<AccessDatabaseObjectInfo> list=_iHostBridge.GetObjectsList();
                list.Sort(comparison);
                return list; 
            } 
        }

        /// <summary>
        /// Orders first by the enum's numeric value, so Table (0) sorts before Form (2); for a Form
        /// and a Table this returns 1. Same-type entries share the "Type - " prefix, so comparing
        /// ObjectTypeAndName orders them by name using the culture-sensitive string.Compare.
        /// </summary>
        private int comparison(AccessDatabaseObjectInfo o1, AccessDatabaseObjectInfo o2)
        {
            if (o1.Type > o2.Type)
                return 1;
            if (o1.Type < o2.Type)
                return -1;
            //of same type now compare the name
            return string.Compare(o1.ObjectTypeAndName, o2.ObjectTypeAndName);
        }

        /// <summary>
        /// Gets the full path of the current DB.
        /// </summary>
        /// <value>The full path.</value>
        public string FullPath
        {
            get { return _iHostBridge.CurrentDatabaseFullPath; } 
        }

        /// <param name="type"></param>
        /// <param name="name"></param>
        /// <returns>The object info if the object exists, null otherwise</returns>
        public AccessDatabaseObjectInfo GetObjectInfo(AccessDataBaseObjectTypeEnumeration type,string name)
        {
            // Stays null when the name is not found, because TryGetValue sets the out value to its
            // default on a miss.
            AccessDatabaseObjectInfo info = null;

            switch (type)
            {
                case  AccessDataBaseObjectTypeEnumeration.Table:
                    // Each case builds a full dictionary through AllObjects, so one lookup costs a
                    // bridge query, a sort and a filter; the match is case-sensitive because the
                    // dictionaries use the default string comparer.
                    AllTables.TryGetValue(name, out info);
                    break;
                case AccessDataBaseObjectTypeEnumeration.Query:
                    AllQueries.TryGetValue(name, out info);
                    break;
                case AccessDataBaseObjectTypeEnumeration.Form:
                    AllForms.TryGetValue(name, out info);
                    break;
                case AccessDataBaseObjectTypeEnumeration.Report:
                    AllReports.TryGetValue(name, out info);
                    break;
                case AccessDataBaseObjectTypeEnumeration.Macro:
                    AllMacros.TryGetValue(name, out info);
                    break;
                case AccessDataBaseObjectTypeEnumeration.Module:
                    AllModules.TryGetValue(name, out info);
                    break;
                default:
                    // Reached only for values outside the six enum members, such as an integer
                    // cast to the enum.
                    throw new ApplicationException(
                        string.Format(
                        "{0}.{1}: Undefined object type {2}",
                        System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name,
                        System.Reflection.MethodBase.GetCurrentMethod().Name,
                        type
                        )
                    );
            }
            return info;
        }

        public Dictionary<string, AccessDatabaseObjectInfo> AllTables
        {
            get
            {
                return getAllObjects(AccessDataBaseObjectTypeEnumeration.Table);
            }
        }
        public Dictionary<string, AccessDatabaseObjectInfo> AllQueries
        {
            get
            {
                return getAllObjects(AccessDataBaseObjectTypeEnumeration.Query);
            }
        }
        public Dictionary<string, AccessDatabaseObjectInfo> AllForms
        {
            get
            {
                return getAllObjects(AccessDataBaseObjectTypeEnumeration.Form);
            }
        }
        public Dictionary<string, AccessDatabaseObjectInfo> AllReports
        {
            get
            {
                return getAllObjects(AccessDataBaseObjectTypeEnumeration.Report);
            }
        }
        public Dictionary<string, AccessDatabaseObjectInfo> AllMacros
        {
            get
            {
                return getAllObjects(AccessDataBaseObjectTypeEnumeration.Macro);
            }
        }
        public Dictionary<string, AccessDatabaseObjectInfo> AllModules
        {
            get
            {
                return getAllObjects(AccessDataBaseObjectTypeEnumeration.Module);
            }
        }

        /// <summary>
        /// Filters the sorted list by type, so entries are added in name order. Add throws
        /// ArgumentException if the bridge reports two objects with the same type and name.
        /// </summary>
        private Dictionary<string, AccessDatabaseObjectInfo> getAllObjects(
            AccessDataBaseObjectTypeEnumeration type
            )
        {
            Dictionary<string, AccessDatabaseObjectInfo> dic 
                = new Dictionary<string, AccessDatabaseObjectInfo>();

            foreach (AccessDatabaseObjectInfo info in this.AllObjects)
            {
                if (info.Type == type)
                    dic.Add(info.Name, info);
            }

            return dic;
        }
    }//end class AccessDatabase

    public class AccessDatabaseObjectInfo
    {
        /// <summary>
        /// Shared by ObjectTypeAndName and the parsing constructor, so "Query - Sales Totals"
        /// round-trips to Type Query and Name "Sales Totals".
        /// </summary>
        const string _objectTypeAndNameSeparator = " - ";

        /// <summary>
        /// Prefixes begin every backup file name. None is the start of another, so the checks in
        /// GetObjectTypeByFileName give the same result in any order.
        /// </summary>
        const string TABLE_FILE_PREFIX = "TABLE_";
        const string QUERY_FILE_PREFIX = "QUERY_";
        const string FORM_FILE_PREFIX = "FORM_";
        const string REPORT_FILE_PREFIX = "REPORT_";
        const string MACRO_FILE_PREFIX = "MACRO_";
        const string MODULE_FILE_PREFIX = "MODULE_";

        public AccessDatabaseObjectInfo(AccessDataBaseObjectTypeEnumeration type, string name)
        {
            Type = type;
            Name = name;
        }

        /// <summary>
        /// Splits at the first separator: "Form - Order Details" gives index 4, Type "Form" and
        /// Name "Order Details", and a name that itself contains " - " stays whole. With no
        /// separator the index is -1 and Substring throws; Enum.Parse here is case-sensitive and
        /// throws for an unknown type word.
        /// </summary>
        public AccessDatabaseObjectInfo(string objectTypeAndName)
        {
            int sepIndex = objectTypeAndName.IndexOf(_objectTypeAndNameSeparator);
            Type = (AccessDataBaseObjectTypeEnumeration)Enum.Parse(
                typeof(AccessDataBaseObjectTypeEnumeration),
                objectTypeAndName.Substring(0, sepIndex).Trim()
                );
            Name = objectTypeAndName.Substring(
                sepIndex + _objectTypeAndNameSeparator.Length).Trim();
        }

        public string ObjectTypeAndName
        {
            get
            {
                return this.Type.ToString() + _objectTypeAndNameSeparator + this.Name;
            }
        }

        public AccessDataBaseObjectTypeEnumeration Type
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public string BackUpFileName
        {
            get
            {
                return GetBackUpFileName(this.Type, this.Name);
            }
        }

        public static string GetBackUpFileName(
            AccessDataBaseObjectTypeEnumeration objectType, string objectName
            )
        {
            // Tables get ".xml" and every other type gets ".txt"; isKnownFileExt accepts exactly
            // these two.
            string fileExt = (objectType == AccessDataBaseObjectTypeEnumeration.Table) ? ".xml" : ".txt";
            string encodedPart = getBackUpFileNameNoExt(objectType, objectName);

            return encodedPart + fileExt;
        }

        public static string GetBackUpFileNameForObjectSchema(
            AccessDataBaseObjectTypeEnumeration objectType, string objectName
            )
        {
            string fileExt = (objectType == AccessDataBaseObjectTypeEnumeration.Table) ? ".xml" : ".txt";
            // "Schema" is appended with no separator, so a table gives TABLE_ plus the encoded
            // name plus "Schema.xml".
            string encodedPart = getBackUpFileNameNoExt(objectType, objectName) + "Schema";

            return encodedPart + fileExt;
        }

        public static string GetBackUpFileNameForDelimitedTextExport(
            AccessDataBaseObjectTypeEnumeration objectType, string objectName
            )
        {
            // Always ".txt" with a "_TextData" suffix, tables included, so these names never clash
            // with a table's ".xml" backup.
            string fileExt = ".txt";
            string encodedPart = getBackUpFileNameNoExt(objectType, objectName);

            return encodedPart + "_TextData" + fileExt;
        }

        /// <summary>
        /// Builds the shared stem for all three backup name forms: type prefix plus the encoded
        /// object name, with no extension.
        /// </summary>
        private static string getBackUpFileNameNoExt(AccessDataBaseObjectTypeEnumeration objectType, string objectName)
        {
            string prefix = "";
            string encodedPart;

            switch (objectType)
            {
                case AccessDataBaseObjectTypeEnumeration.Table:
                    prefix = TABLE_FILE_PREFIX;
                    break;
                case AccessDataBaseObjectTypeEnumeration.Query:
                    prefix = QUERY_FILE_PREFIX;
                    break;
                case AccessDataBaseObjectTypeEnumeration.Form:
                    prefix = FORM_FILE_PREFIX;
                    break;
                case AccessDataBaseObjectTypeEnumeration.Report:
                    prefix = REPORT_FILE_PREFIX;
                    break;
                case AccessDataBaseObjectTypeEnumeration.Macro:
                    prefix = MACRO_FILE_PREFIX;
                    break;
                case AccessDataBaseObjectTypeEnumeration.Module:
                    prefix = MODULE_FILE_PREFIX;
                    break;
                default:
                    throw new ApplicationException(
                        string.Format(
                            "{0}.{1}: Undefined object type {2}",
                            System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name,
                            System.Reflection.MethodBase.GetCurrentMethod().Name,
                            objectType
                            )
                        );
            }

            encodedPart = Access.PowerTools.Utilities.Strings.EncodeObjectName(objectName);

            return prefix + encodedPart;
        }
        public static AccessDataBaseObjectTypeEnumeration GetObjectTypeByFileName(string fileName)
        {
            RunTimeAssert.NotNullOrEmptyString(fileName);
            // Only the file part is tested, so folder names that happen to start with a prefix
            // cannot change the result.
            fileName = System.IO.Path.GetFileName(fileName);
            if (fileName.StartsWith(TABLE_FILE_PREFIX, StringComparison.InvariantCultureIgnoreCase))
                return AccessDataBaseObjectTypeEnumeration.Table;
            if (fileName.StartsWith(QUERY_FILE_PREFIX, StringComparison.InvariantCultureIgnoreCase))
                return AccessDataBaseObjectTypeEnumeration.Query;
            if (fileName.StartsWith(FORM_FILE_PREFIX, StringComparison.InvariantCultureIgnoreCase))
                return AccessDataBaseObjectTypeEnumeration.Form;
            if (fileName.StartsWith(REPORT_FILE_PREFIX, StringComparison.InvariantCultureIgnoreCase))
                return AccessDataBaseObjectTypeEnumeration.Report;
            if (fileName.StartsWith(MACRO_FILE_PREFIX, StringComparison.InvariantCultureIgnoreCase))
                return AccessDataBaseObjectTypeEnumeration.Macro;
            if (fileName.StartsWith(MODULE_FILE_PREFIX, StringComparison.InvariantCultureIgnoreCase))
                return AccessDataBaseObjectTypeEnumeration.Module;

            // Thrown when no known prefix matches; the message carries the stripped file name, not
            // the full path.
            throw new ApplicationException(
                string.Format(
                    "{0}.{1}: Can't get object type from file Name {2}",
                    System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name,
                    System.Reflection.MethodBase.GetCurrentMethod().Name,
                    fileName
                    )
                );
        }

        /// <summary>
        /// Compares case-insensitively, so ".TXT" and ".Xml" are accepted as well.
        /// </summary>
        private static bool isKnownFileExt(string fileExt)
        {
            if (string.Compare(fileExt, ".txt", true)==0)
                return true;
            if (string.Compare(fileExt, ".xml", true) == 0)
                return true;

            return false;

        }

        /// <summary>
        /// Example: "C:\bak\FORM_Orders.txt" becomes "FORM_Orders.txt", passes the dot and ".txt"
        /// checks, is cut to "FORM_Orders", and the text after the first underscore, "Orders", is
        /// returned. The result is the name as it appears in the file name, still in encoded form;
        /// a schema file "TABLE_XSchema.xml" yields "XSchema".
        /// </summary>
        public static string GetObjectNameFromFileName(string fileName)
        {
            RunTimeAssert.NotNullOrEmptyString(fileName);
            fileName = System.IO.Path.GetFileName(fileName);
            int lastDotIndex = fileName.LastIndexOf(".");
            // Requires a dot after the first character; the extension check that follows takes the
            // last four characters rather than the text after this dot.
            RunTimeAssert.True(lastDotIndex>0, "Can't find object filename extension");
            RunTimeAssert.True(isKnownFileExt(fileName.Substring(fileName.Length-4)), "Unefined file extension");

            // Removes exactly four characters, which matches both accepted extensions.
            fileName = fileName.Substring(0, fileName.Length - 4);

            int firstUnderscoreIndex = fileName.IndexOf("_");
            // Requires at least one character before the first underscore; everything after it,
            // including further underscores, is returned.
            RunTimeAssert.True(firstUnderscoreIndex > 0, "Can't find object filename prefix");
            return fileName.Substring(firstUnderscoreIndex + 1);
        }

        //The file that acts as seed information for Northdwind database simulation, assumes the files are 
        //found under:
        //Globals.NorthdwindDatabaseSeedFilesFolder
        public string SimulationSeedObjectInfoFileFullPath
        {
            get
            {
                // Joined by plain concatenation, so the folder value must end with a path
                // separator for the result to be a valid path.
                string fileFullPath = Globals.NorthdwindDatabaseSeedFilesFolder + this.BackUpFileName;

                return fileFullPath;
            }
        }


        //The file that acts as seed information for Northdwind database simulation, assumes the files are 
        //found under:
        //Globals.NorthdwindDatabaseSeedFilesFolder
        public string SimulationSeedObjectSchemaFileFullPath
        {
            get
            {
                // Same folder rule as above, but using the schema file name, which for tables ends
                // in "Schema.xml".
                string fileFullPath = Globals.NorthdwindDatabaseSeedFilesFolder + GetBackUpFileNameForObjectSchema(this.Type, this.Name);

                return fileFullPath;
            }
        }

    }//end class AccessDatabaseObjectInfo

    /// <summary>
    /// The declaration order sets the numeric values used by the AllObjects sort, so Table entries
    /// come first and Module entries last.
    /// </summary>
    public enum AccessDataBaseObjectTypeEnumeration
    {
        Table,
        Query,
        Form,
        Report,
        Macro,
        Module
    };

    /// <summary>
    /// Host-side operations that AccessApplication and AccessDatabase forward to; the bool methods
    /// report success or failure instead of throwing.
    /// </summary>
    public interface IHostComunicationBridge
    {
        string ApplicationName { get;  }
        string ApplicationVersion { get; }
        AccessDatabase CurrentDatabase { get; }
        string CurrentDatabaseFullPath { get; }

        List<AccessDatabaseObjectInfo> GetObjectsList();
        void SaveAsText(
            AccessDataBaseObjectTypeEnumeration objectType, string objectName, string backUpFileFullPath
            );
        bool ObjectExists(AccessDataBaseObjectTypeEnumeration objectType, string objectName);

        void LoadFromText(AccessDataBaseObjectTypeEnumeration objectType, string objectName, string backUpFileFullPath);

        bool  StartHostApplication();
        bool  QuitHostApplication();
        bool OpenCurrentDatabase(string databaseFullPath);
        bool  CloseCurrentDatabase();
        bool CompactCurrentDatabase();
    }
}
