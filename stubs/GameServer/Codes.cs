// Stand-in for the game's server: not its code. The byte values are those of the game's
// GraphoServerCommands and GraphoStatusCode, which both sides must agree on.
namespace GameServerStandIn
{
    /// <summary>The commands that the game's connection classes send.</summary>
    public enum Command : byte
    {
        GetTime = 0x7F,
        RegisterUser = 0x01,
        LoginUser = 0x02,
        GetAuthToken = 0x03,
        RemoveRefreshToken = 0x04,
        ChangePassword = 0x05,
        RequestPasswordEmail = 0x06,
        ValidatePassword = 0x07,
        ListLogins = 0x08,
        RemoveLogins = 0x09,
        RegisterPlayer = 0x28,
        GetPlayersOfGroup = 0x29,
        GetPlayerProfiles = 0x2A,
        GetGameState = 0x2B,
        SetGameState = 0x2C,
        SendMinilogs = 0x2D,
        GetMinilogs = 0x2E,
        ValidatePlayerCode = 0x31,
        GetPlayerToken = 0x37,
        GetPlayerGroupsAndPlayers = 0x38,
        GetPlayerIDsResearch = 0x39,
        GetGameSettings = 0x3A,
        SetGameSettings = 0x3B,
        SharePlayerGroup = 0x3C,
        UpdatePlayerGroup = 0x3D,
        SharePlayers = 0x3E,
        ConfirmShare = 0x3F,
        ListPendingShares = 0x40,
        ListCreatedShares = 0x42,
        SendLogsV2 = 0x53,
        GetLogsV2 = 0x54,
    }

    /// <summary>The status byte of a reply.</summary>
    public enum Status : byte
    {
        OK = 0x01,
        UnknownFailure = 0x02,
        PasswordNotGoodEnough = 0x03,
        UserAlreadyExists = 0x04,
        InvalidAuthToken = 0x06,
        InvalidRefreshToken = 0x07,
        InvalidLogin = 0x08,
        InvalidPlayerID = 0x09,
        InsufficientRights = 0x0A,
        GameStateConflict = 0x0B,
        InvalidAuthCode = 0x11,
        BruteForceUser = 0x13,
        InvalidPlayerToken = 0x16,
        TooMuchData = 0x17,
        ExpiredPlayerToken = 0x18,
        InvalidProtocolVersion = 0x19,
        InvalidCommand = 0x1A,
        InvalidGameID = 0x1C,
        InvalidGroupName = 0x1F,
        InvalidGroupID = 0x20,
        InvalidEmail = 0x21,
    }

    /// <summary>A user's rights to a player group: the values of the game's GroupRightsType.</summary>
    public enum GroupRights
    {
        None = 0,
        Owner = 1,
        Modify = 2,
        Play = 3,
    }
}
