/*
 * Error code strings held as constants; the values don't spell out the member names, so code
 * refers to the members, and as const they are compiled into each caller.
 */
namespace Selritro.Core.Providers
{
    public static class ApiErrorCodes
    {
        public const string REQUEST_VALIDATION_FAILED = "Negan";
        public const string SERVER_COMMUNICATION_FAILED = "Tao Pai Pai";
        public const string UNKNOWN_REFRESH_TOKEN_ERROR = "Brainiac";
        public const string REFRESH_TOKEN_EMPTY = "Lobo";
        public const string DB_AUTH_TICKET_NOT_READ = "Galactus";
        public const string TOKEN_ACTIVATION_FAILED = "Harley Quinn";
    }
}
