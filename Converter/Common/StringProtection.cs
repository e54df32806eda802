/*
 * Encrypts and decrypts strings with Windows DPAPI under the current user scope, going from UTF-8
 * bytes to Base64 text and back. A failure inside either try block sets the output to an empty
 * string and returns false, so callers must check the return value.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Converter.Common;
public class StringProtection
{
	/// <summary>
	/// Protect and Unprotect must pass the same entropy bytes, or stored strings will not decrypt.
	/// </summary>
	private static byte[] s_additionalEntropy = { 0, 0, 0, 0, 0 };

	public static bool Protect(string str, out string protectedStr)
	{
		byte[] array = Encoding.UTF8.GetBytes(str);

		try
		{
			protectedStr = Convert.ToBase64String(ProtectedData.Protect(array, s_additionalEntropy, DataProtectionScope.CurrentUser));
		}
		catch
		{
			protectedStr = "";
			return false;
		}
		return true;
	}
	public static bool Unprotect(string str, out string unprotectedStr)
	{
		try
		{
			byte[] protectedData = Convert.FromBase64String(str);
			unprotectedStr = Encoding.UTF8.GetString(ProtectedData.Unprotect(protectedData, s_additionalEntropy, DataProtectionScope.CurrentUser));
		}
		catch
		{
			unprotectedStr = "";
			return false;
		}
		return true;
	}
}
