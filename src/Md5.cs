/*
 * Returns the MD5 digest of a string's UTF-8 bytes as lowercase hexadecimal text. LevelLoader uses
 * it to give each level a hash.
 */
using System;
using System.Text;
using System.Security.Cryptography;

public class Md5
{
	public static string Encode(string strToEncrypt)
	{
		UTF8Encoding ue = new UTF8Encoding();

		byte[] bytes = ue.GetBytes(strToEncrypt);
		
		// hash bytes
		using var md5 = new MD5CryptoServiceProvider();
		byte[] hashBytes = md5.ComputeHash(bytes);
		
		// Convert the hash bytes to a string (base 16)
		string hashString = "";
		for (int i = 0; i < hashBytes.Length; i++)
		{
			// Each byte becomes two lowercase hex digits; for example, 0x0a gives "a", which is
			// padded to "0a".
			hashString += Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
		}
		
		// MD5 always yields 16 bytes, so the string is already 32 characters and this padding
		// changes nothing.
		return hashString.PadLeft(32, '0');
	}
}
