// Replacement of ManagedEsent (Microsoft.Isam.Esent.Interop), which no registry serves: a small
// in-memory ISAM with only the members the project calls.
// This file: the engine's state. Database "files" live in memory for the life of the process, keyed
// by full path, so they outlast sessions and instances. Text keys compare case-insensitively, as
// ESENT's normalized keys do; nulls sort first.
using System;
using System.Collections.Generic;

namespace Microsoft.Isam.Esent.Interop
{
    /// <summary>Process-wide tables of handles and databases, all guarded by one lock.</summary>
    internal static class Engine
    {
        internal static readonly object Sync = new object();

        /// <summary>
        /// Paths are matched exactly, case included, so two spellings of one path that differ only
        /// in letter case give two separate in-memory databases, whereas on Windows the real engine
        /// would reach the same file.
        /// </summary>
        internal static readonly Dictionary<string, Database> DatabasesByPath = new Dictionary<string, Database>(StringComparer.Ordinal);

        internal static readonly Dictionary<int, Database> DatabasesById = new Dictionary<int, Database>();

        internal static readonly Dictionary<int, Instance> Instances = new Dictionary<int, Instance>();

        internal static readonly Dictionary<int, Session> Sessions = new Dictionary<int, Session>();

        internal static readonly Dictionary<int, Cursor> Cursors = new Dictionary<int, Cursor>();

        private static int lastHandle;

        /// <summary>
        /// Every kind of handle comes from this one counter and the first is 1, so the default
        /// value that Nil gives is never handed out. Handles are small sequential integers here,
        /// not the values the native engine returns.
        /// </summary>
        internal static int NewHandle()
        {
            return ++lastHandle;
        }

        /// <summary>
        /// Every error comes back as the base EsentErrorException carrying only a message.
        /// ManagedEsent instead throws a subclass for each error code, such as
        /// EsentInvalidSesidException, and exposes the code through the Error property, so code
        /// that catches a specific subclass or reads Error will not see it from these paths.
        /// </summary>
        internal static EsentErrorException Error(string message)
        {
            return new EsentErrorException(message);
        }

        internal static Instance GetInstance(JET_INSTANCE instance)
        {
            Instance found;
            if (!Instances.TryGetValue(instance.Value, out found))
            {
                throw Error("Invalid instance handle");
            }

            return found;
        }

        internal static Session GetSession(JET_SESID sesid)
        {
            Session found;
            if (!Sessions.TryGetValue(sesid.Value, out found))
            {
                throw Error("Invalid session handle");
            }

            return found;
        }

        internal static Cursor GetCursor(JET_SESID sesid, JET_TABLEID tableid)
        {
            Session session = GetSession(sesid);
            Cursor found;
            if (!Cursors.TryGetValue(tableid.Value, out found) || found.Session != session)
            {
                throw Error("Invalid table id");
            }

            return found;
        }

        internal static Database GetDatabase(Session session, JET_DBID dbid)
        {
            Database found;
            if (!DatabasesById.TryGetValue(dbid.Value, out found) || !session.Instance.Attached.Contains(found))
            {
                throw Error("Invalid database id");
            }

            return found;
        }

        internal static int CompareValues(object x, object y)
        {
            if (x == null || y == null)
            {
                return (x == null ? 0 : 1) - (y == null ? 0 : 1);
            }

            string textX = x as string;
            string textY = y as string;
            if (textX != null && textY != null)
            {
                return string.Compare(textX, textY, StringComparison.OrdinalIgnoreCase);
            }

            if (x is int && y is int)
            {
                return ((int)x).CompareTo((int)y);
            }

            return string.CompareOrdinal(x.GetType().Name, y.GetType().Name);
        }
    }

    internal sealed class Instance
    {
        internal int Handle;
        internal string Name;
        internal bool Initialized;
        internal readonly Dictionary<JET_param, int> Parameters = new Dictionary<JET_param, int>();
        internal readonly HashSet<Database> Attached = new HashSet<Database>();
        internal readonly List<Session> Sessions = new List<Session>();
    }

