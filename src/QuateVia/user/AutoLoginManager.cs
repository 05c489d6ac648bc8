using System.IO;
using QuateVia.files;
using QuateVia.ValtaNix.serialization;
using QuateVia.Protobuf.User;
using UnityEngine;

namespace QuateVia.user
{
    public class AutoLoginManager
    {
        private ProtoUserAutoLogin currentAutoLogin;

        /// <summary>
        /// Loads autologin.proto from disk and parses its contents and returns the contained autologin structure
        /// </summary>
        /// <returns></returns>
        public ProtoUserAutoLogin GetAutoLogin()
        {
            // The file is read only once per instance and never in forced local mode, where null
            // is returned unless an autologin was saved during this run.
            if (currentAutoLogin == null && !game.GameSettings.onlineSettings.forceLocalModeOnly)
            {
                FileInfo autoLoginFile = GetAutoLoginFile(LaunchConfig.Instance.gameID);
                if (autoLoginFile.Exists)
                {
                    byte[] encodedData = FileOperations.ReadBinaryFileBytesAuto(autoLoginFile);
                    this.currentAutoLogin = ProtoSerializer.DeserializeProtoObject<ProtoUserAutoLogin>(encodedData);

                    //double-check that the game id of autologin is the same as active game id in order to avoid some tricky state errors
                    //note: we are using LaunchConfig.Instance.gameID instead of BaseLoginManager.CurrentGameID to avoid circular instantiation
                    if (currentAutoLogin.gameID != (long)LaunchConfig.Instance.gameID)
                    {
                        Debug.LogError("Invalid game ID!");
                        currentAutoLogin = null;
                        SaveAutoLogin(null);
                    }
                }
            }

            return this.currentAutoLogin;
        }

        public void SaveAutoLogin(ProtoUserAutoLogin autoLogin)
        {
            FileInfo autoLoginFile = GetAutoLoginFile(LaunchConfig.Instance.gameID);
            if (autoLogin != null)
            {
                byte[] encodedData = ProtoSerializer.SerializeProtoObject(autoLogin);
                FileOperations.WriteBinaryFileAuto(encodedData, autoLoginFile, FileFlags.Encryption);
                this.currentAutoLogin = autoLogin;
            }
            else
            {
                // FileInfo.Delete does nothing when the file is absent, so clearing twice is
                // harmless.
                autoLoginFile.Delete();
                this.currentAutoLogin = null;
            }
        }

        private static FileInfo GetAutoLoginFile(GameID gameID)
        {
            // One file per game id keeps autologins of different games apart in the shared
            // storage.
            return DataStorage.Instance.GetCommonFile("autologin_" + (long)gameID + ".proto");
        }
    }
}
