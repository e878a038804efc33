/*
 * Builds random strings of the requested length from the 62 ASCII letters and digits, drawing each
 * character independently from a cryptographic random source.
 */
using System.Security.Cryptography;
using System.Text;

public static class Cryptography
{
	const string Alphanumeric = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

	public static string GetRandomAlphanumericString(int length)
	{
		var text = new StringBuilder(length);
		for (int i = 0; i < length; i++)
		{
			// GetInt32 returns an index from 0 to 61, so every character of Alphanumeric is
			// equally likely.
			text.Append(Alphanumeric[RandomNumberGenerator.GetInt32(Alphanumeric.Length)]);
		}
		return text.ToString();
	}
}
