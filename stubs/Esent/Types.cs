// Replacement of ManagedEsent (Microsoft.Isam.Esent.Interop), which no registry serves: a small
// in-memory ISAM with only the members the project calls.
// This file: the handles, the column definition, the option enums and the exceptions.
using System;

namespace Microsoft.Isam.Esent.Interop
{
    /// <summary>Handle of an engine instance.</summary>
    public struct JET_INSTANCE
    {
        internal int Value;
    }

    /// <summary>Handle of a session; the default value is Nil.</summary>
    public struct JET_SESID
    {
        internal int Value;

        public static JET_SESID Nil
        {
            get { return new JET_SESID(); }
        }
    }

    /// <summary>Identifier of an open database; the default value is Nil.</summary>
    public struct JET_DBID
    {
        internal int Value;

        public static JET_DBID Nil
        {
            get { return new JET_DBID(); }
        }
    }

    /// <summary>Handle of a cursor on a table; the default value is Nil.</summary>
    public struct JET_TABLEID
    {
        internal int Value;

        public static JET_TABLEID Nil
        {
            get { return new JET_TABLEID(); }
        }
    }

    /// <summary>Identifier of a column within its table (its position plus one).</summary>
    public struct JET_COLUMNID
    {
        internal int Value;
    }

    /// <summary>Definition of a column passed to JetAddColumn.</summary>
    public class JET_COLUMNDEF
    {
        public JET_coltyp coltyp { get; set; }

        public JET_CP cp { get; set; }

        public ColumndefGrbit grbit { get; set; }
    }

    public enum JET_param
    {
        CircularLog = 17,
    }

    public enum JET_coltyp
    {
        Long = 4,
        Text = 10,
        LongText = 12,
    }

    public enum JET_CP
    {
        Unicode = 1200,
    }

    public enum JET_prep
    {
        Insert = 0,
        Replace = 2,
    }

    [Flags]
    public enum ColumndefGrbit
    {
        ColumnMaybeNull = 0,
        ColumnNotNULL = 0x8,
    }

    [Flags]
    public enum CreateIndexGrbit
    {
        IndexPrimary = 0x2,
        IndexDisallowNull = 0x4,
    }

    [Flags]
    public enum OpenTableGrbit
    {
        ReadOnly = 0x4,
        Updatable = 0x8,
    }

    [Flags]
    public enum MakeKeyGrbit
    {
        NewKey = 0x1,
    }

    [Flags]
    public enum SeekGrbit
    {
        SeekEQ = 0x1,
    }

    [Flags]
    public enum SetIndexRangeGrbit
    {
        RangeInclusive = 0x1,
        RangeUpperLimit = 0x2,
    }

    public enum AttachDatabaseGrbit
    {
        None = 0,
    }

    public enum OpenDatabaseGrbit
    {
        None = 0,
    }

    public enum CreateDatabaseGrbit
    {
        None = 0,
    }

    public enum CommitTransactionGrbit
    {
        None = 0,
    }

    public enum EndSessionGrbit
    {
        None = 0,
    }

    /// <summary>Any error the engine reports; the message names the error.</summary>
    public class EsentErrorException : Exception
    {
        internal EsentErrorException(string message)
            : base(message)
        {
        }
    }

    /// <summary>A table (or other named object) does not exist.</summary>
    public class EsentObjectNotFoundException : EsentErrorException
    {
        internal EsentObjectNotFoundException()
            : base("Object not found")
        {
        }
    }

    /// <summary>A database file that was never created was attached.</summary>
    public class EsentFileNotFoundException : EsentErrorException
    {
        internal EsentFileNotFoundException()
            : base("File not found")
        {
        }
    }
}
