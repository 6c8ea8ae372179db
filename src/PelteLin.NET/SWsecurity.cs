using System;
using System.Security.Cryptography;
using System.IO;

namespace PelteLin.NET
{
	public class SWsecurity
	{
		public SWsecurity()
		{
		}

		/// <summary>
		/// Encrypts specified plaintext using Rijndael symmetric key algorithm
		/// and returns a base64-encoded result.
		/// </summary>
		/// <param name="plainText">
		/// Plaintext value to be encrypted.
		/// </param>
		/// <param name="passPhrase">
		/// Passphrase from which a pseudo-random password will be derived. The
		/// derived password will be used to generate the encryption key.
		/// Passphrase can be any string. In this example we assume that this
		/// passphrase is an ASCII string.
		/// </param>
		/// <param name="saltValue">
		/// Salt value used along with passphrase to generate password. Salt can
		/// be any string. In this example we assume that salt is an ASCII string.
		/// </param>
		/// <param name="hashAlgorithm">
		/// Hash algorithm used to generate password. Allowed values are: "MD5" and
		/// "SHA1". SHA1 hashes are a bit slower, but more secure than MD5 hashes.
		/// </param>
		/// <param name="passwordIterations">
		/// Number of iterations used to generate password. One or two iterations
		/// should be enough.
		/// </param>
		/// <param name="initVector">
		/// Initialization vector (or IV). This value is required to encrypt the
		/// first block of plaintext data. For RijndaelManaged class IV must be 
		/// exactly 16 ASCII characters long.
		/// </param>
		/// <param name="keySize">
		/// Size of encryption key in bits. Allowed values are: 128, 192, and 256. 
		/// Longer keys are more secure than shorter keys.
		/// </param>
		/// <returns>
		/// Encrypted value formatted as a base64-encoded string.
		/// </returns>
		public static string Encrypt(string plainText, 
			string passPhrase, 
			string saltValue, 
			string hashAlgorithm,
			int passwordIterations,
			string initVector,
			int keySize
			)
		{
			// Convert strings into byte arrays.
			// Let us assume that strings only contain ASCII codes.
			// If strings include Unicode characters, use Unicode, UTF7, or UTF8 
			// encoding.
			byte[] initVectorBytes;
			initVectorBytes = System.Text.Encoding.ASCII.GetBytes(initVector);

			byte[] saltValueBytes;
			saltValueBytes = System.Text.Encoding.ASCII.GetBytes(saltValue);

			byte[] plainTextBytes;
			plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);

            // First, we must create a password, from which the key will be 
            // derived. This password will be generated from the specified 
            // passphrase and salt value. The password will be created using
            // the specified hash algorithm. Password creation can be done in
            // several iterations.
            PasswordDeriveBytes password;
            password = new PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, passwordIterations);

            // Use the password to generate pseudo-random bytes for the encryption
            // key. Specify the size of the key in bytes (instead of bits).
            byte[] keyBytes;
            keyBytes = password.GetBytes(keySize / 8);

            // Create uninitialized Rijndael encryption object.
            RijndaelManaged symmetricKey;
            symmetricKey = new RijndaelManaged();

            // It is reasonable to set encryption mode to Cipher Block Chaining
            // (CBC). Use default options for other symmetric key parameters.
            symmetricKey.Mode = CipherMode.CBC;