    /// <summary>A session: its open cursors and the undo log of its open transaction.</summary>
    internal sealed class Session
    {
        internal int Handle;
        internal Instance Instance;
        internal int Level;
        internal readonly List<Action> Undo = new List<Action>();
        internal readonly List<Cursor> Cursors = new List<Cursor>();

        /// <summary>Records how to take back a change, when a transaction is open.</summary>
        internal void Log(Action undo)
        {
            if (this.Level > 0)
            {
                this.Undo.Add(undo);
            }
        }

        /// <summary>Closes the cursors, rolls back an uncommitted transaction and forgets the session.</summary>
        internal void End()
        {
            foreach (Cursor cursor in this.Cursors.ToArray())
            {
                cursor.Close();
            }

            for (int i = this.Undo.Count - 1; i >= 0; i--)
            {
                this.Undo[i]();
            }

            this.Undo.Clear();
            this.Level = 0;
            this.Instance.Sessions.Remove(this);
            Engine.Sessions.Remove(this.Handle);
        }
    }

    internal sealed class Database
    {
        internal int Id;
        internal string Path;
        internal readonly Dictionary<string, Table> Tables = new Dictionary<string, Table>(StringComparer.OrdinalIgnoreCase);
    }

    internal sealed class Column
    {
        internal string Name;
        internal int Position;
        internal JET_coltyp Type;
        internal bool NotNull;

        internal bool IsText
        {
            get { return this.Type == JET_coltyp.Text || this.Type == JET_coltyp.LongText; }
        }
    }

    internal sealed class Row
    {
        internal long Id;
        internal object[] Values;
        internal bool Live;

        internal object Get(Column column)
        {
            return Value(this.Values, column);
        }

        internal static object Value(object[] values, Column column)
        {
            return column.Position < values.Length ? values[column.Position] : null;
        }
    }

    /// <summary>
    /// An index: its entries kept sorted by key, then by the clustered key, then by insertion order.
    /// A table without a primary index is clustered on insertion order (an index with no columns).
    /// </summary>
    internal sealed class Index : IComparer<Row>
    {
        internal string Name;
        internal Table Table;
        internal Column[] Columns;
        internal bool[] Descending;
        internal bool Primary;
        internal bool DisallowNull;
        internal readonly List<Row> Entries = new List<Row>();

        public int Compare(Row x, Row y)
        {
            int result = this.CompareKeys(x.Values, y.Values);
            if (result == 0 && this != this.Table.Clustered)
            {
                result = this.Table.Clustered.CompareKeys(x.Values, y.Values);
            }

            return result != 0 ? result : x.Id.CompareTo(y.Id);
        }

        internal int CompareKeys(object[] x, object[] y)
        {
            for (int i = 0; i < this.Columns.Length; i++)
            {
                int result = Engine.CompareValues(Row.Value(x, this.Columns[i]), Row.Value(y, this.Columns[i]));
                if (result != 0)
                {
                    return this.Descending[i] ? -result : result;
                }
            }

            return 0;
        }

        /// <summary>Compares a record with a made key over the key's columns (a key may name fewer columns).</summary>
        internal int CompareToKey(object[] values, List<object> key)
        {
            for (int i = 0; i < key.Count; i++)
            {
                int result = Engine.CompareValues(Row.Value(values, this.Columns[i]), key[i]);
                if (result != 0)
                {
                    return this.Descending[i] ? -result : result;
                }
            }

            return 0;
        }

        /// <summary>Position of the first entry not below the key.</summary>
        internal int LowerBound(List<object> key)
        {
            int low = 0;
            int high = this.Entries.Count;
            while (low < high)
            {
                int middle = (low + high) / 2;
                if (this.CompareToKey(this.Entries[middle].Values, key) < 0)
                {
                    low = middle + 1;
                }
                else
                {
                    high = middle;
                }
            }

            return low;
        }

