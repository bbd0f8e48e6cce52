using System;
using System.IO;
using System.Text;

namespace Pegasus.Scheduler.Security
{
	internal static class Cryptography
	{
		private const int CompressionThreshold = 1000;

		private const string CompressedDataPrefix = "¬";

		private const string NonCompressedDataPrefix = "#";

		public static string Encrypt(this string data, string password)
		{
			return Crypt(data, password, true);
		}

		public static string Decrypt(this string data, string password)
		{
			return Crypt(data, password, false);
		}

		private static string Crypt(string source, string password, bool encrypt)
		{
			byte[] array = Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");
			System.Security.Cryptography.Rfc2898DeriveBytes rfc2898DeriveBytes = new System.Security.Cryptography.Rfc2898DeriveBytes(password, array);
			System.Security.Cryptography.Rfc2898DeriveBytes rfc2898DeriveBytes2 = new System.Security.Cryptography.Rfc2898DeriveBytes("*" + password + "*", array);
			try
			{
				if (encrypt)
				{
					using (System.Security.Cryptography.RijndaelManaged symmetricKey = new System.Security.Cryptography.RijndaelManaged
					{
						Padding = System.Security.Cryptography.PaddingMode.Zeros,
						Key = rfc2898DeriveBytes.GetBytes(32),
						IV = rfc2898DeriveBytes2.GetBytes(16)
					})
					{
						using (MemoryStream memoryStream = new MemoryStream())
						{
							using (System.Security.Cryptography.CryptoStream stream = new System.Security.Cryptography.CryptoStream(memoryStream, ((System.Security.Cryptography.SymmetricAlgorithm)symmetricKey).CreateEncryptor(), System.Security.Cryptography.CryptoStreamMode.Write))
							{
								bool num = source.Length >= 1000;
								byte[] array2 = num ? ToCompressedByteArray(source) : Encoding.UTF8.GetBytes(source);
								((Stream)stream).Write(array2, 0, array2.Length);
								((System.Security.Cryptography.CryptoStream)stream).FlushFinalBlock();
								return num ? ("¬" + Convert.ToBase64String(memoryStream.GetBuffer(), 0, (int)memoryStream.Length)) : ("#" + Convert.ToBase64String(memoryStream.GetBuffer(), 0, (int)memoryStream.Length));
							}
						}
					}
				}
				using (System.Security.Cryptography.RijndaelManaged symmetricKey2 = new System.Security.Cryptography.RijndaelManaged
				{
					Padding = System.Security.Cryptography.PaddingMode.Zeros,
					Key = rfc2898DeriveBytes.GetBytes(32),
					IV = rfc2898DeriveBytes2.GetBytes(16)
				})
				{
					using (MemoryStream memoryStream2 = new MemoryStream())
					{
						using (System.Security.Cryptography.CryptoStream cryptoStream = new System.Security.Cryptography.CryptoStream(memoryStream2, ((System.Security.Cryptography.SymmetricAlgorithm)symmetricKey2).CreateDecryptor(), System.Security.Cryptography.CryptoStreamMode.Write))
						{
							bool num2 = source.StartsWith("¬");
							byte[] array3 = Convert.FromBase64String(source.Substring(1));
							((Stream)cryptoStream).Write(array3, 0, array3.Length);
							((System.Security.Cryptography.CryptoStream)cryptoStream).Flush();
							return (!num2) ? Encoding.UTF8.GetString(memoryStream2.ToArray()).TrimEnd('\0') : memoryStream2.ToArray().ToUncompressedString().TrimEnd('\0');
						}
					}
				}
			}
			catch
			{
				return null;
			}
		}

		public static byte[] Encrypt(this byte[] data, string password)
		{
			if (data != null)
			{
				return Crypt(data, password, true);
			}
			return null;
		}

		public static byte[] Decrypt(this byte[] data, string password)
		{
			if (data != null)
			{
				return Crypt(data, password, false);
			}
			return null;
		}

