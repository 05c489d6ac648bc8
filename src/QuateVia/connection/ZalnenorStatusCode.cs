/*
 * Byte result codes for server replies: OK is 1 while 0 means no connection, so a default zero
 * value never reads as success; the other failure codes run on in sequence up to 33.
 */
namespace QuateVia.connection
{
    public enum ZalnenorStatusCode : byte
    {
        NoConnection = 0,
        OK = 1,
        UnknownFailure = 2,
        PasswordNotGoodEnough = 3,
        UserAlreadyExists = 4,
        UserNotActive = 5,
        InvalidAuthToken = 6,
        InvalidRefreshToken = 7,
        InvalidLogin = 8,
        InvalidPlayerID = 9,
        InsufficientRights = 10,
        GameStateConflict = 11,
        GameStateIncompatible = 12,
        PasswordOkRequireChange = 13,
        PasswordAbuse = 14,
        UnknownLogSender = 15,
        IOException = 16,
        InvalidAuthCode = 17,
        BruteForceIP = 18,
        BruteForceUser = 19,
        NoNeedToDownloadLogs = 20,
        NoNewPlayerData = 21,
        InvalidPlayerToken = 22,
        TooMuchData = 23,
        ExpiredPlayerToken = 24,
        InvalidProtocolVersion = 25,
        InvalidCommand = 26,
        TokenError = 27,
        InvalidGameID = 28,
        InvalidUserID = 29,
        InternalServerError = 30,
        InvalidGroupName = 31,
        InvalidGroupID = 32,
        InvalidEmail = 33,
        /// <summary>
        /// Canceled sits at 255, the byte maximum, apart from the consecutive codes 0 to 33.
        /// </summary>
        Canceled = 255,
    }
}