        internal List<object> KeyOf(object[] values)
        {
            List<object> key = new List<object>();
            foreach (Column column in this.Columns)
            {
                key.Add(Row.Value(values, column));
            }

            return key;
        }

        internal void Add(Row row)
        {
            int position = this.Entries.BinarySearch(row, this);
            this.Entries.Insert(position < 0 ? ~position : position, row);
        }

        internal void Remove(Row row)
        {
            int position = this.Entries.BinarySearch(row, this);
            if (position >= 0)
            {
                this.Entries.RemoveAt(position);
            }
        }
    }

    internal sealed class Table
    {
        internal string Name;
        internal readonly List<Column> Columns = new List<Column>();
        internal readonly List<Index> Indexes = new List<Index>();
        internal readonly Dictionary<long, Row> Rows = new Dictionary<long, Row>();
        internal readonly List<Cursor> Cursors = new List<Cursor>();
        internal Index Clustered;
        private long lastRowId;

        internal Table(string name)
        {
            this.Name = name;
            this.Clustered = new Index { Name = string.Empty, Table = this, Columns = new Column[0], Descending = new bool[0] };
        }

        internal IEnumerable<Index> AllIndexes
        {
            get
            {
                if (!this.Clustered.Primary)
                {
                    yield return this.Clustered;
                }

                foreach (Index index in this.Indexes)
                {
                    yield return index;
                }
            }
        }

        internal Column GetColumn(JET_COLUMNID columnid)
        {
            if (columnid.Value < 1 || columnid.Value > this.Columns.Count)
            {
                throw Engine.Error("Column not found");
            }

            return this.Columns[columnid.Value - 1];
        }

        /// <summary>Refuses values that break a NOT NULL column, a null-disallowing index or the primary key.</summary>
        internal void Check(object[] values, Row self)
        {
            foreach (Column column in this.Columns)
            {
                if (column.NotNull && Row.Value(values, column) == null)
                {
                    throw Engine.Error("Null not allowed in column " + column.Name);
                }
            }

            foreach (Index index in this.Indexes)
            {
                List<object> key = index.KeyOf(values);
                if (index.DisallowNull && key.Contains(null))
                {
                    throw Engine.Error("Null key disallowed in index " + index.Name);
                }

                if (index.Primary)
                {
                    for (int i = index.LowerBound(key); i < index.Entries.Count && index.CompareToKey(index.Entries[i].Values, key) == 0; i++)
                    {
                        if (index.Entries[i] != self)
                        {
                            throw Engine.Error("Illegal duplicate key in index " + index.Name);
                        }
                    }
                }
            }
        }

        internal Row Insert(object[] values)
        {
            Row row = new Row { Id = ++this.lastRowId, Values = values };
            this.Attach(row);
            return row;
        }

        internal void Attach(Row row)
        {
            row.Live = true;
            this.Rows[row.Id] = row;
            foreach (Index index in this.AllIndexes)
            {
                index.Add(row);
            }
        }

        internal void Detach(Row row)
        {
            foreach (Index index in this.AllIndexes)
            {
                index.Remove(row);
            }

            this.Rows.Remove(row.Id);
            row.Live = false;
        }

        internal void Replace(Row row, object[] values)
        {
            this.Detach(row);
            row.Values = values;
            this.Attach(row);
        }
    }

    /// <summary>A cursor: its table, current index and record, the key being made, its index range and its prepared update.</summary>
    internal sealed class Cursor
    {
        internal int Handle;
        internal Session Session;
        internal Table Table;
        internal bool ReadOnly;
        internal Index Chosen;
        internal Row Current;
        internal bool BeforeFirst;
        internal List<object> Key;
        internal List<object> RangeKey;
        internal bool RangeUpper;
        internal bool RangeInclusive;
        internal object[] Pending;
        internal Row PendingRow;

        internal Index Index
        {
            get { return this.Chosen ?? this.Table.Clustered; }
        }

        internal bool HasCurrent
        {
            get { return this.Current != null && this.Current.Live; }
        }

