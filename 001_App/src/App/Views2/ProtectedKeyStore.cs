/*
 * Supplies a per-user key that is stored in settings as hex of encrypted bytes. The bytes are
 * encrypted for the current user with Windows data protection, or with the keychain (KeychainCrypto) on macOS,
 * and other platforms throw. On first access the key is loaded, or else created and stored, and
 * then it is cached. ComputeProfileHash derives a 32-character hex value from the key, a fixed
 * separator and the input.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using A;
using App.Views;
using wa;

namespace App.Views2;

public static class ProtectedKeyStore
{
	private static string cachedKey;

	public static string Key
	{
		get
		{
			if (cachedKey == null)
			{
				cachedKey = LoadKey() ?? GenerateKey();
			}
			return cachedKey;
		}
	}

	private static string GenerateKey()
	{
		// The key is the hex of the GUID text's UTF-8 bytes, so decoding and re-encoding in
		// LoadKey returns the same string.
		string text = Convert.ToHexString(Encoding.UTF8.GetBytes(Guid.NewGuid().ToString()));
		StoreKey(text);
		return text;
	}

	private static void StoreKey(string d)
	{
		byte[] bytes = Convert.FromHexString(d);
		byte[] array;
		if (OperatingSystem.IsWindows())
		{
			array = ProtectedData.Protect(bytes, null, DataProtectionScope.CurrentUser);
		}
		else if (OperatingSystem.IsMacOS())
		{
			array = App.Input.KeychainCrypto.Encrypt(bytes);
		}
		else
		{
			throw new NotImplementedException(ResourceKeys.RX());
		}

		SettingsManager.CurrentSettings.SecureStorageKey = Convert.ToHexString(array);
	}

	private static string LoadKey()
	{
		if (SettingsManager.CurrentSettings.SecureStorageKey == null)
		{
			return null;
		}

		byte[] bytes = Convert.FromHexString(SettingsManager.CurrentSettings.SecureStorageKey);
		byte[] bytes2;
		if (OperatingSystem.IsWindows())
		{
			bytes2 = ProtectedData.Unprotect(bytes, null, DataProtectionScope.CurrentUser);
		}
		else if (OperatingSystem.IsMacOS())
		{
			bytes2 = App.Input.KeychainCrypto.Decrypt(bytes);
		}
		else
		{
			throw new NotImplementedException(ResourceKeys.RX());
		}
		return Convert.ToHexString(bytes2);
	}

	public static string ComputeProfileHash(string d)
	{
		string s = Convert.ToHexString(Encoding.UTF8.GetBytes(Key + ResourceKeys.Rx() + d));
		using SHA256 sHA = SHA256.Create();
		// Keeping 32 hex characters keeps the first 16 of the 32 hash bytes.
		return Convert.ToHexString(sHA.ComputeHash(Convert.FromHexString(s))).Substring(0, 32);
	}
}
