/*
 * Encrypts and decrypts bytes or Base64 strings with AES-128 in CBC mode with PKCS7 padding, and
 * also computes SHA1 and MD5 hashes and seed values. The seeded methods derive a key from an int
 * and frame their output as a 2-byte version, then the 16-byte IV, then the ciphertext.
 * DecryptInsecure reads that same layout back, so both sides must use the same seed. The overloads
 * that take an AesManaged leave the key and IV to the caller, and those that catch failures
 * rethrow them as EncryptionException or DecryptionException.
 */
using UnityEngine;
using System.IO;
using System.Security.Cryptography;
using System;
using System.Text;
using System.Diagnostics;

namespace QuateVia.encryption {
    public static class EncryptionTool {
        public class EncryptionException : Exception {
            public EncryptionException(string str, Exception e) : base(str, e) { }
        }
        public class DecryptionException : Exception {
            public DecryptionException(string str, Exception e) : base(str, e) { }
        }

        /// <summary>
        /// VERSION fills the first two bytes of each framed blob, and VERSION_LENGTH is its size,
        /// 2. AES_LENGTH is the key length in bytes, 16 for a 128-bit key.
        /// </summary>
        private const short VERSION = 1;
        private const byte VERSION_LENGTH = sizeof(short);
        private const int AES_LENGTH = 16;

        /// <summary>
        /// With a null key, the instance keeps the key that AesManaged generates on its own.
        /// </summary>
        public static AesManaged CreateAes(byte[] encryptionKey) {
            AesManaged aes = new AesManaged();
            aes.BlockSize = 128;
            aes.KeySize = 128;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
	
            if (encryptionKey != null) {
                aes.Key = encryptionKey;
            }

            return aes;
        }

        /// <summary>
        /// Uses the same settings as CreateAes, but the key comes from seedNum, so equal seeds give
        /// equal keys. The IV is left as generated: the encrypt paths store it in the blob, and
        /// DecryptInsecure overwrites it from the blob.
        /// </summary>
        private static AesManaged InitAES(int seedNum)  {
            byte[] encryptionKey = GetKeyBytesInsecure(seedNum, AES_LENGTH);

            AesManaged aes = new AesManaged();
            aes.BlockSize = 128;
            aes.KeySize = 128;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;

            aes.Key = encryptionKey;

            return aes;
        }


        /// <summary>
        /// A 5-byte UTF-8 input pads to 16 bytes of ciphertext, so retval holds 2 + 16 + 16 = 34
        /// bytes before Base64.
        /// </summary>
        public static string EncryptInsecure(string str, int seedNum) {
            using (AesManaged aes = InitAES(seedNum)) {
                byte[] byteEncryptee = Encoding.UTF8.GetBytes(str);
                byte[] cipheredBytes = Encrypt(byteEncryptee, aes);
                
                byte[] retval = new byte[cipheredBytes.Length + aes.IV.Length + VERSION_LENGTH];
                // BitConverter uses the machine's byte order, so the version reads back correctly
                // only on a machine with the same endianness.
                Array.Copy(BitConverter.GetBytes(VERSION), 0, retval, 0, VERSION_LENGTH);
                Array.Copy(aes.IV, 0, retval, VERSION_LENGTH, aes.IV.Length);
                Array.Copy(cipheredBytes, 0, retval, VERSION_LENGTH+aes.IV.Length, cipheredBytes.Length);

                string base64String = Convert.ToBase64String(retval);
                return base64String;
            }
        }

        /// <summary>
        /// The IV is not included in the output, so decrypting needs this same instance or one
        /// given the same key and IV.
        /// </summary>
        public static string Encrypt(string str, AesManaged aes) {
            try {
                byte[] byteEncryptee = Encoding.UTF8.GetBytes(str);

                byte[] cipheredBytes = Encrypt(byteEncryptee, aes);

                string base64String = Convert.ToBase64String(cipheredBytes);
                return base64String;
            } catch (Exception e) {
                throw new EncryptionException("Could not encrypt string", e);
            }
        }

        public static byte[] EncryptInsecure(byte[] bytes, int seedNum) {
            using (AesManaged aes = InitAES(seedNum)) {

                byte[] cipheredBytes = Encrypt(bytes, aes);

                byte[] retval = new byte[cipheredBytes.Length + aes.IV.Length + VERSION_LENGTH];
                Array.Copy(BitConverter.GetBytes(VERSION), 0, retval, 0, VERSION_LENGTH);
                Array.Copy(aes.IV, 0, retval, VERSION_LENGTH, aes.IV.Length);
                Array.Copy(cipheredBytes, 0, retval, aes.IV.Length+VERSION_LENGTH, cipheredBytes.Length);

                return retval;
            }
        }
        
        public static byte[] DecryptInsecure(byte[] cipheredBytes, int seedNum) {
            using (AesManaged aes = InitAES(seedNum)) {
                // A mismatched version is only logged, and decryption goes on with the current
                // layout.
                short version = BitConverter.ToInt16(cipheredBytes, 0);

                if (version != VERSION)
                    UnityEngine.Debug.LogError("Stored encryption version is " + version + ", current is " + VERSION);
                byte[] ivBytes = new byte[aes.IV.Length];
                Array.Copy(cipheredBytes, VERSION_LENGTH, ivBytes, 0, ivBytes.Length);
                aes.IV = ivBytes;

                // The bytes after the version and IV are the ciphertext. A blob shorter than 18
                // bytes makes this length negative, and the allocation throws.
                byte[] credBytes = new byte[cipheredBytes.Length - ivBytes.Length - VERSION_LENGTH];
                Array.Copy(cipheredBytes, ivBytes.Length+VERSION_LENGTH, credBytes, 0, credBytes.Length);

                return Decrypt(credBytes, aes);
            }
        }

