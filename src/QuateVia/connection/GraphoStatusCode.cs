/*
 * Lists the status codes that GraphoResponsePacket reads from the third header byte of each reply
 * into serverResult; the byte values must match the server's.
 */
namespace QuateVia.connection
{
    public enum GraphoStatusCode:byte
    {
        /// <summary>
        /// Zero is also the value serverResult keeps when a response has no bytes, since parsing
        /// stops before the status is read.
        /// </summary>
        NoConnection = 0x00,
        OK = 0x01,
        UnknownFailure = 0x02,
        PasswordNotGoodEnough = 0x03,
        UserAlreadyExists = 0x04,
        UserNotActive = 0x05,
        InvalidAuthToken = 0x06,
        InvalidRefreshToken = 0x07,
        InvalidLogin = 0x08,
        InvalidPlayerID = 0x09,
        InsufficientRights = 0x0A,
        GameStateConflict = 0x0B,
        GameStateIncompatible = 0x0C,
        PasswordOkRequireChange = 0x0D,
        PasswordAbuse = 0x0E,
        UnknownLogSender = 0x0F,
        IOException = 0x10,
        InvalidAuthCode = 0x11,
        BruteForceIP = 0x12,
        BruteForceUser = 0x13,
        NoNeedToDownloadLogs = 0x14,
        NoNewPlayerData = 0x15,
        InvalidPlayerToken = 0x16,
        TooMuchData = 0x17,
        ExpiredPlayerToken = 0x18,
        InvalidProtocolVersion = 0x19,
        InvalidCommand = 0x1A,
        TokenError = 0x1B,
        InvalidGameID = 0x1C,
        InvalidUserID = 0x1D,
        InternalServerError = 0x1E,
        InvalidGroupName = 0x1F,
        InvalidGroupID= 0x20,
        InvalidEmail= 0x21,
        Canceled = 0xFF,
    }
}
