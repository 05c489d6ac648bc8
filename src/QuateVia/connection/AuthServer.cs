/*
 * Wraps the client's calls to the authentication server. Each request method builds a
 * GraphoRequestPacket with its parameters in a fixed order and passes it to Send. Its response
 * handler turns the returned status into a result for the caller's callback, mostly delivered on
 * the main thread through Loom. A single static instance, replaced by CreateNewInstance, is what
 * the static properties read. Login and registration write users and tokens into UserHandler.
 * CheckAuth, GetAuthToken and HandleRelog form a chain that makes sure a user has an auth token:
 * they try the stored refresh token first and fall back to a password prompt, and authCheckCount
 * caps how many checks may run before a reset.
 */
using QuateVia.ui.menus;
using QuateVia.user;
using System;
using System.Collections.Generic;
using UnityEngine;
using Localization;

namespace QuateVia.connection {
    /// <summary>
    /// Connection to the authentication server: registration, logins, tokens and passwords.
    /// </summary>
    public class AuthServer : GraphoServerConnection {

        /// <summary>
        /// Current instance; every static accessor reads it, CreateNewInstance replaces it and
        /// ShutDown clears it.
        /// </summary>
        private static AuthServer connection;

        /// <summary>
        /// Counts CheckAuth calls since the last reset. AuthSuccess resets it, and so does a
        /// missing response in GetAuthToken. More than ten checks in a row without either makes
        /// CheckAuth throw.
        /// </summary>
        private int authCheckCount;

        /// <summary>
        /// Called by InvokeLogoutListener; it may be left null.
        /// </summary>
        public DefaultDelegate logoutListener;

        protected override int ProtocolVersion {
            get {
                return 4;
            }
        }

        public static AuthServer Instance {
            get {
                return connection;
            }
        }

        public static bool hasInstance {
            get {
                return connection != null;
            }
        }

        /// <summary>
        /// False when no instance exists, so callers can check reachability without touching a null
        /// Instance.
        /// </summary>
        public static bool ConnectionAvailable {
            get {
                return connection != null && connection.ServerConnectionAvailable;
            }
        }

        public static bool InstanceProcessing {
            get {
                return connection != null && connection.IsProcessing;
            }
        }

        /// <summary>
        /// Replaces the current instance. A previous one is shut down and waited on first, so its
        /// queued calls finish before the static reference moves. Config and server settings are
        /// assigned before SetupConnection runs.
        /// </summary>
        public static void CreateNewInstance(LaunchConfig config) {
            if (connection != null) {
                connection.ShutDownAndWaitToFinish();
            }
            ErrorLog.LogWithoutConsole("Creating auth server instance to " + config.AuthServerSettings.ServerURL + ", server game ID " + config.gameID);
            connection = new AuthServer();
            connection.config = config;
            connection.serverSettings = config.AuthServerSettings;
            SetupConnection(connection);
        }

        /// <summary>
        /// Registers a new account, sending email, password, key and locale in that order. A
        /// missing response maps to connectiondown, the recognised failure statuses map to their
        /// own results and any other status maps to otherfailure. On OK the user is added, saved to
        /// file and selected before the callback is queued.
        /// </summary>
        public void RegisterUser(string email, string password, RegisterUserCallback callback) {
            GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.REGISTER_USER);
            packet.AddParameter(email);
            packet.AddParameter(password);
            packet.AddParameter("REGISTRATION_KEY_PLACEHOLDER");
            packet.AddParameter(config.Locale.ToString());
            Send(null, packet, (GraphoResponsePacket response, GraphoStatusCode serverResult) => {
                if (response == null) {
                    Loom.QueueOnMainThread(() => callback(RegisterUserResult.connectiondown));
                    return;
                }
                if (serverResult != GraphoStatusCode.OK) {
                    if (serverResult == GraphoStatusCode.UserAlreadyExists) {
                        Loom.QueueOnMainThread(() => callback(RegisterUserResult.userexists));
                    } else if (serverResult == GraphoStatusCode.PasswordNotGoodEnough) {
                        Loom.QueueOnMainThread(() => callback(RegisterUserResult.passwordbad));
                    } else if (serverResult == GraphoStatusCode.InvalidLogin) {
                        Loom.QueueOnMainThread(() => callback(RegisterUserResult.usernamebad));
                    } else if (serverResult == GraphoStatusCode.BruteForceIP || serverResult == GraphoStatusCode.BruteForceUser) {
                        Loom.QueueOnMainThread(() => callback(RegisterUserResult.bruteforced));
                    } else {
                        Loom.QueueOnMainThread(() => callback(RegisterUserResult.otherfailure));
                    }
                    return;
                }
                // On success, the new user's ID is the first response parameter.
                long userId = response.GetNextParameter<long>();
                User user = new User(userId, email);
                UserHandler.Instance.AddUser(user);
                UserHandler.Instance.SaveToFile();
                UserHandler.Instance.SelectUser(userId);
                Loom.QueueOnMainThread(() => callback(RegisterUserResult.succeeded));
            }, 100f, 0, true);
        }

