/*
 * Error message identifiers as lowercase snake_case string constants, one per condition. Each is a
 * const, so its text is copied into every assembly that references it when that assembly is
 * compiled; a changed value reaches other assemblies only after they are rebuilt.
 * TOKEN_ACTIVATION_FAILED shares its name with a member of ApiErrorCodes but holds a different
 * value, so qualify it by class name when both classes are in scope.
 */
namespace Selritro.Core.Providers
{
    public static class ApiErrorMessage
    {
        public const string BAD_REQUEST = "bad_request";
        public const string COMIC_NOT_IN_EDITION = "comic_not_in_edition";
        public const string FORBIDDEN = "fobidden";
        public const string INTERNAL_SERVER_ERROR = "internal_server_error";
        public const string INVALID_CLIENT_ID = "invalid_clientid";
        public const string INVALID_CLIENT_SECRET = "invalid_clientsecret";
        public const string INVALID_DEVICE_ID = "invalid_deviceid";
        public const string INVALID_GRANT = "invalid_grant";
        public const string TOKEN_ACTIVATION_FAILED = "token_activation_failed";
        public const string LIST_INVALID_TITLE = "list_invalid_title";
        public const string LIST_EMPTY = "list_empty";
        public const string NOT_ALLOWED = "not_allowed";
        public const string USER_EDITION_NOT_OWNED = "user_edition_not_owned";
        public const string NOT_FOUND = "not_found";
        public const string NOT_IMPLEMENTED = "not_implemented";
        public const string OWNER_CREDENTIALS_ERROR = "owner_credentials_error";
        public const string SERVER_MAINTENANCE = "server_maintenance";
        public const string UNAUTHORIZED = "unauthorized";
        public const string USER_EMPTY_NAME = "user_empty_name";
        public const string VALIDATION_ERROR = "validation_error";
    }
}
