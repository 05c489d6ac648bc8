/*
 * User-level setting keys; the one defined key has the value 1.
 */
namespace Assets.shared.Script.user
{
    public enum UserSetting
    {
        AskForPasswordInPlayerManager = 1
    }
}
