/*
 * Byte codes for client-server commands, grouped into ranges: account and login commands from 1 to
 * 9, player, group, game state and share commands from 40 to 67, and log commands from 80 to 84,
 * with NONE as zero.
 */
namespace QuateVia.connection
{
    public enum ZalnenorServerCommands : byte
    {
        NONE = 0x00,
        /// <summary>
        /// 0x7F is 127, above every other code here, so it stays apart from all the grouped ranges.
        /// </summary>
        GET_TIME = 0x7F, // special command used when client has no connection to server.

        REGISTER_USER = 0x01,
        LOGIN_USER = 0x02,
        GET_AUTH_TOKEN = 0x03,
        REMOVE_REFRESH_TOKEN = 0x04,
        CHANGE_PASSWORD = 0x05,
        REQUEST_PASSWORD_EMAIL = 0x06,
        VALIDATE_PASSWORD = 0x07,
        LIST_LOGINS = 0x08,
        REMOVE_LOGINS = 0x09,

        REGISTER_PLAYER = 40,
        GET_PLAYERS_OF_GROUP = 41,
        GET_PLAYER_PROFILES = 42, // request + response
        GET_GAME_STATE = 43,
        SET_GAME_STATE = 44,
        SEND_MINILOGS = 45,
        GET_MINILOGS = 46,
        ADD_PLAYERS_TO_GROUP = 47,
        REMOVE_PLAYERS_FROM_GROUP = 48,
        VALIDATE_PLAYER_CODE = 49,
        DELETE_MINILOGS = 50,
        GET_PLAYERGROUPS = 51,
        ADD_PLAYERGROUP = 52,
        REMOVE_PLAYERGROUP = 53,
        FETCH_RESEARCH_CODES = 54,
        GET_PLAYER_TOKEN = 55,
        GET_PLAYERGROUPS_AND_PLAYERS = 56,
        GET_PLAYER_IDS_RESEARCH = 57,
        GET_GAME_SETTINGS = 58,
        SET_GAME_SETTINGS = 59,
        SHARE_PLAYERGROUP = 60,
        UPDATE_PLAYERGROUP = 61,
        SHARE_PLAYERS = 62,
        CONFIRM_SHARE = 63,
        LIST_PENDING_SHARES = 64,
        SET_PLAYER_PIN = 65,
        LIST_CREATED_SHARES = 66,
        RENAME_PLAYERGROUP = 67,

        SEND_LOGS = 80,
        GET_LOGS = 81,
        GET_LOG_LINKS = 82,
        /// <summary>
        /// The V2 log commands get their own codes, 83 and 84, next to 80 and 81 rather than
        /// replacing them, so both sets remain separate values.
        /// </summary>
        SEND_LOGS_V2 = 83,
        GET_LOGS_V2 = 84,
    }
}
