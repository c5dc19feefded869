// Stand-in for Microsoft Access's automation library (the Access application and DoCmd), which
// these machines can't have. Only the members that the add-in calls are here; they work on the
// database files of the DAO stand-in. Also a stand-in for Marshal.ReleaseComObject, which refuses
// the managed objects of these stand-ins.

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using DAO;

namespace Access
{
    public enum AcObjectType
    {
        acTable = 0,
        acQuery = 1,
        acForm = 2,
        acReport = 3,
        acMacro = 4,
        acModule = 5
    }

    public enum AcQuitOption
    {
        acQuitSaveNone = 2
    }

    public enum AcSysCmdAction
    {
        acSysCmdAccessVer = 7
    }

    public enum AcTextTransferType
    {
        acImportDelim = 0,
        acExportDelim = 2
    }

    public interface _Application
    {
        bool Visible { get; set; }
        string Name { get; }
        DoCmd DoCmd { get; }
        object SysCmd(AcSysCmdAction action, object argument2, object argument3);
        void Quit(AcQuitOption option);
        void CloseCurrentDatabase();
        Database CurrentDb();
        void SaveAsText(AcObjectType objectType, string objectName, string fileName);
        void LoadFromText(AcObjectType objectType, string objectName, string fileName);
    }

    public interface Application : _Application
    {
    }

    public class ApplicationClass : Application, _Application
    {
        private const string VERSION = "16.0";

        private DatabaseFile _database;

        public bool Visible { get; set; }

        public string Name
        {
            get { return "Microsoft Access"; }
        }

        public DoCmd DoCmd
        {
            get { return new DoCmd(this); }
        }

        /// <summary>
        /// Only the version action is taken here, and it always gives "16.0". Access answers many
        /// SysCmd actions and reports its installed version.
        /// </summary>
        public object SysCmd(AcSysCmdAction action, object argument2, object argument3)
        {
            if (action != AcSysCmdAction.acSysCmdAccessVer)
            {
                throw new NotSupportedException("SysCmd action not supported by the Access stand-in: " + action);
            }
            return VERSION;
        }

        /// <summary>
        /// Here quitting only forgets the open database and clears Visible, while Access itself
        /// closes.
        /// </summary>
        public void Quit(AcQuitOption option)
        {
            _database = null;
            Visible = false;
        }

        /// <summary>
        /// Opens the database file, which must exist; an empty file is an empty database.
        /// </summary>
        public void OpenCurrentDatabase(string filepath, bool exclusive = false, object bstrPassword = null)
        {
            // exclusive and bstrPassword are ignored here, while Access uses them to open the file
            // exclusively or with its password.
            _database = DatabaseFile.Open(filepath);
        }

        public void CloseCurrentDatabase()
        {
            _database = null;
        }

        public Database CurrentDb()
        {
            return new Database(currentFile());
        }

        public void SaveAsText(AcObjectType objectType, string objectName, string fileName)
        {
            DataRow row = currentFile().FindObject((int)objectType, objectName);
            if (row == null)
            {
                throw new ArgumentException(string.Format("The object '{0}' of type {1} doesn't exist.", objectName, objectType));
            }
            File.WriteAllText(fileName, (string)row["Text"]);
        }

        /// <summary>
        /// Creates the object from the file's text, or replaces the one of the same name.
        /// </summary>
        public void LoadFromText(AcObjectType objectType, string objectName, string fileName)
        {
            if (objectType < AcObjectType.acQuery || objectType > AcObjectType.acModule)
            {
                throw new ArgumentException("LoadFromText does not take objects of type " + objectType);
            }
            string text = File.ReadAllText(fileName);
            DatabaseFile database = currentFile();
            DataRow row = database.FindObject((int)objectType, objectName);
            if (row == null)
            {
                database.Data.Tables[DatabaseFile.OBJECTS_TABLE].Rows.Add((int)objectType, objectName, text);
            }
            else
            {
                row["Text"] = text;
            }
            database.Save();
        }

        /// <summary>
        /// Writes a table's rows to dataTarget and its structure to schemaTarget; with acEmbedSchema
        /// (1) in otherFlags the structure goes into dataTarget instead.
        /// </summary>
        public void ExportXML(object objectType, string dataSource, string dataTarget = "", string schemaTarget = "",
            object presentationTarget = null, object imageTarget = null, object encoding = null, object otherFlags = null,
            object whereCondition = null, object additionalData = null)
        {
            // Only dataSource, dataTarget, schemaTarget and the embed-schema bit of otherFlags
            // count here. Encoding, whereCondition and the presentation and image targets are
            // ignored, unlike in Access.
            DataTable table = currentFile().Table(dataSource).Copy();
            bool embedSchema = (Convert.ToInt32(otherFlags) & 1) != 0;
            if (!string.IsNullOrEmpty(dataTarget))
            {
                table.WriteXml(dataTarget, embedSchema ? XmlWriteMode.WriteSchema : XmlWriteMode.IgnoreSchema);
            }
            if (!embedSchema && !string.IsNullOrEmpty(schemaTarget))
            {
                table.WriteXmlSchema(schemaTarget);
            }
        }

