// Stand-in for DAO (Data Access Objects), the database engine library of Microsoft Access, which
// these machines can't have. Only the members that the add-in calls are here. A database is one
// file: the XML of a DataSet with its schema. Each table of the DataSet is a table of the
// database (its "Connect" extended property makes it a linked table); the table MSysObjects keeps
// the text of the queries, forms, reports, macros and modules. An empty file is an empty database.

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;

namespace DAO
{
    public enum RecordsetTypeEnum
    {
        dbOpenSnapshot = 4
    }

    public enum RecordsetOptionEnum
    {
        dbForwardOnly = 8
    }

    /// <summary>
    /// The file of one database, read when it is opened and written back on every change.
    /// </summary>
    internal class DatabaseFile
    {
        internal const string OBJECTS_TABLE = "MSysObjects";

        private DatabaseFile(string fullPath, DataSet data)
        {
            FullPath = fullPath;
            Data = data;
        }

        public string FullPath { get; private set; }

        public DataSet Data { get; private set; }

        public static DatabaseFile Open(string fullPath)
        {
            fullPath = Path.GetFullPath(fullPath);
            if (!File.Exists(fullPath))
            {
                throw new FileNotFoundException(string.Format("Could not find file '{0}'.", fullPath), fullPath);
            }

            DataSet data = new DataSet("Database");
            if (new FileInfo(fullPath).Length > 0)
            {
                data.ReadXml(fullPath, XmlReadMode.ReadSchema);
            }
            if (!data.Tables.Contains(OBJECTS_TABLE))
            {
                DataTable objects = data.Tables.Add(OBJECTS_TABLE);
                objects.Columns.Add("Type", typeof(int));
                objects.Columns.Add("Name", typeof(string));
                objects.Columns.Add("Text", typeof(string));
            }
            return new DatabaseFile(fullPath, data);
        }

        public void Save()
        {
            SaveAs(FullPath);
        }

        public void SaveAs(string fullPath)
        {
            Data.AcceptChanges();
            Data.WriteXml(fullPath, XmlWriteMode.WriteSchema);
        }

        public DataTable Table(string name)
        {
            if (!Data.Tables.Contains(name))
            {
                throw new ArgumentException(string.Format("Table '{0}' doesn't exist.", name));
            }
            return Data.Tables[name];
        }

        public List<string> ObjectNames(int type)
        {
            List<string> names = new List<string>();
            foreach (DataRow row in Data.Tables[OBJECTS_TABLE].Rows)
            {
                if ((int)row["Type"] == type)
                {
                    names.Add((string)row["Name"]);
                }
            }
            return names;
        }

        public DataRow FindObject(int type, string name)
        {
            foreach (DataRow row in Data.Tables[OBJECTS_TABLE].Rows)
            {
                if ((int)row["Type"] == type && string.Compare((string)row["Name"], name, true) == 0)
                {
                    return row;
                }
            }
            return null;
        }
    }

    public class DBEngine
    {
        /// <summary>
        /// Writes a compacted copy of the database into dstName, which must not exist yet.
        /// </summary>
        public void CompactDatabase(string srcName, string dstName, object dstLocale, object options, object srcLocale)
        {
            if (File.Exists(dstName))
            {
                throw new IOException(string.Format("Database '{0}' already exists.", dstName));
            }
            DatabaseFile.Open(srcName).SaveAs(dstName);
        }

        public Database OpenDatabase(string name, object options, object readOnly, object connect)
        {
            return new Database(DatabaseFile.Open(name));
        }
    }

    public class DBEngineClass : DBEngine
    {
    }

    public class Database
    {
        private static readonly Regex _deleteAll = new Regex(@"^\s*delete \* from \[(?<table>[^\]]+)\]\s*$", RegexOptions.IgnoreCase);
        private static readonly Regex _countAll = new Regex(@"^\s*select count\(\*\) from \[(?<table>[^\]]+)\]\s*$", RegexOptions.IgnoreCase);

        private DatabaseFile _file;

