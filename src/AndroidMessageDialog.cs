#if UNITY_ANDROID
using UnityEngine;
#endif
using System.Diagnostics;
using QuateVia;

public static class AndroidMessageDialog {
	
	[Conditional ("UNITY_ANDROID")]
	public static void NativeMessage (string message, string title, string buttonText, DefaultDelegate buttonCallback = null) {
#if UNITY_ANDROID
		AndroidJavaObject activity = new AndroidJavaClass ("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject> ("currentActivity");

		activity.Call ("runOnUiThread",
			new AndroidJavaRunnable (() => {
				AndroidJavaObject builder = new AndroidJavaObject ("android.app.AlertDialog$Builder", activity);

				builder.Call<AndroidJavaObject> ("setMessage", message);
				builder.Call<AndroidJavaObject> ("setTitle", title);
				builder.Call<AndroidJavaObject> ("setPositiveButton", buttonText, new AndroidMessageDialogOnClickListener ((j, i) => {
					if (buttonCallback != null)
						buttonCallback ();
				}));
				builder.Call<AndroidJavaObject> ("show");
			})
		);
#endif
	}
}
