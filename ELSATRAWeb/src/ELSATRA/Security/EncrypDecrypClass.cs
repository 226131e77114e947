/*
 * Encrypts and decrypts text with TripleDES in three forms: raw byte arrays, a comma-separated
 * string of decimal byte values, and files. GetNewCryptoPair makes a random key and IV, and the
 * caller must pass that same pair to both the encrypt call and the matching decrypt call.
 * In-memory text is encoded as UTF-16 (Encoding.Unicode) before encryption and decoded the same
 * way afterwards, while the file methods go through StreamWriter and StreamReader. Errors caught
 * in the stream steps are written to the console, and the methods that return data then return
 * null instead of throwing.
 */
using System;
using System.IO;
using System.Text;

using System.Security.Cryptography;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ELSATRA.Security
{
    // Summary:
    // This class is used to encrypt and Decrypt strings using the 
    // Triple DES Encyrption Standard available in the DotNet FrameWork.
	public class EncrypDecrypClass
	{	
        /// <summary>
        /// Generates a fresh random TripleDES key and IV at the provider's default sizes, a 24-byte
        /// key and an 8-byte IV. They are returned as the single entry of a dictionary, key mapped
        /// to IV. Callers get the pair by enumerating the dictionary, because byte arrays compare
        /// by reference and a new array with the same bytes will not find the entry. Each call
        /// gives a different pair, and data encrypted with one pair needs that same pair to
        /// decrypt.
        /// </summary>
        public static Dictionary<byte[],byte[]> GetNewCryptoPair()
        {
            Dictionary<byte[],byte[]> key_iv_pair = new Dictionary<byte[],byte[]>();

            TripleDESCryptoServiceProvider crypto = new TripleDESCryptoServiceProvider();
            crypto.GenerateKey();
            crypto.GenerateIV();

            byte[] Key = crypto.Key;
            byte[] IV  = crypto.IV;

            key_iv_pair.Add(Key,IV);

            return key_iv_pair;
        }

        /// <summary>
        /// Returns the TripleDES ciphertext of clearText's UTF-16 bytes, or null when the encryptor
        /// cannot be built or the write fails. The default CBC mode with PKCS7 padding rounds the
        /// output up to whole 8-byte blocks. For example, "ab" is 4 bytes and gives 8 bytes of
        /// ciphertext, while "abcd" is 8 bytes and gives 16, because a full padding block is added.
        /// </summary>
        public static byte[] EncryptText(string clearText,byte[] Key,byte[] IV)
        {
            //Create the memory stream to write into....			
            MemoryStream memStream 	= new MemoryStream();
			CryptoStream cs 		= null;
            byte[] clearData = Encoding.Unicode.GetBytes(clearText);

			//Encrypt and write the Text.......
			try
			{
				cs 	= new CryptoStream(memStream,
				new TripleDESCryptoServiceProvider().CreateEncryptor(Key,IV),
				CryptoStreamMode.Write);

				cs.Write(clearData, 0, clearData.Length);
				// FlushFinalBlock writes the padded last block; without it the memory stream would
				// lack the final block and decryption would fail.
				cs.FlushFinalBlock();
			}//try
			catch(CryptographicException cre)
			{
				Console.WriteLine("A Cryptographic error occurred: {0}", cre.Message);
                memStream.Close();
                memStream.Dispose();

				return null;
			}//try
			catch (UnauthorizedAccessException ue)
			{
				Console.WriteLine("A memory access error occurred: {0}", ue.Message);           
				return null;
			}//try
			catch(Exception e)
			{    
                Console.WriteLine("A Cryptographic error occurred: {0}", e.Message);
                memStream.Close();
                memStream.Dispose();

				return null;
			}//try

            // Copied out before the streams are closed, because closing the CryptoStream also
            // closes the memory stream beneath it.
            byte[] encryptedData = memStream.ToArray();

            try
			{

				cs.Close();
                cs.Dispose();
				
				memStream.Close();	
                memStream.Dispose();
			}//try
			catch(Exception e)
			{
				Console.WriteLine("An error occurred while opening the streamreader: {0}", e.Message);
                memStream.Close();
                memStream.Dispose();
			}//catch

            return encryptedData;

        }//EncrypText

        /// <summary>
        /// Displays each byte in the byte array as a number in a comma delimited string
        /// </summary>
        /// <param name="clearText"></param>
        /// <param name="Key"></param>
        /// <param name="IV"></param>
        /// <returns></returns>
        public static string GetEncryptedByteString(string clearText, byte[] Key, byte[] IV)
        {
            // A null from EncryptText is passed on unchanged, so a failed encryption gives null
            // rather than an empty string.
            byte[] encryptedText = EncryptText(clearText, Key, IV);

            if (encryptedText == null)
                return null;

            String encryptedTextStr = "";
            // Each byte is written as an unpadded decimal, so {12, 200, 7} becomes "12,200,7".
            // DecryptByteString parses this form back.
            foreach (byte b in encryptedText)
            {
                encryptedTextStr += b + ",";
            }

            //get rid of the last comma
            encryptedTextStr = encryptedTextStr.TrimEnd(new Char[] { ',' });

            return encryptedTextStr;            
        }

        /// <summary>
        /// Reverses EncryptText: decrypts cryptoData with the same key and IV and decodes the
        /// result as UTF-16. A wrong key or IV, or data whose length is not a multiple of 8,
        /// usually fails in FlushFinalBlock, which lands in a catch and returns null.
        /// </summary>
        public static string Decrypt(byte[] cryptoData, byte[] Key, byte[] IV)
        {
            //Create the memory stream to write into....			
            MemoryStream memStream = new MemoryStream();
			CryptoStream cs = null;

			//Decrpt and get the Text.......
			try
			{
				cs = new CryptoStream(memStream,
				new TripleDESCryptoServiceProvider().CreateDecryptor(Key, IV),
				CryptoStreamMode.Write);
			
				cs.Write(cryptoData, 0, cryptoData.Length);
				cs.FlushFinalBlock();			
			}//try
			catch(CryptographicException cre)
			{
				Console.WriteLine("A Cryptographic error occurred: {0}", cre.Message);
                memStream.Close();
                memStream.Dispose();

				return null;
			}//try
			catch (UnauthorizedAccessException ue)
			{
				Console.WriteLine("A memory access error occurred: {0}", ue.Message);
				return null;
			}//try
			catch(Exception e)
			{
				Console.WriteLine("A Cryptographic error occurred: {0}", e.Message);
                memStream.Close();
                memStream.Dispose();

				return null;
			}//try

            // Read before closing, since closing the CryptoStream closes the memory stream too.
            byte[] clearText = memStream.ToArray();

            try
			{

				cs.Close();				
                cs.Dispose();
				memStream.Close();
                memStream.Dispose();

			}//try
			catch(Exception e)
			{
				Console.WriteLine("An error occurred while opening the streamreader: {0}", e.Message);
                memStream.Close();
                memStream.Dispose();
            }//catch

            // Must use the same Encoding.Unicode as EncryptText for the text to round-trip.
            return Encoding.Unicode.GetString(clearText);

        }//DecrypText

        /// <summary>
        /// Parses the comma-separated decimal form made by GetEncryptedByteString back into bytes
        /// and decrypts them. An empty string returns an empty string without decrypting. Each part
        /// goes through Convert.ToByte, which throws, uncaught here, for text that is not a number
        /// from 0 to 255, such as "256" or the empty part left by a doubled comma.
        /// </summary>
        public static string DecryptByteString(string byteString, byte[] Key, byte[] IV)
        {
            //First convert the ByteString to an array of bytes

            if (byteString.Equals(string.Empty))
            {
                return string.Empty;
            }

            string[] arrByteString = Regex.Split(byteString, ",");

            byte[] cryptoData = new byte[arrByteString.Length];

            for (int i = 0; i < arrByteString.Length; i++)
            {
                cryptoData[i] = System.Convert.ToByte(arrByteString[i]);
            }

            string retString = Decrypt(cryptoData, Key, IV);
            
            return retString;
        }      
        
        /// <summary>
        /// Encrypts Data into FileName, creating the file or overwriting it. The text goes through
        /// a StreamWriter, so it is encoded with the writer's default UTF-8 rather than the UTF-16
        /// used by EncryptText, and WriteLine adds a line terminator after it. An error opening the
        /// file is printed and ends the method.
        /// </summary>
        public void EncryptTextToFile(string Data, string FileName,byte[] Key, byte[] IV)
        {            
            //Create the file stream to write into....			
			FileStream fStreamWrite = null; 
			try
			{
                fStreamWrite = File.Open(FileName, FileMode.Create);
			}
			catch(Exception e)
			{
				Console.WriteLine("An error occurred while opening the file stream: {0}", e.Message);
				return;
			}

			CryptoStream cs = null;

			//Encrypt and write the Text.......
			try
			{
				cs = new CryptoStream(fStreamWrite ,
				new TripleDESCryptoServiceProvider().CreateEncryptor(Key,IV),
				CryptoStreamMode.Write);
			}//try
			catch(CryptographicException cre)
			{
				Console.WriteLine("A Cryptographic error occurred: {0}", cre.Message);
                fStreamWrite.Close();
                fStreamWrite.Dispose();
			}//try
			catch (UnauthorizedAccessException ue)
			{
				Console.WriteLine("A file access error occurred: {0}", ue.Message);
			}//try
			catch(Exception e)
			{
				Console.WriteLine("A Cryptographic error occurred: {0}", e.Message);
                fStreamWrite.Close();
                fStreamWrite.Dispose();
			}//try

			try
			{
                StreamWriter writer = new StreamWriter(cs);
				writer.WriteLine(Data);
				// The writer is closed first so its buffered text reaches the CryptoStream;
				// closing that stream then writes the padded final block to the file.
				writer.Close();

                writer.Dispose();
				cs.Close();

                cs.Dispose();
                fStreamWrite.Close();

                fStreamWrite.Dispose();
            }

            catch(Exception e)
			{
				Console.WriteLine("An error occurred while opening the streamreader: {0}", e.Message);
                fStreamWrite.Close();
                fStreamWrite.Dispose();
			}//catch
		}//EncrypTextToFile	
        
        /// <summary>
        /// Reads and decrypts the whole of FileName with the given key and IV and returns the text.
        /// It returns null when opening, decrypting or reading fails. A file written by
        /// EncryptTextToFile comes back with the terminator that WriteLine added, so "abc" returns
        /// "abc" followed by Environment.NewLine.
        /// </summary>
        public string DecryptTextFromFile(string FileName,byte[] Key, byte[] IV)
        {
          
            //Create the file streams to handle the encrypted file,
			//and to create an outputfile.
			FileStream fStreamRead = null; 

			try
			{
                fStreamRead = File.Open(FileName, FileMode.Open);                       
            }
			catch(Exception e)
			{
				Console.WriteLine("An error occurred while opening the file stream: {0}", e.Message);
				return null;
            }
            CryptoStream cs;
			//Decrypt the encrypted file using the key and IV.
			try
			{
				cs = new CryptoStream(fStreamRead  ,
				new TripleDESCryptoServiceProvider().CreateDecryptor(Key,IV),
				CryptoStreamMode.Read);
			}//try
			catch(CryptographicException cre)
			{
				Console.WriteLine("A Cryptographic error occurred: {0}", cre.Message);
                fStreamRead.Close();
                fStreamRead.Dispose();
				return null;
			}//try
			catch (UnauthorizedAccessException ue)
			{
				Console.WriteLine("A file access error occurred: {0}", ue.Message);
				return null;
			}//try
			catch(Exception e)
			{
				Console.WriteLine("A Cryptographic error occurred: {0}", e.Message);
                fStreamRead.Close();
                fStreamRead.Dispose();
				return null;
			}//try

			string roStr="";

			try
			{
				// StreamReader detects the encoding from a byte order mark and otherwise reads
				// UTF-8, which matches what EncryptTextToFile writes.
				StreamReader reader = new StreamReader(cs);
				
				// Decryption errors, such as a wrong key, surface here while reading and are
				// handled by the catch below.
				roStr= reader.ReadToEnd();
				
				reader.Close();
                cs.Close();
				fStreamRead.Close();
				
                reader.Dispose();
                cs.Dispose();
				fStreamRead.Dispose();
				
				return roStr;
			}//try
			catch(Exception e)
			{
				Console.WriteLine("An error occurred while opening the streamreader: {0}", e.Message);
                fStreamRead.Close();
                fStreamRead.Dispose();
				return null;
			}//catch
		}//DecryptTextFromFile		
			
        /// <summary>
        /// Handles any errors raised in this class...
        /// </summary>
        /// <param name="Exp"></param>
        private void ErrorHandler(Exception Exp)
        {
            // Writes the exception to the shared log with an "EncrypDecryp" prefix. Any failure
            // while logging is swallowed, so this handler itself never throws.
            try
            {
                string info = "Message: " + Exp.ToString();
                Global.LogEntry.Write(string.Format("EncrypDecryp: {0}", info));
            }//Try
            catch
            {
            
            }//Try
		}//ErrorHandler
	}//Class Encrypt
}//Namespace	
