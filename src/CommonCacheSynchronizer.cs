/*
 * Polls the database for cached-table changes since a moving checkpoint and broadcasts one update
 * message per changed record. The settings object given to the constructor supplies both the
 * database and the messenger settings, and the messenger client is initialized there.
 * CheckDbChanges reads the change list, can load the changed rows grouped by table, and moves
 * LastCheck forward to the newest change time. Its result is meant to be passed to
 * SendMaintenanceMessages. LastCheck is the state shared between calls: each call asks for changes
 * starting from the newest time the previous call saw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JalneNia.CommonClasses;
using JalneNia.DatabaseProvider;
using SLib;
using SLib.Logger;
using SLib.TDData.Core;
using SLib.TDMessage.Core;
using JalneNia.MessageClasses.Standard;

namespace JalneNia.CommonCacheSynchronization
{
    public class CommonCacheSynchronizer
    {
        #region static

        private static readonly ILogWrapper m_Log =
            LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion static

        private IDBSettings m_Settings = new DBSettings();

        public IDBSettings Settings
        {
            get => m_Settings;
            // A null value falls back to a fresh DBSettings, so Settings is never null.
            set => m_Settings = value ?? new DBSettings();
        }

        /// <summary>
        /// DBSettings also serves as the default messenger settings; the fallback reads
        /// MessengerEnabled from it.
        /// </summary>
        private IMessengerSettings m_MessangerSettings = new DBSettings();

        public IMessengerSettings MessangerSettings
        {
            get => m_MessangerSettings;
            set => m_MessangerSettings = value ?? new DBSettings();
        }

        public DateTime? LastCheck { get; set; }

        public CommonCacheSynchronizer()
        {
            // Starts at midnight of the previous day, so the first check asks for changes from the
            // start of yesterday.
            LastCheck = DateTime.Now.Date.AddDays(-1);
        }

        public CommonCacheSynchronizer(object settings) : this()
        {
            // If the object does not implement one of the interfaces, the cast yields null and
            // that setter substitutes defaults.
            Settings = settings as IDBSettings;
            MessangerSettings = settings as IMessengerSettings;

            InitMessenger();
        }

        private void InitMessenger()
        {
            try
            {
                if (MessangerSettings.MessengerEnabled)
                {
                    try
                    {
                        JalneNiaMessageClientHelper.Instance.InitMessenger(
                            MessangerSettings.MessengerProvider,
                            MessangerSettings.MessengerBrokerName,
                            MessangerSettings.MessengerHost,
                            MessangerSettings.MessengerPort,
                            MessangerSettings.MessengerUser,
                            MessangerSettings.MessengerPassword,
                            MessageSerializerEnum.Json);
                    }
                    catch (Exception exp)
                    {
                        m_Log.Error("Can`t init Messaging Client", exp);
                        // Turning the flag off makes SendMaintenanceMessages log and return
                        // instead of calling a client that failed to start.
                        MessangerSettings.MessengerEnabled = false;
                    }
                }
                else
                {
                    m_Log.Warn("Messenger is not Enabled! Broadcasting messages is not possible, please check settings ...");
                }
            }
            catch (Exception exp)
            {
                m_Log.Error("Could not start CommonCacheSynchronizer", exp);
                // Failures outside the client call, such as reading the settings, are rethrown, so
                // the constructor fails.
                throw;
            }
        }

        public Dictionary<CachedTableEnum, List<BaseClass>> CheckDbChanges(bool readChangedData = true)
        {
            // Stays null when readChangedData is false, nothing changed, or an exception was
            // logged.
            Dictionary<CachedTableEnum, List<BaseClass>> retVal = null;

            try
            {
                var dbProvider = DBProvider.GetInstance(Settings);
                var changedRecords = dbProvider.GetDBTableChanges(LastCheck);

                if (readChangedData && changedRecords.Count > 0)
                {
                    var tableNames =
                        changedRecords
                            .Select(maintenanceObject => maintenanceObject.CachedTable)
                            .ToList();
                    if (tableNames.Count > 0)
                    {
                        // The table list is passed as collected and may name a table more than
                        // once.
                        retVal = dbProvider.CommonCacheGetChanges(tableNames, LastCheck);
                    }
                }

                // Keeps every UpdatedOn later than the running LastCheck, so the loop ends on the
                // maximum. For example, with LastCheck at 10:00 and records at 10:05, 10:03 and
                // 10:07, it becomes 10:05, skips 10:03, then becomes 10:07. This runs even when
                // readChangedData is false. An earlier exception leaves LastCheck unchanged, so
                // the next call covers the same window.
                foreach (var record in changedRecords.Where(record => LastCheck == null || record.UpdatedOn > LastCheck))
                {
                    LastCheck = record.UpdatedOn;
                }
            }
            catch (Exception exp)
            {
                m_Log.Error(exp);
            }

            return retVal;
        }


        public void SendMaintenanceMessages(Dictionary<CachedTableEnum, List<BaseClass>> changedObjects)
        {
            // The permission flag is read from the database settings, not from the messenger
            // settings.
            if (changedObjects == null
                || changedObjects.Count == 0
                || !m_Settings.AllowToSendMaintenanceNotificationMessage)
            {
                return;
            }

            if (!MessangerSettings.MessengerEnabled)
            {
                m_Log.Debug("Messenger is not enabled. Could not send notifications!");

                return;
            }

            foreach (var kvPair in changedObjects)
            {
                if (kvPair.Value == null)
                {
                    continue;
                }
                foreach (var record in kvPair.Value)
                {
                    try
                    {
                        // The message needs a long id, so records without an Id are skipped.
                        if (record.Id == null)
                        {
                            continue;
                        }
                        var maintenanceMessage =
                            new MaintenanceMessage(
                                (int)kvPair.Key,
                                (long)record.Id,
                                MaintenanceActionEnum.Update);

                        JalneNiaMessageClientHelper.Instance
                            .BroadcastMessage(this, maintenanceMessage);

                        m_Log.DebugFormat("Message sent. CachedTable: {0}, Id: {1} [{2}] - {3}",
                            kvPair.Key,
                            record.Id,
                            record.Description, "Updated");
                    }
                    catch (Exception exp)
                    {
                        // Errors are caught per record, so one failed send does not stop the
                        // remaining messages.
                        m_Log.Warn("Error during message sending. ", exp);
                    }
                }
            }
        }
    }
}
