/*
 * Produces SHA-256 digests in three formats. Generate gives Base64 of the salt followed by the
 * password, CreateHash gives lowercase hex of a UTF-8 string, and CreateHashFromFile gives
 * dash-separated uppercase hex of a file's bytes.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

public static class TokenGenerator
{
	public static string Generate(string password, string salt){
		string saltedPassword = salt + password;

		byte[] saltedPasswordData = Encoding.UTF8.GetBytes(saltedPassword);
		SHA256 sha256 = new SHA256Managed();
		byte[] hashData = sha256.ComputeHash(saltedPasswordData);
		return Convert.ToBase64String(hashData);
	}

  public static string CreateHash(string password)
  {
    byte[] data = Encoding.UTF8.GetBytes(password);
    SHA256 sha256 = new SHA256Managed();
    byte[] hashData = sha256.ComputeHash(data);

    var sb = new StringBuilder();
    for (int i = 0; i < hashData.Length; i++)
    {
      // Each byte becomes two uppercase hex digits, which are lowered at the end to give 64
      // characters.
      sb.AppendFormat(hashData[i].ToString("X2"));
    }
    return sb.ToString().ToLower();
  }

  public static string CreateHashFromFile(string filepath){
    FileStream fs = File.OpenRead(filepath);
    SHA256 sha256 = new SHA256Managed();
    try {
      // BitConverter keeps dashes and uppercase, as in "AB-12-...", so this format differs from
      // CreateHash's output for the same bytes.
      return BitConverter.ToString(sha256.ComputeHash(fs));
    } finally {
      // Closing in finally releases the file even when hashing throws.
      fs.Close();
    }
  }
}
