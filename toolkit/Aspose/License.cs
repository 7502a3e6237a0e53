/*
 * Applies a license embedded in the assembly, at most once successfully per process. It reads two
 * manifest resources, XORs them byte by byte, and hands the result as a stream to the library's
 * license object.
 */
namespace Aspose
{
    using System.IO;
    using System.Reflection;

    /// <summary>
    /// Applies the Aspose.Cells license embedded in this assembly.
    /// </summary>
    public class License
	{
		#region Private Fields

		/// <summary>
		/// Shared by all instances, so a license applied through any instance counts for all.
		/// </summary>
		private static bool isLicenseSet = false;

		private static readonly object licenseLock = new object();

		private readonly string encryptedLicenseResource = "Aspose.EncryptedAsposeLic.txt";

		private readonly string keyResource = "Aspose.AsposeKey.txt";

		#endregion Private Fields
		/// <summary>
		/// Each output byte i is licBytes[i] XOR key[i], so key must be at least as long as
		/// licBytes or indexing throws. Applying it twice with the same key gives back the input.
		/// </summary>
		public static byte[] EncryptDecryptLicense(byte[] licBytes, byte[] key)
		{
			byte[] ret = new byte[licBytes.Length];
			for (int i = 0; i < licBytes.Length; i++)
			{
				ret[i] = System.Convert.ToByte(licBytes[i] ^ key[i]);
			}

			return ret;
		}

		public void SetLicense()
		{
			// The outer check skips the lock after success, and the inner check stops two threads
			// that both passed it from applying twice. The flag is set only after DecryptLicense
			// returns, so an attempt that throws leaves it false and the next call retries.
			if (!isLicenseSet)
			{
				lock (licenseLock)
				{
					if (!isLicenseSet)
					{
						DecryptLicense();
						isLicenseSet = true;
					}
				}
			}
		}

		/// <summary>
		/// Being public, it can be called directly and applies the license again without the
		/// once-only guard.
		/// </summary>
		public void DecryptLicense()
		{
			// can't read file from executing location
			byte[] keyByte = ExtractByteResource(keyResource);
			MemoryStream licenseStream = new MemoryStream(EncryptDecryptLicense(ExtractByteResource(encryptedLicenseResource), keyByte));
			SetDecryptedLicense(licenseStream);
		}

		private void SetDecryptedLicense(MemoryStream licenseStream)
		{
			var license = new Cells.License();
			license.SetLicense(licenseStream);
		}

		/// <summary>
		/// Looks the resource up by its full manifest name and returns null when no such resource
		/// exists.
		/// </summary>
		private byte[] ExtractByteResource(string filename)
		{
			Assembly thisExe;
			thisExe = Assembly.GetExecutingAssembly();

			var file = thisExe.GetManifestResourceNames();

			using (var stream = thisExe.GetManifestResourceStream(filename))
			{
				if (stream == null)
				{
					return null;
				}

				byte[] ba = new byte[stream.Length];
				stream.Read(ba, 0, ba.Length);
				return ba;
			}
		}
	}
}
