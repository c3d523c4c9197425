using System;
using System.Security.Cryptography;

namespace GalroNex.Common
{
	/// <summary>
	/// The password of the session is kept in memory only. What is stored under
	/// Constants.registryKeyRoot is a check value: a random salt followed by the PBKDF2 hash of the
	/// password, never the password itself.
	/// </summary>
	public class Password
	{
		private const string CHECK_VALUE = "PasswordCheck";
		private const int SALT_SIZE = 16;
		private const int HASH_SIZE = 32;
		private static string sessionPassword;

		public static bool passwordCheckingNeeded { get { return pswIsSet; } }

		/// <summary>
		/// The key of this session for Crypto. Setting it to null removes the protection by deleting
		/// the stored check value.
		/// </summary>
		public static string password
		{
			get { return sessionPassword; }
			set
			{
				sessionPassword = value;
				if(value==null)
					pswIsSet = false;
			}
		}

		/// <summary>
		/// True when a check value is stored. Setting true stores the check value of the current
		/// password, setting false deletes it.
		/// </summary>
		public static bool pswIsSet
		{
			get
			{
				using(Microsoft.Win32.RegistryKey key = Constants.registryKeyRoot)
					return key.GetValue(CHECK_VALUE)!=null;
			}
			set
			{
				using(Microsoft.Win32.RegistryKey key = Constants.registryKeyRoot)
				{
					if(value)
					{
						byte[] salt = new byte[SALT_SIZE];
						using(RandomNumberGenerator rng = RandomNumberGenerator.Create())
							rng.GetBytes(salt);
						byte[] check = new byte[SALT_SIZE+HASH_SIZE];
						salt.CopyTo(check, 0);
						Hash(sessionPassword, salt).CopyTo(check, SALT_SIZE);
						key.SetValue(CHECK_VALUE, Convert.ToBase64String(check));
					}
					else if(key.GetValue(CHECK_VALUE)!=null)
						key.DeleteValue(CHECK_VALUE);
				}
			}
		}

		public static bool UserLocked;

		/// <summary>
		/// Does the candidate match the stored check value.
		/// </summary>
		public static bool Check(string candidate)
		{
			string stored;
			using(Microsoft.Win32.RegistryKey key = Constants.registryKeyRoot)
				stored = key.GetValue(CHECK_VALUE) as string;
			if(stored==null)
				return false;

			byte[] check = Convert.FromBase64String(stored);
			byte[] salt = new byte[SALT_SIZE];
			Array.Copy(check, salt, SALT_SIZE);
			byte[] hash = Hash(candidate, salt);
			int diff = 0;
			for(int i = 0; i<HASH_SIZE; i++)
				diff |= hash[i] ^ check[SALT_SIZE+i];
			return diff==0;
		}

		private static byte[] Hash(string text, byte[] salt)
		{
			using(Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(text, salt, 10000))
				return pbkdf2.GetBytes(HASH_SIZE);
		}
	}
}