        internal Database(DatabaseFile file)
        {
            _file = file;
        }

        /// <summary>
        /// The full path of the database file.
        /// </summary>
        public string Name
        {
            get { return _file.FullPath; }
        }

        public Containers Containers
        {
            get { return new Containers(_file); }
        }

        public TableDefs TableDefs
        {
            get { return new TableDefs(_file); }
        }

        /// <summary>
        /// Runs "delete * from [T]"; any other statement is refused.
        /// </summary>
        public void Execute(string query, object options)
        {
            Match match = _deleteAll.Match(query);
            if (!match.Success)
            {
                throw new NotSupportedException("Statement not supported by the DAO stand-in: " + query);
            }
            _file.Table(match.Groups["table"].Value).Rows.Clear();
            _file.Save();
        }

        /// <summary>
        /// Opens "select count(*) from [T]"; any other statement is refused.
        /// </summary>
        public Recordset OpenRecordset(string name, object type, object options, object lockEdit)
        {
            Match match = _countAll.Match(name);
            if (!match.Success)
            {
                throw new NotSupportedException("Statement not supported by the DAO stand-in: " + name);
            }
            return new Recordset(new Field(_file.Table(match.Groups["table"].Value).Rows.Count));
        }

        public void Close()
        {
        }
    }

    public class Containers
    {
        private static readonly string[] _names = { "Tables", "Forms", "Reports", "Scripts", "Modules" };

        private DatabaseFile _file;

        internal Containers(DatabaseFile file)
        {
            _file = file;
        }

        public int Count
        {
            get { return _names.Length; }
        }

        public Container this[object item]
        {
            get { return new Container(_file, _names[(int)item], (int)item + 1); }
        }
    }

    /// <summary>
    /// Tables lists the tables and the queries; Forms, Reports, Scripts (macros) and Modules the
    /// objects of their type.
    /// </summary>
    public class Container
    {
        private DatabaseFile _file;

        /// <summary>
        /// The Access object type that the container lists: 1 (queries, beside the tables) to 5.
        /// </summary>
        private int _objectType;

        internal Container(DatabaseFile file, string name, int objectType)
        {
            _file = file;
            Name = name;
            _objectType = objectType;
        }

        public string Name { get; private set; }

        public Documents Documents
        {
            get
            {
                List<string> names = new List<string>();
                if (_objectType == 1)
                {
                    foreach (DataTable table in _file.Data.Tables)
                    {
                        names.Add(table.TableName);
                    }
                }
                names.AddRange(_file.ObjectNames(_objectType));
                return new Documents(names);
            }
        }
    }

    public class Documents
    {
        private List<string> _names;

        internal Documents(List<string> names)
        {
            _names = names;
        }

        public int Count
        {
            get { return _names.Count; }
        }

        public Document this[object item]
        {
            get { return new Document(_names[(int)item]); }
        }
    }

    public class Document
    {
        internal Document(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class TableDefs
    {
        private DatabaseFile _file;

        internal TableDefs(DatabaseFile file)
        {
            _file = file;
        }

        /// <summary>
        /// Throws for a name that is not a table.
        /// </summary>
        public TableDef this[object item]
        {
            get { return new TableDef(_file.Table((string)item)); }
        }
    }

    public class TableDef
    {
        private DataTable _table;

        internal TableDef(DataTable table)
        {
            _table = table;
        }

        /// <summary>
        /// Empty for a local table, the link for a linked one.
        /// </summary>
        public string Connect
        {
            get { return _table.ExtendedProperties["Connect"] as string ?? ""; }
        }
    }

    public class Recordset
    {
        internal Recordset(params Field[] fields)
        {
            Fields = new Fields(fields);
        }

        public Fields Fields { get; private set; }

        public void Close()
        {
        }
    }

    public class Fields
    {
        private Field[] _fields;

        internal Fields(Field[] fields)
        {
            _fields = fields;
        }

        public Field this[object item]
        {
            get { return _fields[(int)item]; }
        }
    }

    public class Field
    {
        internal Field(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }
}
