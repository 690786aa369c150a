/*
 * Kind of change in a maintenance message; Update serializes as 0.
 */
namespace JalneNia.MessageClasses.Standard
{
    public enum MaintenanceActionEnum
    {
        Update
    }
}