        /// <summary>
        /// TransformFinalBlock processes the whole input at once and pads it to a multiple of 16
        /// bytes. Any failure, including a null array, surfaces as EncryptionException.
        /// </summary>
        public static byte[] Encrypt(byte[] bytes, AesManaged aes) {
            try {
                ICryptoTransform encryptor = aes.CreateEncryptor();
                byte[] cipheredBytes = encryptor.TransformFinalBlock(bytes, 0, bytes.Length);

                return cipheredBytes;
            } catch (Exception e) {
                throw new EncryptionException("Could not encrypt bytes", e);
            }
        }
        
        /// <summary>
        /// Failures here are not wrapped: bad Base64 throws FormatException directly, while a
        /// failed decrypt still arrives as DecryptionException from the byte overload.
        /// </summary>
        public static string DecryptInsecure(string str, int seedNum) {
            byte[] cipheredBytes = Convert.FromBase64String(str);

            byte[] plainBytes = DecryptInsecure(cipheredBytes, seedNum);
            
            return Encoding.UTF8.GetString(plainBytes);
        }

        public static string Decrypt(string str, AesManaged aes) {
            try {
                byte[] cipheredBytes = Convert.FromBase64String(str);

                byte[] plainBytes = Decrypt(cipheredBytes, aes);
                
                return Encoding.UTF8.GetString(plainBytes);
            } catch (Exception e) {
                throw new DecryptionException("Could not decrypt string", e);
            }
        }

        /// <summary>
        /// A wrong key usually fails the PKCS7 padding check and is rethrown as
        /// DecryptionException. A wrong IV alone corrupts only the first block and raises no
        /// exception.
        /// </summary>
        public static byte[] Decrypt(byte[] cipheredBytes, AesManaged aes) {
            try {
                var decryptor = aes.CreateDecryptor();
                byte[] bytes =
                    decryptor.TransformFinalBlock(cipheredBytes, 0, cipheredBytes.Length);

                return bytes;
            } catch (Exception e) {
                throw new DecryptionException("Could not decrypt bytes", e);
            }
        }

        /// <summary>
        /// Each key byte comes from RandRange.RandInt on a MersenneTwister seeded with seedNum, so
        /// the key depends on the seed alone.
        /// </summary>
        private static byte[] GetKeyBytesInsecure(int seedNum, int length) {
            MersenneTwister r = new MersenneTwister(seedNum);
            byte[] keyBytes = new byte[length];

            for (int i = 0; i < keyBytes.Length; ++i) {
                keyBytes[i] = (byte) RandRange.RandInt(r, 0, 128);
            }

            return keyBytes;
        }
        
        public static string CalculateFileMD5Hash(FileInfo file) {
            using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider()) {
                using (var stream = file.OpenRead())	{
                    var hash = md5.ComputeHash(stream);
                    // An MD5 digest is 16 bytes, so this returns 32 lowercase hex characters.
                    return ToHex(hash, false);
                }
            }
        }

        public static string ToHex(this byte[] bytes, bool upperCase)
        {
            // Writes two hex digits per byte, so {0x0A, 0xFF} gives "0aff", or "0AFF" when
            // upperCase is true.
            StringBuilder result = new StringBuilder(bytes.Length * 2);
        
            for (int i = 0; i < bytes.Length; i++)
                result.Append(bytes[i].ToString(upperCase ? "X2" : "x2"));
        
            return result.ToString();
        }

        public static byte[] CalculateSHA1Hash(string str) {
            using (SHA1Managed sha1 = new SHA1Managed()) {
                var hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(str));
                return hash;
            }
        }

        public static string CalculateSHA1FileHash(FileInfo file) {
            using (SHA1Managed sha1 = new SHA1Managed()) {

                using (var fileStream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read)) {
                
                var hash = sha1.ComputeHash(fileStream);
                // Returns the 20-byte digest as Base64 (28 characters), not as hex.
                string getHash = Convert.ToBase64String(hash).Replace("-", string.Empty);

                return getHash;
                }
            }
        }

        /// <summary>
        /// Uses ordinal string equality, so hash must be in the same Base64 form that
        /// CalculateSHA1FileHash produces.
        /// </summary>
        public static bool ValidateFileHash(FileInfo file, string hash) {
            string getHash = CalculateSHA1FileHash(file);
            return hash == getHash;
        }

        /// <summary>
        /// Reads the first 4 bytes of the SHA1 digest of the UTF-8 string as an Int32 in machine
        /// byte order, so the seed can be any int.
        /// </summary>
        public static int GetRandomSeed(string seed) {
            byte[] bytes = CalculateSHA1Hash(seed);
            return BitConverter.ToInt32(bytes, 0);
        }

        /// <summary>
        /// Hashes the four bytes of seed, in machine byte order, and keeps the first 4 digest
        /// bytes, so nearby inputs give unrelated seeds.
        /// </summary>
        public static int GetRandomSeed(int seed) {
            using (SHA1Managed sha1 = new SHA1Managed()) {
                var hash = sha1.ComputeHash(BitConverter.GetBytes(seed));
                return BitConverter.ToInt32(hash, 0);
            }
        }
    }
}
