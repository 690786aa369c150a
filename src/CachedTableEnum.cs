namespace JalneNia.CommonClasses
{
    /// <summary>
    /// A cached table; its lower-case name is the table's name in the database.
    /// </summary>
    public enum CachedTableEnum
    {
        Country = 1,
        Currency = 2
    }
}
