/*
 * Restores database objects into an Access application from a folder of backup text files, loading
 * each one through the application's LoadFromText. RestoreDatabase either takes a list of objects
 * or builds one from the folder, sorted by type and then name. It raises ReportProgressStatus
 * before each object and checks the Cancelled flag between objects. Any exception ends the run and
 * is recorded in Failed and ErrorMessage rather than thrown. When a positive suffix is given, each
 * form's backup is copied to a temporary file with its ItemSuffix value replaced, and that copy is
 * loaded and then deleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Access.PowerTools.AbstractionLayer;
using Access.PowerTools.Utilities;
using System.Threading;

namespace Access.PowerTools.Database.Restore.Plug_In
{
    public class RestoreAgent
    {
        AccessApplication _application;

        public EventHandler<RunProgressEventArgs> ReportProgressStatus;

        /// <summary>
        /// Replaced at the start of every run, so it only reflects the most recent restore.
        /// </summary>
        List<AccessDatabaseObjectInfo> _objectsToRestore;
        
        public RestoreAgent(AccessApplication application)
        {
            _application = application;
        }


        public void LoadFromText(AccessDataBaseObjectTypeEnumeration objectType, string objectName, string backUpFileFullPath)
        {
            _application.LoadFromText(objectType, objectName, backUpFileFullPath);
        }

        /// <summary>
        /// Set by Cancel and reset by each RestoreDatabase call, so a cancel issued before a run
        /// starts has no effect.
        /// </summary>
        public bool Cancelled { get; private set; }

        public void Cancel()
        {
            Cancelled = true;
        }

        public bool Failed { get; private set; }
        public string ErrorMessage { get; private set; }


        public void RestoreDatabase(string backUpFolderPath)
        {
            // A null list makes the run scan the folder, and -1 turns off form patching, because
            // only values above zero patch.
            RestoreDatabase(backUpFolderPath, null, -1);
        }

        public void RestoreDatabase(string backUpFolderPath, List<AccessDatabaseObjectInfo> objectsToRestore, int accessFormItemSuffixToSet)
        {
            // State is reset per run, so Failed and ErrorMessage describe only the latest call.
            Cancelled = false;
            Failed = false;
            ErrorMessage = "";

            try
            {
                int currentCount = 0;

                int maxCount = 0;

                if (objectsToRestore == null)
                {
                    _objectsToRestore = GetObjectsListFromArchiveFolder(backUpFolderPath);
                }
                else
                {
                    _objectsToRestore = objectsToRestore;
                }

                maxCount = _objectsToRestore.Count;

                foreach (AccessDatabaseObjectInfo o in _objectsToRestore)
                {
                    Thread.Sleep(10);

                    // Cancellation is only checked before each object, so an object that is
                    // already loading still finishes, and objects restored earlier stay in the
                    // database.
                    if (Cancelled)
                    {
                        return;
                    }

                    currentCount++;

                    string fileFullPath = Path.Combine(backUpFolderPath, o.BackUpFileName);

                    if (ReportProgressStatus != null)
                    {
                        string message = string.Format("Restoring {0} '{1}' - {2} of {3}...", o.Type, o.Name, currentCount, maxCount);
                        RunProgressEventArgs args = new RunProgressEventArgs();
                        args.CurrentCountValue = currentCount;
                        args.MaxCountValue = maxCount;
                        args.Message = message;
                        ReportProgressStatus(this, args);
                    }

                    string fileToLoad = null;
                    // If it is a form object and the ItemSuffix value is greater than zero - patch it
                    // to supply the value found in the database being restored to
                    if (o.Type == AccessDataBaseObjectTypeEnumeration.Form && accessFormItemSuffixToSet > 0)
                    {
                        // The patch goes into a temporary copy, leaving the backup file unchanged.
                        fileToLoad = Path.GetTempFileName();
                        var lines = File.ReadAllLines(fileFullPath);
                        for (int i = 0; i < lines.Length; i++)
                        {
                            // A match at column zero is not patched, since IndexOf must be above
                            // zero, and only the first matching line changes. For example, with
                            // 25, "  ItemSuffix =12" becomes "  ItemSuffix =25", and any text
                            // after a second '=' is kept.
                            if (lines[i].IndexOf("ItemSuffix", StringComparison.InvariantCultureIgnoreCase) > 0)
                            {
                                string[] sp = lines[i].Split('=');
                                sp[1] = accessFormItemSuffixToSet.ToString();
                                lines[i] = String.Join("=", sp);
                                break;
                            }
                        }
                        File.WriteAllLines(fileToLoad, lines);
                    }
                    else
                    {
                        fileToLoad = fileFullPath;
                    }
                    // The finally block deletes the temporary copy even when loading throws, and
                    // the outer catch then records the error.
                    try
                    {
                        LoadFromText(o.Type, o.Name, fileToLoad);
                    }
                    finally
                    {
                        // The patched temp copy is not needed once it is loaded.
                        if (fileToLoad != fileFullPath)
                        {
                            File.Delete(fileToLoad);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Only the message is kept, and objects loaded before the failure are not rolled
                // back.
                Failed = true;
                ErrorMessage = e.Message;
            }
        }


        /// <summary>
        /// Orders by the enumeration value of Type, then by a culture-sensitive comparison of
        /// ObjectTypeAndName, which sets the order in which a folder-built list is restored.
        /// </summary>
        private static int comparison(AccessDatabaseObjectInfo o1, AccessDatabaseObjectInfo o2)
        {
            if (o1.Type > o2.Type)
            {
                return  1;
            }
            
            if (o1.Type < o2.Type)
            {
                return -1;
            }

            return string.Compare(o1.ObjectTypeAndName, o2.ObjectTypeAndName);
        }


        public static List<AccessDatabaseObjectInfo> GetObjectsListFromArchiveFolder(string archiveFolderPath)
        {
            List<AccessDatabaseObjectInfo> result = new List<AccessDatabaseObjectInfo>();

            string[] paths = Directory.GetFiles(archiveFolderPath);

            foreach (string path in paths)
            {
                string fileName = Path.GetFileName(path);

                // Every file that is not a schema or text-data file is treated as an object
                // backup, with its type and name parsed from the file name.
                if (!fileName.EndsWith("Schema.xml") && !fileName.EndsWith("_TextData.txt"))
                {
                    AccessDataBaseObjectTypeEnumeration type = AccessDatabaseObjectInfo.GetObjectTypeByFileName(fileName);
                    string name = Strings.DecodeObjectName(AccessDatabaseObjectInfo.GetObjectNameFromFileName(fileName));

                    AccessDatabaseObjectInfo o = new AccessDatabaseObjectInfo(type, name);

                    result.Add(o);
                }
            }

            result.Sort(comparison);
            
            return result;
        }
    }
}
