/*
 * Pairs a cached table with the newest update time read from it.
 */
using System;

namespace JalneNia.CommonClasses
{
    public class MaintenanceObject
    {
        public CachedTableEnum CachedTable { get; set; }

        public DateTime UpdatedOn { get; set; }
    }
}
