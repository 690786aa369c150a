/*
 * Message naming a changed record by table number, record id and action, sent as JSON.
 */
namespace JalneNia.MessageClasses.Standard
{
    public class MaintenanceMessage(int cachedTable, long id, MaintenanceActionEnum action)
    {
        public int CachedTable { get; } = cachedTable;
        public long Id { get; } = id;
        public MaintenanceActionEnum Action { get; } = action;
    }
}
