/*
 * Login screens numbered from 1, so zero matches no screen.
 */
namespace QuateVia.login
{
    public enum LoginScreens
    {
        RegisterUser = 1, LoginUser = 2, ForgotPassword = 3, changePassword = 4, eula = 5, intro = 6
    }
}
