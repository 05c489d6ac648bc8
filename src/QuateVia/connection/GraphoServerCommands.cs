/*
 * Lists the one-byte command codes that GraphoRequestPacket writes as the third header byte of
 * each request. Each value must match what the server expects for that command, and the response
 * constructor uses the command only in its log messages.
 */
namespace QuateVia.connection
{
    public enum GraphoServerCommands : byte
    {
        /// <summary>
        /// Codes fall in the ranges 0x01 to 0x09, 0x28 to 0x44 and 0x50 to 0x54, with GET_TIME at
        /// 0x7F.
        /// </summary>
        NONE = 0x00,
        GET_TIME = 0x7F, //127
        REGISTER_USER = 0x01,
        LOGIN_USER = 0x02,
        GET_AUTH_TOKEN = 0x03,
        REMOVE_REFRESH_TOKEN = 0x04,
        CHANGE_PASSWORD = 0x05,
        REQUEST_PASSWORD_EMAIL = 0x06,
        VALIDATE_PASSWORD = 0x07,
        LIST_LOGINS = 0x08,
        REMOVE_LOGINS = 0x09,
        REGISTER_PLAYER = 0x28,
        GET_PLAYERS_OF_GROUP = 0x29,
        GET_PLAYER_PROFILES = 0x2A,
        GET_GAME_STATE = 0x2B,
        SET_GAME_STATE = 0x2C,
        SEND_MINILOGS = 0x2D,
        GET_MINILOGS = 0x2E,
        ADD_PLAYERS_TO_GROUP = 0x2F,
        REMOVE_PLAYERS_FROM_GROUP = 0x30,
        VALIDATE_PLAYER_CODE = 0x31,
        DELETE_MINILOGS = 0x32,
        GET_PLAYERGROUPS = 0x33,
        ADD_PLAYERGROUP = 0x34,
        REMOVE_PLAYERGROUP = 0x35,
        FETCH_RESEARCH_CODES = 0x36,
        GET_PLAYER_TOKEN = 0x37,
        GET_PLAYERGROUPS_AND_PLAYERS = 0x38,
        GET_PLAYER_IDS_RESEARCH = 0x39,
        GET_GAME_SETTINGS = 0x3A,
        SET_GAME_SETTINGS = 0x3B,
        SHARE_PLAYERGROUP = 0x3C,
        UPDATE_PLAYERGROUP = 0x3D,
        SHARE_PLAYERS = 0x3E,
        CONFIRM_SHARE = 0x3F,
        LIST_PENDING_SHARES = 0x40,
        SET_PLAYER_PIN = 0x41,
        LIST_CREATED_SHARES = 0x42,
        RENAME_PLAYERGROUP = 0x43,
        CHANGE_PLAYER_NAME = 0x44,
        SEND_LOGS = 0x50,
        GET_LOGS = 0x51,
        GET_LOG_LINKS = 0x52,
        SEND_LOGS_V2 = 0x53,
        GET_LOGS_V2 = 0x54,
    }
}
