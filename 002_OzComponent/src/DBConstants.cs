/*
 * Gathers in one place the fixed names of a database file, its three tables (catalogs, albums and
 * assets), the columns of each table and six index names, so that other code can refer to them by
 * constant instead of repeating string literals. Nothing here runs; the class only holds values.
 */
namespace OzComponent
{
    /// <summary>
    /// Has no access modifier, so it is internal and its constants can be used only inside this
    /// assembly; as const fields, their values are copied into each place that uses them when that
    /// code is compiled.
    /// </summary>
    class DBConstants
    {

        // Database
        public const string DB_DATABSE_NAME_OZ = @"revel_data.edb";
        // tables
        public const string DB_TABLE_NAME_OZ_CATALOGS = @"revel_catalogs";
        public const string DB_TABLE_NAME_OZ_ALBUMS = @"revel_albums";
        public const string DB_TABLE_NAME_OZ_ASSETS = @"revel_assets";
        // asset columns
        public const string DB_TABLE_COLUMN_NAME_OZ_ASSET_ASSET_ID = "asset_id";
        /// <summary>
        /// The catalog id, album id, created time and updated time column texts repeat across
        /// tables, but each table has its own constant, so renaming one constant's value leaves the
        /// matching columns of the other tables unchanged.
        /// </summary>
        public const string DB_TABLE_COLUMN_NAME_OZ_ASSET_CATALOG_ID = "catalog_id";
        public const string DB_TABLE_COLUMN_NAME_OZ_ASSET_ALBUM_ID = "album_id";
        public const string DB_TABLE_COLUMN_NAME_OZ_ASSET_SUB_TYPE = "sub_type";
        public const string DB_TABLE_COLUMN_NAME_OZ_ASSET_ASSET_HEIGHT = "height";
        public const string DB_TABLE_COLUMN_NAME_OZ_ASSET_ASSET_WIDTH = "width";
        public const string DB_TABLE_COLUMN_NAME_OZ_ASSET_FIRST_REVISION = "first_revision";
        public const string DB_TABLE_COLUMN_NAME_OZ_ASSET_LATEST_REVISION = "latest_revision";
        public const string DB_TABLE_COLUMN_NAME_OZ_ASSET_RENDITION_1024 = "rendition_1024";
        public const string DB_TABLE_COLUMN_NAME_OZ_ASSET_DNG_2048 = "dng_2048";
        public const string DB_TABLE_COLUMN_NAME_OZ_ASSET_RENDITION_144 = "rendition_144";
        public const string DB_TABLE_COLUMN_NAME_OZ_ASSET_RENDITION_2X = "rendition_2X";
        /// <summary>
        /// The constant named MASTER holds the column text "original", and SELF below holds
        /// "asset", so when tracing these columns search by value as well as by constant name.
        /// </summary>
        public const string DB_TABLE_COLUMN_NAME_OZ_ASSET_MASTER = "original";
        public const string DB_TABLE_COLUMN_NAME_OZ_ASSET_SELF = "asset";
        public const string DB_TABLE_COLUMN_NAME_OZ_ASSET_CREATED_TIME = "created_time";
        public const string DB_TABLE_COLUMN_NAME_OZ_ASSET_UPDATED_TIME = "updated_time";
        // album columns
        public const string DB_TABLE_COLUMN_NAME_OZ_ALBUM_ALBUM_ID = "album_id";
        public const string DB_TABLE_COLUMN_NAME_OZ_ALBUM_THUMB_ID = "album_thumb_id";
        public const string DB_TABLE_COLUMN_NAME_OZ_ALBUM_THUMB_PATH = "album_thumb_path";
        public const string DB_TABLE_COLUMN_NAME_OZ_ALBUM_ALBUM_NAME = "album_name";
        public const string DB_TABLE_COLUMN_NAME_OZ_ALBUM_CATALOG_ID = "catalog_id";
        public const string DB_TABLE_COLUMN_NAME_OZ_ALBUM_CREATED_TIME = "created_time";
        public const string DB_TABLE_COLUMN_NAME_OZ_ALBUM_UPDATED_TIME = "updated_time";
        public const string DB_TABLE_COLUMN_NAME_OZ_ALBUM_NEXT_URL = "next_url";
        public const string DB_TABLE_COLUMN_NAME_OZ_ALBUM_COUNT_OF_ASSETS = "count_assets";
        // catalog columns
        public const string DB_TABLE_COLUMN_NAME_OZ_CATALOG_CATALOG_ID = "catalog_id";
        public const string DB_TABLE_COLUMN_NAME_OZ_CATALOG_CATALOG_NAME = "catalog_name";
        public const string DB_TABLE_COLUMN_NAME_OZ_CATALOG_CREATED_TIME = "created_time";
        public const string DB_TABLE_COLUMN_NAME_OZ_CATALOG_UPDATED_TIME = "updated_time";
        public const string DB_TABLE_COLUMN_NAME_OZ_CATALOG_ASSET_URL = "asset_url";
        public const string DB_TABLE_COLUMN_NAME_OZ_CATALOG_ALBUM_URL = "album_url";
        public const string DB_TABLE_COLUMN_NAME_OZ_CATALOG_ALBUM_COUNT = "count_albums";
        public const string DB_TABLE_COLUMN_NAME_OZ_CATALOG_SUBTYPE = "subtype";
        // indexes
        public const string DB_TABLE_INDEX_NAME_OZ_CATALOG_CATALOG_ID = @"IX_CATALOG_CATALOG_ID";
        /// <summary>
        /// Each index constant is named for one table and one id column: catalog id on catalogs,
        /// album id and catalog id on albums, and catalog id, album id and asset id on assets.
        /// </summary>
        public const string DB_TABLE_INDEX_NAME_OZ_ALBUM_ALBUM_ID = @"IX_ALBUM_ALBUM_ID";
        public const string DB_TABLE_INDEX_NAME_OZ_ALBUM_CATALOG_ID = @"IX_ALBUM_CATALOG_ID";
        public const string DB_TABLE_INDEX_NAME_OZ_ASSET_CATALOG_ID = @"IX_ASSET_CATALOG_ID";
        public const string DB_TABLE_INDEX_NAME_OZ_ASSET_ALBUM_ID = @"IX_ASSET_ALBUM_ID";
        public const string DB_TABLE_INDEX_NAME_OZ_ASSET_ASSET_ID = @"IX_ASSET_ASSET_ID";
    }
}
