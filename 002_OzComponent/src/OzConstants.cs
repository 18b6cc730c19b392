/*
 * Holds string values shared across the component: setting keys, resource names, OAuth request
 * parameter names, header and MIME values, and field and key names for accounts, catalogs, albums
 * and assets. Only the two const fields are compile-time constants. The rest are static fields,
 * read at run time, which could be reassigned.
 */
using System;

namespace OzComponent
{
    class OzConstants
    {
        /// <summary>
        /// A const string is copied into each caller at compile time, so changing one means
        /// rebuilding its callers.
        /// </summary>
        public const string SETTINGOZSERVERURL = "OZ_SERVER_URL";
        public const string SETTINGIMSSERVERURL = "IMS_SERVER_URL";

        public static String OZ_PASSWORD_STORE_RESOURCE_NAME = "PSX_OZ";
        public static String OZ_REFRESH_STORE_RESOURCE_NAME = "PSX_OZ_REFRESH";
        public static String OZ_USER_ID_STORE_RESOURCE_NAME = "PSX_OZ_USER_ID";

        /// <summary>
        /// One client id and secret pair for each environment named in the field.
        /// </summary>
        public static String OZ_DEVELOPMENT_CLIENT_ID = "YOUR_DEVELOPMENT_CLIENT_ID";
        public static String OZ_DEVELOPMENT_CLIENT_SECRET = "YOUR_DEVELOPMENT_CLIENT_SECRET";

        public static String OZ_STG_CLIENT_ID = "YOUR_STAGING_CLIENT_ID";
        public static String OZ_STG_CLIENT_SECRET = "YOUR_STAGING_CLIENT_SECRET";

        public static String OZ_PROD_CLIENT_ID = "YOUR_PRODUCTION_CLIENT_ID";
        public static String OZ_PROD_CLIENT_SECRET = "YOUR_PRODUCTION_CLIENT_SECRET";


        /// <summary>
        /// OAuth 2.0 authorization-code grant: "authorization_code" is the grant_type value, and
        /// the four names below are the token request's form fields.
        /// </summary>
        public static String OZ_AUTHORIZATION_TYPE = "authorization_code";
        public static String OZ_AUTHORIZATOIN_PARAMETERS_CODE = "code";
        public static String OZ_AUTHORIZATOIN_PARAMETERS_CLIENT_ID = "client_id";
        public static String OZ_AUTHORIZATOIN_PARAMETERS_CLIENT_SECRET = "client_secret";
        public static String OZ_AUTHORIZATOIN_PARAMETERS_GRANT_TYPE = "grant_type";

        /// <summary>
        /// The scheme word GetHTTPClient puts before the access token in the Authorization header.
        /// </summary>
        public static String HTTP_HEADER_AUTHORIZATOIN_BEARER = "Bearer";
        /// <summary>
        /// The Content-Type MakeHttpCall gives the body in PUT upload steps 2 to 5.
        /// </summary>
        public static String IMAGE_MIME_TYPE_JPG_DESC = "image/jpeg";
        /// <summary>
        /// The vault resource (and user) under which the social network's token is kept.
        /// </summary>
        public static String FACEBOOK_ACCESSTOKEN_RESOURCE = "FacebookInApp";
        /// <summary>
        /// Token field names as they appear in an OAuth 2.0 token response.
        /// </summary>
        public static String AUTHENTICATION_ACCESS_TOKEN = "access_token";
        public static String AUTHENTICATION_REFRESH_TOKEN = "refresh_token";




        /// <summary>
        /// The plain and KEY_ account names differ for name and id ("name" vs "fullName", "userId"
        /// vs "accountId"), but both use "email".
        /// </summary>
        public static String ACCOUNT_INFO_FIRST_NAME = "first_name";
        public static String ACCOUNT_INFO_FULL_NAME = "name";

        public static String ACCOUNT_INFO_ACCOUNT_ID = "userId";
        public static String ACCOUNT_INFO_EMAIL = "email";

        public static String ACCOUNT_INFO_KEY_FULL_NAME = "fullName";
        public static String ACCOUNT_INFO_KEY_ACCOUNT_ID = "accountId";
        public static String ACCOUNT_INFO_KEY_EMAIL = "email";

        /// <summary>
        /// Catalogs, albums and assets follow one pattern: the plain name holds "_id" for the id
        /// while the KEY_ name holds "id", and created and updated read the same in both.
        /// </summary>
        public static String CATALOG_INFO_CATALOG_GROUP = "catalogs";
        public static String CATALOG_INFO_CATALOG_ID = "_id";
        public static String CATALOG_INFO_CATALOG_NAME = "name";
        public static String CATALOG_INFO_CATALOG_SUBTYPE = "subtype";
        public static String CATALOG_INFO_CATALOG_CREATED = "created";
        public static String CATALOG_INFO_CATALOG_UPDATED = "updated";

        public static String CATALOG_INFO_KEY_CATALOG_ID = "id";
        public static String CATALOG_INFO_KEY_CATALOG_CREATED = "created";
        public static String CATALOG_INFO_KEY_CATALOG_UPDATED = "updated";