        /// <summary>
        /// Structure and data (1, the default) makes the file's tables with the rows it holds;
        /// append data (2) adds its rows to the existing tables.
        /// </summary>
        public void ImportXML(string dataSource, object importOptions = null)
        {
            DatabaseFile database = currentFile();
            // Any option but 2 loads structure and data here, so structure only (0) brings the
            // rows too, unlike Access.
            int option = importOptions == null ? 1 : Convert.ToInt32(importOptions);

            DataSet imported = new DataSet();
            imported.ReadXml(dataSource);
            DataTable[] tables = new DataTable[imported.Tables.Count];
            imported.Tables.CopyTo(tables, 0);
            foreach (DataTable table in tables)
            {
                if (option == 2)
                {
                    database.Table(table.TableName).Merge(table, false, MissingSchemaAction.Ignore);
                }
                else
                {
                    imported.Tables.Remove(table);
                    database.Data.Tables.Add(table);
                }
            }
            database.Save();
        }

        internal DatabaseFile currentFile()
        {
            if (_database == null)
            {
                throw new InvalidOperationException("There is no current database open.");
            }
            return _database;
        }
    }

    public class DoCmd
    {
        private ApplicationClass _application;

        internal DoCmd(ApplicationClass application)
        {
            _application = application;
        }

        /// <summary>
        /// acExportDelim writes the table as comma-delimited text, acImportDelim appends such a
        /// file's rows to the table; hasFieldNames tells whether the first line holds the field names.
        /// </summary>
        public void TransferText(AcTextTransferType transferType, object specificationName, object tableName,
            object fileName, object hasFieldNames, object htmlTableName, object codePage)
        {
            DatabaseFile database = _application.currentFile();
            // A table that doesn't exist throws here, while Access creates it on a delimited
            // import. specificationName, htmlTableName and codePage are ignored.
            DataTable table = database.Table((string)tableName);
            bool header = hasFieldNames is bool && (bool)hasFieldNames;

            if (transferType == AcTextTransferType.acExportDelim)
            {
                StringBuilder text = new StringBuilder();
                if (header)
                {
                    List<string> names = new List<string>();
                    foreach (DataColumn column in table.Columns)
                    {
                        names.Add(quote(column.ColumnName));
                    }
                    text.AppendLine(string.Join(",", names));
                }
                foreach (DataRow row in table.Rows)
                {
                    List<string> values = new List<string>();
                    foreach (object value in row.ItemArray)
                    {
                        values.Add(value is string ? quote((string)value) : Convert.ToString(value, CultureInfo.InvariantCulture));
                    }
                    text.AppendLine(string.Join(",", values));
                }
                File.WriteAllText((string)fileName, text.ToString());
            }
            else if (transferType == AcTextTransferType.acImportDelim)
            {
                List<List<string>> records = parse(File.ReadAllText((string)fileName));
                List<string> names = header && records.Count > 0 ? records[0] : null;
                for (int n = header ? 1 : 0; n < records.Count; n++)
                {
                    DataRow row = table.NewRow();
                    for (int i = 0; i < records[n].Count; i++)
                    {
                        DataColumn column = names == null ? table.Columns[i] : table.Columns[names[i]];
                        string value = records[n][i];
                        row[column] = value.Length == 0
                            ? (object)DBNull.Value
                            : Convert.ChangeType(value, column.DataType, CultureInfo.InvariantCulture);
                    }
                    table.Rows.Add(row);
                }
                database.Save();
            }
            else
            {
                throw new NotSupportedException("TransferText type not supported by the Access stand-in: " + transferType);
            }
        }

        private static string quote(string value)
        {
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Splits comma-delimited text into records of fields; a field in double quotes may hold
        /// commas, line breaks and doubled quotes.
        /// </summary>
        private static List<List<string>> parse(string text)
        {
            List<List<string>> records = new List<List<string>>();
            List<string> record = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;

            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c != '"')
                    {
                        field.Append(c);
                    }
                    else if (i + 1 < text.Length && text[i + 1] == '"')
                    {
                        field.Append(c);
                        i++;
                    }
                    else
                    {
                        quoted = false;
                    }
                }
                else if (c == '"')
                {
                    quoted = true;
                }
                else if (c == ',')
                {
                    record.Add(field.ToString());
                    field.Clear();
                }
                else if (c == '\n')
                {
                    record.Add(field.ToString());
                    field.Clear();
                    records.Add(record);
                    record = new List<string>();
                }
                else if (c != '\r')
                {
                    field.Append(c);
                }
            }
            if (field.Length > 0 || record.Count > 0)
            {
                record.Add(field.ToString());
                records.Add(record);
            }
            return records;
        }
    }

    /// <summary>
    /// What Marshal.ReleaseComObject finds first from the add-in's namespaces: the objects of these
    /// stand-ins are managed, so there is no COM reference to release. It refuses null, as the real
    /// one does.
    /// </summary>
    public static class Marshal
    {
        public static int ReleaseComObject(object o)
        {
            if (o == null)
            {
                throw new ArgumentNullException("o");
            }
            return 0;
        }
    }
}