        /// <summary>
        /// Logs in with a password and stores the returned tokens on the matching local user. On
        /// success the response holds user ID, refresh token and auth token, read in that order. A
        /// permanent login also saves the user for auto-login. PasswordOkRequireChange is stored
        /// exactly like OK, but it is passed through to the callback so the caller can ask for a
        /// new password.
        /// </summary>
        public void LoginWithPassword(string userName, string password, string deviceID, bool permanentLogin, LoginCallback callback) {
            GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.LOGIN_USER);
            packet.AddParameter(userName);
            packet.AddParameter(password);
            packet.AddParameter(deviceID);
            packet.AddParameter(permanentLogin);
            packet.AddParameter((long)config.gameID);
            packet.AddParameter(config.GameName);
            Send(null, packet, (GraphoResponsePacket response, GraphoStatusCode serverResult) => {
                // A missing response and a default status both count as no connection.
                if (response == null || serverResult == default(GraphoStatusCode)) {
                    Loom.QueueOnMainThread(() => callback(GraphoStatusCode.NoConnection, 0L));
                    return;
                }
                // For PasswordAbuse the response carries the seconds until another attempt is
                // allowed; the callback gets them as its second argument.
                if (serverResult == GraphoStatusCode.PasswordAbuse) {
                    long secondsLeft = response.GetNextParameter<long>();
                    Loom.QueueOnMainThread(() => callback(serverResult, secondsLeft));
                    return;
                }
                if (serverResult != GraphoStatusCode.OK && serverResult != GraphoStatusCode.PasswordOkRequireChange) {
                    Loom.QueueOnMainThread(() => callback(serverResult, 0L));
                    return;
                }
                long userId = -1L;
                if (serverResult == GraphoStatusCode.OK || serverResult == GraphoStatusCode.PasswordOkRequireChange) {
                    userId = response.GetNextParameter<long>();
                }
                // Looks the user up by ID first, then by name. A user found by ID under a
                // different name has its name updated. A user found by name under a different ID
                // is dropped and a new one is made: a stored user with the same name but ID 5,
                // logging in as ID 7, gives a new user 7.
                User user = UserHandler.Instance.GetUser(userId);
                if (user == null) {
                    user = UserHandler.Instance.FindUser(userName);
                }
                if (user != null) {
                    if (user.UserName != userName) {
                        Debug.LogWarning("Found user with same ID but different email");
                        user.UserName = userName;
                    }
                    if (user.UserID != userId) {
                        Debug.LogWarning("Found user with same email address but different ID");
                        user = null;
                    }
                }
                if (user == null) {
                    user = new User(userId, userName);
                    UserHandler.Instance.AddUser(user);
                    UserHandler.Instance.SaveToFile();
                }
                // The refresh token must be read before the auth token to keep the response order.
                string refreshToken = response.GetNextParameter<string>();
                user.RefreshToken = refreshToken;
                user.deviceName = deviceID;
                if (permanentLogin) {
                    UserHandler.Instance.SaveAutoLogin(user);
                    UserHandler.Instance.SaveToFile();
                }
                user.AuthToken = response.GetNextParameter<string>();
                UserHandler.Instance.SelectUser(userId);
                if (serverResult == GraphoStatusCode.PasswordOkRequireChange) {
                    Loom.QueueOnMainThread(() => callback(serverResult, 0L));
                } else {
                    Loom.QueueOnMainThread(() => callback(GraphoStatusCode.OK, 0L));
                }
            }, 20f, 0, true);
        }

        /// <summary>
        /// Calls the logout listener only when one is set.
        /// </summary>
        internal void InvokeLogoutListener() {
            if (logoutListener != null) {
                logoutListener();
            }
        }

        /// <summary>
        /// Makes sure the user has an auth token and reports the outcome through listener. A token
        /// of length zero or one counts as missing. A null refresh token then fails at once with
        /// InvalidRefreshToken; otherwise GetAuthToken fetches a token. The eleventh call without a
        /// counter reset throws InvalidOperationException.
        /// </summary>
        internal void CheckAuth(User user, AuthListener listener) {
            if (++authCheckCount > 10) {
                throw new InvalidOperationException("Too many auth retries!");
            }
            if (user.AuthToken == null || user.AuthToken.Length <= 1) {
                if (user.RefreshToken == null) {
                    listener(GraphoStatusCode.InvalidRefreshToken);
                    return;
                }
                GetAuthToken(user, listener);
            } else {
                listener(GraphoStatusCode.OK);
            }
        }

        /// <summary>
        /// Trades the user's refresh token for a new auth token. Without a connection the listener
        /// gets NoConnection at once. An empty or missing refresh token, or one the server rejects,
        /// leads to HandleRelog. The listener is called straight from the Send handler rather than
        /// queued through Loom.
        /// </summary>
        internal void GetAuthToken(User user, AuthListener listener) {
            if (!ServerConnectionAvailable) {
                listener(GraphoStatusCode.NoConnection);
                return;
            }
            if (Game.IsDebugBuild) {
                Debug.Log("Get auth token");
            }
            if (user.RefreshToken == null || user.RefreshToken.Length <= 0) {
                Debug.LogWarning("No refresh token");
                HandleRelog(user, listener);
                return;
            }
            GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.GET_AUTH_TOKEN);
            packet.AddParameter(user.RefreshToken);
            packet.AddParameter((long)config.gameID);
            Send(null, packet, (GraphoResponsePacket response, GraphoStatusCode serverResult) => {
                if (response == null || serverResult == default(GraphoStatusCode)) {
                    // Resetting here keeps repeated offline checks from reaching the CheckAuth
                    // limit.
                    authCheckCount = 0;
                    listener(GraphoStatusCode.NoConnection);
                    return;
                }
                if (serverResult != GraphoStatusCode.OK) {
                    Debug.Log("Could not get auth token " + serverResult);
                    if (serverResult == GraphoStatusCode.InvalidRefreshToken) {
                        Debug.LogWarning("Invalid refresh token");
                        HandleRelog(user, listener);
                        return;
                    }
                    // Other failure statuses reach the listener unchanged.
                    listener(serverResult);
                    return;
                }
                user.AuthToken = response.GetNextParameter<string>();
                Debug.Log("Auth token fetched");
                listener(GraphoStatusCode.OK);
            }, 20f, 0, true);
        }

        /// <summary>
        /// Asks the user for the password again and logs in with it.
        /// </summary>
        private void HandleRelog(User user, AuthListener listener) {
            Debug.Log("User " + user.UserName + " needs to relog with password");
            // Records whether the user held the saved auto-login, so the relog keeps the same
            // permanence. The saved auto-login is then removed before the prompt, even if the
            // prompt is later canceled.
            var autoLogin = UserHandler.Instance.autoLoginManager.GetAutoLogin();
            bool permanent = autoLogin != null && autoLogin.userID == user.UserID;
            UserHandler.Instance.RemoveAutoLogin(false);
            // The dialog work runs on the main thread. Any progress dialog is hidden while the
            // password field is shown and restored once it closes.
            Loom.QueueOnMainThread(() => {
                ProgressDialogUI.HideDialog();
                MenuManager.Instance.ShowTextFieldDialog(Language.Get("general_enter_password", null), Language.Get("loginscreen_passfield", "Servers"), (bool canceled, string password) => {
                    ProgressDialogUI.RestoreDialog();
                    // Canceling reports InvalidRefreshToken to the listener that started the
                    // check.
                    if (canceled) {
                        Debug.LogWarning("Relogging canceled");
                        listener(GraphoStatusCode.InvalidRefreshToken);
                    } else {
                        Debug.Log("Attempting to relog");
                        // A progress dialog is shown only when none is visible, and only that
                        // dialog is closed when the login returns.
                        bool existingDialog = ProgressDialogUI.progressDialogVisible;
                        if (!existingDialog) {
                            ProgressDialogUI.ShowProgressDialog(null, true, false);
                        }
                        QueueNetworkCall(() => {
                            LoginWithPassword(user.UserName, password, Ekapeli.deviceName, permanent, (GraphoStatusCode result, long secondsLeftToLoginAgain) => {
                                if (!existingDialog) {
                                    ProgressDialogUI.CloseProgressDialog();
                                }
                                // Both login successes count as OK for the listener; every other
                                // result, including no connection, becomes InvalidRefreshToken.
                                if (result == GraphoStatusCode.OK || result == GraphoStatusCode.PasswordOkRequireChange) {
                                    Debug.Log("Relogging succeeded");
                                    listener(GraphoStatusCode.OK);
                                } else {
                                    Debug.LogWarning("Relogging failed " + result);
                                    listener(GraphoStatusCode.InvalidRefreshToken);
                                }
                            });
                        }, 10d);
                    }
                }).IsPassword = true;
            });
        }

        /// <summary>
        /// Asks the server to drop the user's refresh token and throws ArgumentException if the
        /// user has none. Any response, whatever its status, resets the auth check counter and is
        /// passed to the callback. No response gives NoConnection.
        /// </summary>
        internal void RemoveRefreshToken(User user, RemoveRefreshTokenCallback callback) {
            if (string.IsNullOrEmpty(user.RefreshToken)) {
                throw new ArgumentException("No refresh token on user " + user.UserID);
            }
            GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.REMOVE_REFRESH_TOKEN);
            packet.AddParameter(user.AuthToken);
            packet.AddParameter(user.RefreshToken);
            Send(user, packet, (GraphoResponsePacket response, GraphoStatusCode serverResult) => {
                if (response == null || serverResult == default(GraphoStatusCode)) {
                    Loom.QueueOnMainThread(() => callback(user, GraphoStatusCode.NoConnection));
                    return;
                }
                AuthSuccess();
                Loom.QueueOnMainThread(() => callback(user, serverResult));
            }, 100f, 0, true);
        }

        /// <summary>
        /// Fetches the user's saved logins. It needs a refresh token on the user, though only the
        /// auth token is sent. The response starts with a count followed by five fields per login,
        /// read in the order below, so a count of 2 means ten more parameters.
        /// </summary>
        internal void ListLogins(User user, ListLoginsCallback callback) {
            if (string.IsNullOrEmpty(user.RefreshToken)) {
                throw new ArgumentException("No refresh token on user " + user.UserID);
            }
            GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.LIST_LOGINS);
            packet.AddParameter(user.AuthToken);
            Send(user, packet, (GraphoResponsePacket response, GraphoStatusCode serverResult) => {
                if (response == null || serverResult == default(GraphoStatusCode)) {
                    Loom.QueueOnMainThread(() => callback(user, GraphoStatusCode.NoConnection, null));
                    return;
                }
                AuthSuccess();
                int count = response.GetNextParameter<int>();
                List<SavedLogin> logins = new List<SavedLogin>();
                for (int i = 0; i < count; i++) {
                    SavedLogin login = new SavedLogin();
                    login.deviceName = response.GetNextParameter<string>();
                    login.loginDate = response.GetNextParameter<DateTime>();
                    login.lastAccessDate = response.GetNextParameter<DateTime>();
                    login.loginInfo = response.GetNextParameter<string>();
                    login.location = response.GetNextParameter<string>();
                    logins.Add(login);
                }
                Loom.QueueOnMainThread(() => callback(user, serverResult, logins));
            }, 100f, 0, true);
        }

        /// <summary>
        /// Removes the given logins on the server. Each login is named by its device name and login
        /// date, sent after the count. Three logins therefore add a count and six values after the
        /// auth token.
        /// </summary>
        internal void RemoveLogins(User user, List<SavedLogin> logins, RemoveLoginCallback callback) {
            if (string.IsNullOrEmpty(user.RefreshToken)) {
                throw new ArgumentException("No refresh token on user " + user.UserID);
            }
            GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.REMOVE_LOGINS);
            packet.AddParameter(user.AuthToken);
            packet.AddParameter(logins.Count);
            foreach (SavedLogin login in logins) {
                packet.AddParameter(login.deviceName);
                packet.AddParameter(login.loginDate);
            }
            Send(user, packet, (GraphoResponsePacket response, GraphoStatusCode serverResult) => {
                if (response == null || serverResult == default(GraphoStatusCode)) {
                    Loom.QueueOnMainThread(() => callback(user, GraphoStatusCode.NoConnection));
                    return;
                }
                AuthSuccess();
                Loom.QueueOnMainThread(() => callback(user, serverResult));
            }, 100f, 0, true);
        }

        /// <summary>
        /// Changes the password, sending the new one before the current one. InvalidLogin maps to
        /// oldPasswordFailure and PasswordNotGoodEnough to passwordNotComplexEnough. Any other
        /// non-OK status gives otherfailure.
        /// </summary>
        public void ChangePassword(User user, string currentPassword, string newPassword, bool logOutDevices, ChangePasswordCallback callback) {
            GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.CHANGE_PASSWORD);
            packet.AddParameter(user.AuthToken);
            packet.AddParameter(newPassword);
            packet.AddParameter(currentPassword);
            packet.AddParameter(logOutDevices);
            Send(user, packet, (GraphoResponsePacket response, GraphoStatusCode serverResult) => {
                if (response == null) {
                    Loom.QueueOnMainThread(() => callback(ChangePasswordResult.connectiondown));
                    return;
                }
                if (serverResult == GraphoStatusCode.InvalidLogin) {
                    Loom.QueueOnMainThread(() => callback(ChangePasswordResult.oldPasswordFailure));
                    return;
                }
                if (serverResult == GraphoStatusCode.PasswordNotGoodEnough) {
                    Loom.QueueOnMainThread(() => callback(ChangePasswordResult.passwordNotComplexEnough));
                    return;
                }
                if (serverResult != GraphoStatusCode.OK) {
                    Loom.QueueOnMainThread(() => callback(ChangePasswordResult.otherfailure));
                    return;
                }
                Loom.QueueOnMainThread(() => callback(ChangePasswordResult.succeeded));
            }, 100f, 0, true);
        }

        /// <summary>
        /// Requests a password email for the address, in the configured locale. Only OK is success;
        /// any other status is otherfailure, and a missing response is connectiondown.
        /// </summary>
        public void RequestNewPasswordToEmail(string email, RequestPasswordCallback callback) {
            GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.REQUEST_PASSWORD_EMAIL);
            packet.AddParameter(email);
            packet.AddParameter(config.Locale.ToString());
            Send(null, packet, (GraphoResponsePacket response, GraphoStatusCode serverResult) => {
                if (response == null) {
                    Loom.QueueOnMainThread(() => callback(RequestPasswordResult.connectiondown));
                    return;
                }
                if (serverResult != GraphoStatusCode.OK) {
                    Loom.QueueOnMainThread(() => callback(RequestPasswordResult.otherfailure));
                    return;
                }
                Loom.QueueOnMainThread(() => callback(RequestPasswordResult.succeeded));
            }, 100f, 0, true);
        }

        /// <summary>
        /// Checks a password for the logged-in user. InvalidLogin gives passwordwrong, and any
        /// other non-OK status is reported as connectiondown, the same as a missing response.
        /// </summary>
        public void VerifyPassword(User user, string password, VerifyPasswordCallback callback) {
            GraphoRequestPacket packet = new GraphoRequestPacket(GraphoServerCommands.VALIDATE_PASSWORD);
            packet.AddParameter(user.AuthToken);
            packet.AddParameter(password);
            Send(user, packet, (GraphoResponsePacket response, GraphoStatusCode serverResult) => {
                if (response == null) {
                    Loom.QueueOnMainThread(() => callback(VerifyPasswordResult.connectiondown));
                    return;
                }
                if (serverResult == GraphoStatusCode.InvalidLogin) {
                    Loom.QueueOnMainThread(() => callback(VerifyPasswordResult.passwordwrong));
                    return;
                }
                if (serverResult != GraphoStatusCode.OK) {
                    Loom.QueueOnMainThread(() => callback(VerifyPasswordResult.connectiondown));
                    return;
                }
                Loom.QueueOnMainThread(() => callback(VerifyPasswordResult.passwordok));
            }, 100f, 0, true);
        }

        /// <summary>
        /// Resets the auth check counter. It is called on each response to an authenticated listing
        /// or removal call, so the CheckAuth limit only counts checks with none of those in
        /// between.
        /// </summary>
        public void AuthSuccess() {
            authCheckCount = 0;
        }

        /// <summary>
        /// Only clears the static instance, so Instance and the static checks report no connection
        /// afterwards.
        /// </summary>
        public override void ShutDown() {
            connection = null;
        }

        /// <summary>
        /// Receives the final status of CheckAuth, GetAuthToken or HandleRelog.
        /// </summary>
        internal delegate void AuthListener(GraphoStatusCode result);

        public delegate void ChangePasswordCallback(ChangePasswordResult result);

        public enum ChangePasswordResult {
            succeeded = 0,
            connectiondown = 1,
            passwordNotComplexEnough = 2,
            otherfailure = 3,
            oldPasswordFailure = 4,
        }

        public delegate void ListLoginsCallback(User user, GraphoStatusCode result, List<SavedLogin> logins);

        /// <summary>
        /// secondsLeftToLoginAgain carries a server value only for PasswordAbuse and is 0 in every
        /// other case.
        /// </summary>
        public delegate void LoginCallback(GraphoStatusCode result, long secondsLeftToLoginAgain);

        public delegate void RegisterUserCallback(RegisterUserResult result);

        public enum RegisterUserResult {
            succeeded = 0,
            connectiondown = 1,
            userexists = 2,
            passwordbad = 3,
            usernamebad = 4,
            bruteforced = 5,
            otherfailure = 6,
        }

        public delegate void RemoveLoginCallback(User user, GraphoStatusCode result);

        public delegate void RemoveRefreshTokenCallback(User user, GraphoStatusCode result);

        public delegate void RequestPasswordCallback(RequestPasswordResult result);

        public enum RequestPasswordResult {
            succeeded = 0,
            connectiondown = 1,
            otherfailure = 2,
        }

        /// <summary>
        /// One saved login of the user on some device.
        /// </summary>
        public struct SavedLogin {
            /// <summary>
            /// deviceName and loginDate together are what RemoveLogins sends back to name a login.
            /// </summary>
            public string deviceName;
            public DateTime loginDate;
            public DateTime lastAccessDate;
            public string loginInfo;
            public string location;
        }

        public delegate void VerifyPasswordCallback(VerifyPasswordResult result);

        public enum VerifyPasswordResult {
            passwordok = 0,
            passwordwrong = 1,
            connectiondown = 2,
        }
    }
}
