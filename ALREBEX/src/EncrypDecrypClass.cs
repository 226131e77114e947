using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Text.RegularExpressions;
namespace ALREBEX
{
    /// <summary>
    /// Name: EncrypDecrypClass
    /// Description: Class for encrypting and decrypting byte arrays, strings and files with the TripleDES algorithim.
    /// </summary>
    public class EncrypDecrypClass
    {
        public static Dictionary<Byte[], Byte[]> GetNewCryptoPair()
        {   //Create a dictionary for a new key and IV pair. Return value is a dictionary purely to make things easier.
            Dictionary<Byte[], Byte[]> retval = new Dictionary<Byte[], Byte[]>();
            TripleDESCryptoServiceProvider DES = new TripleDESCryptoServiceProvider();
            DES.GenerateKey();
            DES.GenerateIV();
            Byte[] MyKey = DES.Key;
            Byte[] MyIV = DES.IV;
            retval.Add(MyKey, MyIV);
            return (retval);
        }

        public static byte[] EncryptText(string clearText, byte[] Key, byte[] IV)
        { //Encrypt a string using TripleDES and returns a a byte array.
            MemoryStream cryptStream = new MemoryStream();
            CryptoStream encStream = null;
            byte[] encArray;
            byte[] clearData = Encoding.Unicode.GetBytes(clearText);
            try
            {
                encStream = new CryptoStream(cryptStream, (new TripleDESCryptoServiceProvider()).CreateEncryptor(Key, IV),
                CryptoStreamMode.Write);
                encStream.Write(clearData, 0, clearData.Length);
                encStream.FlushFinalBlock();
            }
            catch (CryptographicException exp)
            {
                Console.WriteLine("A Cryptographic error occurred: {0}", exp.Message);
                cryptStream.Close();
                cryptStream.Dispose();
                return (null);
            }
            catch (UnauthorizedAccessException exp)
            {
                Console.WriteLine("A memory access error occurred: {0}", exp.Message);
                return (null);
            }
            catch (Exception exp)
            {
                Console.WriteLine("A Cryptographic error occurred: {0}", exp.Message);
                cryptStream.Close();
                cryptStream.Dispose();
                return (null);
            }
            encArray = cryptStream.ToArray();
            try
            {
                encStream.Close();
                encStream.Dispose();
                cryptStream.Close();
                cryptStream.Dispose();
            }
            catch (Exception exp)
            {
                Console.WriteLine("An error occurred while opening the streamreader: {0}", exp.Message);
                cryptStream.Close();
                cryptStream.Dispose();
            }
            return (encArray);
        }

        public static string GetEncryptedByteString(string clearText, byte[] Key, byte[] IV)
        { //returns a comma delimited string of the byte array produced from the encrypting a string.
            byte[] EncryptedArray = EncryptText(clearText, Key, IV);
            if (EncryptedArray == null) { return (null); }
            string retval = "";
            foreach (byte b in EncryptedArray)
            {
                retval += b.ToString() + ",";
            }
            retval = retval.TrimEnd(',');
            return (retval);
        }

        public static string Decrypt(byte[] cryptoData, byte[] Key, byte[] IV)
        { // Decrypt a byte array using TripleDES and returns a string
            MemoryStream encrypStream = new MemoryStream();
            CryptoStream DecryptStream = null;
            try
            {
                DecryptStream = new CryptoStream(encrypStream, (new TripleDESCryptoServiceProvider()).CreateDecryptor(Key, IV), CryptoStreamMode.Write);
                DecryptStream.Write(cryptoData, 0, cryptoData.Length);
                DecryptStream.FlushFinalBlock();
            }
            catch (CryptographicException exp)
            {
                Console.WriteLine("A Cryptographic error occurred: {0}", exp.Message);
                encrypStream.Close();
                encrypStream.Dispose();
                return (null);
            }
            catch (UnauthorizedAccessException exp)
            {
                Console.WriteLine("A memory access error occurred: {0}", exp.Message);
                return (null);
            }
            catch (Exception exp)
            {
                Console.WriteLine("A Cryptographic error occurred: {0}", exp.Message);
                encrypStream.Close();
                encrypStream.Dispose();
                return (null);
            }
            byte[] clearByte = encrypStream.ToArray();
            try
            {
                DecryptStream.Close();
                DecryptStream.Dispose();
                encrypStream.Close();
                encrypStream.Dispose();
            }
            catch (Exception exp)
            {
                Console.WriteLine("An error occurred while opening the streamreader: {0}", exp.Message);
                encrypStream.Close();
                encrypStream.Dispose();
            }
            return (Encoding.Unicode.GetString(clearByte));
        }

