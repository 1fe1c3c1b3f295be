/*
 * Turns strings into Base64 Triple DES ciphertext and back, using ECB mode with PKCS7 padding. The
 * key is built from one fixed string in the code, either as its raw UTF-8 bytes or as their MD5
 * digest. Encrypt lets any exception escape, while Encrypt1 and Decrypt log the failure through
 * GlobalMethod.LogError and return null. A value decrypts only when Decrypt gets the same
 * useHashing flag that encrypted it, because the two paths produce different keys.
 */
using System;
using System.Configuration;
using System.Data;
using System.Text;
using System.Security.Cryptography;

namespace BradaBex
{
    public class MibeviaCryptoEngine
    {
        /// <summary>
        /// A 5-byte UTF-8 input is padded to one 8-byte block and returned as 12 Base64 characters.
        /// An 8-byte input gains a whole padding block, giving 16 bytes and 24 characters. ECB uses
        /// no IV, so with the same flag an input always gives the same output.
        /// </summary>
        public static string Encrypt(string toEncrypt, bool useHashing)
        {
            // convert data into byte arrays
            byte[] data = System.Text.Encoding.UTF8.GetBytes(toEncrypt);

            //If hashing use get hashcode regards to your key

            AppSettingsReader settingsReader = new AppSettingsReader();

            string key = "REPLACE_WITH_ENCRYPTION_KEY";

            byte[] keys;
            // Hashing yields a 16-byte MD5 digest, which is a valid two-key Triple DES length.
            // Without hashing, the key's UTF-8 bytes must themselves be 16 or 24 bytes long,
            // otherwise assigning Key throws.
            if (useHashing)
            {
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                keys = md5.ComputeHash(UTF8Encoding.UTF8.GetBytes(key));
                md5.Clear();
            }
            else
                keys = Encoding.UTF8.GetBytes(key);

            TripleDESCryptoServiceProvider tripDes = new TripleDESCryptoServiceProvider();
            tripDes.Key = keys;
            tripDes.Mode = CipherMode.ECB;
            tripDes.Padding = PaddingMode.PKCS7;
            // Transform the specified region of bytes array to resultArray
            ICryptoTransform cTransform = tripDes.CreateEncryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(data, 0, data.Length);
            tripDes.Clear();
            // Return the encrypted data into unreadable string format
            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }
        //Encrypt
        public static string Encrypt1(string toEncrypt, bool useHashing)
        {
            // Runs the same steps as Encrypt, but resultArray starts as null so the catch can turn
            // any failure into a null return after logging it under the label Encrypt. Such
            // failures include a null input or an invalid key length.
            byte[] resultArray = null;
            try
            {
                // convert data into byte arrays
                byte[] data = System.Text.Encoding.UTF8.GetBytes(toEncrypt);

                //If hashing use get hashcode regards to your key

                AppSettingsReader settingsReader = new AppSettingsReader();

                string key = "REPLACE_WITH_ENCRYPTION_KEY";

                byte[] keys;
                if (useHashing)
                {
                    MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                    keys = md5.ComputeHash(UTF8Encoding.UTF8.GetBytes(key));
                    md5.Clear();
                }
                else
                    keys = Encoding.UTF8.GetBytes(key);

                TripleDESCryptoServiceProvider tripDes = new TripleDESCryptoServiceProvider();
                tripDes.Key = keys;
                tripDes.Mode = CipherMode.ECB;
                tripDes.Padding = PaddingMode.PKCS7;
                // Transform the specified region of bytes array to resultArray
                ICryptoTransform cTransform = tripDes.CreateEncryptor();
                resultArray = cTransform.TransformFinalBlock(data, 0, data.Length);
                tripDes.Clear();
            }

            catch (Exception ex)
            {
                GlobalMethod.LogError("Encrypt", ex.Message);

                resultArray = null;
            }

            return resultArray == null ? null : Convert.ToBase64String(resultArray, 0, resultArray.Length);

        }


        /// <summary>
        /// Reverses Encrypt: Base64 decoding, then Triple DES decryption with the same mode,
        /// padding and key derivation, then UTF-8 decoding.
        /// </summary>
        public static string Decrypt(string cipherString, bool useHashing)
        {
            byte[] resultArray = null;
            try
            {
                // if hashing was used get the hash code with regards to your key
                byte[] keys;
                string key = "REPLACE_WITH_ENCRYPTION_KEY";

                // convert data into byte array
                byte[] data = Convert.FromBase64String(cipherString);
                AppSettingsReader settingsReader = new AppSettingsReader();


                if (useHashing)
                {
                    //if hashing was used get the hash code with regards to your key

                    MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                    keys = md5.ComputeHash(UTF8Encoding.UTF8.GetBytes(key));
                    md5.Clear();
                }
                else
                {
                    //if hashing was not implemented get the byte code of the key
                    keys = Encoding.UTF8.GetBytes(key);
                }

                TripleDESCryptoServiceProvider tripDes = new TripleDESCryptoServiceProvider();
                tripDes.Key = keys;
                tripDes.Mode = CipherMode.ECB;
                tripDes.Padding = PaddingMode.PKCS7;

                // Transform the specified region of bytes array to resultArray
                ICryptoTransform cTransform = tripDes.CreateDecryptor();
                // Malformed Base64 or a null cipherString throws before or at this point and ends
                // in the catch, so callers get null instead of an exception and must check for it.
                resultArray = cTransform.TransformFinalBlock(data, 0, data.Length);
                tripDes.Clear();
            }
            catch (Exception ex)
            {
                GlobalMethod.LogError("DecriptData", ex.Message);
                resultArray = null;
            }

            // A null result stays null; otherwise the decrypted bytes are read back as UTF-8, the
            // encoding Encrypt used.
            return resultArray == null ? null : Encoding.UTF8.GetString(resultArray);
        }
    }
}
