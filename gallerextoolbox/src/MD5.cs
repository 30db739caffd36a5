/*
 * Hashes a string's UTF-8 bytes with MD5 into lowercase hex and derives a short uppercase key from
 * it.
 */
using System;

namespace gallerex.toolbox
{
	public class MD5
	{
		public MD5()
		{
		}
		
		public static string GetMD5FromString(string s)
		{
			string txt = "";
			byte[] data;
			System.Security.Cryptography.MD5CryptoServiceProvider md5=new System.Security.Cryptography.MD5CryptoServiceProvider();
			System.Text.UTF8Encoding u=new System.Text.UTF8Encoding();
			data=md5.ComputeHash(u.GetBytes(s));
			
			string sc;
			foreach (byte t in data)
			{
				sc = t.ToString("x");
				// Format "x" drops leading zeros, so byte 0x0A gives "a" and is padded to "0a".
				if (sc.Length == 2)
					txt =txt + sc;
				else
					txt = txt + "0" + sc; 
			}
			return txt;
			
		}
		
		public static string GetRegKey(string s)
		{
			// Takes six hex characters starting at index 4 of the 32-character digest.
			return GetMD5FromString(s).Substring(4,6).ToUpper();

		}
		

	}
}