        public static string DecryptByteString(string byteString, byte[] Key, byte[] IV)
        { // Decrypts a commad delimited byte array string and returns the string. 
            String[] ByteArray = Regex.Split(byteString, ",");
            byte[] DecryptArray = new byte[ByteArray.Length];
            for (int x = 0; x < ByteArray.Length; x++)
            {
                DecryptArray[x] = Convert.ToByte(ByteArray[x]);
            }
            string retval = Decrypt(DecryptArray, Key, IV);
            return (retval);
        }

        /// <summary>
        /// EncryptTextToFile, takes a data string, file name, key, and initialization vector. It then creates a TripleDESCryptoServiceProvider and
        /// uses it to encrypt the data string into the file. 
        /// </summary>
        /// <param name="Data">The string that you wish to encrypt.</param>
        /// <param name="FileName">The name of file that we will be saving the encrypted data too.</param>
        /// <param name="Key">The byte array representation of the production key that you have created for this version of the application/library.</param>
        /// <param name="IV">The byte array representation of the production initialization vector that you have created for this version of the application/library.</param>
        public bool EncryptTextToFile(String Data, String FileName, Byte[] Key, Byte[] IV)
        {
            //We need to create an output stream tied to our output file
            FileStream fileStream = null;
            
            //Now tie it to a crypto stream
            CryptoStream encStream = null;
            
            StreamWriter sWriter = null;
            
            //File Stream
            try
            {
                fileStream = File.Open(FileName, FileMode.Create);
            }
            catch (Exception exp)
            {
                Console.WriteLine("An error occurred while opening the file stream: {0}", exp.Message);
                return (false);
            }
            try
            {
                encStream = new CryptoStream(fileStream,
                new TripleDESCryptoServiceProvider().CreateEncryptor(Key, IV),
                CryptoStreamMode.Write);
            }
            catch (CryptographicException exp)
            {
                Console.WriteLine("A Cryptographic error occurred: {0}", exp.Message);
                fileStream.Close();
                fileStream.Dispose();
                return (false);
            }
            catch (UnauthorizedAccessException exp)
            {
                Console.WriteLine("A file access error occurred: {0}", exp.Message);
                return (false);
            }
            catch (Exception exp)
            {
                Console.WriteLine("A Cryptographic error occurred: {0}", exp.Message);
                fileStream.Close();
                fileStream.Dispose();
                return (false);
            }
            //And finally to a stream writer
            try
            {
                sWriter = new StreamWriter(encStream);
                sWriter.WriteLine(Data);
                sWriter.Close();
                sWriter.Dispose();
                encStream.Close();
                encStream.Dispose();
                fileStream.Close();
                fileStream.Dispose();
                // All streams are closed and the file is encrypted
                return (true);
            }
            catch (Exception exp)
            {
                Console.WriteLine("An error occurred while opening the streamreader: {0}", exp.Message);
                fileStream.Close();
                fileStream.Dispose();
                return (false);
            }
        }
        /// <summary>
        /// DecryptTextFromFile, takes a file name, key, and an initialization vector. This method will then read the file, create a CryptoStreanm,
        /// and decrypt the encrypted data back to its original string value. 
        /// </summary>
        /// <param name="FileName">The name of the encrypted file that has our encrypted data</param>
        /// <param name="Key">The byte array representation of the production key that you have created for this version of the application/library.</param>
        /// <param name="IV">The byte array representation of the production initialization vector that you have created for this version of the application/library.</param>
        public string DecryptTextFromFile(String FileName, Byte[] Key, Byte[] IV)
        {
            // Create a file stream to read the encrypted file back. 
            FileStream fileStreamInput = null;
            
            // Create a crypto stream to decrypt
            CryptoStream encStream = null;
            
            // Read the crypto stream with a stream reader
            StreamReader sReader = null;
            string Output = "";

            // Open the stream connected to the file
            try
            {
                fileStreamInput = File.Open(FileName, FileMode.OpenOrCreate);
            }
            catch (Exception exp)
            {
                Console.WriteLine("An error occurred while opening the file stream: {0}", exp.Message);
                return (null);
            }
            // Create the decrypted stream
            try
            {
                encStream = new CryptoStream(fileStreamInput, (new TripleDESCryptoServiceProvider().CreateDecryptor(Key, IV)), CryptoStreamMode.Read);
            }
            catch (CryptographicException exp)
            {
                Console.WriteLine("A Cryptographic error occurred: {0}", exp.Message);
                fileStreamInput.Close();
                fileStreamInput.Dispose();
                return (null);
            }
            catch (UnauthorizedAccessException exp)
            {
                Console.WriteLine("A file access error occurred: {0}", exp.Message);
                return (null);
            }
            catch (Exception exp)
            {
                Console.WriteLine("A Cryptographic error occurred: {0}", exp.Message);
                fileStreamInput.Close();
                fileStreamInput.Dispose();
                return (null);
            }
            // Read the contents of the decrypted file. 
            try
            {
                using (sReader = new StreamReader(encStream))
                {
                    Output = sReader.ReadToEnd();
                }
                sReader.Close();
                encStream.Close();
                fileStreamInput.Close();
                sReader.Dispose();
                encStream.Dispose();
                fileStreamInput.Dispose();
                return (Output);
            }
            catch (Exception exp)
            {
                Console.WriteLine("An error occurred while opening the streamreader: {0}", exp.Message);
                fileStreamInput.Close();
                fileStreamInput.Dispose();
                return (null);
            }
        }

