/*
 * Offers two byte transforms. One is Triple DES in ECB mode with hand-made padding. The other
 * applies a bitwise NOT plus an XOR with a repeating eight-byte key. Each encrypt method is undone
 * by the decrypt method of the same scheme. The Triple DES pair writes data lengths to the Unity
 * log.
 */
using System.IO;
using System.Security.Cryptography;
using UnityEngine;

namespace BradaLia
{
	public class DataCryptography
	{
		internal static byte[] TripleDESEncryptData(byte[] data, byte[] Key, byte[] IV)
		{
			// Null or empty arguments throw ArgumentNullException, so zero-length data can't be
			// encrypted.
			if (data == null || data.Length <= 0)
				throw new System.ArgumentNullException("plainText");
			if (Key == null || Key.Length <= 0)
				throw new System.ArgumentNullException("Key");
			if (IV == null || IV.Length <= 0)
				throw new System.ArgumentNullException("Key");

			
			byte[] encrypted;

			using (TripleDESCryptoServiceProvider tDes = new TripleDESCryptoServiceProvider())
			{
				tDes.Key = Key;
				tDes.IV = IV;
				// ECB mode doesn't use the IV, though the check above still requires one.
				tDes.Mode = CipherMode.ECB;
				tDes.Padding = PaddingMode.None;

				// Padding always adds one to eight bytes, each holding the pad count. For example,
				// 13 bytes become 16 ending in three 3s, and 16 bytes become 24 ending in eight
				// 8s.
				int fillCount = ((data.Length / 8) + 1) * 8;
				byte[] fillData = new byte[fillCount];
				data.CopyTo(fillData, 0);
				for (int i = data.Length; i < fillCount; i++)
					fillData[i] = (byte)(fillCount - data.Length);

				ICryptoTransform enctypt = tDes.CreateEncryptor(tDes.Key, tDes.IV);
				using (MemoryStream msEncrypt = new MemoryStream())
				{
					using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, enctypt, CryptoStreamMode.Write))
					{
						Debug.Log("Data length: " + data.Length);
						csEncrypt.Write(fillData, 0, fillData.Length);
						// FlushFinalBlock writes the last block before the result is read, so the
						// output length equals fillCount.
						csEncrypt.FlushFinalBlock();

						encrypted = msEncrypt.ToArray();
						Debug.Log("Encrypted length: " + encrypted.Length);
					}
				}
			}

			return encrypted;
		}

		internal static byte[] TripleDESDecryptData(byte[] cipherText, byte[] Key, byte[] IV)
		{
			if (cipherText == null || cipherText.Length <= 0)
				throw new System.ArgumentNullException("cipherText");
			if (Key == null || Key.Length <= 0)
				throw new System.ArgumentNullException("Key");
			if (IV == null || IV.Length <= 0)
				throw new System.ArgumentNullException("Key");

			

			byte[] plainText = null;

			using (TripleDESCryptoServiceProvider tDes = new TripleDESCryptoServiceProvider())
			{
				tDes.Key = Key;
				tDes.IV = IV;
				tDes.Mode = CipherMode.ECB;
				tDes.Padding = PaddingMode.None;

				ICryptoTransform decryptor = tDes.CreateDecryptor(tDes.Key, tDes.IV);
				using (MemoryStream msDecrypt = new MemoryStream(cipherText))
				{
					using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
					{
						Debug.Log("CipherText length: " + cipherText.Length);
						MemoryStream msPlain = new MemoryStream();
						csDecrypt.CopyTo(msPlain);
						plainText = msPlain.ToArray();

						// The last plaintext byte gives the pad count to strip, so 16 bytes ending
						// in 3 become 13. If a wrong key leaves a count larger than the length,
						// newLength goes negative and the allocation throws.
						int tailPadding = plainText[plainText.Length - 1];
						int newLength = plainText.Length - tailPadding;
						byte[] newData = new byte[newLength];
						System.Buffer.BlockCopy(plainText, 0, newData, 0, newLength);
						plainText = newData;

						Debug.Log("PlainText length: " + plainText.Length);
					}
				}
			}
			return plainText;
		}

		/// <summary>
		/// Each byte i becomes NOT src[i] XOR key[i % 8], so the key needs at least eight bytes.
		/// The unrolled loop handles eight-byte groups while more than eight bytes remain, and the
		/// second loop finishes the tail. Empty input gives an empty array.
		/// </summary>
		internal static byte[] NaiveBitEncryptData(byte[] src, byte[] key)
		{
			byte[] dst = new byte[src.Length];
			int i = 0;

			i = 0;
			for (; i < src.Length - 8; i += 8)
			{
				dst[i] = (byte)(~src[i] ^ key[0]);
				dst[i + 1] = (byte)(~src[i + 1] ^ key[1]);
				dst[i + 2] = (byte)(~src[i + 2] ^ key[2]);
				dst[i + 3] = (byte)(~src[i + 3] ^ key[3]);
				dst[i + 4] = (byte)(~src[i + 4] ^ key[4]);
				dst[i + 5] = (byte)(~src[i + 5] ^ key[5]);
				dst[i + 6] = (byte)(~src[i + 6] ^ key[6]);
				dst[i + 7] = (byte)(~src[i + 7] ^ key[7]);
			}
			for (; i < src.Length; i++)
			{
				dst[i] = (byte)(~src[i] ^ key[i % 8]);
			}

			return dst;
		}

		internal static byte[] NaiveBitDecryptData(byte[] src, byte[] key)
		{
			byte[] dst = new byte[src.Length];
			int i = 0;

			i = 0;
			// Because ~(a ^ k) equals ~a ^ k, this gives the same bytes as the encrypt method, and
			// applying it twice restores the input.
			for (; i < src.Length - 8; i += 8)
			{
				dst[i] = (byte)(~(src[i] ^ key[0]));
				dst[i + 1] = (byte)(~(src[i + 1] ^ key[1]));
				dst[i + 2] = (byte)(~(src[i + 2] ^ key[2]));
				dst[i + 3] = (byte)(~(src[i + 3] ^ key[3]));
				dst[i + 4] = (byte)(~(src[i + 4] ^ key[4]));
				dst[i + 5] = (byte)(~(src[i + 5] ^ key[5]));
				dst[i + 6] = (byte)(~(src[i + 6] ^ key[6]));
				dst[i + 7] = (byte)(~(src[i + 7] ^ key[7]));
			}
			for (; i < src.Length; i++)
			{
				dst[i] = (byte)~(src[i] ^ key[i % 8]);
			}

			return dst;
		}
	}
}
