/*
 * Shifts text by a repeating key, one character at a time, and reverses the shift.
 */
using System.Linq;

public static class RC4
{
    /// <summary>
    /// Adds each key character to the matching data character, and the key repeats from its start
    /// when it runs out. Example: key "ab" and data "AA" give 65+97=162 and 65+98=163. Empty data
    /// returns "". An empty key with non-empty data throws on key[0].
    /// </summary>
    public static string Encrypt(string key, string data)
    {
        int keyIndex = 0;
        string[] encryptedData = new string[data.Length];
        for (int index = 0; index < data.Length; index++)
        {
            // In the default unchecked context, casting to char wraps sums above 65535.
            encryptedData[index] = ((char)(data[index] + key[keyIndex])).ToString();
            keyIndex++;
            if (keyIndex >= key.Length)
            {
                keyIndex = 0;
            }
        }
        return string.Concat(encryptedData);
    }

    /// <summary>
    /// Subtracts the same repeating key, which undoes Encrypt when given the same key.
    /// </summary>
    public static string Decrypt(string key, string data)
    {
        int keyIndex = 0;
        string[] decryptedData = new string[data.Length];
        for (int index = 0; index < data.Length; index++)
        {
            decryptedData[index] =((char)(data[index] - key[keyIndex])).ToString();
            keyIndex++;
            if(keyIndex >= key.Length)
            {
                keyIndex = 0;
            }
        }
        return string.Concat(decryptedData);
    }
}
