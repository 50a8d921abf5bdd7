/*
 * Encrypts and decrypts byte arrays with AES, using a 32-byte key kept as a generic password in
 * the default keychain. Each Encrypt or Decrypt call fetches the key through GetOrCreateKey, which
 * reads the item for a fixed service and account pair. If the item does not exist, GetOrCreateKey
 * generates random bytes and stores them, so the first call of either method creates the key.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.IO;

namespace App.Input
{
    public static class KeychainCrypto
    {
        private const string SecurityLibrary = "/System/Library/Frameworks/Security.framework/Security";

        // Apple Security.framework
        [DllImport(SecurityLibrary, EntryPoint = "SecKeychainAddGenericPassword")]
        public static extern int SecKeychainAddGenericPassword(
            nint keychain,
            int serviceNameLength,
            string serviceName,
            int accountNameLength,
            string accountName,
            int passwordLength,
            byte[] passwordData,
            out nint itemRef);

        /// <summary>
        /// On success, the password bytes belong to the Security framework and must be freed with
        /// SecKeychainItemFreeContent, and itemRef must be released with CFRelease.
        /// </summary>
        [DllImport(SecurityLibrary, EntryPoint = "SecKeychainFindGenericPassword")]
        public static extern int SecKeychainFindGenericPassword(
            nint keychain,
            int serviceNameLength,
            string serviceName,
            int accountNameLength,
            string accountName,
            out int passwordLength,
            out nint passwordData,
            out nint itemRef);

        [DllImport(SecurityLibrary, EntryPoint = "SecKeychainItemFreeContent")]
        public static extern int SecKeychainItemFreeContent(nint attrList, nint data);

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFRelease")]
        public static extern void CFRelease(nint cf);

        private static readonly string Service = "Brinolia";
        private static readonly string Account = "CryptKey";

        private static byte[] GetOrCreateKey()
        {
            int status = SecKeychainFindGenericPassword(
                nint.Zero,
                Service.Length,
                Service,
                Account.Length,
                Account,
                out int len,
                out nint dataPtr,
                out nint itemRef);

            if (status == 0) // errSecSuccess
            {
                // The finally block frees the keychain buffer and item reference even if copying
                // throws.
                try
                {
                    byte[] key = new byte[len];
                    Marshal.Copy(dataPtr, key, 0, len);
                    return key;
                }
                finally
                {
                    SecKeychainItemFreeContent(nint.Zero, dataPtr);
                    CFRelease(itemRef);
                }
            }
            else if (status == -25300) // errSecItemNotFound
            {
                // These 32 random bytes make the Aes instance use a 256-bit key.
                byte[] newKey = RandomNumberGenerator.GetBytes(32);
                int addStatus = SecKeychainAddGenericPassword(
                    nint.Zero,
                    Service.Length,
                    Service,
                    Account.Length,
                    Account,
                    newKey.Length,
                    newKey,
                    out nint addedItem);

                // The item reference is released before the status check, so it is not kept when
                // adding reports an error.
                if (addedItem != nint.Zero)
                    CFRelease(addedItem);

                if (addStatus != 0)
                    throw new Exception($"Failed to add key to keychain: {addStatus}");

                return newKey;
            }
            else
            {
                // Any other status is reported with its numeric code.
                throw new Exception($"Failed to retrieve key from keychain: {status}");
            }
        }

        public static byte[] Encrypt(byte[] data)
        {
            using var aes = Aes.Create();
            aes.Key = GetOrCreateKey();
            // Encrypt and Decrypt set the same fixed IV, so output of one decrypts only with that
            // IV and the stored key.
            aes.IV = new byte[16];

            var encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
            using var ms = new MemoryStream();
            // Disposing the CryptoStream here writes the final padded block into ms before ToArray
            // reads it. With the default PKCS7 padding, 5 input bytes give 16 output bytes and 16
            // give 32.
            using (var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
            {
                // Null input writes nothing, so the result is a single block of padding.
                if (data != null)
                    cs.Write(data, 0, data.Length);
            }

            return ms.ToArray();
        }

        /// <summary>
        /// A null array throws from the MemoryStream constructor. Input made under a different key
        /// or IV normally fails padding removal with a CryptographicException.
        /// </summary>
        public static byte[] Decrypt(byte[] data)
        {
            using var aes = Aes.Create();
            aes.Key = GetOrCreateKey();
            aes.IV = new byte[16];

            var decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
            using var ms = new MemoryStream(data);
            using var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read);
            using var output = new MemoryStream();

            cs.CopyTo(output);
            return output.ToArray();
        }
    }
}
