// Replacement of ManagedEsent (Microsoft.Isam.Esent.Interop), which no registry serves: a small
// in-memory ISAM with only the members the project calls.
// This file: the Api calls. Each runs under the engine's one lock. A transaction keeps an undo log:
// the outermost commit drops it, and ending the session (or the instance) with the transaction still
// open plays it back. Changes are seen by other sessions at once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Microsoft.Isam.Esent.Interop
{
    public static class Api
    {
        #region Instances and sessions
        public static void JetCreateInstance(out JET_INSTANCE instance, string name)
        {
            lock (Engine.Sync)
            {
                Instance created = new Instance { Handle = Engine.NewHandle(), Name = name };
                Engine.Instances.Add(created.Handle, created);
                instance = new JET_INSTANCE { Value = created.Handle };
            }
        }

        public static void JetSetSystemParameter(JET_INSTANCE instance, JET_SESID sesid, JET_param paramid, int paramValue, string paramString)
        {
            lock (Engine.Sync)
            {
                // The value goes into the instance's Parameters table only, and paramString and
                // sesid are ignored in this stub. Real ESENT applies each parameter to the engine,
                // and string parameters such as log or temporary paths are read from paramString.
                Engine.GetInstance(instance).Parameters[paramid] = paramValue;
            }
        }

        public static void JetInit(ref JET_INSTANCE instance)
        {
            lock (Engine.Sync)
            {
                Instance found = Engine.GetInstance(instance);
                if (found.Initialized)
                {
                    throw Engine.Error("Instance already initialized");
                }

                found.Initialized = true;
            }
        }

        /// <summary>Ends every session of the instance (rolling back open transactions) and detaches its databases.</summary>
        public static void JetTerm(JET_INSTANCE instance)
        {
            lock (Engine.Sync)
            {
                Instance found = Engine.GetInstance(instance);
                foreach (Session session in found.Sessions.ToArray())
                {
                    session.End();
                }

                found.Attached.Clear();
                Engine.Instances.Remove(found.Handle);
            }
        }

        public static void JetBeginSession(JET_INSTANCE instance, out JET_SESID sesid, string username, string password)
        {
            lock (Engine.Sync)
            {
                Instance found = Engine.GetInstance(instance);
                if (!found.Initialized)
                {
                    throw Engine.Error("JetInit not yet called");
                }

                Session session = new Session { Handle = Engine.NewHandle(), Instance = found };
                found.Sessions.Add(session);
                Engine.Sessions.Add(session.Handle, session);
                sesid = new JET_SESID { Value = session.Handle };
            }
        }

        /// <summary>Closes the session's cursors and rolls back its uncommitted transaction.</summary>
        public static void JetEndSession(JET_SESID sesid, EndSessionGrbit grbit)
        {
            lock (Engine.Sync)
            {
                Engine.GetSession(sesid).End();
            }
        }

        public static void JetBeginTransaction(JET_SESID sesid)
        {
            lock (Engine.Sync)
            {
                // Nesting has no limit in this stub. ESENT allows at most seven nested levels and
                // fails deeper calls with a too-deep transaction error.
                Engine.GetSession(sesid).Level++;
            }
        }

        public static void JetCommitTransaction(JET_SESID sesid, CommitTransactionGrbit grbit)
        {
            lock (Engine.Sync)
            {
                Session session = Engine.GetSession(sesid);
                if (session.Level == 0)
                {
                    throw Engine.Error("Not in a transaction");
                }

                session.Level--;
                if (session.Level == 0)
                {
                    session.Undo.Clear();
                }
            }
        }
        #endregion

        #region Databases
        /// <summary>Creates a database file that does not exist yet, attaches it to the instance and opens it.</summary>
        public static void JetCreateDatabase(JET_SESID sesid, string database, string connect, out JET_DBID dbid, CreateDatabaseGrbit grbit)
        {
            lock (Engine.Sync)
            {
                Session session = Engine.GetSession(sesid);
                string path = Path.GetFullPath(database);
                // The grbit is ignored here, so OverwriteExisting does not replace a database
                // already created at this path: the call throws instead. In ESENT that flag
                // overwrites the existing file. No file is written to disk in this stub.
                if (Engine.DatabasesByPath.ContainsKey(path))
                {
                    throw Engine.Error("Database already exists");
                }

                Database created = new Database { Id = Engine.NewHandle(), Path = path };
                Engine.DatabasesByPath.Add(path, created);
                Engine.DatabasesById.Add(created.Id, created);
                session.Instance.Attached.Add(created);
                dbid = new JET_DBID { Value = created.Id };
            }
        }

        /// <summary>Attaches a database file created before in this process; attaching it again is harmless.</summary>
        public static void JetAttachDatabase(JET_SESID sesid, string database, AttachDatabaseGrbit grbit)
        {
            lock (Engine.Sync)
            {
                Session session = Engine.GetSession(sesid);
                Database found;
                if (!Engine.DatabasesByPath.TryGetValue(Path.GetFullPath(database), out found))
                {
                    throw new EsentFileNotFoundException();
                }

                session.Instance.Attached.Add(found);
            }
        }

        public static void JetOpenDatabase(JET_SESID sesid, string database, string connect, out JET_DBID dbid, OpenDatabaseGrbit grbit)
        {
            lock (Engine.Sync)
            {
                Session session = Engine.GetSession(sesid);
                Database found;
                if (!Engine.DatabasesByPath.TryGetValue(Path.GetFullPath(database), out found) || !session.Instance.Attached.Contains(found))
                {
                    throw Engine.Error("Database not found");
                }

                dbid = new JET_DBID { Value = found.Id };
            }
        }
        #endregion

        #region Tables, columns and indexes
        /// <summary>Creates an empty table and opens a cursor on it.</summary>
        public static void JetCreateTable(JET_SESID sesid, JET_DBID dbid, string table, int pages, int density, out JET_TABLEID tableid)
        {
            lock (Engine.Sync)
            {
                Session session = Engine.GetSession(sesid);
                Database database = Engine.GetDatabase(session, dbid);
                if (database.Tables.ContainsKey(table))
                {
                    throw Engine.Error("Table already exists");
                }

                Table created = new Table(table);
                database.Tables.Add(table, created);
                session.Log(() => database.Tables.Remove(table));
                tableid = Open(session, created, false);
            }
        }

        public static void JetAddColumn(JET_SESID sesid, JET_TABLEID tableid, string column, JET_COLUMNDEF columndef, byte[] defaultValue, int defaultValueSize, out JET_COLUMNID columnid)
        {
            lock (Engine.Sync)
            {
                Table table = Engine.GetCursor(sesid, tableid).Table;
                if (table.Columns.Exists(c => string.Equals(c.Name, column, StringComparison.OrdinalIgnoreCase)))
                {
                    throw Engine.Error("Column already exists");
                }

                // defaultValue and defaultValueSize are ignored in this stub, so records that
                // never set the column read null. ESENT returns the column's default value for
                // such records.
                Column added = new Column
                {
                    Name = column,
                    Position = table.Columns.Count,
                    Type = columndef.coltyp,
                    NotNull = (columndef.grbit & ColumndefGrbit.ColumnNotNULL) != 0
                };
                table.Columns.Add(added);
                // Ids here are the column's position plus one: the first column added gets 1, the
                // next 2, and so on, whatever its type. ESENT hands out column ids from separate
                // ranges for fixed, variable and tagged columns, so code must not assume ids are
                // small consecutive numbers.
                columnid = new JET_COLUMNID { Value = added.Position + 1 };
            }
        }

        /// <summary>
        /// Creates an index from a key description such as "+name\0-other\0\0". A primary index is
        /// unique and becomes the table's clustered order, so it must come before any record.
        /// </summary>
        public static void JetCreateIndex(JET_SESID sesid, JET_TABLEID tableid, string indexName, CreateIndexGrbit grbit, string keyDescription, int keyDescriptionLength, int density)
        {
            lock (Engine.Sync)
            {
                Table table = Engine.GetCursor(sesid, tableid).Table;
                if (table.Indexes.Exists(i => string.Equals(i.Name, indexName, StringComparison.OrdinalIgnoreCase)))
                {
                    throw Engine.Error("Index already exists");
                }

                List<Column> columns = new List<Column>();
                List<bool> descending = new List<bool>();
                string description = keyDescription.Substring(0, Math.Min(keyDescriptionLength, keyDescription.Length));
                foreach (string part in description.Split('\0'))
                {
                    if (part.Length == 0)
                    {
                        break;
                    }

                    string name = part[0] == '+' || part[0] == '-' ? part.Substring(1) : part;
                    Column column = table.Columns.Find(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
                    if (column == null)
                    {
                        throw Engine.Error("Column not found: " + name);
                    }

                    columns.Add(column);
                    descending.Add(part[0] == '-');
                }

                if (columns.Count == 0 || !description.Contains("\0\0"))
                {
                    throw Engine.Error("Invalid index definition");
                }

                Index index = new Index
                {
                    Name = indexName,
                    Table = table,
                    Columns = columns.ToArray(),
                    Descending = descending.ToArray(),
                    Primary = (grbit & CreateIndexGrbit.IndexPrimary) != 0,
                    DisallowNull = (grbit & CreateIndexGrbit.IndexDisallowNull) != 0
                };
                if (index.Primary)
                {
                    if (table.Clustered.Primary)
                    {
                        throw Engine.Error("Table already has a primary index");
                    }

                    if (table.Rows.Count > 0)
                    {
                        throw Engine.Error("Table is not empty");
                    }

                    table.Clustered = index;
                }

                foreach (Row row in table.Rows.Values)
                {
                    if (index.DisallowNull && index.KeyOf(row.Values).Contains(null))
                    {
                        throw Engine.Error("Null key disallowed in index " + indexName);
                    }
                }

                foreach (Row row in table.Rows.Values)
                {
                    index.Add(row);
                }

                table.Indexes.Add(index);
            }
        }

        /// <summary>Opens a cursor on a table, placed on the table's first record.</summary>
        public static void JetOpenTable(JET_SESID sesid, JET_DBID dbid, string tablename, byte[] parameters, int parametersLength, OpenTableGrbit grbit, out JET_TABLEID tableid)
        {
            lock (Engine.Sync)
            {
                Session session = Engine.GetSession(sesid);
                Table table;
                if (!Engine.GetDatabase(session, dbid).Tables.TryGetValue(tablename, out table))
                {
                    throw new EsentObjectNotFoundException();
                }

                tableid = Open(session, table, (grbit & OpenTableGrbit.ReadOnly) != 0);
            }
        }

        public static void JetCloseTable(JET_SESID sesid, JET_TABLEID tableid)
        {
            lock (Engine.Sync)
            {
                Engine.GetCursor(sesid, tableid).Close();
            }
        }

        /// <summary>Deletes a table that no cursor has open.</summary>
        public static void JetDeleteTable(JET_SESID sesid, JET_DBID dbid, string table)
        {
            lock (Engine.Sync)
            {
                Session session = Engine.GetSession(sesid);
                Database database = Engine.GetDatabase(session, dbid);
                Table found;
                if (!database.Tables.TryGetValue(table, out found))
                {
                    throw new EsentObjectNotFoundException();
                }

                if (found.Cursors.Count > 0)
                {
                    throw Engine.Error("Table is in use");
                }

                database.Tables.Remove(table);
                session.Log(() =>
                {
                    if (!database.Tables.ContainsKey(found.Name))
                    {
                        database.Tables.Add(found.Name, found);
                    }
                });
            }
        }

        /// <summary>The table's columns by name (case-insensitive).</summary>
        public static IDictionary<string, JET_COLUMNID> GetColumnDictionary(JET_SESID sesid, JET_TABLEID tableid)
        {
            lock (Engine.Sync)
            {
                Dictionary<string, JET_COLUMNID> columns = new Dictionary<string, JET_COLUMNID>(StringComparer.OrdinalIgnoreCase);
                foreach (Column column in Engine.GetCursor(sesid, tableid).Table.Columns)
                {
                    columns.Add(column.Name, new JET_COLUMNID { Value = column.Position + 1 });
                }

                return columns;
            }
        }
        #endregion

        #region Navigation
        /// <summary>Switches to the named index (null or empty: the clustered order) and moves to its first record.</summary>
        public static void JetSetCurrentIndex(JET_SESID sesid, JET_TABLEID tableid, string index)
        {
            lock (Engine.Sync)
            {
                Cursor cursor = Engine.GetCursor(sesid, tableid);
                Index chosen = null;
                if (!string.IsNullOrEmpty(index))
                {
                    chosen = cursor.Table.Indexes.Find(i => string.Equals(i.Name, index, StringComparison.OrdinalIgnoreCase));
                    if (chosen == null)
                    {
                        throw Engine.Error("Index not found: " + index);
                    }
                }

                cursor.Chosen = chosen;
                cursor.MoveFirst();
            }
        }

        /// <summary>Adds a text value as the next column of the key being made for the current index.</summary>
        public static void MakeKey(JET_SESID sesid, JET_TABLEID tableid, string data, Encoding encoding, MakeKeyGrbit grbit)
        {
            if (encoding == null)
            {
                throw new ArgumentNullException("encoding");
            }

            lock (Engine.Sync)
            {
                Cursor cursor = Engine.GetCursor(sesid, tableid);
                List<object> key = (grbit & MakeKeyGrbit.NewKey) != 0 ? new List<object>() : cursor.Key;
                if (key == null)
                {
                    throw Engine.Error("No key was started");
                }

                Index index = cursor.Index;
                if (key.Count >= index.Columns.Length)
                {
                    throw Engine.Error("Key has more columns than index " + index.Name);
                }

                if (!index.Columns[key.Count].IsText)
                {
                    throw Engine.Error("Key value does not match the type of column " + index.Columns[key.Count].Name);
                }

                key.Add(data == null ? null : encoding.GetString(encoding.GetBytes(data)));
                cursor.Key = key;
            }
        }

        /// <summary>With SeekEQ, moves to the first record of the current index whose key equals the made key.</summary>
        public static bool TrySeek(JET_SESID sesid, JET_TABLEID tableid, SeekGrbit grbit)
        {
            lock (Engine.Sync)
            {
                // The grbit is ignored, so every call behaves as SeekEQ and only an exact match on
                // the made key counts. ESENT also supports SeekLT, SeekLE, SeekGE and SeekGT,
                // which can land on a neighbouring record.
                return Engine.GetCursor(sesid, tableid).SeekEqual();
            }
        }

        public static void JetSetIndexRange(JET_SESID sesid, JET_TABLEID tableid, SetIndexRangeGrbit grbit)
        {
            if (!TrySetIndexRange(sesid, tableid, grbit))
            {
                throw Engine.Error("No current record");
            }
        }

        /// <summary>Sets an index range from the made key; false when the current record is outside it.</summary>
        public static bool TrySetIndexRange(JET_SESID sesid, JET_TABLEID tableid, SetIndexRangeGrbit grbit)
        {
            lock (Engine.Sync)
            {
                return Engine.GetCursor(sesid, tableid).SetIndexRange(grbit);
            }
        }

        /// <summary>Moves to the next record of the current index; false at the end or past an upper range limit.</summary>
        public static bool TryMoveNext(JET_SESID sesid, JET_TABLEID tableid)
        {
            lock (Engine.Sync)
            {
                return Engine.GetCursor(sesid, tableid).MoveNext();
            }
        }

        /// <summary>
        /// The bookmarks of the records that every cursor covers, each cursor from its current
        /// record to the end of its index range, in the table's clustered order.
        /// </summary>
        public static IEnumerable<byte[]> IntersectIndexes(JET_SESID sesid, JET_TABLEID[] tableids)
        {
            if (tableids == null)
            {
                throw new ArgumentNullException("tableids");
            }

            lock (Engine.Sync)
            {
                if (tableids.Length < 2)
                {
                    throw Engine.Error("At least two cursors are needed");
                }

                Table table = null;
                HashSet<Row> common = null;
                foreach (JET_TABLEID tableid in tableids)
                {
                    Cursor cursor = Engine.GetCursor(sesid, tableid);
                    if (table != null && cursor.Table != table)
                    {
                        throw Engine.Error("The cursors are on different tables");
                    }

                    table = cursor.Table;
                    HashSet<Row> rows = new HashSet<Row>(cursor.RowsInRange());
                    if (common == null)
                    {
                        common = rows;
                    }
                    else
                    {
                        common.IntersectWith(rows);
                    }
                }

                List<byte[]> bookmarks = new List<byte[]>();
                foreach (Row row in table.Clustered.Entries)
                {
                    if (common.Contains(row))
                    {
                        // Bookmarks here are always the eight bytes of the row's internal id. In
                        // ESENT a bookmark is the record's primary key in normalized form, so its
                        // length varies with the key.
                        bookmarks.Add(BitConverter.GetBytes(row.Id));
                    }
                }

                return bookmarks;
            }
        }

        public static void JetGotoBookmark(JET_SESID sesid, JET_TABLEID tableid, byte[] bookmark, int bookmarkSize)
        {
            lock (Engine.Sync)
            {
                Cursor cursor = Engine.GetCursor(sesid, tableid);
                // Because of the eight-byte ids, any bookmark whose size is not exactly
                // sizeof(long) is rejected here. An ESENT bookmark of another length would be
                // valid there.
                if (bookmark == null || bookmarkSize != sizeof(long) || bookmark.Length < bookmarkSize)
                {
                    throw Engine.Error("Invalid bookmark");
                }

                Row row;
                if (!cursor.Table.Rows.TryGetValue(BitConverter.ToInt64(bookmark, 0), out row))
                {
                    throw Engine.Error("Record deleted");
                }

                cursor.Current = row;
                cursor.BeforeFirst = false;
                cursor.Key = null;
            }
        }
        #endregion

        #region Records
        /// <summary>Starts a new record (Insert) or a change of the current one (Replace).</summary>
        public static void JetPrepareUpdate(JET_SESID sesid, JET_TABLEID tableid, JET_prep prep)
        {
            lock (Engine.Sync)
            {
                Cursor cursor = Engine.GetCursor(sesid, tableid);
                if (cursor.ReadOnly)
                {
                    throw Engine.Error("Permission denied: the table was opened read-only");
                }

                if (cursor.Pending != null)
                {
                    throw Engine.Error("An update is already prepared");
                }

                object[] values = new object[cursor.Table.Columns.Count];
                cursor.PendingRow = null;
                if (prep == JET_prep.Replace)
                {
                    cursor.PendingRow = cursor.CurrentRow;
                    Array.Copy(cursor.PendingRow.Values, values, Math.Min(values.Length, cursor.PendingRow.Values.Length));
                }

                cursor.Pending = values;
            }
        }

        public static void SetColumn(JET_SESID sesid, JET_TABLEID tableid, JET_COLUMNID columnid, string data, Encoding encoding)
        {
            if (encoding == null)
            {
                throw new ArgumentNullException("encoding");
            }

            lock (Engine.Sync)
            {
                Cursor cursor = Engine.GetCursor(sesid, tableid);
                Column column = cursor.Table.GetColumn(columnid);
                if (!column.IsText)
                {
                    throw Engine.Error("Column " + column.Name + " does not hold text");
                }

                string value = null;
                if (data != null)
                {
                    byte[] bytes = encoding.GetBytes(data);
                    if (column.Type == JET_coltyp.Text && bytes.Length > 255)
                    {
                        throw Engine.Error("Column " + column.Name + " is too big for the value");
                    }

                    value = encoding.GetString(bytes);
                }

                Set(cursor, column, value);
            }
        }

        public static void SetColumn(JET_SESID sesid, JET_TABLEID tableid, JET_COLUMNID columnid, int data)
        {
            lock (Engine.Sync)
            {
                Cursor cursor = Engine.GetCursor(sesid, tableid);
                Column column = cursor.Table.GetColumn(columnid);
                if (column.Type != JET_coltyp.Long)
                {
                    throw Engine.Error("Column " + column.Name + " does not hold a 32-bit integer");
                }

                Set(cursor, column, data);
            }
        }

        /// <summary>Stores the prepared record after checking NOT NULL columns, null-disallowing indexes and the primary key.</summary>
        public static void JetUpdate(JET_SESID sesid, JET_TABLEID tableid)
        {
            lock (Engine.Sync)
            {
                Cursor cursor = Engine.GetCursor(sesid, tableid);
                if (cursor.Pending == null)
                {
                    throw Engine.Error("No update is prepared");
                }

                Table table = cursor.Table;
                Row row = cursor.PendingRow;
                object[] values = cursor.Pending;
                if (row != null && !row.Live)
                {
                    throw Engine.Error("Record deleted");
                }

                table.Check(values, row);
                if (row == null)
                {
                    Row inserted = table.Insert(values);
                    cursor.Session.Log(() => table.Detach(inserted));
                }
                else
                {
                    object[] old = row.Values;
                    table.Replace(row, values);
                    cursor.Session.Log(() =>
                    {
                        if (row.Live)
                        {
                            table.Replace(row, old);
                        }
                    });
                }

                cursor.Pending = null;
                cursor.PendingRow = null;
            }
        }

        /// <summary>The text in a column of the current record, or null when the column is null.</summary>
        public static string RetrieveColumnAsString(JET_SESID sesid, JET_TABLEID tableid, JET_COLUMNID columnid)
        {
            lock (Engine.Sync)
            {
                Cursor cursor = Engine.GetCursor(sesid, tableid);
                Column column = cursor.Table.GetColumn(columnid);
                if (!column.IsText)
                {
                    throw Engine.Error("Column " + column.Name + " does not hold text");
                }

                return (string)cursor.CurrentRow.Get(column);
            }
        }

        /// <summary>The integer in a column of the current record, or null when the column is null.</summary>
        public static int? RetrieveColumnAsInt32(JET_SESID sesid, JET_TABLEID tableid, JET_COLUMNID columnid)
        {
            lock (Engine.Sync)
            {
                Cursor cursor = Engine.GetCursor(sesid, tableid);
                Column column = cursor.Table.GetColumn(columnid);
                if (column.Type != JET_coltyp.Long)
                {
                    throw Engine.Error("Column " + column.Name + " does not hold a 32-bit integer");
                }

                return (int?)cursor.CurrentRow.Get(column);
            }
        }
        #endregion

        /// <summary>Drops a prepared update (used by Update when it is disposed unsaved).</summary>
        internal static void CancelUpdate(JET_SESID sesid, JET_TABLEID tableid)
        {
            lock (Engine.Sync)
            {
                Cursor cursor;
                if (Engine.Cursors.TryGetValue(tableid.Value, out cursor) && cursor.Session.Handle == sesid.Value)
                {
                    cursor.Pending = null;
                    cursor.PendingRow = null;
                }
            }
        }

        private static JET_TABLEID Open(Session session, Table table, bool readOnly)
        {
            Cursor cursor = new Cursor { Handle = Engine.NewHandle(), Session = session, Table = table, ReadOnly = readOnly };
            cursor.MoveFirst();
            Engine.Cursors.Add(cursor.Handle, cursor);
            session.Cursors.Add(cursor);
            table.Cursors.Add(cursor);
            return new JET_TABLEID { Value = cursor.Handle };
        }

        private static void Set(Cursor cursor, Column column, object value)
        {
            if (cursor.Pending == null)
            {
                throw Engine.Error("No update is prepared");
            }

            if (cursor.Pending.Length <= column.Position)
            {
                Array.Resize(ref cursor.Pending, cursor.Table.Columns.Count);
            }

            cursor.Pending[column.Position] = value;
        }
    }
}
