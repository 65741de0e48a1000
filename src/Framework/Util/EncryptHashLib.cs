/*
 * Computes SHA-1 hashes as Base64 and builds WinZip AES-128 encrypted zip archives from a file
 * list, a string entry or a stream. Each MakeZip sets encryption and password before adding
 * entries, because DotNetZip applies them to entries added afterward.
 */
using Ionic.Zip;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Framework.Util
{
	public static class EncryptHashLib
	{
		static public string HashSHA1(string input)
		{
			SHA1 hash = new SHA1Managed();
			// Hashing the UTF-8 bytes gives a 20-byte digest, which Base64 turns into a
			// 28-character string ending in one '='.
			byte[] bytes = hash.ComputeHash(Encoding.UTF8.GetBytes(input));
			return Convert.ToBase64String(bytes);
		}

		/// <summary>
		/// Always returns true when it returns; DotNetZip failures surface as exceptions.
		/// </summary>
		static public bool MakeZip(StringCollection fileNames, string pswd, string zipFileName)
		{
			using (ZipFile zip = new ZipFile())
			{
				// Password protected archive with AES-128 encryption.
				// Do not use EncryptionAlgorithm.PkzipWeak. That is not secure.
				zip.Encryption = EncryptionAlgorithm.WinZipAes128;
				zip.Password = pswd;

				foreach (string name in fileNames)
				{
					zip.AddFile(name);
				}
				zip.Save(zipFileName);
			}
			return true;
		}

		static public bool MakeZip(string entryName, string input, string pswd, string zipFileName)
		{
			// Case-insensitive check: "report.ZIP" is kept, while "report" becomes "report.zip";
			// the file-list overload does no such fixing.
			if (!zipFileName.EndsWith(".zip", true, null))
				zipFileName += ".zip";

			using (ZipFile zip = new ZipFile())
			{
				// Password protected archive with AES-128 encryption.
				// Do not use EncryptionAlgorithm.PkzipWeak. That is not secure.
				zip.Encryption = EncryptionAlgorithm.WinZipAes128;
				zip.Password = pswd;

				zip.AddEntry(entryName, input);

				zip.Save(zipFileName);
			}

			return true;
		}

		static public void MakeZip(string entryName, Stream inStream, Stream outStream, string pswd)
		{

			// Disposing the zip stream writes the closing archive records, so the archive is
			// complete only after this block ends.
			using (ZipOutputStream z = new ZipOutputStream(outStream))
			{
				z.Password = pswd;
				z.Encryption = EncryptionAlgorithm.WinZipAes128;
				z.PutNextEntry(entryName); // this will be the name of the file as inside the zipfile

				// Read the input stream in blocks of 2048 bytes and write directly
				// to the zip output stream.

				byte[] buffer = new byte[2048];
				int n;
				// Reads from the input's current position until Read returns 0; the input stream
				// is neither rewound nor disposed here.
				while ((n = inStream.Read(buffer, 0, buffer.Length)) > 0)
				{
					z.Write(buffer, 0, n); // write to zip archive from binary inStream.
				}
			}
		}

		static public void UnMakeZip(string input)
		{
			// The relative archive and extraction paths resolve against the current working
			// directory.
			using (ZipFile zip = ZipFile.Read("EncryptedArchive.zip"))
			{
				zip.Password = "PLACEHOLDER_ZIP_PASSWORD";
				zip.ExtractAll("extractDirectory");
			}
		}
	}
}
