using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace QuateVia.updater {
	/// <summary>
	/// Checks the signature that the update server puts on the first line of a file list: an RSA
	/// signature (SHA-256, PKCS#1, in Base64) of the list's text, made with the server's private key.
	/// Only the public key belongs in the game, as the RSA key XML in the Resources text asset
	/// "updater_public_key". Without it no list passes.
	/// </summary>
	public static class UpdaterPublicKey {
		private const string KEY_RESOURCE = "updater_public_key";

		public static bool VerifySignature (string signature, string text)
		{
			TextAsset key = Resources.Load<TextAsset> (KEY_RESOURCE);
			if (key == null || string.IsNullOrEmpty (key.text)) {
				Debug.LogError ("No updater public key, file list signature cannot be verified");
				return false;
			}

			try {
				using (RSA rsa = RSA.Create ()) {
					rsa.FromXmlString (key.text);
					return rsa.VerifyData (Encoding.UTF8.GetBytes (text), Convert.FromBase64String (signature), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
				}
			} catch (FormatException) {
				return false;
			} catch (CryptographicException) {
				return false;
			}
		}
	}
}
