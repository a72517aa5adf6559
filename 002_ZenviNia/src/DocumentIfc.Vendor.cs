/*
 * Turns text into Base64 ciphertext with a Rijndael cipher in CBC mode, and back again. Encrypt
 * and Decrypt each rebuild the same key from the static passphrase, salt, hash name and iteration
 * count through PasswordDeriveBytes, and both use the ASCII bytes of InitVector as the
 * initialization vector. Decrypt therefore recovers only strings made by Encrypt while these
 * shared static fields keep their values.
 */
using Rhino.Geometry;

internal static class StringEncryption
{
    internal static string PassPhrase = "Password for Encryption";
    internal static string Salt = "Salt for Encryption";
    internal static string HashAlgorithm = "SHA1";
    internal static string InitVector = "@7tMc0d";
    /// <summary>
    /// Part of the key derivation, so changing it, or any other field here, changes the key and
    /// stops existing ciphertext from decrypting.
    /// </summary>
    internal static int PasswordIterations = 2; //2
    /// <summary>
    /// Given in bits: 256 / 8 asks the derivation for 32 key bytes.
    /// </summary>
    internal static int KeySize = 256; //256
    /// <summary>  Encrypts a string  </summary>  
    /// <param name="PlainText"> Text to be encrypted</param>  
    /// <returns> Encrypted text  </returns>
    public static string Encrypt(string PlainText)
    {
        byte[] initVectorBytes = System.Text.Encoding.ASCII.GetBytes(InitVector);
        byte[] saltValueBytes = System.Text.Encoding.ASCII.GetBytes(Salt);
        // UTF-8 here must match the UTF-8 decoding at the end of Decrypt.
        byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(PlainText);
        System.Security.Cryptography.PasswordDeriveBytes password = new System.Security.Cryptography.PasswordDeriveBytes(PassPhrase, saltValueBytes, HashAlgorithm, PasswordIterations);
        byte[] keyBytes = password.GetBytes(KeySize / 8);
        System.Security.Cryptography.RijndaelManaged symmetricKey = new System.Security.Cryptography.RijndaelManaged { Mode = System.Security.Cryptography.CipherMode.CBC };
        System.Security.Cryptography.ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes);
        System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
        System.Security.Cryptography.CryptoStream cryptoStream = new System.Security.Cryptography.CryptoStream(memoryStream, encryptor, System.Security.Cryptography.CryptoStreamMode.Write);
        cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
        // Pads and writes the last block; without it the trailing bytes never reach the memory
        // stream, so a 5-byte text padded to one 16-byte block would come out empty.
        cryptoStream.FlushFinalBlock();
        // Copied out before the streams are closed.
        byte[] cipherTextBytes=memoryStream.ToArray();

        memoryStream.Close();
        cryptoStream.Close();
        return System.Convert.ToBase64String(cipherTextBytes);
    }
    /// <summary>  Decrypts a string  </summary>  
    /// <param name="cipherText"> Text to be decrypted</param>  
    /// <returns> Decrypted text  </returns>
    public static string Decrypt(string cipherText)
    {

        byte[] keyBytes, initVectorBytes = System.Text.Encoding.ASCII.GetBytes(InitVector), saltValueBytes = System.Text.Encoding.ASCII.GetBytes(Salt), cipherTextBytes = null;
        // Throws FormatException when the input is not valid Base64.
        cipherTextBytes = System.Convert.FromBase64String(cipherText);
        System.Security.Cryptography.PasswordDeriveBytes password = new System.Security.Cryptography.PasswordDeriveBytes(PassPhrase, saltValueBytes, HashAlgorithm, PasswordIterations);
        keyBytes = password.GetBytes(KeySize / 8);
        System.Security.Cryptography.RijndaelManaged symmetricKey = new System.Security.Cryptography.RijndaelManaged { Mode = System.Security.Cryptography.CipherMode.CBC };
        System.Security.Cryptography.ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes);
        System.IO.MemoryStream memoryStream = new System.IO.MemoryStream(cipherTextBytes);
        System.Security.Cryptography.CryptoStream cryptoStream = new System.Security.Cryptography.CryptoStream(memoryStream, decryptor, System.Security.Cryptography.CryptoStreamMode.Read);
        // Padding only shrinks the output, so the cipher length is always enough room.
        byte[] plainTextBytes = new byte[cipherTextBytes.Length];
        // The returned count marks the end of the real text, so the unused tail of the buffer is
        // left out of the returned string.
        int decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
        memoryStream.Close();
        cryptoStream.Close();
        return System.Text.Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
    }

}
