/*
 * Runs the add-in's backup, restore and about commands as static entry points. Backup and restore
 * both take the bridge from Globals.HostApplication, require that its object list can be read,
 * build an agent over a new AccessApplication, and open the shared backup/restore dialog on a
 * BackUp folder beside the current database. ApplicationException messages are shown as warnings;
 * other exceptions are logged and shown as errors. Both commands then drop their references and
 * force a garbage collection.
 */
using System;
using System.Collections.Generic;
using Access.PowerTools.Settings;
using Access.PowerTools.GUI;
using Access.PowerTools.Utilities;
using SelbeRia.ZALVOVAN.Utilities;
using Access.PowerTools.Database.BackUp.Plug_In;
using Access.PowerTools.Database.Restore.Plug_In;
using Access.PowerTools.AbstractionLayer;
using System.IO;
using System.Windows.Forms;

namespace Access.PowerTools.Add_In.Engine
{
    public class CommandsProcessor
    {
        #region public API
        public static void BackUp()
        {
            executeBackUp();
        }

        public static void Restore()
        {
            executeRestore();
        }

        public static void About()
        {
            Globals.ShowAboutBox();
        }
        #endregion

        #region private implementation
        /// <summary>
        /// Formats the name and version as "Name v.Version", reading both through the bridge's
        /// explicit interface members.
        /// </summary>
        private static string appNameAndVersion
        {
            get
            {
                AddInCommunicationBridge bridge = Globals.HostApplication as AddInCommunicationBridge;
                IHostComunicationBridge bridgeInterface = bridge;

                return string.Format("{0} v.{1}", bridgeInterface.ApplicationName, bridgeInterface.ApplicationVersion);
            }
        }

        /// <summary>
        /// Count is never negative, so this is true whenever GetObjectsList returns a list. A null
        /// list or any exception gives false.
        /// </summary>
        private static bool hasCurrentDbOpened(IHostComunicationBridge iHost)
        {
            try
            {
                List<AccessDatabaseObjectInfo> objs = iHost.GetObjectsList();
                return objs != null && objs.Count >= 0;
            }
            catch
            { }

            return false;
        }

        private static void executeBackUp()
        {
            AddInCommunicationBridge bridge = null;
            IHostComunicationBridge iHost = null;
            AccessApplication accessApp = null;

            BackUpAgent backup = null;

            try
            {
                // The as cast gives null when the host is not this bridge type. hasCurrentDbOpened
                // then catches the resulting exception and reports that no database is open.
                bridge = Globals.HostApplication as AddInCommunicationBridge;
                iHost = bridge;

                if (!hasCurrentDbOpened(iHost))
                {
                    throw new ApplicationException("There is no current DB opened.");
                }

                accessApp = new AccessApplication();
                backup = new BackUpAgent(accessApp);

                // For example, C:\Data\app.mdb gives the backup folder C:\Data\BackUp.
                string currentDbFolder = Path.GetDirectoryName(iHost.CurrentDatabaseFullPath);
                string defaultBackUpFolderFullPath = Path.Combine(currentDbFolder, "BackUp");
                // Backup creates the folder when it is absent; restore does not.
                if (!Directory.Exists(defaultBackUpFolderFullPath))
                {
                    Directory.CreateDirectory(defaultBackUpFolderFullPath);
                }

                // true selects backup mode; executeRestore passes false with the same default
                // folder.
                GUI.Dialogs.DisplayBackupRestoreDialog(true, backup, defaultBackUpFolderFullPath);

            }
            catch (ApplicationException appEx)
            {
                Utilities.Dialogs.ShowWarningMessage(appEx.Message);
            }
            catch (Exception ex)
            {
                SimpleLogWriter.WriteLogLine(ex.Message);
                Utilities.Dialogs.ShowErrorMessage(ex.Message);
            }
            finally
            {
                backup = null;
                accessApp = null;
                iHost = null;
                bridge = null;

                // Forces a collection once the agent, the application wrapper and the bridge
                // references are cleared.
                System.GC.Collect();
            }

        }

        private static void executeRestore()
        {
            AddInCommunicationBridge bridge = null;
            IHostComunicationBridge iHost = null;
            AccessApplication accessApp = null;

            RestoreAgent restore = null;

            try
            {
                bridge = Globals.HostApplication as AddInCommunicationBridge;
                iHost = bridge;

                if (!hasCurrentDbOpened(iHost))
                {
                    throw new ApplicationException("There is no current DB opened.");
                }

                accessApp = new AccessApplication();
                restore = new RestoreAgent(accessApp);

                string currentDbFolder = Path.GetDirectoryName(iHost.CurrentDatabaseFullPath);
                string defaultBackUpFolderFullPath = Path.Combine(currentDbFolder, "BackUp");

                // The default folder is passed even when it does not exist.
                GUI.Dialogs.DisplayBackupRestoreDialog(false, restore, defaultBackUpFolderFullPath);

            }
            catch (ApplicationException appEx)
            {
                Utilities.Dialogs.ShowWarningMessage(appEx.Message);
            }
            catch (Exception ex)
            {
                SimpleLogWriter.WriteLogLine(ex.Message);
                Utilities.Dialogs.ShowErrorMessage(ex.Message);
            }
            finally
            {
                restore = null;
                accessApp = null;
                iHost = null;
                bridge = null;

                System.GC.Collect();
            }
        }
        #endregion

    }
}
