using UnityEngine;

namespace QuateVia.files
{
    public partial class DataStorage
    {
        /// <summary>
        /// The root folder of the device's shared storage, where data kept in common between the
        /// editions and the results folder go on Android. Elsewhere it is the persistent data path.
        /// </summary>
        private string GetAndroidExternalStorageRoot()
        {
#if UNITY_ANDROID
            using (AndroidJavaClass environment = new AndroidJavaClass("android.os.Environment"))
            using (AndroidJavaObject directory = environment.CallStatic<AndroidJavaObject>("getExternalStorageDirectory"))
            {
                return directory.Call<string>("getAbsolutePath");
            }
#else
            return Application.persistentDataPath;
#endif
        }
    }
}
