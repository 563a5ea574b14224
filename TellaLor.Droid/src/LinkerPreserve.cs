using System;
using Akavache.Sqlite3;

// Preserves types that are needed by our referenced packages
// that the Linker might otherwise strip out

// Useful for projects that use Reflection to dynamically access dependencies (ie: if the following error shows up on the device when trying to connect to the api:
// "Could not find any BLOB cache implementations! Did you Initialize on all platforms")

// Preserve at least one class that implements it from the Sqlite3 Reference in the constructor. 
namespace TellaLor.Droid
{
    [Preserve]
    public static class LinkerPreserve
    {
        /// <summary>
        /// Naming the Sqlite3 cache type keeps it referenced so the linker does not strip it. The
        /// exception shows this constructor is never meant to run.
        /// </summary>
        static LinkerPreserve()
        {
            throw new Exception(typeof(SQLitePersistentBlobCache).FullName);
        }
    }

    /// <summary>
    /// The linker recognizes this attribute by its name, so a local definition is enough.
    /// </summary>
    public class PreserveAttribute : Attribute
    {
        public PreserveAttribute()
        {
        }

        public bool AllMembers { get; set; }
    }
}
