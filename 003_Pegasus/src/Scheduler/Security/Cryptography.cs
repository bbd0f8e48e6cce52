/*
 * Provides extension methods that encrypt and decrypt strings and byte arrays with a 256-bit
 * Rijndael key and IV derived from the password by Rfc2898DeriveBytes and a fixed salt. Strings
 * may be Deflate-compressed and are emitted as Base64 behind a one-character marker that tells
 * Decrypt whether to decompress. Byte arrays are zero-filled to a multiple of 256 bytes and carry
 * a 4-byte length header so the original size can be restored. Any exception inside either Crypt
 * overload's try block becomes a null result.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace Pegasus.Scheduler.Security
{
	internal static class Cryptography
	{
		/// <summary>
		/// Strings whose character count, not byte count, is at least this value are compressed
		/// before encryption.
		/// </summary>
		private const int CompressionThreshold = 1000;

		/// <summary>
		/// Decrypt checks only whether the first character equals this marker, and treats anything
		/// else as uncompressed.
		/// </summary>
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
			byte[] salt = Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");
			// The same password and salt always give the same key, and the IV comes from the
			// password wrapped in asterisks. Equal inputs therefore encrypt to equal outputs, and
			// Decrypt can rebuild both without storing them.
			Rfc2898DeriveBytes keyDerivation = new Rfc2898DeriveBytes(password, salt);
			Rfc2898DeriveBytes ivDerivation = new Rfc2898DeriveBytes("*" + password + "*", salt);
			try
			{
				if (encrypt)
				{
					using (RijndaelManaged symmetricKey = NewSymmetricKey(keyDerivation, ivDerivation))
					{
						using (MemoryStream memoryStream = new MemoryStream())
						{
							using (CryptoStream cryptoStream = new CryptoStream(memoryStream, symmetricKey.CreateEncryptor(), CryptoStreamMode.Write))
							{
								bool compress = source.Length >= CompressionThreshold;
								byte[] plainBytes = compress ? ToCompressedByteArray(source) : Encoding.UTF8.GetBytes(source);
								cryptoStream.Write(plainBytes, 0, plainBytes.Length);
								cryptoStream.FlushFinalBlock();
								// GetBuffer can be longer than the data written, so only
								// memoryStream.Length bytes are encoded.
								return compress ? (CompressedDataPrefix + Convert.ToBase64String(memoryStream.GetBuffer(), 0, (int)memoryStream.Length)) : (NonCompressedDataPrefix + Convert.ToBase64String(memoryStream.GetBuffer(), 0, (int)memoryStream.Length));
							}
						}
					}
				}
				using (RijndaelManaged symmetricKey = NewSymmetricKey(keyDerivation, ivDerivation))
				{
					using (MemoryStream memoryStream = new MemoryStream())
					{
						using (CryptoStream cryptoStream = new CryptoStream(memoryStream, symmetricKey.CreateDecryptor(), CryptoStreamMode.Write))
						{
							bool compressed = source.StartsWith(CompressedDataPrefix);
							// The first character is dropped whatever it is, so input without a
							// marker loses a character and normally fails Base64 decoding, which
							// yields null.
							byte[] cipherBytes = Convert.FromBase64String(source.Substring(1));
							cryptoStream.Write(cipherBytes, 0, cipherBytes.Length);
							cryptoStream.Flush();
							// The zero padding is not removed on decryption, so trailing NUL
							// characters are trimmed, including any that ended the original text.
							return (!compressed) ? Encoding.UTF8.GetString(memoryStream.ToArray()).TrimEnd('\0') : memoryStream.ToArray().ToUncompressedString().TrimEnd('\0');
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
			byte[] salt = Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");
			Rfc2898DeriveBytes keyDerivation = new Rfc2898DeriveBytes(password, salt);
			Rfc2898DeriveBytes ivDerivation = new Rfc2898DeriveBytes("*" + password + "*", salt);
			try
			{
				if (encrypt)
				{
					using (RijndaelManaged symmetricKey = NewSymmetricKey(keyDerivation, ivDerivation))
					{
						using (MemoryStream memoryStream = new MemoryStream())
						{
							using (CryptoStream cryptoStream = new CryptoStream(memoryStream, symmetricKey.CreateEncryptor(), CryptoStreamMode.Write))
							{
								cryptoStream.Write(sourceBytes, 0, sourceBytes.Length);
								// Example: 300 bytes need (256 - 44) % 256 = 212 zeros to reach
								// 512; an exact multiple such as 256 needs none.
								int padding = (256 - sourceBytes.Length % 256) % 256;
								if (padding > 0)
								{
									for (int i = 0; i < padding; i++)
									{
										cryptoStream.WriteByte(0);
									}
								}
								cryptoStream.FlushFinalBlock();
								int paddedLength = (int)Math.Ceiling(sourceBytes.Length / 256.0) * 256;
								// The output is 4 length bytes from BitConverter followed by the
								// cipher text, so 300 input bytes give 516 output bytes, and empty
								// input gives only the 4-byte header.
								byte[] result = new byte[paddedLength + 4];
								Array.Copy(BitConverter.GetBytes(sourceBytes.Length), 0, result, 0, 4);
								Array.Copy(memoryStream.GetBuffer(), 0, result, 4, paddedLength);
								return result;
							}
						}
					}
				}
				using (RijndaelManaged symmetricKey = NewSymmetricKey(keyDerivation, ivDerivation))
				{
					using (MemoryStream memoryStream = new MemoryStream())
					{
						using (CryptoStream cryptoStream = new CryptoStream(memoryStream, symmetricKey.CreateDecryptor(), CryptoStreamMode.Write))
						{
							int cipherLength = sourceBytes.Length - 4;
							// The length is rebuilt little-endian from the header. For the
							// 516-byte example, cipherLength is 512 and originalLength is 300, so
							// only the first 300 decrypted bytes are returned.
							int originalLength = sourceBytes[0] + 256 * sourceBytes[1] + 65536 * sourceBytes[2] + 16777216 * sourceBytes[3];
							cryptoStream.Write(sourceBytes, 4, cipherLength);
							int padding = (256 - cipherLength % 256) % 256;
							if (padding > 0)
							{
								for (int j = 0; j < padding; j++)
								{
									cryptoStream.WriteByte(0);
								}
							}
							cryptoStream.FlushFinalBlock();
							byte[] result = new byte[originalLength];
							Array.Copy(memoryStream.GetBuffer(), result, originalLength);
							return result;
						}
					}
				}
			}
			catch
			{
				return null;
			}
		}

		private static RijndaelManaged NewSymmetricKey(Rfc2898DeriveBytes keyDerivation, Rfc2898DeriveBytes ivDerivation)
		{
			// Key and IV come from separate derivers because each GetBytes call continues that
			// deriver's stream. The 32 and 16 bytes give a 256-bit key and a 128-bit IV.
			return new RijndaelManaged
			{
				Padding = PaddingMode.Zeros,
				Key = keyDerivation.GetBytes(32),
				IV = ivDerivation.GetBytes(16)
			};
		}

		private static byte[] ToCompressedByteArray(this string source)
		{
			using (MemoryStream input = new MemoryStream(Encoding.UTF8.GetBytes(source)))
			{
				using (MemoryStream output = new MemoryStream())
				{
					// leaveOpen keeps output usable after the DeflateStream is disposed, and
					// disposing it writes the final compressed block before ToArray.
					using (DeflateStream destination = new DeflateStream(output, CompressionMode.Compress, true))
					{
						input.WriteTo(destination);
					}
					return output.ToArray();
				}
			}
		}

		private static string ToUncompressedString(this byte[] compressedBytes)
		{
			using (MemoryStream input = new MemoryStream(compressedBytes))
			{
				using (DeflateStream deflateStream = new DeflateStream(input, CompressionMode.Decompress))
				{
					// StreamReader decodes the inflated bytes, matching the UTF-8 encoding used
					// when compressing.
					using (StreamReader streamReader = new StreamReader(deflateStream))
					{
						return streamReader.ReadToEnd();
					}
				}
			}
		}
	}
}
