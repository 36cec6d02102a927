/// <summary>
/// Wraps Rijndael as string-in, Base64-out encryption. Encrypt and Decrypt derive both the key and
/// the IV from a password and salt through DeriveKeyAndIv, so a round trip needs the same pair on
/// both sides. Both keep the RijndaelManaged defaults for mode and padding. EncryptWithFixedIv
/// instead takes raw key and IV text and has no decrypting counterpart here.
/// </summary>
internal static class RijndaelHelper
{
    /// <summary>
    /// AESアルゴリズムで暗号化
    /// </summary>
    /// <param name="target">暗号化するテキスト</param>
    /// <param name="password">パスワード</param>
    /// <param name="salt">ソルト</param>
    public static string Encrypt(string target, string password, string salt)
    {
        System.Security.Cryptography.RijndaelManaged cipher = new System.Security.Cryptography.RijndaelManaged();
        byte[] key, iv;
        // A fresh RijndaelManaged defaults to a 256-bit key and a 128-bit block, so DeriveKeyAndIv
        // produces 32 key bytes and 16 IV bytes.
        int keySize = cipher.KeySize;
        int blockSize = cipher.BlockSize;
        DeriveKeyAndIv( password, salt, keySize, blockSize, out key, out iv );
        cipher.Key = key;
        cipher.IV = iv;

        byte[] source = System.Text.Encoding.UTF8.GetBytes( target );
        System.Security.Cryptography.ICryptoTransform encryptor = cipher.CreateEncryptor();
        // TransformFinalBlock processes the whole input in one call and adds padding, so even an
        // empty string yields one 16-byte block.
        byte[] encrypted = encryptor.TransformFinalBlock( source, 0, source.Length );
        encryptor.Dispose();
        return System.Convert.ToBase64String( encrypted );
    }

    /// <summary>
    /// AESアルゴリズムで復号
    /// </summary>
    /// <param name="target">復号するテキスト</param>
    /// <param name="password">パスワード</param>
    /// <param name="salt">ソルト</param>
    public static string Decrypt(string target, string password, string salt)
    {
        // Only CryptographicException, such as bad padding from a wrong password or salt, is
        // swallowed, and it yields this empty string; input that is not Base64 raises
        // FormatException, which is not caught here.
        string result = "";
        try
        {
            System.Security.Cryptography.RijndaelManaged DecryptionCipher = new System.Security.Cryptography.RijndaelManaged();
            byte[]          DecryptionKey,DecryptionIV;
            int		DecryptionKeySize = DecryptionCipher.KeySize;
            int		DecryptionBlockSize = DecryptionCipher.BlockSize;
            // This must run with the same password, salt and sizes as Encrypt to regenerate the
            // identical key and IV.
            DeriveKeyAndIv(password, salt,DecryptionKeySize,DecryptionBlockSize,out DecryptionKey,out DecryptionIV);
            DecryptionCipher.Key = DecryptionKey;
            DecryptionCipher.IV = DecryptionIV;

            byte[] encryptedSource = System.Convert.FromBase64String( target );
            System.Security.Cryptography.ICryptoTransform decryptor = DecryptionCipher.CreateDecryptor();
            byte[] decrypted = decryptor.TransformFinalBlock( encryptedSource, 0, encryptedSource.Length );
            decryptor.Dispose();
            result = System.Text.Encoding.UTF8.GetString( decrypted );
        }
        catch (System.Security.Cryptography.CryptographicException)
        {
        }

        return result;
    }

    /// <summary>
    /// RFC2898を利用してパスワードと塩からキーとIVを取得
    /// </summary>
    /// <param name="password">パスワード</param>
    /// <param name="salt">塩</param>
    /// <param name="keySize">AES鍵サイズ[bit]</param>
    /// <param name="blockSize">AESブロックサイズ[bit]</param>
    /// <param name="key">AES鍵</param>
    /// <param name="iv">初期化ベクトル</param>
    private static void DeriveKeyAndIv(string password, string salt, int keySize, int blockSize,
            out byte[] key, out byte[] iv)
    {
        // This constructor throws if the UTF-8 salt is shorter than 8 bytes.
        byte[] saltByte = System.Text.Encoding.UTF8.GetBytes( salt );
        System.Security.Cryptography.Rfc2898DeriveBytes deriveBytes =
            new System.Security.Cryptography.Rfc2898DeriveBytes( password, saltByte );
        deriveBytes.IterationCount = 1000;
        // The key and IV are consecutive slices of one PBKDF2 stream: with the default sizes, the
        // first 32 bytes become the key and the next 16 the IV. Changing the iteration count or
        // the order of these two calls therefore makes earlier ciphertext undecryptable.
        key = deriveBytes.GetBytes( keySize / 8 );
        iv = deriveBytes.GetBytes( blockSize / 8 );
    }

    /// <summary>
    /// RijndaelManagedを使用してAES-CBC暗号化アルゴリズムで暗号化
    /// </summary>
    /// <param name="target">暗号化対象の文字列</param>
    /// <param name="key">共通鍵</param>
    /// <param name="iv">初期化ベクトル</param>
    /// <returns>暗号化文字列</returns>
    public static string EncryptWithFixedIv(string target, string key, string iv)
    {
        string encryptedResult = null;
        using (System.Security.Cryptography.RijndaelManaged myRijndael = new System.Security.Cryptography.RijndaelManaged())
        {
            // The ASCII bytes are used directly as key and IV, so the key text must be 16, 24 or
            // 32 characters and the IV text 16, or these setters throw; non-ASCII characters
            // become '?'.
            myRijndael.Key = System.Text.Encoding.ASCII.GetBytes( key );
            myRijndael.IV = System.Text.Encoding.ASCII.GetBytes( iv );

            myRijndael.Mode = System.Security.Cryptography.CipherMode.CBC;
            myRijndael.Padding = System.Security.Cryptography.PaddingMode.PKCS7;

            using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream())
            {
                System.Security.Cryptography.ICryptoTransform encryptor = myRijndael.CreateEncryptor();

                using (System.Security.Cryptography.CryptoStream cryptoStream =
                    new System.Security.Cryptography.CryptoStream( memoryStream, encryptor,
                    System.Security.Cryptography.CryptoStreamMode.Write ))
                {
                    // The StreamWriter writes the text as UTF-8, and disposing it closes the
                    // CryptoStream, which flushes the final padded block into memoryStream.
                    using (System.IO.StreamWriter sWriter = new System.IO.StreamWriter( cryptoStream ))
                    {
                        sWriter.Write( target );
                    }
                }

                // The bytes are read only after the CryptoStream has closed, so they include the
                // last block; MemoryStream still allows ToArray after it has been closed.
                System.Byte[] enc = memoryStream.ToArray();
                encryptedResult = System.Convert.ToBase64String( enc );
            }
        }

       return encryptedResult;
    }
}