        internal Row CurrentRow
        {
            get
            {
                if (!this.HasCurrent)
                {
                    throw Engine.Error("No current record");
                }

                return this.Current;
            }
        }

        internal void Close()
        {
            Engine.Cursors.Remove(this.Handle);
            this.Table.Cursors.Remove(this);
            this.Session.Cursors.Remove(this);
        }

        internal void MoveFirst()
        {
            List<Row> entries = this.Index.Entries;
            this.Current = entries.Count > 0 ? entries[0] : null;
            this.BeforeFirst = this.Current == null;
            this.Key = null;
            this.RangeKey = null;
        }

        internal bool MoveNext()
        {
            Index index = this.Index;
            int next;
            if (this.Current != null)
            {
                int position = index.Entries.BinarySearch(this.Current, index);
                next = position >= 0 ? position + 1 : ~position;
            }
            else if (this.BeforeFirst)
            {
                next = 0;
            }
            else
            {
                return false;
            }

            Row row = next < index.Entries.Count ? index.Entries[next] : null;
            if (row != null && this.RangeKey != null && this.RangeUpper && !this.WithinUpperLimit(row))
            {
                row = null;
            }

            this.Current = row;
            this.BeforeFirst = false;
            if (row == null)
            {
                this.RangeKey = null;
            }

            return row != null;
        }

        internal List<object> TakeKey()
        {
            if (this.Key == null)
            {
                throw Engine.Error("No key was made");
            }

            List<object> key = this.Key;
            this.Key = null;
            return key;
        }

        internal bool SeekEqual()
        {
            List<object> key = this.TakeKey();
            Index index = this.Index;
            int position = index.LowerBound(key);
            bool found = position < index.Entries.Count && index.CompareToKey(index.Entries[position].Values, key) == 0;
            this.Current = found ? index.Entries[position] : null;
            this.BeforeFirst = false;
            this.RangeKey = null;
            return found;
        }

        /// <summary>
        /// Sets an index range from the made key. With RangeUpperLimit the key bounds later moves
        /// forward; without it the key is a lower limit, which only moves backward would meet. The
        /// current record must already lie inside the range.
        /// </summary>
        internal bool SetIndexRange(SetIndexRangeGrbit grbit)
        {
            List<object> key = this.TakeKey();
            if (!this.HasCurrent)
            {
                return false;
            }

            bool upper = (grbit & SetIndexRangeGrbit.RangeUpperLimit) != 0;
            bool inclusive = (grbit & SetIndexRangeGrbit.RangeInclusive) != 0;
            int result = this.Index.CompareToKey(this.Current.Values, key);
            bool inside = upper ? (result < 0 || (result == 0 && inclusive)) : (result > 0 || (result == 0 && inclusive));
            if (!inside)
            {
                this.Current = null;
                this.BeforeFirst = false;
                this.RangeKey = null;
                return false;
            }

            this.RangeKey = key;
            this.RangeUpper = upper;
            this.RangeInclusive = inclusive;
            return true;
        }

        internal bool WithinUpperLimit(Row row)
        {
            int result = this.Index.CompareToKey(row.Values, this.RangeKey);
            return result < 0 || (result == 0 && this.RangeInclusive);
        }

        /// <summary>The records from the current one forward to the end of the index range.</summary>
        internal List<Row> RowsInRange()
        {
            List<Row> rows = new List<Row>();
            Index index = this.Index;
            int start;
            if (this.HasCurrent)
            {
                start = index.Entries.BinarySearch(this.Current, index);
            }
            else if (this.BeforeFirst)
            {
                start = 0;
            }
            else
            {
                return rows;
            }

            for (int i = start; i < index.Entries.Count; i++)
            {
                Row row = index.Entries[i];
                if (this.RangeKey != null && this.RangeUpper && !this.WithinUpperLimit(row))
                {
                    break;
                }

                rows.Add(row);
            }

            return rows;
        }
    }
}
