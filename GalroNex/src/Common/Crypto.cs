using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace GalroNex.Common
{
	/// <summary>
	/// Script (.map) files are plain UTF-8 while no password is set. While one is set they are
	/// AES encrypted: the file starts with a random salt and IV, and the key is derived from
	/// Password.password by PBKDF2 with that salt.
	/// </summary>
	public class Crypto
	{
		private const int SALT_SIZE = 16;
		private const int IV_SIZE = 16;

		public static StreamReader GetReader(string fileName)
		{
			if(!Password.pswIsSet)
				return new StreamReader(fileName, Encoding.UTF8);
			// The file is read whole first, so it is not held open by a reader that fails to decrypt it.
			return new StreamReader(Decrypting(new MemoryStream(File.ReadAllBytes(fileName))), Encoding.UTF8);
		}

		public static StreamWriter GetWriter(string fileName)
		{
			if(!Password.pswIsSet)
				return new StreamWriter(fileName, false, Encoding.UTF8);
			return new StreamWriter(Encrypting(new FileStream(fileName, FileMode.Create, FileAccess.Write)), Encoding.UTF8);
		}

		/// <summary>
		/// Encrypts every script with Password.password while protection is not yet set, and
		/// decrypts them while it is (protection being removed or changed).
		/// </summary>
		public static void FlipAllFiles()
		{
			bool encrypt = !Password.pswIsSet;
			foreach(string file in Directory.GetFiles(Constants.SCRIPT_FOLDER, "*.map"))
			{
				byte[] data;
				if(encrypt)
				{
					data = File.ReadAllBytes(file);
					using(Stream output = Encrypting(new FileStream(file, FileMode.Create, FileAccess.Write)))
						output.Write(data, 0, data.Length);
				}
				else
				{
					using(Stream input = Decrypting(new FileStream(file, FileMode.Open, FileAccess.Read)))
					using(MemoryStream plain = new MemoryStream())
					{
						input.CopyTo(plain);
						data = plain.ToArray();
					}
					File.WriteAllBytes(file, data);
				}
			}
		}

		/// <summary>
		/// Deletes every file in the script folder: the scripts and the filter files beside them.
		/// </summary>
		public static void RemoveAllFiles()
		{
			foreach(string file in Directory.GetFiles(Constants.SCRIPT_FOLDER))
				File.Delete(file);
		}

		private static Stream Encrypting(Stream file)
		{
			byte[] salt = new byte[SALT_SIZE];
			using(RandomNumberGenerator rng = RandomNumberGenerator.Create())
				rng.GetBytes(salt);
			Aes aes = Cipher(salt);
			aes.GenerateIV();
			file.Write(salt, 0, SALT_SIZE);
			file.Write(aes.IV, 0, IV_SIZE);
			return new CryptoStream(file, aes.CreateEncryptor(), CryptoStreamMode.Write);
		}

		private static Stream Decrypting(Stream file)
		{
			byte[] salt = ReadBytes(file, SALT_SIZE);
			Aes aes = Cipher(salt);
			aes.IV = ReadBytes(file, IV_SIZE);
			return new CryptoStream(file, aes.CreateDecryptor(), CryptoStreamMode.Read);
		}

		private static Aes Cipher(byte[] salt)
		{
			Aes aes = Aes.Create();
			using(Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(Password.password, salt, 10000))
				aes.Key = pbkdf2.GetBytes(32);
			return aes;
		}

		private static byte[] ReadBytes(Stream file, int count)
		{
			byte[] bytes = new byte[count];
			file.Read(bytes, 0, count);
			return bytes;
		}
	}
}
