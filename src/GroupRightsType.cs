/// <summary>
/// Rights a player holds within a group, from none to owner.
/// </summary>
public enum GroupRightsType{
    NONE,
    OWNER,
    MODIFY,
    PLAY
}
