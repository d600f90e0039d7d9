/*
 * Encrypts text with DES under a key derived from a password and a random per-message IV, and
 * decrypts it back. Encrypt emits Base64 of the IV followed by the ciphertext. TryDecrypt reads
 * the first eight decoded bytes as the IV, derives the same key from the password with the same
 * iteration count, and decrypts the rest. The round trip needs the same password and Iterations on
 * both sides.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class DESEncryption : IEncryption
{
    /// <summary>
    /// PBKDF2 iteration count. Changing it changes the key derived from a given password and IV, so
    /// earlier ciphertexts no longer decrypt.
    /// </summary>
    private const int Iterations = 1000;

    public string Encrypt(string plainText, string password)
    {
        // Check arguments.
        if (plainText == null)
            throw new ArgumentNullException("plainText");
        if (string.IsNullOrEmpty(password))
            throw new ArgumentNullException("password");

        DESCryptoServiceProvider encryptingService = new DESCryptoServiceProvider();
        
        // A fresh random IV per call makes the same text and password encrypt differently each
        // time. The IV also serves as the key-derivation salt.
        encryptingService.GenerateIV();
        
        // Eight bytes match the DES key size.
        byte[] key = new Rfc2898DeriveBytes(password, encryptingService.IV, Iterations).GetBytes(8);

        // Encrypt the message.
        using (MemoryStream encrypted = new MemoryStream())
        {
            using (CryptoStream encryptor = new CryptoStream(encrypted, encryptingService.CreateEncryptor(key, encryptingService.IV), CryptoStreamMode.Write))
            {
                // Write the IV in the first block of the encrypted message
                // as first 8 bytes, because we need it by the decryption.
                encrypted.Write(encryptingService.IV, 0, encryptingService.IV.Length);

                //encrypt message
                var plain = Encoding.UTF8.GetBytes(plainText);
                encryptor.Write(plain, 0, plain.Length);
                // Pads and writes the last block before the buffer is read. Without it the output
                // would lack its final block.
                encryptor.FlushFinalBlock();
                
                //write encrypted message
                return Convert.ToBase64String(encrypted.ToArray());
            }
        }
    }

    public bool TryDecrypt(string cipherText, string password, out string plainText)
    {
        // Check arguments.
        if (string.IsNullOrEmpty(cipherText) || string.IsNullOrEmpty(password))
        {
            // Null or empty input reports failure with an empty result instead of throwing.
            plainText = "";
            return false;
        }

        try
        {
            using (MemoryStream enc = new MemoryStream(Convert.FromBase64String(cipherText)))
            {
                DESCryptoServiceProvider decryptingService = new DESCryptoServiceProvider();
                
                //Read the IV from the first 8 bytes of data
                byte[] iv = new byte[8];
                // Reading the IV advances the stream, so the CryptoStream below starts at the
                // ciphertext.
                enc.Read(iv, 0, iv.Length);
                
                byte[] key = new Rfc2898DeriveBytes(password, iv, Iterations).GetBytes(8);

                //decrypt message
                using (CryptoStream decryptor =
                    new CryptoStream(enc, decryptingService.CreateDecryptor(key, iv), CryptoStreamMode.Read))
                {
                    using (StreamReader reader = new StreamReader(decryptor))
                    {
                        plainText = reader.ReadToEnd();
                        return true;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Bad Base64, truncated data, or a password that breaks the padding can end here. The
            // error is logged and failure is reported instead of thrown.
            Debug.LogException(ex);
            plainText = "";
            return false;
        }
    }
}