        public static String ALBUM_INFO_ALBUM_GROUP = "albums";
        public static String ALBUM_INFO_ALBUM_ID = "_id";
        public static String ALBUM_INFO_ALBUM_NAME = "name";
        public static String ALBUM_INFO_ALBUM_CREATED_TIME = "created";
        public static String ALBUM_INFO_ALBUM_UPDATED_TIME = "updated";
        public static String ALBUM_INFO_ALBUM_LINKS = "links";
        /// <summary>
        /// Here the plain name reads "total_count" while its KEY_ counterpart reads "count".
        /// </summary>
        public static String ALBUM_INFO_ASSET_COUNT = "total_count";

        public static String ALBUM_INFO_KEY_ALBUM_ID = "id";
        public static String ALBUM_INFO_KEY_ALBUM_NAME = "name";
        public static String ALBUM_INFO_KEY_ALBUM_CREATED_TIME = "created";
        public static String ALBUM_INFO_KEY_ALBUM_UPDATED_TIME = "updated";
        public static String ALBUM_INFO_KEY_ALBUM_ASSET_NEXT_URL = "asset_next_url";
        public static String ALBUM_INFO_KEY_ASSET_COUNT = "count";

        public static String ASSET_INFO_ASSET_GROUP = "assets";
        public static String ASSET_INFO_ASSET_ID = "_id";
        public static String ASSET_INFO_ASSET_SUBTYPE = "subtype";
        public static String ASSET_INFO_ASSET_CREATED_TIME = "created";
        public static String ASSET_INFO_ASSET_UPDATED_TIME = "updated";
        public static String ASSET_INFO_ASSET_LINKS = "links";
        public static String ASSET_INFO_ASSET_PAYLOAD = "payload";
        public static String ASSET_INFO_ASSET_HEIGHT = "height";
        public static String ASSET_INFO_ASSET_WIDTH = "width";

        /// <summary>
        /// These are link relation paths. The rendition ones end in 1024, 144h and thumbnail2x, the
        /// same tokens as the KEY_ link names below and the X-Rendition-Type values MakeHttpCall
        /// sends.
        /// </summary>
        public static String ASSET_INFO_ASSET_LINKS_FIRST_REVISION = "/rels/first_revision";
        public static String ASSET_INFO_ASSET_LINKS_LATEST_REVISION = "/rels/latest_revision";
        public static String ASSET_INFO_ASSET_LINKS_RENDITION_1024 = "/rels/rendition_type/1024";
        public static String ASSET_INFO_ASSET_LINKS_RENDITION_144 = "/rels/rendition_type/144h";
        public static String ASSET_INFO_ASSET_LINKS_DNG_2048 = "/rels/proxy_type/2048";
        public static String ASSET_INFO_ASSET_LINKS_RENDITION_2X = "/rels/rendition_type/thumbnail2x";
        public static String ASSET_INFO_ASSET_LINKS_MASTER = "/rels/master";
        public static String ASSET_INFO_ASSET_LINKS_SELF = "self";
        public static String ASSET_INFO_ASSET_LINKS_HREF = "href";

        public static String ASSET_INFO_KEY_ASSET_ID = "id";
        /// <summary>
        /// ASSET_INFO_LINKS, ASSET_INFO_ASSET_LINKS and ASSET_INFO_KEY_ASSET_LINKS all hold
        /// "links", so any of them matches the same key.
        /// </summary>
        public static String ASSET_INFO_LINKS = "links";
        public static String ASSET_INFO_KEY_ASSET_SUBTYPE = "subtype";
        public static String ASSET_INFO_KEY_ASSET_CREATED_TIME = "created";
        public static String ASSET_INFO_KEY_ASSET_UPDATED_TIME = "updated";
        public static String ASSET_INFO_KEY_ASSET_LINKS = "links";
        /// <summary>
        /// The KEY_ link names drop the "/rels/..." prefix and keep the last segment, so
        /// "/rels/first_revision" becomes "first_revision".
        /// </summary>
        public static String ASSET_INFO_KEY_ASSET_LINKS_FIRST_REVISION = "first_revision";
        public static String ASSET_INFO_KEY_ASSET_LINKS_LATEST_REVISION = "latest_revision";
        public static String ASSET_INFO_KEY_ASSET_LINKS_RENDITION_1024 = "1024";
        public static String ASSET_INFO_KEY_ASSET_LINKS_RENDITION_144 = "144h";
        public static String ASSET_INFO_KEY_ASSET_LINKS_RENDITION_2X = "thumbnail2x";
        public static String ASSET_INFO_KEY_ASSET_LINKS_MASTER = "master";
        public static String ASSET_INFO_KEY_ASSET_LINKS_SELF = "self";
        /// <summary>
        /// Height and width read the same in plain and KEY_ form.
        /// </summary>
        public static String ASSET_INFO_KEY_ASSET_HEIGHT = "height";
        public static String ASSET_INFO_KEY_ASSET_WIDTH = "width";

    }
}