		private static byte[] Crypt(byte[] sourceBytes, string password, bool encrypt)
		{
			byte[] array = Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");
			System.Security.Cryptography.Rfc2898DeriveBytes rfc2898DeriveBytes = new System.Security.Cryptography.Rfc2898DeriveBytes(password, array);
			System.Security.Cryptography.Rfc2898DeriveBytes rfc2898DeriveBytes2 = new System.Security.Cryptography.Rfc2898DeriveBytes("*" + password + "*", array);
			try
			{
				if (encrypt)
				{
					using (System.Security.Cryptography.RijndaelManaged symmetricKey = new System.Security.Cryptography.RijndaelManaged
					{
						Padding = System.Security.Cryptography.PaddingMode.Zeros,
						Key = rfc2898DeriveBytes.GetBytes(32),
						IV = rfc2898DeriveBytes2.GetBytes(16)
					})
					{
						using (MemoryStream memoryStream = new MemoryStream())
						{
							using (System.Security.Cryptography.CryptoStream cryptoStream = new System.Security.Cryptography.CryptoStream(memoryStream, ((System.Security.Cryptography.SymmetricAlgorithm)symmetricKey).CreateEncryptor(), System.Security.Cryptography.CryptoStreamMode.Write))
							{
								((Stream)cryptoStream).Write(sourceBytes, 0, sourceBytes.Length);
								int num = (256 - sourceBytes.Length % 256) % 256;
								byte[] array2;
								if (num > 0)
								{
									for (int i = 0; i < num; i++)
									{
										((Stream)cryptoStream).WriteByte(0);
									}
								}
								((System.Security.Cryptography.CryptoStream)cryptoStream).FlushFinalBlock();
								int num2 = (int)Math.Ceiling((double)sourceBytes.Length / 256.0) * 256;
								array2 = new byte[num2 + 4];
								Array.Copy(BitConverter.GetBytes(sourceBytes.Length), 0, array2, 0, 4);
								Array.Copy(memoryStream.GetBuffer(), 0, array2, 4, num2);
								return array2;
							}
						}
					}
				}
				using (System.Security.Cryptography.RijndaelManaged symmetricKey2 = new System.Security.Cryptography.RijndaelManaged
				{
					Padding = System.Security.Cryptography.PaddingMode.Zeros,
					Key = rfc2898DeriveBytes.GetBytes(32),
					IV = rfc2898DeriveBytes2.GetBytes(16)
				})
				{
					using (MemoryStream memoryStream2 = new MemoryStream())
					{
						using (System.Security.Cryptography.CryptoStream cryptoStream2 = new System.Security.Cryptography.CryptoStream(memoryStream2, ((System.Security.Cryptography.SymmetricAlgorithm)symmetricKey2).CreateDecryptor(), System.Security.Cryptography.CryptoStreamMode.Write))
						{
							int num3 = sourceBytes.Length - 4;
							int num4 = sourceBytes[0] + 256 * sourceBytes[1] + 65536 * sourceBytes[2] + 16777216 * sourceBytes[3];
							((Stream)cryptoStream2).Write(sourceBytes, 4, sourceBytes.Length - 4);
							int num5 = (256 - num3 % 256) % 256;
							byte[] array3;
							if (num5 > 0)
							{
								for (int j = 0; j < num5; j++)
								{
									((Stream)cryptoStream2).WriteByte(0);
								}
							}
							((System.Security.Cryptography.CryptoStream)cryptoStream2).FlushFinalBlock();
							array3 = new byte[num4];
							Array.Copy(memoryStream2.GetBuffer(), array3, num4);
							return array3;
						}
					}
				}
			}
			catch
			{
				return null;
			}
		}

		private static byte[] ToCompressedByteArray(this string source)
		{
			using (MemoryStream memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(source)))
			{
				using (MemoryStream memoryStream2 = new MemoryStream())
				{
					using (System.IO.Compression.DeflateStream destination = new System.IO.Compression.DeflateStream(memoryStream2, System.IO.Compression.CompressionMode.Compress, true))
					{
						memoryStream.WriteTo(destination);
					}
					return memoryStream2.ToArray();
				}
			}
		}

		private static string ToUncompressedString(this byte[] compressedBytes)
		{
			using (MemoryStream stream = new MemoryStream(compressedBytes))
			{
				using (System.IO.Compression.DeflateStream stream2 = new System.IO.Compression.DeflateStream(stream, System.IO.Compression.CompressionMode.Decompress))
				{
					using (StreamReader streamReader = new StreamReader((Stream)stream2))
					{
						return streamReader.ReadToEnd();
					}
				}
			}
		}
	}
}
