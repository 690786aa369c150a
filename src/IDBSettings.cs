/*
 * Read-only connection string and the flag that allows maintenance messages.
 */
namespace JalneNia.DatabaseProvider
{
    public interface IDBSettings
    {
        string ConnectionString { get; }
        bool AllowToSendMaintenanceNotificationMessage { get; }
    }
}
