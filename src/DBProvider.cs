/*
 * Reads the PostgreSQL tables named by CachedTableEnum. GetDBTableChanges asks each table for its
 * newest updated_on, and CommonCacheGetChanges lists the id and description of changed rows in the
 * given tables. Both use ReadChanged, which opens one connection per table and keeps rows updated
 * after the last check, or every row when that is null. The provider holds only its settings, with
 * no connection kept between calls.
 */
using System;
using System.Collections.Generic;
using JalneNia.CommonClasses;
using Npgsql;
using NpgsqlTypes;
using SLib.TDData.Core;

namespace JalneNia.DatabaseProvider
{
    public class DBProvider
    {
        private readonly IDBSettings m_Settings;

        private DBProvider(IDBSettings settings)
        {
            m_Settings = settings;
        }

        public static DBProvider GetInstance(IDBSettings settings) => new DBProvider(settings);

        /// <summary>
        /// One MaintenanceObject per cached table with rows updated after lastCheck (all rows when null),
        /// carrying the newest updated_on of that table.
        /// </summary>
        public List<MaintenanceObject> GetDBTableChanges(DateTime? lastCheck)
        {
            var retVal = new List<MaintenanceObject>();
            foreach (var table in Enum.GetValues<CachedTableEnum>())
            {
                ReadChanged(table, "max(updated_on)", lastCheck, reader =>
                {
                    // max over no matching rows still returns one NULL row, so a table with
                    // nothing newer than lastCheck adds no entry.
                    if (!reader.IsDBNull(0))
                    {
                        retVal.Add(new MaintenanceObject { CachedTable = table, UpdatedOn = reader.GetDateTime(0) });
                    }
                });
            }

            return retVal;
        }

        public Dictionary<CachedTableEnum, List<BaseClass>> CommonCacheGetChanges(List<CachedTableEnum> tables, DateTime? lastCheck)
        {
            var retVal = new Dictionary<CachedTableEnum, List<BaseClass>>();
            foreach (var table in tables)
            {
                // The list is stored before reading, so a table with no changed rows still
                // appears, with an empty list.
                var records = retVal[table] = new List<BaseClass>();
                ReadChanged(table, "id, description", lastCheck, reader =>
                    records.Add(new BaseClass { Id = reader.GetInt64(0), Description = reader[1] as string }));
            }

            return retVal;
        }

        private void ReadChanged(CachedTableEnum table, string columns, DateTime? lastCheck, Action<NpgsqlDataReader> read)
        {
            using var connection = new NpgsqlConnection(m_Settings.ConnectionString);
            connection.Open();
            // The table name is the enum name lower-cased, for example Country becomes country.
            // ORDER BY 1 sorts by id, or by the single max value.
            using var command = new NpgsqlCommand(
                $"SELECT {columns} FROM {table.ToString().ToLowerInvariant()} WHERE @lastCheck IS NULL OR updated_on > @lastCheck ORDER BY 1",
                connection);
            // A null lastCheck is sent as DBNull, so "@lastCheck IS NULL" holds and every row is
            // read.
            command.Parameters.Add(new NpgsqlParameter("lastCheck", NpgsqlDbType.Timestamp) { Value = (object)lastCheck ?? DBNull.Value });
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                read(reader);
            }
        }
    }
}
