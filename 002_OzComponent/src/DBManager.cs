/*
 * Keeps a local ESENT database of catalogs, albums and assets behind one shared manager object
 * that the rest of the program calls to create, clear, read and update three tables. The
 * constructor starts the storage engine once, and CreateOrOpenDatabase is meant to run before the
 * other calls so the database file and its tables exist. Each update, add and get method opens its
 * own session and table through OpenTableDatabaseAndSession, does its work inside a transaction,
 * and ends that session in a finally block. The database handle is a shared field: every open
 * overwrites it, and the table-building helpers reuse whatever value it holds in the current
 * session. Reads return dictionaries keyed by id, and the paged reads split matching rows into
 * zero-based pages of 90.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Microsoft.Isam.Esent.Interop;

namespace OzComponent
{
    /// <summary>
    /// Class detailing the Database manager. Class is a singleton since
    /// Atomically only one database creation, and stuff is allowed.
    /// Any methods that can load in the start of the file are not exposed,
    /// since database reading takes a lot of time.
    /// </summary>
    class DBManager
    {
        // Singleton instance.
        private static DBManager instance;
        /// <summary>
        /// Guards the null check in GetInstance so that concurrent first calls build only one
        /// manager and therefore only one storage-engine instance. CloseDatabase clears the
        /// instance field without taking this lock.
        /// </summary>
        private static readonly object instanceLock = new object();

        // The instance created while starting up. 
        // Required to start the Isam in memory.
        private JET_INSTANCE databaseInstance;

        /// <summary>
        /// Wrapper around parameters required to do Esent Isam in memory operations.
        /// </summary>
        private DBManager()
        {
            // Runs once per manager, from GetInstance. It creates a named storage-engine instance,
            // sets the circular logging parameter to 1 so the engine reuses its log files instead
            // of keeping them all, and then initializes the instance. The parameter is set between
            // JetCreateInstance and JetInit because instance parameters of this kind must be in
            // place before the engine starts. databaseId starts as Nil and gets a real handle only
            // when a database is opened or created.
            this.databaseId = JET_DBID.Nil;
            this.databaseName = DBConstants.DB_DATABSE_NAME_OZ;
            Api.JetCreateInstance(
                out this.databaseInstance,
                "PSExpress_Database_Instance");
            Api.JetSetSystemParameter(
                this.databaseInstance,
                JET_SESID.Nil,
                JET_param.CircularLog,
                1,
                null);
            // An exception from any of these three calls leaves the constructor, so GetInstance
            // throws and instance stays null. The next GetInstance call then tries to build the
            // manager again from the start.
            Api.JetInit(ref this.databaseInstance);
        }

        /// <summary>
        /// Database identifier.
        /// </summary>
        private JET_DBID databaseId;
        /// <summary>
        /// Database name.
        /// </summary>
        private string databaseName;

        /// <summary>
        /// Method to get Database manager instance.
        /// </summary>
        /// <returns>Database manager instance.</returns>
        public static DBManager GetInstance()
        {
            // The check is locked, so two threads arriving here together share one manager.
            lock (instanceLock)
            {
                // After CloseDatabase has cleared the field, this branch builds a new manager,
                // which creates and initializes a fresh engine instance. Any caller still holding
                // the old reference points at the terminated one.
                if (DBManager.instance == null)
                {
                    // The constructor runs inside the lock, so a slow engine start blocks every
                    // other caller of GetInstance until it finishes.
                    DBManager.instance = new DBManager();
                }

                // Returned from inside the lock, so every caller gets the same object until
                // CloseDatabase clears it.
                return DBManager.instance;
            }
        }

        #region ExposedMethods
        /// <summary>
        /// Method to create a database if it doesn't exist in the cache folder.
        /// </summary>
        public void CreateOrOpenDatabase()
        {
            // Becomes true only when the attach or open below fails in the specific way tested in
            // the catch, which sends control into the create branch further down.
            bool fCreatedDatabase = false;

            // Create a new session to this database instance.
            JET_SESID sessionId = JET_SESID.Nil;
            
            try
            {
                // One session is used for attach, open, and, when needed, creation and table
                // building, so databaseId set here stays valid for CreateTables.
                Api.JetBeginSession(this.databaseInstance, out sessionId, null, null);

                // Attach to a database file. Just to make sure that it is not deleted by another session requesting
                // easy transaction guarantees. With this there should be no db creation issues.
                Api.JetAttachDatabase(sessionId, this.databaseName, AttachDatabaseGrbit.None);

                // A Database for some site already exists in cache. Reuse this database.
                Api.JetOpenDatabase(
                    sessionId,
                    this.databaseName,
                    null,
                    out this.databaseId,
                    OpenDatabaseGrbit.None);
            }
            catch (Exception e)
            {
                // This is an exact, case-sensitive comparison on the exception text. Only an
                // exception whose message is exactly that string leads to creation; every other
                // failure is swallowed here and no database or tables are created.
                if (e.Message.Equals("File not found"))
                {
                    fCreatedDatabase = true;
                }
            }
            
            // JetCreateDatabase leaves the new database attached and open in this session and
            // writes its handle into databaseId, which CreateTables needs before it checks for and
            // builds the three tables in the same session.
            if (fCreatedDatabase)
            {
                // Create a new database.
                Api.JetCreateDatabase(
                    sessionId,
                    this.databaseName,
                    null,
                    out this.databaseId,
                    CreateDatabaseGrbit.None);

                // CreateTables swallows its own failures, so a schema left incomplete is not
                // reported here. A table that is still missing gets another CreateTables attempt
                // later, from the retry loop in OpenTableDatabaseAndSession.
                this.CreateTables(sessionId);
            }

            // End and close the session since all the db creation is done.
            Api.JetEndSession(sessionId, EndSessionGrbit.None);
        }

        /// <summary>
        /// Method to clean the revel database.
        /// </summary>
        public void CleanDatabase()
        {
            // Create a new session to this database instance.
            JET_SESID sessionId;
            // Unlike the other methods, beginning the session, attaching and opening sit outside
            // any try here, so a failure in them propagates to the caller before any table is
            // touched.
            Api.JetBeginSession(this.databaseInstance, out sessionId, null, null);
            Api.JetAttachDatabase(sessionId, this.databaseName, AttachDatabaseGrbit.None);
            Api.JetOpenDatabase(sessionId, this.databaseName, null, out this.databaseId, OpenDatabaseGrbit.None);

            try
            {
                // The three deletes share one transaction and run in the order catalogs, albums,
                // assets. If any delete throws, the catch skips both the commit and the deletes
                // that follow it.
                Api.JetBeginTransaction(sessionId);
                Api.JetDeleteTable(sessionId, this.databaseId, DBConstants.DB_TABLE_NAME_OZ_CATALOGS);
                Api.JetDeleteTable(sessionId, this.databaseId, DBConstants.DB_TABLE_NAME_OZ_ALBUMS);
                Api.JetDeleteTable(sessionId, this.databaseId, DBConstants.DB_TABLE_NAME_OZ_ASSETS);
                Api.JetCommitTransaction(sessionId, CommitTransactionGrbit.None);
            }
            catch
            {
            }

            // Re-creating the tables just clean slated and good to go for another run.
            try
            {
                // CreateTables checks each table by name and builds only those it does not find.
                // After a complete delete, all three tables come back empty with their indexes. A
                // table whose delete was skipped is found and left as it is, and any failure
                // during rebuilding is swallowed.
                this.CreateTables(sessionId);
            }
            catch
            {
            }

            Api.JetEndSession(sessionId, EndSessionGrbit.None);
        }

        /// <summary>
        /// Close the database manager. Closing done at the planned closure events
        /// and before app dies.
        /// </summary>
        public void CloseDatabase()
        {
            // JetTerm shuts down the engine instance that every session of this manager belongs
            // to. A failure there is ignored, so the singleton is cleared either way.
            try
            {
                Api.JetTerm(this.databaseInstance);
            }
            catch (Exception)
            {
            }
            finally
            {
                // Clearing the static field makes the next GetInstance build a new manager and a
                // new engine instance. This object should not be used after this call, because its
                // instance handle has been terminated.
                DBManager.instance = null;
            }
        }

        /// <summary>
        /// Method to update the album count of a catalog in the Database.
        /// </summary>
        /// <param name="ozCatalogItem">Catalog information.</param>
        public void UpdateAlbumCountForACatalogInDatabase(OzCatalog ozCatalogItem)
        {
            // Both handles start as Nil so the finally block has defined values even when opening
            // fails early. JetCloseTable sits in its own try because closing a handle that never
            // opened can throw.
            JET_TABLEID tableTd = JET_TABLEID.Nil;
            JET_SESID sessionId = JET_SESID.Nil;
            try
            {
                // Begins a fresh session, attaches and opens the database, and opens the catalogs
                // table for writing. If the table is missing, the helper builds the tables and
                // retries.
                this.OpenTableDatabaseAndSession(out sessionId, DBConstants.DB_TABLE_NAME_OZ_CATALOGS, out tableTd, OpenTableGrbit.Updatable);
                Api.JetBeginTransaction(sessionId);
                // The catalog id index is made current so that MakeKey and TrySeek below look rows
                // up by catalog id instead of by the table's default order.
                Api.JetSetCurrentIndex(sessionId, tableTd, DBConstants.DB_TABLE_INDEX_NAME_OZ_CATALOG_CATALOG_ID);

                // Seek to first record.
                Api.MakeKey(sessionId, tableTd, ozCatalogItem.CatalogId, Encoding.Unicode, MakeKeyGrbit.NewKey);

                // Update the catalog if exists already.
                if (Api.TrySeek(sessionId, tableTd, SeekGrbit.SeekEQ))
                {
                    // Column ids are looked up by name on every call, so the column name constants
                    // must match the names CreateTableRevelCatalog gave the columns.
                    IDictionary<string, JET_COLUMNID> columnInfo = Api.GetColumnDictionary(sessionId, tableTd);
                    // Update prepares a replace of the row the seek landed on. Leaving the using
                    // block without Save cancels the change. Only the album count column is
                    // written, and every other column keeps its stored value. If two rows share
                    // the catalog id, only the first one the seek finds is changed.
                    using (var updt = new Update(sessionId, tableTd, JET_prep.Replace))
                    {
                        Api.SetColumn(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_CATALOG_ALBUM_COUNT], ozCatalogItem.AlbumCount);
                        updt.Save();
                    }
                }

                // The commit runs whether or not a row was found, so an unknown catalog id leaves
                // the table unchanged and raises nothing.
                Api.JetCommitTransaction(sessionId, CommitTransactionGrbit.None);
            }
            catch (Exception)
            {
            }
            finally
            {
                // Every failure inside the try above is swallowed, so the caller gets no sign that
                // the update did not happen.
                try
                {
                    Api.JetCloseTable(sessionId, tableTd);
                }
                catch
                {
                }
                Api.JetEndSession(sessionId, EndSessionGrbit.None);
            }
        }

        /// <summary>
        /// Method to update the thumbnail information of an album in the Database.
        /// </summary>
        /// <param name="albumItem">Album information.</param>
        public void UpdateAlbumThumbInfoInDatabase(OzAlbum albumItem)
        {
            // Same session and cursor pattern as the catalog count update, but on the albums table
            // through its album id index.
            JET_TABLEID tableTd = JET_TABLEID.Nil;
            JET_SESID sessionId = JET_SESID.Nil;
            try
            {
                this.OpenTableDatabaseAndSession(out sessionId, DBConstants.DB_TABLE_NAME_OZ_ALBUMS, out tableTd, OpenTableGrbit.Updatable);
                Api.JetBeginTransaction(sessionId);
                // Album rows are found through the album id index. Because the album id index does
                // not reject repeated keys, the seek may land on one of several rows that share an
                // album id.
                Api.JetSetCurrentIndex(sessionId, tableTd, DBConstants.DB_TABLE_INDEX_NAME_OZ_ALBUM_ALBUM_ID);

                // Seek to first record.
                Api.MakeKey(sessionId, tableTd, albumItem.AlbumId, Encoding.Unicode, MakeKeyGrbit.NewKey);

                // Update the asset if exists already.
                if (Api.TrySeek(sessionId, tableTd, SeekGrbit.SeekEQ))
                {
                    // A second key with the same album id is built for the index range. The
                    // replace happens only when both the seek and setting the range succeed;
                    // otherwise the method commits without writing anything.
                    Api.MakeKey(sessionId, tableTd, albumItem.AlbumId, Encoding.Unicode, MakeKeyGrbit.NewKey);
                    if (Api.TrySetIndexRange(sessionId, tableTd, SetIndexRangeGrbit.RangeInclusive))
                    {
                        IDictionary<string, JET_COLUMNID> columnInfo = Api.GetColumnDictionary(sessionId, tableTd);
                        using (var updt = new Update(sessionId, tableTd, JET_prep.Replace))
                        {
                            // The thumbnail path and the thumbnail asset id are both written, as
                            // Unicode text, in one replace on the row the seek found. Both columns
                            // may be null, so null properties are stored as null.
                            Api.SetColumn(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ALBUM_THUMB_PATH], albumItem.ThumbAssetOzPath, Encoding.Unicode);
                            Api.SetColumn(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ALBUM_THUMB_ID], albumItem.ThumbAssetId, Encoding.Unicode);
                            updt.Save();
                        }
                    }
                }

                // Committing with no row changed is harmless, so an album id that is not stored
                // produces no error.
                Api.JetCommitTransaction(sessionId, CommitTransactionGrbit.None);
            }
            catch (Exception)
            {
            }
            finally
            {
                try
                {
                    Api.JetCloseTable(sessionId, tableTd);
                }
                catch
                {
                }

                Api.JetEndSession(sessionId, EndSessionGrbit.None);
            }
        }

        /// <summary>
        /// Method to update the asset count of an album in the Database.
        /// </summary>
        /// <param name="albumItem">Album information.</param>
        public void UpdateAlbumCountInDatabase(OzAlbum albumItem)
        {
            // Mirrors the thumbnail update step for step; only the column written differs.
            JET_TABLEID tableTd = JET_TABLEID.Nil;
            JET_SESID sessionId = JET_SESID.Nil;
            try
            {
                this.OpenTableDatabaseAndSession(out sessionId, DBConstants.DB_TABLE_NAME_OZ_ALBUMS, out tableTd, OpenTableGrbit.Updatable);
                Api.JetBeginTransaction(sessionId);
                Api.JetSetCurrentIndex(sessionId, tableTd, DBConstants.DB_TABLE_INDEX_NAME_OZ_ALBUM_ALBUM_ID);

                // Seek to first record.
                Api.MakeKey(sessionId, tableTd, albumItem.AlbumId, Encoding.Unicode, MakeKeyGrbit.NewKey);

                // Update the asset if exists already.
                if (Api.TrySeek(sessionId, tableTd, SeekGrbit.SeekEQ))
                {
                    Api.MakeKey(sessionId, tableTd, albumItem.AlbumId, Encoding.Unicode, MakeKeyGrbit.NewKey);
                    // The update runs only when the range on the same album id can be set after a
                    // successful seek.
                    if (Api.TrySetIndexRange(sessionId, tableTd, SetIndexRangeGrbit.RangeInclusive))
                    {
                        IDictionary<string, JET_COLUMNID> columnInfo = Api.GetColumnDictionary(sessionId, tableTd);
                        using (var updt = new Update(sessionId, tableTd, JET_prep.Replace))
                        {
                            // CountOfAssets is stored as a 32-bit integer in a column that may be
                            // null. GetAllAlbumsInCatalog reads it back as a nullable integer and
                            // unwraps it.
                            Api.SetColumn(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ALBUM_COUNT_OF_ASSETS], albumItem.CountOfAssets);
                            updt.Save();
                        }
                    }
                }

                // Nothing is reported to the caller if the album was not found or the write
                // failed.
                Api.JetCommitTransaction(sessionId, CommitTransactionGrbit.None);
            }
            catch (Exception)
            {
            }
            finally
            {
                try
                {
                    Api.JetCloseTable(sessionId, tableTd);
                }
                catch
                {
                }

                Api.JetEndSession(sessionId, EndSessionGrbit.None);
            }
        }

        /// <summary>
        /// Method to update the last updated time and thumbnail paths of an asset.
        /// </summary>
        /// <param name="assetId">Asset id.</param>
        /// <param name="lastUpdatedTime">Last updated time.</param>
        /// <param name="updated2XThumbPath">Path of the 2X thumbnail.</param>
        /// <param name="updated144ThumbPath">Path of the 144 thumbnail.</param>
        public void UpdateAssetLastUpdateTime(string assetId, string lastUpdatedTime, string updated2XThumbPath, string updated144ThumbPath)
        {
            // Takes the asset id and the new values as separate strings instead of an asset
            // object, and writes to the assets table through its asset id index.
            JET_TABLEID tableTd = JET_TABLEID.Nil;
            JET_SESID sessionId = JET_SESID.Nil;
            try
            {
                this.OpenTableDatabaseAndSession(out sessionId, DBConstants.DB_TABLE_NAME_OZ_ASSETS, out tableTd, OpenTableGrbit.Updatable);
                Api.JetBeginTransaction(sessionId);
                Api.JetSetCurrentIndex(sessionId, tableTd, DBConstants.DB_TABLE_INDEX_NAME_OZ_ASSET_ASSET_ID);

                // Seek to first record.
                Api.MakeKey(sessionId, tableTd, assetId, Encoding.Unicode, MakeKeyGrbit.NewKey);

                // Update the asset if exists already.
                if (Api.TrySeek(sessionId, tableTd, SeekGrbit.SeekEQ))
                {
                    // The same asset id key is rebuilt for the index range, and the loop below
                    // runs only when the range can be set.
                    Api.MakeKey(sessionId, tableTd, assetId, Encoding.Unicode, MakeKeyGrbit.NewKey);
                    if (Api.TrySetIndexRange(sessionId, tableTd, SetIndexRangeGrbit.RangeInclusive))
                    {
                        // Unlike the album and catalog updates, this loop walks on from the seek
                        // position with TryMoveNext and rewrites every row whose stored asset id
                        // matches. AddAssetListToDatabase does not check for existing rows, so it
                        // can store one asset more than once, and every such copy gets the same
                        // new time and paths.
                        do
                        {
                            IDictionary<string, JET_COLUMNID> columnInfo = Api.GetColumnDictionary(sessionId, tableTd);
                            string tempAssetId = Api.RetrieveColumnAsString(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ASSET_ASSET_ID]);
                            // Equals is an ordinal comparison, so only rows whose id text is
                            // exactly assetId are rewritten. Rows the cursor reaches with any
                            // other id are passed over without being changed.
                            if (tempAssetId.Equals(assetId))
                            {
                                using (var updt = new Update(sessionId, tableTd, JET_prep.Replace))
                                {
                                    // Note the order: updated2XThumbPath comes before
                                    // updated144ThumbPath in the signature, but the 144 column is
                                    // written first. Each value still goes to its own column. All
                                    // three columns are declared not null.
                                    Api.SetColumn(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ASSET_UPDATED_TIME], lastUpdatedTime, Encoding.Unicode);
                                    Api.SetColumn(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ASSET_RENDITION_144], updated144ThumbPath, Encoding.Unicode);
                                    Api.SetColumn(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ASSET_RENDITION_2X], updated2XThumbPath, Encoding.Unicode);
                                    updt.Save();
                                }
                            }
                        }
                        while (Api.TryMoveNext(sessionId, tableTd));
                    }
                }

                // All matching rows are committed together, so either all of them carry the new
                // values or, if a failure is swallowed before this line, none are committed.
                Api.JetCommitTransaction(sessionId, CommitTransactionGrbit.None);
            }
            catch (Exception)
            {
            }
            finally
            {
                try
                {
                    Api.JetCloseTable(sessionId, tableTd);
                }
                catch
                {
                }

                Api.JetEndSession(sessionId, EndSessionGrbit.None);
            }
        }

        /// <summary>
        /// Method to update the catalog anchor of a catalog item.
        /// </summary>
        /// <param name="catalogItem">Catalog item.</param>
        public void UpdateCatalogAlbumUrlInDatabase(OzCatalog catalogItem)
        {
            // Same pattern as UpdateAlbumCountForACatalogInDatabase: it seeks the catalogs table
            // by catalog id and replaces one column on the first row found.
            JET_TABLEID tableTd = JET_TABLEID.Nil;
            JET_SESID sessionId = JET_SESID.Nil;
            try
            {
                this.OpenTableDatabaseAndSession(out sessionId, DBConstants.DB_TABLE_NAME_OZ_CATALOGS, out tableTd, OpenTableGrbit.Updatable);
                Api.JetBeginTransaction(sessionId);
                // The catalog id index must be current before MakeKey, because the key is built
                // for whichever index is current.
                Api.JetSetCurrentIndex(sessionId, tableTd, DBConstants.DB_TABLE_INDEX_NAME_OZ_CATALOG_CATALOG_ID);

                // Seek to first record.
                Api.MakeKey(sessionId, tableTd, catalogItem.CatalogId, Encoding.Unicode, MakeKeyGrbit.NewKey);

                // Update the catalog if exists already.
                if (Api.TrySeek(sessionId, tableTd, SeekGrbit.SeekEQ))
                {
                    IDictionary<string, JET_COLUMNID> columnInfo = Api.GetColumnDictionary(sessionId, tableTd);
                    using (var updt = new Update(sessionId, tableTd, JET_prep.Replace))
                    {
                        // Only the album url column changes. AlbumUrl goes into a column declared
                        // not null, so a null value makes the replace fail, and that failure is
                        // swallowed by the catch.
                        Api.SetColumn(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_CATALOG_ALBUM_URL], catalogItem.AlbumUrl, Encoding.Unicode);
                        updt.Save();
                    }
                }

                // An unknown catalog id commits an empty transaction and returns quietly.
                Api.JetCommitTransaction(sessionId, CommitTransactionGrbit.None);
            }
            catch (Exception)
            {
            }
            finally
            {
                try
                {
                    Api.JetCloseTable(sessionId, tableTd);
                }
                catch
                {
                }
                Api.JetEndSession(sessionId, EndSessionGrbit.None);
            }
        }

        /// <summary>
        /// Method to update the next url of an album item in database.
        /// </summary>
        /// <param name="albumItem">Album item info.</param>
        public void UpdateAlbumNextUrlInDatabase(OzAlbum albumItem)
        {
            // Same seek-then-range pattern as the other album updates, writing only the next url
            // column.
            JET_TABLEID tableTd = JET_TABLEID.Nil;
            JET_SESID sessionId = JET_SESID.Nil;
            try
            {
                this.OpenTableDatabaseAndSession(out sessionId, DBConstants.DB_TABLE_NAME_OZ_ALBUMS, out tableTd, OpenTableGrbit.Updatable);
                Api.JetBeginTransaction(sessionId);
                Api.JetSetCurrentIndex(sessionId, tableTd, DBConstants.DB_TABLE_INDEX_NAME_OZ_ALBUM_ALBUM_ID);

                // Seek to first record.
                Api.MakeKey(sessionId, tableTd, albumItem.AlbumId, Encoding.Unicode, MakeKeyGrbit.NewKey);

                // Update the asset if exists already.
                if (Api.TrySeek(sessionId, tableTd, SeekGrbit.SeekEQ))
                {
                    Api.MakeKey(sessionId, tableTd, albumItem.AlbumId, Encoding.Unicode, MakeKeyGrbit.NewKey);
                    // Without a settable range on this album id, nothing is written and the method
                    // still commits.
                    if (Api.TrySetIndexRange(sessionId, tableTd, SetIndexRangeGrbit.RangeInclusive))
                    {
                        IDictionary<string, JET_COLUMNID> columnInfo = Api.GetColumnDictionary(sessionId, tableTd);
                        using (var updt = new Update(sessionId, tableTd, JET_prep.Replace))
                        {
                            // NextUrl is written as Unicode text into a not-null column; a null
                            // value fails the replace, and the failure is swallowed below.
                            Api.SetColumn(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ALBUM_NEXT_URL], albumItem.NextUrl, Encoding.Unicode);
                            updt.Save();
                        }
                    }
                }

                Api.JetCommitTransaction(sessionId, CommitTransactionGrbit.None);
            }
            catch (Exception)
            {
            }
            finally
            {
                try
                {
                    Api.JetCloseTable(sessionId, tableTd);
                }
                catch
                {
                }
                Api.JetEndSession(sessionId, EndSessionGrbit.None);
            }
        }

        /// <summary>
        /// Method to get Assets in Album.
        /// </summary>
        /// <param name="catalogId">Catalog ID.</param>
        /// <param name="albumId">Album id.</param>
        /// <param name="pageNo">Page number.</param>
        public IDictionary<string, OzAsset> GetAssetsInAlbum(string catalogId, string albumId, int pageNo)
        {
            // retVal stays null only when opening the session, table or transaction fails. Once
            // the dictionary has been created, a later failure returns whatever was collected up
            // to that point.
            IDictionary<string, OzAsset> retVal = null;
            // Three cursors are open on the assets table. tableIterator reads columns, and the
            // other two each hold one index range for the intersection below.
            JET_TABLEID tableIterator = JET_TABLEID.Nil;
            JET_TABLEID catalogIndexTableTd = JET_TABLEID.Nil;
            JET_TABLEID albumIndexTableTd = JET_TABLEID.Nil;
            JET_SESID sessionId = JET_SESID.Nil;
            try
            {
                // Opened read-only; the two extra cursors below are opened directly, in the same
                // session, against the databaseId that this call sets.
                this.OpenTableDatabaseAndSession(out sessionId, DBConstants.DB_TABLE_NAME_OZ_ASSETS, out tableIterator, OpenTableGrbit.ReadOnly);
                Api.JetBeginTransaction(sessionId);
                IDictionary<string, JET_COLUMNID> columnInfo = Api.GetColumnDictionary(sessionId, tableIterator);
                retVal = new Dictionary<string, OzAsset>();

                // Intersect the catalog id and album id indexes.
                Api.JetOpenTable(
                    sessionId,
                    this.databaseId,
                    DBConstants.DB_TABLE_NAME_OZ_ASSETS,
                    null,
                    0,
                    OpenTableGrbit.ReadOnly,
                    out catalogIndexTableTd);
                // This cursor is limited to rows whose catalog id equals catalogId: it seeks to
                // the first equal key, then uses the same key as an inclusive upper limit.
                Api.JetSetCurrentIndex(sessionId, catalogIndexTableTd, DBConstants.DB_TABLE_INDEX_NAME_OZ_ASSET_CATALOG_ID);
                Api.MakeKey(sessionId, catalogIndexTableTd, catalogId, Encoding.Unicode, MakeKeyGrbit.NewKey);
                // The seek result is not checked here, unlike in the update methods. The range
                // call that follows works from wherever the seek left the cursor.
                Api.TrySeek(sessionId, catalogIndexTableTd, SeekGrbit.SeekEQ);
                Api.MakeKey(sessionId, catalogIndexTableTd, catalogId, Encoding.Unicode, MakeKeyGrbit.NewKey);
                Api.JetSetIndexRange(sessionId, catalogIndexTableTd, SetIndexRangeGrbit.RangeInclusive | SetIndexRangeGrbit.RangeUpperLimit);
                Api.JetOpenTable(
                    sessionId,
                    this.databaseId,
                    DBConstants.DB_TABLE_NAME_OZ_ASSETS,
                    null,
                    0,
                    OpenTableGrbit.ReadOnly,
                    out albumIndexTableTd);
                // The second cursor holds the album id range in the same way, so the intersection
                // yields only rows that match both ids.
                Api.JetSetCurrentIndex(sessionId, albumIndexTableTd, DBConstants.DB_TABLE_INDEX_NAME_OZ_ASSET_ALBUM_ID);
                Api.MakeKey(sessionId, albumIndexTableTd, albumId, Encoding.Unicode, MakeKeyGrbit.NewKey);
                Api.TrySeek(sessionId, albumIndexTableTd, SeekGrbit.SeekEQ);
                Api.MakeKey(sessionId, albumIndexTableTd, albumId, Encoding.Unicode, MakeKeyGrbit.NewKey);
                Api.JetSetIndexRange(sessionId, albumIndexTableTd, SetIndexRangeGrbit.RangeInclusive | SetIndexRangeGrbit.RangeUpperLimit);
                // index counts the intersected rows seen so far, including those skipped for
                // earlier pages. For example, with pageNo 1, rows 0 to 89 are only counted; rows
                // 90 to 179 are read. When index reaches 180, 180/90 = 2, which is above 1, so the
                // loop stops.
                int index = 0;
                // IntersectIndexes yields one bookmark for each row present in both ranges. Each
                // bookmark moves tableIterator to that row, and the columns are then read from
                // tableIterator.
                foreach (byte[] bookMark in Api.IntersectIndexes(sessionId, new JET_TABLEID[] { catalogIndexTableTd, albumIndexTableTd }))
                {
                    Api.JetGotoBookmark(sessionId, tableIterator, bookMark, bookMark.Length);
                    // With a negative pageNo, the first row gives 0/90 = 0, which is greater than
                    // pageNo, so the loop breaks at once and returns an empty dictionary.
                    if ((index/90) == pageNo)
                    {
                        // index is advanced before the row is read. A repeated asset id, which the
                        // check below does not add, still takes up one of its page's 90 slots.
                        index++;
                        OzAsset asset = new OzAsset();
                        string assetId = Api.RetrieveColumnAsString(sessionId, tableIterator, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ASSET_ASSET_ID]);
                        string createdTime = Api.RetrieveColumnAsString(sessionId, tableIterator, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ASSET_CREATED_TIME]);
                        string updatedTime = Api.RetrieveColumnAsString(sessionId, tableIterator, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ASSET_UPDATED_TIME]);
                        string subType = Api.RetrieveColumnAsString(sessionId, tableIterator, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ASSET_SUB_TYPE]);
                        // Height and width come back as nullable integers and are unwrapped with
                        // .Value; the other fields are read as strings.
                        int height = Api.RetrieveColumnAsInt32(sessionId, tableIterator, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ASSET_ASSET_HEIGHT]).Value;
                        int width = Api.RetrieveColumnAsInt32(sessionId, tableIterator, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ASSET_ASSET_WIDTH]).Value;
                        string link144Rendition = Api.RetrieveColumnAsString(sessionId, tableIterator, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ASSET_RENDITION_144]);
                        string link2XRendition = Api.RetrieveColumnAsString(sessionId, tableIterator, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ASSET_RENDITION_2X]);
                        asset.AssetId = assetId;
                        asset.CreatedTime = createdTime;
                        asset.UpdatedTime = updatedTime;
                        asset.SubType = subType;
                        asset.Height = height;
                        asset.Width = width;
                        asset.Link144Rendition = link144Rendition;
                        asset.Link2XRendition = link2XRendition;
                        // When the same asset id appears more than once on a page, the first row
                        // read is kept and later copies are dropped.
                        if (!retVal.ContainsKey(assetId))
                        {
                            retVal.Add(assetId, asset);
                        }
                    }
                    else if ((index / 90) < pageNo)
                    {
                        index++;
                    }
                    else if ((index / 90) > pageNo)
                    {
                        break;
                    }
                }
                // The reads sit inside a transaction so they see one consistent snapshot.
                // Committing it writes nothing, since no row was changed.
                Api.JetCommitTransaction(sessionId, CommitTransactionGrbit.None);
            }
            catch (Exception)
            {
            }
            finally
            {
                try
                {
                    Api.JetCloseTable(sessionId, tableIterator);
                }
                catch
                {
                }

                Api.JetEndSession(sessionId, EndSessionGrbit.None);
            }
            return retVal;
        }

        /// <summary>
        /// Method to add a list to the Database.
        /// </summary>
        /// <param name="catalogId">Catalog id.</param>
        /// <param name="albumId">Album id.</param>
        /// <param name="assetsInfo">Assets information.</param>
        public bool AddAssetListToDatabase(string catalogId, string albumId, IDictionary<string, OzAsset> assetsInfo)
        {
            // Returns true only after every entry in assetsInfo has been inserted and the
            // transaction committed. On failure, the finally block closes the table and ends the
            // session, and the exception then reaches the caller.
            bool retVal = false;
            JET_TABLEID tableTd = JET_TABLEID.Nil;
            JET_SESID sessionId = JET_SESID.Nil;
            try
            {
                // Opens the assets table for writing; the three indexes built by
                // CreateTableRevelAsset are maintained automatically on every insert.
                this.OpenTableDatabaseAndSession(out sessionId, DBConstants.DB_TABLE_NAME_OZ_ASSETS, out tableTd, OpenTableGrbit.Updatable);
                Api.JetBeginTransaction(sessionId);
                IDictionary<string, JET_COLUMNID> columnInfo = Api.GetColumnDictionary(sessionId, tableTd);
                // Each entry becomes a new row even if the same asset id is already stored, since
                // no lookup is made before inserting. catalogId and albumId come from the
                // parameters and are the same for every row in the call.
                foreach (string assetId in assetsInfo.Keys)
                {
                    var assetItem = assetsInfo[assetId];
                    // Insert starts a new, empty row buffer. The SetColumn calls up to JetUpdate
                    // fill it, and JetUpdate writes it. A null value for any not-null text column,
                    // such as a rendition or a time, makes JetUpdate fail and aborts the whole
                    // list.
                    Api.JetPrepareUpdate(sessionId, tableTd, JET_prep.Insert);
                    Api.SetColumn(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ASSET_ALBUM_ID], albumId, Encoding.Unicode);
                    Api.SetColumn(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ASSET_CATALOG_ID], catalogId, Encoding.Unicode);
                    // The asset id written is the item's own AssetId, not the dictionary key it
                    // was found under; the two are not compared.
                    Api.SetColumn(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ASSET_ASSET_ID], assetItem.AssetId, Encoding.Unicode);
                    Api.SetColumn(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ASSET_CREATED_TIME], assetItem.CreatedTime, Encoding.Unicode);
                    Api.SetColumn(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ASSET_UPDATED_TIME], assetItem.UpdatedTime, Encoding.Unicode);
                    Api.SetColumn(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ASSET_RENDITION_144], assetItem.Link144Rendition, Encoding.Unicode);
                    Api.SetColumn(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ASSET_RENDITION_2X], assetItem.Link2XRendition, Encoding.Unicode);
                    Api.SetColumn(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ASSET_SUB_TYPE], assetItem.SubType, Encoding.Unicode);
                    // Height and width go into nullable 32-bit columns; GetAssetsInAlbum unwraps
                    // them with .Value when reading.
                    Api.SetColumn(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ASSET_ASSET_HEIGHT], assetItem.Height);
                    Api.SetColumn(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ASSET_ASSET_WIDTH], assetItem.Width);
                    Api.JetUpdate(sessionId, tableTd);
                }

                // All rows from one call are committed together, so a failure part way through
                // leaves none of them committed.
                Api.JetCommitTransaction(sessionId, CommitTransactionGrbit.None);

                retVal = true;
            }
            catch (Exception)
            {
                retVal = false;
                // The exception is rethrown with its original stack, unlike the other add methods,
                // which swallow failures.
                throw;
            }
            finally
            {
                try
                {
                    Api.JetCloseTable(sessionId, tableTd);
                }
                catch
                {
                }

                Api.JetEndSession(sessionId, EndSessionGrbit.None);
            }

            return retVal;
        }

        #region Revel Album
        /// <summary>
        /// Method to get all the albums in catalog.
        /// </summary>
        /// <param name="catalogId">Catalog id.</param>
        /// <returns>List containing all the albums.</returns>
        public IDictionary<string, OzAlbum> GetAllAlbumsInCatalog(string catalogId)
        {
            // Stays null when no album row has this catalog id or the range cannot be set. Callers
            // must therefore handle null as well as an empty dictionary.
            IDictionary<string, OzAlbum> retVal = null;
            JET_TABLEID tableTd = JET_TABLEID.Nil;
            JET_SESID sessionId = JET_SESID.Nil;
            try
            {
                this.OpenTableDatabaseAndSession(out sessionId, DBConstants.DB_TABLE_NAME_OZ_ALBUMS, out tableTd, OpenTableGrbit.ReadOnly);
                Api.JetBeginTransaction(sessionId);
                // The catalog id index keys album rows by their catalog, so all albums of one
                // catalog sit next to each other.
                Api.JetSetCurrentIndex(sessionId, tableTd, DBConstants.DB_TABLE_INDEX_NAME_OZ_ALBUM_CATALOG_ID);

                Api.MakeKey(sessionId, tableTd, catalogId, Encoding.Unicode, MakeKeyGrbit.NewKey);

                // The seek finds the first album of this catalog. A second key with the same id
                // then sets the range before the loop starts.
                if (Api.TrySeek(sessionId, tableTd, SeekGrbit.SeekEQ))
                {
                    Api.MakeKey(sessionId, tableTd, catalogId, Encoding.Unicode, MakeKeyGrbit.NewKey);

                    // Set Index in range.
                    if (Api.TrySetIndexRange(sessionId, tableTd, SetIndexRangeGrbit.RangeInclusive))
                    {
                        IDictionary<string, JET_COLUMNID> columnInfo = Api.GetColumnDictionary(sessionId, tableTd);
                        retVal = new Dictionary<string, OzAlbum>();
                        // The row the seek landed on is read before the first move. Reading then
                        // continues with TryMoveNext until it returns false.
                        do
                        {
                            string retrievedCatalogId = Api.RetrieveColumnAsString(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ALBUM_CATALOG_ID]);
                            // Each row's catalog id is compared again with ordinal Equals, so any
                            // row the cursor reaches from another catalog is passed over instead
                            // of being returned.
                            if (retrievedCatalogId.Equals(catalogId))
                            {
                                OzAlbum albumItem = new OzAlbum();
                                string albumId = Api.RetrieveColumnAsString(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ALBUM_ALBUM_ID]);
                                string albumThumbId = Api.RetrieveColumnAsString(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ALBUM_THUMB_ID]);
                                string albumThumbPath = Api.RetrieveColumnAsString(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ALBUM_THUMB_PATH]);
                                string albumName = Api.RetrieveColumnAsString(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ALBUM_ALBUM_NAME]);
                                string createdTime = Api.RetrieveColumnAsString(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ALBUM_CREATED_TIME]);
                                string updatedTime = Api.RetrieveColumnAsString(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ALBUM_UPDATED_TIME]);
                                string nextUrl = Api.RetrieveColumnAsString(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ALBUM_NEXT_URL]);
                                // CountOfAssets is stored in a nullable column and unwrapped here
                                // with .Value; every other album field is read as text.
                                int countOfAssets = Api.RetrieveColumnAsInt32(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ALBUM_COUNT_OF_ASSETS]).Value;
                                albumItem.AlbumId = albumId;
                                albumItem.ThumbAssetId = albumThumbId;
                                albumItem.ThumbAssetOzPath = albumThumbPath;
                                albumItem.AlbumName = albumName;
                                albumItem.CreatedTime = createdTime;
                                albumItem.UpdatedTime = updatedTime;
                                albumItem.NextUrl = nextUrl;
                                albumItem.CountOfAssets = countOfAssets;
                                // If two rows share an album id, the first one read is kept.
                                if (!retVal.ContainsKey(albumId))
                                {
                                    retVal.Add(albumId, albumItem);
                                }
                            }
                        }
                        while (Api.TryMoveNext(sessionId, tableTd));
                    }
                }

                // The read-only work is committed so the transaction does not stay open until the
                // session ends.
                Api.JetCommitTransaction(sessionId, CommitTransactionGrbit.None);
            }
            catch (Exception)
            {
            }
            finally
            {
                try
                {
                    Api.JetCloseTable(sessionId, tableTd);
                }
                catch
                {
                }

                Api.JetEndSession(sessionId, EndSessionGrbit.None);
            }

            return retVal;
        }

        /// <summary>
        /// Method to get all the albums in catalog.
        /// </summary>
        /// <param name="catalogId">Catalog id.</param>
        /// <param name="pageNo">Page number.</param>
        /// <returns>List containing all the alubms.</returns>
        public IDictionary<string, OzAlbum> GetAllAlbumsInCatalog(string catalogId, int pageNo)
        {
            // Same lookup as the unpaged overload, but it returns only the albums on page pageNo,
            // with 90 albums to a page.
            IDictionary<string, OzAlbum> retVal = null;
            JET_TABLEID tableTd = JET_TABLEID.Nil;
            JET_SESID sessionId = JET_SESID.Nil;
            try
            {
                this.OpenTableDatabaseAndSession(out sessionId, DBConstants.DB_TABLE_NAME_OZ_ALBUMS, out tableTd, OpenTableGrbit.ReadOnly);
                Api.JetBeginTransaction(sessionId);
                Api.JetSetCurrentIndex(sessionId, tableTd, DBConstants.DB_TABLE_INDEX_NAME_OZ_ALBUM_CATALOG_ID);

                Api.MakeKey(sessionId, tableTd, catalogId, Encoding.Unicode, MakeKeyGrbit.NewKey);

                if (Api.TrySeek(sessionId, tableTd, SeekGrbit.SeekEQ))
                {
                    Api.MakeKey(sessionId, tableTd, catalogId, Encoding.Unicode, MakeKeyGrbit.NewKey);

                    // Set Index in range.
                    if (Api.TrySetIndexRange(sessionId, tableTd, SetIndexRangeGrbit.RangeInclusive))
                    {
                        IDictionary<string, JET_COLUMNID> columnInfo = Api.GetColumnDictionary(sessionId, tableTd);
                        retVal = new Dictionary<string, OzAlbum>();
                        // index counts only rows whose catalog id matches, so rows of other
                        // catalogs do not shift the pages. For example, with 200 matching albums,
                        // pageNo 2 counts past rows 0 to 179 and reads rows 180 to 199, which is
                        // 20 albums. The loop then ends when TryMoveNext finds no more rows.
                        int index = 0;
                        do
                        {
                            string retrievedCatalogId = Api.RetrieveColumnAsString(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ALBUM_CATALOG_ID]);
                            if (retrievedCatalogId.Equals(catalogId))
                            {
                                // index/90 is the zero-based page of the current matching row. A
                                // row on the wanted page is read, a row on an earlier page is only
                                // counted, and the first row past the page ends the loop.
                                if ((index/90) == pageNo)
                                {
                                    // Counting before the duplicate check means a repeated album
                                    // id still uses a slot on its page.
                                    index++;
                                    OzAlbum albumItem = new OzAlbum();
                                    string albumId = Api.RetrieveColumnAsString(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ALBUM_ALBUM_ID]);
                                    string albumThumbId = Api.RetrieveColumnAsString(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ALBUM_THUMB_ID]);
                                    string albumThumbPath = Api.RetrieveColumnAsString(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ALBUM_THUMB_PATH]);
                                    string albumName = Api.RetrieveColumnAsString(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ALBUM_ALBUM_NAME]);
                                    string createdTime = Api.RetrieveColumnAsString(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ALBUM_CREATED_TIME]);
                                    string updatedTime = Api.RetrieveColumnAsString(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ALBUM_UPDATED_TIME]);
                                    string nextUrl = Api.RetrieveColumnAsString(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ALBUM_NEXT_URL]);
                                    int countOfAssets = Api.RetrieveColumnAsInt32(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ALBUM_COUNT_OF_ASSETS]).Value;
                                    albumItem.AlbumId = albumId;
                                    albumItem.ThumbAssetId = albumThumbId;
                                    albumItem.ThumbAssetOzPath = albumThumbPath;
                                    albumItem.AlbumName = albumName;
                                    albumItem.CreatedTime = createdTime;
                                    albumItem.UpdatedTime = updatedTime;
                                    albumItem.NextUrl = nextUrl;
                                    albumItem.CountOfAssets = countOfAssets;
                                    if (!retVal.ContainsKey(albumId))
                                    {
                                        retVal.Add(albumId, albumItem);
                                    }
                                }
                                else if ((index / 90) < pageNo)
                                {
                                    index++;
                                }
                                else if ((index / 90) > pageNo)
                                {
                                    // The loop ends early instead of walking the rest of the
                                    // catalog's range, so pages near the start cost less to read.
                                    break;
                                }
                            }
                        }
                        while (Api.TryMoveNext(sessionId, tableTd));
                    }
                }

                // For a pageNo beyond the last page, every matching row is only counted, and the
                // method returns an empty dictionary, not null.
                Api.JetCommitTransaction(sessionId, CommitTransactionGrbit.None);
            }
            catch (Exception)
            {
            }
            finally
            {
                try
                {
                    Api.JetCloseTable(sessionId, tableTd);
                }
                catch
                {
                }

                Api.JetEndSession(sessionId, EndSessionGrbit.None);
            }

            return retVal;
        }

        /// <summary>
        /// Method to add a list to the Database.
        /// </summary>
        /// <param name="catalogId">Catalog id.</param>
        /// <param name="albumsInfo">Albums information.</param>
        public void AddAlbumListToDatabase(string catalogId, IDictionary<string, OzAlbum> albumsInfo)
        {
            // Inserts albums for one catalog, skipping any album id already present. All failures
            // are swallowed, and nothing is returned.
            JET_TABLEID tableTd = JET_TABLEID.Nil;
            JET_SESID sessionId = JET_SESID.Nil;
            try
            {
                this.OpenTableDatabaseAndSession(out sessionId, DBConstants.DB_TABLE_NAME_OZ_ALBUMS, out tableTd, OpenTableGrbit.Updatable);
                Api.JetBeginTransaction(sessionId);
                IDictionary<string, JET_COLUMNID> columnInfo = Api.GetColumnDictionary(sessionId, tableTd);
                // The album id index is made current only for the existence check. Inserts go into
                // the table no matter which index is current.
                Api.JetSetCurrentIndex(sessionId, tableTd, DBConstants.DB_TABLE_INDEX_NAME_OZ_ALBUM_ALBUM_ID);
                foreach (string albumId in albumsInfo.Keys)
                {
                    var albumItem = albumsInfo[albumId];
                    // An album already stored keeps its row and its place.
                    Api.MakeKey(sessionId, tableTd, albumItem.AlbumId, Encoding.Unicode, MakeKeyGrbit.NewKey);
                    if (Api.TrySeek(sessionId, tableTd, SeekGrbit.SeekEQ))
                    {
                        continue;
                    }
                    // A second add of the same album does not refresh its thumbnail, count or next
                    // url. Those change only through the update methods.
                    Api.JetPrepareUpdate(sessionId, tableTd, JET_prep.Insert);
                    Api.SetColumn(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ALBUM_ALBUM_ID], albumItem.AlbumId, Encoding.Unicode);
                    Api.SetColumn(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ALBUM_THUMB_ID], albumItem.ThumbAssetId, Encoding.Unicode);
                    Api.SetColumn(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ALBUM_THUMB_PATH], albumItem.ThumbAssetOzPath, Encoding.Unicode);
                    // catalogId comes from the parameter, so every album in one call is filed
                    // under the same catalog, whatever the dictionary key says.
                    Api.SetColumn(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ALBUM_CATALOG_ID], catalogId, Encoding.Unicode);
                    Api.SetColumn(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ALBUM_ALBUM_NAME], albumItem.AlbumName, Encoding.Unicode);
                    Api.SetColumn(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ALBUM_CREATED_TIME], albumItem.CreatedTime, Encoding.Unicode);
                    Api.SetColumn(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ALBUM_UPDATED_TIME], albumItem.UpdatedTime, Encoding.Unicode);
                    Api.SetColumn(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ALBUM_NEXT_URL], albumItem.NextUrl, Encoding.Unicode);
                    // CountOfAssets goes into a nullable integer column, while NextUrl, name and
                    // times go into not-null text columns that need non-null values.
                    Api.SetColumn(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_ALBUM_COUNT_OF_ASSETS], albumItem.CountOfAssets);
                    Api.JetUpdate(sessionId, tableTd);
                }

                // All inserts share one transaction and are committed together. A failure caught
                // below skips this commit, so none of the new albums are committed.
                Api.JetCommitTransaction(sessionId, CommitTransactionGrbit.None);
            }
            catch (Exception)
            {
            }
            finally
            {
                try
                {
                    Api.JetCloseTable(sessionId, tableTd);
                }
                catch
                {
                }

                Api.JetEndSession(sessionId, EndSessionGrbit.None);
            }
        }
        #endregion
        #region Revel Catalog
        /// <summary>
        /// Method to get all the catalogs.
        /// </summary>
        /// <returns>List containing all the catalogs.</returns>
        public IDictionary<string, OzCatalog> GetAllCatalogs()
        {
            // Returns every stored catalog, or null only if opening the session, table or
            // transaction fails.
            IDictionary<string, OzCatalog> retVal = null;
            JET_TABLEID tableTd = JET_TABLEID.Nil;
            JET_SESID sessionId = JET_SESID.Nil;
            try
            {
                // No index is set and no seek is made, so the loop starts from wherever
                // JetOpenTable left the cursor and walks the table in its default order.
                this.OpenTableDatabaseAndSession(out sessionId, DBConstants.DB_TABLE_NAME_OZ_CATALOGS, out tableTd, OpenTableGrbit.ReadOnly);
                Api.JetBeginTransaction(sessionId);
                IDictionary<string, JET_COLUMNID> columnInfo = Api.GetColumnDictionary(sessionId, tableTd);
                // The dictionary exists before the loop, so an exception while reading still
                // returns it, holding the catalogs collected so far or empty if there were none.
                retVal = new Dictionary<string, OzCatalog>();
                do
                {
                    OzCatalog catalogItem = new OzCatalog();
                    string retrievedCatalogId = Api.RetrieveColumnAsString(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_CATALOG_CATALOG_ID]);
                    string retrievedCatalogName = Api.RetrieveColumnAsString(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_CATALOG_CATALOG_NAME]);
                    string retrievedCreatedTime = Api.RetrieveColumnAsString(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_CATALOG_CREATED_TIME]);
                    string retrievedUpdatedTime = Api.RetrieveColumnAsString(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_CATALOG_UPDATED_TIME]);
                    string retrievedAssetUrl = Api.RetrieveColumnAsString(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_CATALOG_ASSET_URL]);
                    string retrievedAlbumUrl = Api.RetrieveColumnAsString(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_CATALOG_ALBUM_URL]);
                    // The album count column may be null and is unwrapped here with .Value.
                    int retrievedAlbumCount = Api.RetrieveColumnAsInt32(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_CATALOG_ALBUM_COUNT]).Value;
                    string retrievedSubType = Api.RetrieveColumnAsString(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_CATALOG_SUBTYPE]);
                    catalogItem.CatalogId = retrievedCatalogId;
                    catalogItem.CatalogName = retrievedCatalogName;
                    catalogItem.CreatedTime = retrievedCreatedTime;
                    catalogItem.UpdatedTime = retrievedUpdatedTime;
                    catalogItem.AssetUrl = retrievedAssetUrl;
                    catalogItem.AlbumUrl = retrievedAlbumUrl;
                    catalogItem.SubType = retrievedSubType;
                    catalogItem.AlbumCount = retrievedAlbumCount;
                    // Catalog ids can repeat because AddCatalogListToDatabase inserts without
                    // checking. The first row read for an id is kept.
                    if (retVal != null && !retVal.ContainsKey(retrievedCatalogId))
                    {
                        retVal.Add(retrievedCatalogId, catalogItem);
                    }
                }
                while (Api.TryMoveNext(sessionId, tableTd));

                Api.JetCommitTransaction(sessionId, CommitTransactionGrbit.None);
            }
            catch (Exception)
            {
            }
            finally
            {
                try
                {
                    Api.JetCloseTable(sessionId, tableTd);
                }
                catch
                {
                }

                Api.JetEndSession(sessionId, EndSessionGrbit.None);
            }

            return retVal;
        }

        /// <summary>
        /// Method to add a list to the Database.
        /// </summary>
        /// <param name="catalogsInfo">Catalogs information.</param>
        public void AddCatalogListToDatabase(IDictionary<string, OzCatalog> catalogsInfo)
        {
            // Inserts every catalog in the dictionary inside one transaction; failures are
            // swallowed and nothing is returned.
            JET_TABLEID tableTd = JET_TABLEID.Nil;
            JET_SESID sessionId = JET_SESID.Nil;
            try
            {
                this.OpenTableDatabaseAndSession(out sessionId, DBConstants.DB_TABLE_NAME_OZ_CATALOGS, out tableTd, OpenTableGrbit.Updatable);
                Api.JetBeginTransaction(sessionId);
                IDictionary<string, JET_COLUMNID> columnInfo = Api.GetColumnDictionary(sessionId, tableTd);
                // No lookup is made before inserting, so adding a catalog that is already stored
                // creates a second row with the same catalog id. The catalog update methods change
                // only the first row their seek finds, and GetAllCatalogs returns only the first
                // one it reads.
                foreach (string catalogId in catalogsInfo.Keys)
                {
                    var catalogItem = catalogsInfo[catalogId];
                    // Each insert starts from an empty row buffer and is written by the JetUpdate
                    // at the end of the loop body.
                    Api.JetPrepareUpdate(sessionId, tableTd, JET_prep.Insert);
                    Api.SetColumn(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_CATALOG_CATALOG_ID], catalogItem.CatalogId, Encoding.Unicode);
                    Api.SetColumn(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_CATALOG_CATALOG_NAME], catalogItem.CatalogName, Encoding.Unicode);
                    Api.SetColumn(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_CATALOG_CREATED_TIME], catalogItem.CreatedTime, Encoding.Unicode);
                    Api.SetColumn(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_CATALOG_UPDATED_TIME], catalogItem.UpdatedTime, Encoding.Unicode);
                    Api.SetColumn(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_CATALOG_ASSET_URL], catalogItem.AssetUrl, Encoding.Unicode);
                    Api.SetColumn(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_CATALOG_ALBUM_URL], catalogItem.AlbumUrl, Encoding.Unicode);
                    Api.SetColumn(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_CATALOG_SUBTYPE], catalogItem.SubType, Encoding.Unicode);
                    // AlbumCount goes into a nullable 32-bit column that GetAllCatalogs unwraps
                    // with .Value.
                    Api.SetColumn(sessionId, tableTd, columnInfo[DBConstants.DB_TABLE_COLUMN_NAME_OZ_CATALOG_ALBUM_COUNT], catalogItem.AlbumCount);
                    Api.JetUpdate(sessionId, tableTd);
                }

                // Committed only after the whole dictionary has been inserted.
                Api.JetCommitTransaction(sessionId, CommitTransactionGrbit.None);
            }
            catch (Exception)
            {
            }
            finally
            {
                try
                {
                    Api.JetCloseTable(sessionId, tableTd);
                }
                catch
                {
                }

                Api.JetEndSession(sessionId, EndSessionGrbit.None);
            }
        }
        #endregion
        #endregion
        #region Local Methods
        /// <summary>
        /// Helper Method to create the required tables in the Database.
        /// </summary>
        /// <param name="createTableSessionId">Session id of the table creation session.</param>
        private void CreateTables(JET_SESID createTableSessionId)
        {
            // Each handle stays Nil for a table that already exists. The finally block uses this
            // to decide which handles to close.
            JET_TABLEID revelCatalogTable = JET_TABLEID.Nil;
            JET_TABLEID revelAlbumTable = JET_TABLEID.Nil;
            JET_TABLEID revelAssetTable = JET_TABLEID.Nil;
            try
            {
                // All three checks and creations run in one transaction in the caller's session.
                // They rely on databaseId having been set by an earlier open or create in that
                // same session.
                Api.JetBeginTransaction(createTableSessionId);
                // Tables are checked one at a time in the order catalogs, albums, assets. An
                // existing table is left as it is, with its rows.
                bool tableExists = this.CheckTableExists(createTableSessionId, DBConstants.DB_TABLE_NAME_OZ_CATALOGS);
                if (!tableExists)
                {
                    revelCatalogTable = this.CreateTableRevelCatalog(createTableSessionId);
                }

                tableExists = this.CheckTableExists(createTableSessionId, DBConstants.DB_TABLE_NAME_OZ_ALBUMS);
                if (!tableExists)
                {
                    revelAlbumTable = this.CreateTableRevelAlbum(createTableSessionId);
                }

                tableExists = this.CheckTableExists(createTableSessionId, DBConstants.DB_TABLE_NAME_OZ_ASSETS);
                if (!tableExists)
                {
                    revelAssetTable = this.CreateTableRevelAsset(createTableSessionId);
                }

                // If any check or creation throws, the commit is skipped and the catch swallows
                // the error, so the caller cannot tell that a table is still missing.
                Api.JetCommitTransaction(createTableSessionId, CommitTransactionGrbit.None);
            }
            catch (Exception)
            {
            }
            finally
            {
                try
                {
                    // Only tables created in this call hold real handles, and only those are
                    // closed: closing a Nil handle throws.
                    if (!revelCatalogTable.Equals(JET_TABLEID.Nil)) Api.JetCloseTable(createTableSessionId, revelCatalogTable);
                    if (!revelAlbumTable.Equals(JET_TABLEID.Nil)) Api.JetCloseTable(createTableSessionId, revelAlbumTable);
                    if (!revelAssetTable.Equals(JET_TABLEID.Nil)) Api.JetCloseTable(createTableSessionId, revelAssetTable);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Method to check if a table exists in the database.
        /// </summary>
        /// <param name="sessionId">Session id.</param>
        /// <param name="tableName">Table name.</param>
        /// <returns>Retuns whether the table exists or not.</returns>
        private bool CheckTableExists(JET_SESID sessionId, string tableName)
        {
            // Starts as true and turns false only on EsentObjectNotFoundException. Any other
            // failure of JetOpenTable escapes to the caller.
            bool retVal = true;
            JET_TABLEID tableTd = new JET_TABLEID();
            try
            {
                Api.JetOpenTable(
                    sessionId,
                    this.databaseId,
                    tableName,
                    null,
                    0,
                    OpenTableGrbit.ReadOnly,
                    out tableTd);
                // The probe handle is closed at once so the check leaves no cursor behind in the
                // caller's session.
                Api.JetCloseTable(sessionId, tableTd);
            }
            catch (EsentObjectNotFoundException)
            {
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Method to create the Revel catalog table.
        /// </summary>
        /// <param name="sessionId">Session id.</param>
        /// <returns>Table id of the creaed successfuly.</returns>
        private JET_TABLEID CreateTableRevelCatalog(JET_SESID sessionId)
        {
            JET_TABLEID tableTd;
            // Creates the table with 0 initial pages and density 100, inside the caller's
            // transaction. It returns the table's open handle, which the caller must close.
            Api.JetCreateTable(
                sessionId,
                this.databaseId,
                DBConstants.DB_TABLE_NAME_OZ_CATALOGS,
                0,
                100,
                out tableTd);

            // Add columns into the table.
            JET_COLUMNID catalogColumnID;
            // The catalog id column is declared not null. The index key below refers to a column
            // named catalog_id, so the column name constant must hold exactly that name.
            Api.JetAddColumn(
                sessionId,
                tableTd,
                DBConstants.DB_TABLE_COLUMN_NAME_OZ_CATALOG_CATALOG_ID,
                new JET_COLUMNDEF
                {
                    coltyp = JET_coltyp.LongText,
                    cp = JET_CP.Unicode,
                    grbit = ColumndefGrbit.ColumnNotNULL
                },
                null,
                0,
                out catalogColumnID);

            // These ids are filled by JetAddColumn but not used afterwards; readers and writers
            // fetch column ids by name through GetColumnDictionary.
            JET_COLUMNID nameColumnID;
            JET_COLUMNID createdTimeColumnID;
            JET_COLUMNID updatedTimeColumnID;
            JET_COLUMNID assetUrlColumnID;
            JET_COLUMNID albumUrlColumnID;
            JET_COLUMNID countAlbumColumnID;
            JET_COLUMNID subTypeColumnID;
            Api.JetAddColumn(
                sessionId,
                tableTd,
                DBConstants.DB_TABLE_COLUMN_NAME_OZ_CATALOG_CATALOG_NAME,
                new JET_COLUMNDEF
                {
                    coltyp = JET_coltyp.LongText,
                    cp = JET_CP.Unicode,
                    grbit = ColumndefGrbit.ColumnNotNULL
                },
                null,
                0,
                out nameColumnID);

            // Times are stored as long Unicode text, not as date columns, and are written and read
            // back as the strings the callers supply.
            Api.JetAddColumn(
                sessionId,
                tableTd,
                DBConstants.DB_TABLE_COLUMN_NAME_OZ_CATALOG_CREATED_TIME,
                new JET_COLUMNDEF
                {
                    coltyp = JET_coltyp.LongText,
                    cp = JET_CP.Unicode,
                    grbit = ColumndefGrbit.ColumnNotNULL
                },
                null,
                0,
                out createdTimeColumnID);

            Api.JetAddColumn(
                sessionId,
                tableTd,
                DBConstants.DB_TABLE_COLUMN_NAME_OZ_CATALOG_UPDATED_TIME,
                new JET_COLUMNDEF
                {
                    coltyp = JET_coltyp.LongText,
                    cp = JET_CP.Unicode,
                    grbit = ColumndefGrbit.ColumnNotNULL
                },
                null,
                0,
                out updatedTimeColumnID);

            // Asset and album urls are not-null text, so every catalog insert or update needs
            // non-null values for them.
            Api.JetAddColumn(
                sessionId,
                tableTd,
                DBConstants.DB_TABLE_COLUMN_NAME_OZ_CATALOG_ASSET_URL,
                new JET_COLUMNDEF
                {
                    coltyp = JET_coltyp.LongText,
                    cp = JET_CP.Unicode,
                    grbit = ColumndefGrbit.ColumnNotNULL
                },
                null,
                0,
                out assetUrlColumnID);

            Api.JetAddColumn(
                sessionId,
                tableTd,
                DBConstants.DB_TABLE_COLUMN_NAME_OZ_CATALOG_ALBUM_URL,
                new JET_COLUMNDEF
                {
                    coltyp = JET_coltyp.LongText,
                    cp = JET_CP.Unicode,
                    grbit = ColumndefGrbit.ColumnNotNULL
                },
                null,
                0,
                out albumUrlColumnID);

            // Add Columns that need not be NOT NULL into the table.
            Api.JetAddColumn(
                sessionId,
                tableTd,
                DBConstants.DB_TABLE_COLUMN_NAME_OZ_CATALOG_ALBUM_COUNT,
                new JET_COLUMNDEF
                {
                    coltyp = JET_coltyp.Long,
                    cp = JET_CP.Unicode,
                    grbit = ColumndefGrbit.ColumnMaybeNull
                },
                null,
                0,
                out countAlbumColumnID);
            // Sub type may be null; GetAllCatalogs reads it as a string, so a null value comes
            // back as null.
            Api.JetAddColumn(
                sessionId,
                tableTd,
                DBConstants.DB_TABLE_COLUMN_NAME_OZ_CATALOG_SUBTYPE,
                new JET_COLUMNDEF
                {
                    coltyp = JET_coltyp.LongText,
                    cp = JET_CP.Unicode,
                    grbit = ColumndefGrbit.ColumnMaybeNull
                },
                null,
                0,
                out subTypeColumnID);

            // Add Indexes.
            string indexKeyDescription = "+catalog_id\0\0";
            // The key description "+catalog_id\0\0" names one ascending key column, catalog_id,
            // and ends with a double null; the length passed counts both nulls. IndexDisallowNull
            // rejects rows whose key column is null, and density 100 fills index pages completely.
            // The index is not unique, so repeated catalog ids are allowed.
            Api.JetCreateIndex(
                sessionId,
                tableTd,
                DBConstants.DB_TABLE_INDEX_NAME_OZ_CATALOG_CATALOG_ID,
                CreateIndexGrbit.IndexDisallowNull,
                indexKeyDescription,
                indexKeyDescription.Length,
                100);

            // The handle is still open when returned; CreateTables closes it in its finally block.
            return tableTd;
        }

        /// <summary>
        /// Method to create the Revel Album table.
        /// </summary>
        /// <param name="sessionId">Session id.</param>
        /// <returns>Table id of the created table.</returns>
        private JET_TABLEID CreateTableRevelAlbum(JET_SESID sessionId)
        {
            // Builds the albums table in the caller's transaction, with the same page and density
            // settings as the catalogs table.
            JET_TABLEID tableTd;
            Api.JetCreateTable(
                sessionId,
                this.databaseId,
                DBConstants.DB_TABLE_NAME_OZ_ALBUMS,
                0,
                100,
                out tableTd);

            // Add columns into the table.
            JET_COLUMNID albumIdColumnId;
            JET_COLUMNID catalogColumnID;
            JET_COLUMNID nameColumnID;
            JET_COLUMNID createdTimeColumnID;
            JET_COLUMNID updatedTimeColumnID;
            JET_COLUMNID nextUrlColumnID;

            // Album id is not-null long text. The album id index below refers to it by the name
            // album_id.
            Api.JetAddColumn(
                sessionId,
                tableTd,
                DBConstants.DB_TABLE_COLUMN_NAME_OZ_ALBUM_ALBUM_ID,
                new JET_COLUMNDEF
                {
                    coltyp = JET_coltyp.LongText,
                    cp = JET_CP.Unicode,
                    grbit = ColumndefGrbit.ColumnNotNULL
                },
                null,
                0,
                out albumIdColumnId);

            JET_COLUMNID albumThumbIdColumnId;
            JET_COLUMNID albumThumbPathColumnId;
            JET_COLUMNID assetCountColumnID;
            // Thumbnail id and path may be null; UpdateAlbumThumbInfoInDatabase later rewrites
            // both together.
            Api.JetAddColumn(
                sessionId,
                tableTd,
                DBConstants.DB_TABLE_COLUMN_NAME_OZ_ALBUM_THUMB_ID,
                new JET_COLUMNDEF
                {
                    coltyp = JET_coltyp.LongText,
                    cp = JET_CP.Unicode,
                    grbit = ColumndefGrbit.ColumnMaybeNull
                },
                null,
                0,
                out albumThumbIdColumnId);

            Api.JetAddColumn(
                sessionId,
                tableTd,
                DBConstants.DB_TABLE_COLUMN_NAME_OZ_ALBUM_THUMB_PATH,
                new JET_COLUMNDEF
                {
                    coltyp = JET_coltyp.LongText,
                    cp = JET_CP.Unicode,
                    grbit = ColumndefGrbit.ColumnMaybeNull
                },
                null,
                0,
                out albumThumbPathColumnId);
            
            // This column is what GetAllAlbumsInCatalog searches through the catalog id index. It
            // is not null because the index disallows null keys.
            Api.JetAddColumn(
                sessionId,
                tableTd,
                DBConstants.DB_TABLE_COLUMN_NAME_OZ_ALBUM_CATALOG_ID,
                new JET_COLUMNDEF
                {
                    coltyp = JET_coltyp.LongText,
                    cp = JET_CP.Unicode,
                    grbit = ColumndefGrbit.ColumnNotNULL
                },
                null,
                0,
                out catalogColumnID);

            Api.JetAddColumn(
                sessionId,
                tableTd,
                DBConstants.DB_TABLE_COLUMN_NAME_OZ_ALBUM_ALBUM_NAME,
                new JET_COLUMNDEF
                {
                    coltyp = JET_coltyp.LongText,
                    cp = JET_CP.Unicode,
                    grbit = ColumndefGrbit.ColumnNotNULL
                },
                null,
                0,
                out nameColumnID);

            Api.JetAddColumn(
                sessionId,
                tableTd,
                DBConstants.DB_TABLE_COLUMN_NAME_OZ_ALBUM_CREATED_TIME,
                new JET_COLUMNDEF
                {
                    coltyp = JET_coltyp.LongText,
                    cp = JET_CP.Unicode,
                    grbit = ColumndefGrbit.ColumnNotNULL
                },
                null,
                0,
                out createdTimeColumnID);

            Api.JetAddColumn(
                sessionId,
                tableTd,
                DBConstants.DB_TABLE_COLUMN_NAME_OZ_ALBUM_UPDATED_TIME,
                new JET_COLUMNDEF
                {
                    coltyp = JET_coltyp.LongText,
                    cp = JET_CP.Unicode,
                    grbit = ColumndefGrbit.ColumnNotNULL
                },
                null,
                0,
                out updatedTimeColumnID);

            // Next url is declared not null, so AddAlbumListToDatabase and
            // UpdateAlbumNextUrlInDatabase need a non-null NextUrl for each album.
            Api.JetAddColumn(
                sessionId,
                tableTd,
                DBConstants.DB_TABLE_COLUMN_NAME_OZ_ALBUM_NEXT_URL,
                new JET_COLUMNDEF
                {
                    coltyp = JET_coltyp.LongText,
                    cp = JET_CP.Unicode,
                    grbit = ColumndefGrbit.ColumnNotNULL
                },
                null,
                0,
                out nextUrlColumnID);

            // The asset count is a nullable 32-bit integer; the code page setting has no effect on
            // a non-text column.
            Api.JetAddColumn(
                sessionId,
                tableTd,
                DBConstants.DB_TABLE_COLUMN_NAME_OZ_ALBUM_COUNT_OF_ASSETS,
                new JET_COLUMNDEF
                {
                    coltyp = JET_coltyp.Long,
                    cp = JET_CP.Unicode,
                    grbit = ColumndefGrbit.ColumnMaybeNull
                },
                null,
                0,
                out assetCountColumnID);

            // Add Indexes.
            string indexKeyDescription = "+catalog_id\0\0";
            // This index serves both GetAllAlbumsInCatalog overloads, which seek it by catalog id
            // and walk its range.
            Api.JetCreateIndex(
                sessionId,
                tableTd,
                DBConstants.DB_TABLE_INDEX_NAME_OZ_ALBUM_CATALOG_ID,
                CreateIndexGrbit.IndexDisallowNull,
                indexKeyDescription,
                indexKeyDescription.Length,
                100);

            indexKeyDescription = "+album_id\0\0";
            // Not the primary index: album rows keep the order they were stored in, the service's,
            // and IX_ALBUM_CATALOG_ID pages them in that order. AddAlbumListToDatabase keeps album
            // ids unique.
            Api.JetCreateIndex(
                sessionId,
                tableTd,
                DBConstants.DB_TABLE_INDEX_NAME_OZ_ALBUM_ALBUM_ID,
                CreateIndexGrbit.IndexDisallowNull,
                indexKeyDescription,
                indexKeyDescription.Length,
                100);

            // Returned still open, for CreateTables to close.
            return tableTd;
        }

        /// <summary>
        /// Method to create the Revel Asset table.
        /// </summary>
        /// <param name="sessionId">Session id.</param>
        /// <returns>Table id of the created table.</returns>
        private JET_TABLEID CreateTableRevelAsset(JET_SESID sessionId)
        {
            // Builds the assets table, whose rows carry both the catalog id and the album id so
            // that GetAssetsInAlbum can intersect two indexes.
            JET_TABLEID tableTd;
            Api.JetCreateTable(
                sessionId,
                this.databaseId,
                DBConstants.DB_TABLE_NAME_OZ_ASSETS,
                0,
                100,
                out tableTd);

            // Add columns into the table.
            JET_COLUMNID assetIdColumnId;
            JET_COLUMNID catalogColumnID;
            JET_COLUMNID albumIdColumnID;
            JET_COLUMNID subTypeColumnID;
            JET_COLUMNID heightColumnID;
            JET_COLUMNID widthColumnID;
            JET_COLUMNID cachedThumb144Path;
            JET_COLUMNID cachedThumb2XPath;
            JET_COLUMNID createdTimeColumnID;
            JET_COLUMNID updatedTimeColumnID;

            Api.JetAddColumn(
                sessionId,
                tableTd,
                DBConstants.DB_TABLE_COLUMN_NAME_OZ_ASSET_ASSET_ID,
                new JET_COLUMNDEF
                {
                    coltyp = JET_coltyp.LongText,
                    cp = JET_CP.Unicode,
                    grbit = ColumndefGrbit.ColumnNotNULL
                },
                null,
                0,
                out assetIdColumnId);
            
            Api.JetAddColumn(
                sessionId,
                tableTd,
                DBConstants.DB_TABLE_COLUMN_NAME_OZ_ASSET_CATALOG_ID,
                new JET_COLUMNDEF
                {
                    coltyp = JET_coltyp.LongText,
                    cp = JET_CP.Unicode,
                    grbit = ColumndefGrbit.ColumnNotNULL
                },
                null,
                0,
                out catalogColumnID);

            Api.JetAddColumn(
                sessionId,
                tableTd,
                DBConstants.DB_TABLE_COLUMN_NAME_OZ_ASSET_ALBUM_ID,
                new JET_COLUMNDEF
                {
                    coltyp = JET_coltyp.LongText,
                    cp = JET_CP.Unicode,
                    grbit = ColumndefGrbit.ColumnNotNULL
                },
                null,
                0,
                out albumIdColumnID);

            // Sub type uses JET_coltyp.Text, the short text type limited to 255 bytes, unlike the
            // long text used for the other strings.
            Api.JetAddColumn(
                sessionId,
                tableTd,
                DBConstants.DB_TABLE_COLUMN_NAME_OZ_ASSET_SUB_TYPE,
                new JET_COLUMNDEF
                {
                    coltyp = JET_coltyp.Text,
                    cp = JET_CP.Unicode,
                    grbit = ColumndefGrbit.ColumnNotNULL
                },
                null,
                0,
                out subTypeColumnID);

            // Add Columns that need not be NOT NULL into the table.
            Api.JetAddColumn(
                sessionId,
                tableTd,
                DBConstants.DB_TABLE_COLUMN_NAME_OZ_ASSET_ASSET_HEIGHT,
                new JET_COLUMNDEF
                {
                    coltyp = JET_coltyp.Long,
                    cp = JET_CP.Unicode,
                    grbit = ColumndefGrbit.ColumnMaybeNull
                },
                null,
                0,
                out heightColumnID);
            Api.JetAddColumn(
                sessionId,
                tableTd,
                DBConstants.DB_TABLE_COLUMN_NAME_OZ_ASSET_ASSET_WIDTH,
                new JET_COLUMNDEF
                {
                    coltyp = JET_coltyp.Long,
                    cp = JET_CP.Unicode,
                    grbit = ColumndefGrbit.ColumnMaybeNull
                },
                null,
                0,
                out widthColumnID);
            
            // Both rendition paths are not null, so every insert through AddAssetListToDatabase
            // and every update through UpdateAssetLastUpdateTime must supply them.
            Api.JetAddColumn(
                sessionId,
                tableTd,
                DBConstants.DB_TABLE_COLUMN_NAME_OZ_ASSET_RENDITION_144,
                new JET_COLUMNDEF
                {
                    coltyp = JET_coltyp.LongText,
                    cp = JET_CP.Unicode,
                    grbit = ColumndefGrbit.ColumnNotNULL
                },
                null,
                0,
                out cachedThumb144Path);

            Api.JetAddColumn(
                sessionId,
                tableTd,
                DBConstants.DB_TABLE_COLUMN_NAME_OZ_ASSET_RENDITION_2X,
                new JET_COLUMNDEF
                {
                    coltyp = JET_coltyp.LongText,
                    cp = JET_CP.Unicode,
                    grbit = ColumndefGrbit.ColumnNotNULL
                },
                null,
                0,
                out cachedThumb2XPath);

            Api.JetAddColumn(
                sessionId,
                tableTd,
                DBConstants.DB_TABLE_COLUMN_NAME_OZ_ASSET_CREATED_TIME,
                new JET_COLUMNDEF
                {
                    coltyp = JET_coltyp.LongText,
                    cp = JET_CP.Unicode,
                    grbit = ColumndefGrbit.ColumnNotNULL
                },
                null,
                0,
                out createdTimeColumnID);

            Api.JetAddColumn(
                sessionId,
                tableTd,
                DBConstants.DB_TABLE_COLUMN_NAME_OZ_ASSET_UPDATED_TIME,
                new JET_COLUMNDEF
                {
                    coltyp = JET_coltyp.LongText,
                    cp = JET_CP.Unicode,
                    grbit = ColumndefGrbit.ColumnNotNULL
                },
                null,
                0,
                out updatedTimeColumnID);

            // Add Indexes.
            string indexKeyDescription = "+catalog_id\0\0";
            // Catalog id index, used as one side of the intersection in GetAssetsInAlbum.
            Api.JetCreateIndex(
                sessionId,
                tableTd,
                DBConstants.DB_TABLE_INDEX_NAME_OZ_ASSET_CATALOG_ID,
                CreateIndexGrbit.IndexDisallowNull,
                indexKeyDescription,
                indexKeyDescription.Length,
                100);

            indexKeyDescription = "+album_id\0\0";
            // Album id index, used as the other side of that intersection.
            Api.JetCreateIndex(
                sessionId,
                tableTd,
                DBConstants.DB_TABLE_INDEX_NAME_OZ_ASSET_ALBUM_ID,
                CreateIndexGrbit.IndexDisallowNull,
                indexKeyDescription,
                indexKeyDescription.Length,
                100);

            indexKeyDescription = "+asset_id\0\0";
            // Asset id index, which UpdateAssetLastUpdateTime seeks. Like the others, it does not
            // reject repeated keys, which is why that method loops over every matching row.
            Api.JetCreateIndex(
                sessionId,
                tableTd,
                DBConstants.DB_TABLE_INDEX_NAME_OZ_ASSET_ASSET_ID,
                CreateIndexGrbit.IndexDisallowNull,
                indexKeyDescription,
                indexKeyDescription.Length,
                100);

            // Returned still open, for CreateTables to close.
            return tableTd;
        }

        /// <summary>
        /// Helper method to open the table database and a session.
        /// </summary>
        /// <param name="sessionId">Session id of the session that is opened.</param>
        /// <param name="tableName">Name of the table that needs to be opened.</param>
        /// <param name="tableTd">Table id of the table that is opened.</param>
        /// <param name="permission">Permission to rights to open the table.</param>
        private void OpenTableDatabaseAndSession(
            out JET_SESID sessionId,
            string tableName,
            out JET_TABLEID tableTd,
            OpenTableGrbit permission)
        {
            // tableTd starts as Nil and stays Nil if the table never opens, so a caller can get a
            // Nil handle back after the retries run out. The JetOpenDatabase below overwrites the
            // shared databaseId, and the CreateTables call in the retry loop relies on that value.
            tableTd = JET_TABLEID.Nil;

            // Create a new session to this database instance.
            Api.JetBeginSession(this.databaseInstance, out sessionId, null, null);

            // Attach to a database file. Just to make sure that it is not deleted by another session requesting
            // easy transaction guarantees. With this there should be no db creation issues.
            Api.JetAttachDatabase(sessionId, this.databaseName, AttachDatabaseGrbit.None);

            // A Database for some site already exists in cache. Reuse this database.
            Api.JetOpenDatabase(
                sessionId,
                this.databaseName,
                null,
                out this.databaseId,
                OpenDatabaseGrbit.None);

            // The retry loop allows up to five misses of the table. Each
            // EsentObjectNotFoundException uses one retry and calls CreateTables in this session
            // before the next try. For example, a missing table that CreateTables builds opens on
            // the second pass with retryCount at 4. If the table never appears, the fifth miss
            // drops retryCount to 0 and the loop ends with tableTd still Nil.
            bool opened = false;
            int retryCount = 5;
            while (!opened)
            {
                // The flag is reset to true on each pass and set to false only when the table is
                // missing. False is what triggers CreateTables below.
                bool HaveToRecreateDbOnException = true;
                try
                {
                    // Any exception other than EsentObjectNotFoundException leaves the loop and
                    // the method with the session already begun. The caller's finally block then
                    // ends that session.
                    Api.JetOpenTable(
                        sessionId,
                        this.databaseId,
                        tableName,
                        null,
                        0,
                        permission,
                        out tableTd);
                    opened = true;
                }
                catch (EsentObjectNotFoundException)
                {
                    tableTd = JET_TABLEID.Nil;

                    // Don't recreate db in case a catalog was deleted by one thread and another thread is trying to 
                    // update it's asset, or another tread is reading a catalog that was deleted by another thread.
                    // In that case even if one thread tries to get the file it won't find it -> Create a new one ->
                    // But the second thread may try to update it's catalog, or one of asset without knowing that
                    // the album/catalog is deleted. -> Recreate -> Creating an empty one -> Wrong things.
                    HaveToRecreateDbOnException = false;
                }

                // Forcefully try to recreate db when retry count is greater than zero.
                if (!HaveToRecreateDbOnException)
                {
                    // The retry count drops before the rebuild, so CreateTables runs at most five
                    // times for one call.
                    --retryCount;
                    this.CreateTables(sessionId);
                }

                // Reaching zero ends the loop by setting opened, even though no table was opened;
                // this is how the loop stops after five misses.
                if (retryCount < 1)
                {
                    opened = true;
                }
            }
        }
        #endregion
    }
}
