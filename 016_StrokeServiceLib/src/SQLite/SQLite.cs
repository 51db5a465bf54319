using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;

#pragma warning disable 1591 // xml doc comments

namespace SQLite
{
    /// <summary>
    /// These values are passed to the native SQLite open call as a bit mask. Renumbering breaks how
    /// the database is opened.
    /// </summary>
    [Flags]
    public enum SQLiteOpenFlags
    {
        /// <summary>
        /// ReadWrite and Create are combined with | to open a file and create it if missing, giving
        /// 2 | 4 = 6.
        /// </summary>
        ReadOnly = 1,
        ReadWrite = 2,
        Create = 4,
        NoMutex = 0x8000,
        FullMutex = 0x10000,
        SharedCache = 0x20000,
        PrivateCache = 0x40000,
        ProtectionComplete = 0x00100000,
        ProtectionCompleteUnlessOpen = 0x00200000,
        ProtectionCompleteUntilFirstUserAuthentication = 0x00300000,
        ProtectionNone = 0x00400000
    }

    /// <summary>
    /// Options for how to create the table
    /// </summary>
    [Flags]
    public enum CreateFlags
    {
        /// <summary>
        /// Uses the default settings specified in code
        /// </summary>
        None = 0,
        /// <summary>
        /// Generate table with implicit primary keys (note, this is true by default)
        /// </summary>
        ImplicitPK = 1,
        /// <summary>
        /// Create index on (Unique)Ids
        /// </summary>
        ImplicitIndex = 2,
        /// <summary>
        /// Generate table with all implicit stuff involved
        /// </summary>
        AllImplicit = 3,
        /// <summary>
        /// Create primary key on AutoIncrement columns
        /// </summary>
        AutoIncPK = 4
    }
}