			// Create encryptor from the existing key bytes and initialization 
			// vector. Key size will be defined based on the number of the key 
			// bytes.
			ICryptoTransform Encryptor;
			Encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes);

			// Define memory stream which will be used to hold encrypted data.
			MemoryStream memStream;
			memStream = new MemoryStream();

			// Define cryptographic stream which writes into the memory stream.
			CryptoStream cryptStream;
			cryptStream = new CryptoStream(memStream, Encryptor, CryptoStreamMode.Write);

			// Start encryption.
			cryptStream.Write(plainTextBytes, 0, plainTextBytes.Length);

			// Finish encryption.
			cryptStream.FlushFinalBlock();

			// Convert encrypted data into a byte array.
			byte[] cipherTextBytes;
			cipherTextBytes = memStream.ToArray();

			// Close both streams.
			memStream.Close();
			cryptStream.Close();

			// Convert encrypted data into a base64-encoded string.
			string cipherText;
			cipherText = Convert.ToBase64String(cipherTextBytes);

			// Return encrypted string.
			return cipherText;
		}

		/// <summary>
		/// Decrypts specified ciphertext using Rijndael symmetric key algorithm.
		/// </summary>
		/// <param name="cipherText">
		/// Base64-formatted ciphertext value.
		/// </param>
		/// <param name="passPhrase">
		/// Passphrase from which a pseudo-random password will be derived. The 
		/// derived password will be used to generate the encryption key. 
		/// Passphrase can be any string. It must be the same value as used to 
		/// encrypt the data.
        /// </param>
        /// <param name="saltValue">
        /// Salt value used to generate password. Salt can be any string. It 
        /// must be the same value as used to encrypt the data.
        /// </param>
        /// <param name="hashAlgorithm">
        /// Hash algorithm used to generate password. Allowed values are: "MD5"
        /// and "SHA1". SHA1 hashes are a bit slower, but more secure than MD5
        /// hashes. It must be the same value as used to encrypt the data.
        /// </param>
        /// <param name="passwordIterations">
        /// Number of iterations used to generate password. One or two iterations
        /// should be enough. It must be the same value as used to encrypt the data.
        /// </param>
        /// <param name="initVector">
        /// Initialization vector (or IV). This value is required to encrypt the
        /// first block of plaintext data. For RijndaelManaged class IV must be
        /// exactly 16 ASCII characters long. It must be the same value as used to
        /// encrypt the data.
        /// </param>
        /// <param name="keySize">
        /// Size of encryption key in bits. Allowed values are: 128, 192, and 256.
        /// Longer keys are more secure than shorter keys. It must be the same value
        /// as used to encrypt the data.
        /// </param>
        /// <returns>
        /// Decrypted string value.
        /// </returns>
        /// <remarks>
        /// Most of the logic in this function is similar to the Encrypt
        /// logic. In order for decryption to work, all parameters of this function
        /// - except cipherText value - must match the corresponding parameters of
        /// the Encrypt function which was called to generate the
        /// ciphertext.
        /// </remarks>
        public static string Decrypt(string cipherText, 
            string passPhrase,
            string saltValue,
            string hashAlgorithm,
            int passwordIterations,
            string initVector,
            int keySize
            )
		{
            // Convert strings defining encryption key characteristics into byte
            // arrays. Let us assume that strings only contain ASCII codes.
            // If strings include Unicode characters, use Unicode, UTF7, or UTF8
            // encoding.
            byte[] initVectorBytes;
            initVectorBytes = System.Text.Encoding.ASCII.GetBytes(initVector);

            byte[] saltValueBytes;
            saltValueBytes = System.Text.Encoding.ASCII.GetBytes(saltValue);

            // Convert our ciphertext into a byte array.
            byte[] cipherTextBytes;
            cipherTextBytes = Convert.FromBase64String(cipherText);

            // First, we must create a password, from which the key will be
            // derived. This password will be generated from the specified
            // passphrase and salt value. The password will be created using
            // the specified hash algorithm. Password creation can be done in
            // several iterations.
            PasswordDeriveBytes password;
            password = new PasswordDeriveBytes(passPhrase, saltValueBytes,
                hashAlgorithm, passwordIterations);

            // Use the password to generate pseudo-random bytes for the encryption
            // key. Specify the size of the key in bytes (instead of bits).
            byte[] keyBytes;
            keyBytes = password.GetBytes(keySize / 8);

            // Create uninitialized Rijndael encryption object.
            RijndaelManaged symmetricKey;
            symmetricKey = new RijndaelManaged();

            // It is reasonable to set encryption mode to Cipher Block Chaining
            // (CBC). Use default options for other symmetric key parameters.
            symmetricKey.Mode = CipherMode.CBC;

            // Generate decryptor from the existing key bytes and initialization
            // vector. Key size will be defined based on the number of the key
            // bytes.
            ICryptoTransform Decryptor;
            Decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes);

            // Define memory stream which will be used to hold encrypted data.
            MemoryStream memStream;
            memStream = new MemoryStream(cipherTextBytes);

            // Define cryptographic stream which reads from the memory stream.
            CryptoStream cryptStream;
            cryptStream = new CryptoStream(memStream, Decryptor, CryptoStreamMode.Read);

            // Since at this point we don't know what the size of decrypted data
            // will be, allocate the buffer long enough to hold ciphertext;
            // plaintext is never longer than ciphertext.
            byte[] plainTextBytes = new byte[cipherTextBytes.Length];

            // Start decryption.
            int decryptedByteCount = 0;
            int chunkByteCount;
            while ((chunkByteCount = cryptStream.Read(plainTextBytes, decryptedByteCount, plainTextBytes.Length - decryptedByteCount)) > 0)
                decryptedByteCount += chunkByteCount;

            // Close both streams.
            memStream.Close();
            cryptStream.Close();

            // Convert decrypted data into a string. 
            // Let us assume that the original plaintext string was UTF8-encoded.
            string plainText;
            plainText = System.Text.Encoding.UTF8.GetString(plainTextBytes, 
                                                            0, 
                                                            decryptedByteCount);

			// Return decrypted string.   
			return plainText;
		}

		public static string scramble(string plainText)
		{
			string cipherText = "";

            // passphrase must be at least 8 characters long.
			string passPhrase = "PASSPHRASE_PLACEHOLDER";        

			// salt value can be any string. In this example we use a simple string.
            string saltValue = "SALT_PLACEHOLDER";        

			// hash algorithm used to generate password.
            string hashAlgorithm = "SHA1";             

			// number of iterations used to generate password.
            int passwordIterations = 2;                

			// initialization vector must be 16 bytes long.
            string initVector = "IV_PLACEHOLDER16";    

			// encryption key size in bits.
            int keySize = 256;                         


			cipherText = Encrypt(
				plainText, 
				passPhrase, 
				saltValue, 
				hashAlgorithm, 
				passwordIterations, 
				initVector, 
				keySize
				);

			return cipherText;
		}

		public static string unscramble(string cipherText)
		{
			string plainText = "";
            // passphrase must be at least 8 characters long.
			string passPhrase = "PASSPHRASE_PLACEHOLDER";        

			// salt value can be any string. In this example we use a simple string.
            string saltValue = "SALT_PLACEHOLDER";        
            // hash algorithm used to generate password.
            string hashAlgorithm = "SHA1";             
            // number of iterations used to generate password.
            int passwordIterations = 2;                
            // initialization vector must be 16 bytes long.
            string initVector = "IV_PLACEHOLDER16";    
            // encryption key size in bits.
            int keySize = 256;                         

			plainText = Decrypt(cipherText,
				passPhrase,
				saltValue,
				hashAlgorithm,
				passwordIterations,
				initVector,
				keySize
				);

			return plainText;
		}

	}
}