        /// <summary>
        /// ErrorHandler, A standard method that should be found in all the library classes that handles logging the errors that are thrown. 
        /// </summary>
        /// <param name="Exp">This parameter is the actual exception that is being passed into the error handler. </param>
        private void ErrorHandler(Exception Exp)
        {
            try
            {
                string LogMessage = "Message: " + Exp.ToString();
                Launcher.LogEntry.Write(String.Format("EncrypDecryp: {0}", LogMessage));
            }
            catch { }
        }
    }

    class WebPostRequest
    {
        System.Net.WebRequest theRequest;
        System.Net.HttpWebResponse theResponse;
        System.Collections.ArrayList theQueryData;

        public WebPostRequest(string url)
        {
            theRequest = System.Net.WebRequest.Create(url);
            theRequest.Method = "POST";
            theQueryData = new System.Collections.ArrayList();
        }

        public void Add(string key, string value)
        {
            theQueryData.Add(String.Format("{0}={1}", key, System.Web.HttpUtility.UrlEncode(value)));
        }

        public string GetResponse()
        {
            try
            {
                theRequest.ContentType = "application/x-www-form-urlencoded";
                string Parameters = String.Join("&", (string[])theQueryData.ToArray(typeof(string)));

                theRequest.ContentLength = Parameters.Length;

                System.IO.StreamWriter writeStream = new System.IO.StreamWriter(theRequest.GetRequestStream());
                writeStream.Write(Parameters);
                writeStream.Close();

                theResponse = (System.Net.HttpWebResponse)theRequest.GetResponse();

                System.IO.StreamReader readStream = new System.IO.StreamReader(theResponse.GetResponseStream());
                String response = readStream.ReadToEnd();
                readStream.Close();
                theResponse.Close();
                return (response);
            }
            catch
            {
                return null;
            }
        }
    }
}
