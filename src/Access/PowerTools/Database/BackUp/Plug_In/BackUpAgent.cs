/*
 * Exports objects of the current Access database to text files in a folder, one file per object.
 * It loops over a given list, or over every object of the database, and passes each one to the
 * application's save-as-text call. Before each export it raises a progress event. Between objects
 * it checks a cancel flag. Any exception stops the run and is recorded in Failed and ErrorMessage
 * rather than thrown, and each run resets these flags before it starts.
 */
using Access.PowerTools.AbstractionLayer;
using Access.PowerTools.Utilities;
using SelbeRia.ZALVOVAN.Utilities;
using System;
using System.Collections.Generic;
using System.IO;

namespace Access.PowerTools.Database.BackUp.Plug_In
{
    public class BackUpAgent
    {
        AccessApplication _application;

        public EventHandler<RunProgressEventArgs> ReportProgressStatus;

        public BackUpAgent(AccessApplication application)
        {
            _application = application;
        }

        /// <summary>
        /// Looks up the object before saving, so a missing object is reported with its type and
        /// name.
        /// </summary>
        public void SaveAsText(AccessDataBaseObjectTypeEnumeration objectType, string objectName, string backUpFileFullPath)
        {
            AccessDatabaseObjectInfo objInfo = _application.CurrentDatabase.GetObjectInfo(objectType, objectName);
            RunTimeAssert.NotNull(objInfo, $"Can't find object to backup {objectType} => {objectName}");
            _application.SaveAsText(objectType, objectName, backUpFileFullPath);
        }

		public void BackUpDatabase(string backUpFolderPath)
		{
			BackUpDatabase(backUpFolderPath, null);
        }

        public bool Cancelled { get; private set; }

        /// <summary>
        /// Only sets a flag. A running backup sees it before its next object, so the current export
        /// finishes first, and a flag set before a run is cleared when the run starts.
        /// </summary>
        public void Cancel()
        {
            Cancelled = true;
        }

		public bool Failed { get; private set; } = false;

		public string ErrorMessage { get; private set; }

        public void BackUpDatabase(string backUpFolderPath, List<AccessDatabaseObjectInfo> objectsToBackUp)
		{
            Cancelled = false;
            Failed = false;
			ErrorMessage = "";

            try
            {
                // A null list means the run covers every object of the current database.
                if (objectsToBackUp == null)
                {
                    objectsToBackUp = _application.CurrentDatabase.AllObjects;
                }

                int counter = 0;

                int maxCountValue = objectsToBackUp.Count;

                // A folder such as C:\Backups becomes C:\Backups\ on Windows.
                if (backUpFolderPath.EndsWith(@"\") == false)
                {
                    backUpFolderPath = $@"{backUpFolderPath}{Path.DirectorySeparatorChar}";
                }

                foreach (AccessDatabaseObjectInfo objectInfo in objectsToBackUp)
                {
                    System.Threading.Thread.Sleep(10);
                    // Returning here leaves Failed false, and files already written stay in place.
                    if (Cancelled) return;

                    counter++;

                    string exportFileName = AccessDatabaseObjectInfo.GetBackUpFileName(objectInfo.Type, objectInfo.Name);
                    string backUpFileFullPath = Path.Combine(backUpFolderPath, exportFileName);

                    if (ReportProgressStatus != null)
                    {
                        // The counter is 1-based, so the third of ten objects reads "3 of 10".
                        string message = $"Exporting {objectInfo.Type} '{objectInfo.Name}' - {counter} of {maxCountValue}...";
                        RunProgressEventArgs progressArgs = new RunProgressEventArgs
                        {
                            CurrentCountValue = counter,
                            MaxCountValue = maxCountValue,
                            Message = message
                        };
                        ReportProgressStatus(this, progressArgs);
                    }

                    SaveAsText(objectInfo.Type, objectInfo.Name, backUpFileFullPath);
                }
            }
            catch (Exception exc)
            {
                // The first failure ends the whole run, so the remaining objects are not exported.
                Failed = true;
                ErrorMessage = exc.Message;
            }
		}
	}
}
