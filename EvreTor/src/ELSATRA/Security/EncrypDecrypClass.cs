using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Security.Cryptography;

namespace ELSATRA.Security
{
    public class EncrypDecrypClass
    {

        //the following key and IV is the seed for the encryption key. 
        //as long as the key and IV stay the same, the encrypted text can 
        //be encrypted and decrypted uniformly across the network
        //placeholder values: replace with the deployment's own key and IV
        private static byte[] Key = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c, 0x0d, 0x0e, 0x0f, 0x10, 0x11, 0x12, 0x13, 0x14, 0x15, 0x16, 0x17, 0x18 };
        private static byte[] IV = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };

        //generate a new key and IV on a per usage basis
        public static Dictionary<byte[],byte[]> GetNewCryptoPair()
        {
            Dictionary<byte[], byte[]> nCryptoPair = new Dictionary<byte[],byte[]>();
            TripleDESCryptoServiceProvider RngProvider = new TripleDESCryptoServiceProvider();
            RngProvider.GenerateKey();
            RngProvider.GenerateIV();

            byte[] key = RngProvider.Key;
            byte[] IV = RngProvider.IV;

            nCryptoPair.Add(key, IV);

            return nCryptoPair;
        }

        //Encrypt a string and return a byte array
        public static byte[] EncryptText(string clearText)
        {
            MemoryStream msRet = new MemoryStream();
            CryptoStream encStream = null;
            byte[] toEncrypt = Encoding.Unicode.GetBytes(clearText);
            try
            {
                encStream = new CryptoStream(msRet, new TripleDESCryptoServiceProvider().
            CreateEncryptor(Key, IV), CryptoStreamMode.Write);
                encStream.Write(toEncrypt, 0, toEncrypt.Length);
                encStream.FlushFinalBlock();
            }
            catch (CryptographicException cex)
            {
                Console.WriteLine("A Cryptographic error occurred: {0}", cex.Message);
                msRet.Close();
                msRet.Dispose();
                return null;
            }
            catch (UnauthorizedAccessException UAEx)
            {
                Console.WriteLine("A memory access error occurred: {0}", UAEx.Message);
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("A Cryptographic error occurred: {0}", ex.Message);
                msRet.Close();
                msRet.Dispose();
                return null;
            }
            
            
            byte[] retByte = msRet.ToArray();
            try
            {
                encStream.Close();
                encStream.Dispose();
                msRet.Close();
                msRet.Dispose();
            }
            catch (Exception ex)
            {
                Console.WriteLine("An error occurred while opening the streamreader: {0}", ex.Message);
                msRet.Close();
                msRet.Dispose();
            }
            return retByte;
        }

        public static string GetEncryptedByteString(string clearText)
        {
            byte[] temp = EncryptText(clearText);
            if (temp == null)
            {
                return null;
            }

            string retString = "";
            foreach (byte b in temp)
            {
                retString = retString + b.ToString() + ",";
            }
            retString = retString.TrimEnd(new char[] { ',' });

            return retString;
        }

        //Decrypt a byte array to a string
        public static string Decrypt(byte[] cryptoData)
        {
            MemoryStream msRet = new MemoryStream();
            CryptoStream decStream = null;

            try
            {
                decStream = new CryptoStream(msRet, new TripleDESCryptoServiceProvider().
            CreateDecryptor(Key, IV), CryptoStreamMode.Write);
                decStream.Write(cryptoData, 0, cryptoData.Length);
                decStream.FlushFinalBlock();
            }
            catch (CryptographicException cex)
            {
                Console.WriteLine("A Cryptographic error occurred: {0}", cex.Message);
                msRet.Close();
                msRet.Dispose();
            }
            catch (UnauthorizedAccessException UAEx)
            {
                Console.WriteLine("A memory access error occurred: {0}", UAEx.Message);
            }
            catch (Exception ex)
            {
                Console.WriteLine("A Cryptographic error occurred: {0}", ex.Message);
                msRet.Close();
                msRet.Dispose();
            }
                       
            byte[] retByte = msRet.ToArray();
            try
            {
                decStream.Close();
                decStream.Dispose();
                msRet.Close();
                msRet.Dispose();
            }
            catch (Exception ex)
            {
                Console.WriteLine("An error occurred while opening the streamreader: {0}", ex.Message);
                msRet.Close();
                msRet.Dispose();
            }
            return Encoding.Unicode.GetString(retByte);
        }

        public static string DecryptByteString(string byteString)
        {
            //split into tokens based on commas
            string[] temp = System.Text.RegularExpressions.Regex.Split(byteString, ",");

            //convert to byte array
            byte[] bytestring = new byte[temp.Length];
            for(int i=0; i<temp.Length; i++)
            {
                bytestring[i] = Convert.ToByte(temp[i]);
            }

            string retString = Decrypt(bytestring);

            return retString;
        }
        
        //Encrypt a string and write it to a file
        public void EncryptTextToFile(string Data, string FileName, byte[] Key, byte[] IV)
        {
            FileStream fStreamOut = null;
            CryptoStream encStream = null;
            StreamWriter sw = null;
            try
            {
                fStreamOut = File.Open(FileName, FileMode.Create);
            }
            catch (Exception ex)
            {
                Console.WriteLine("An error occurred while opening the file stream: {0}", ex.Message);
            }
            
            try
            {
                encStream = new CryptoStream(fStreamOut, new TripleDESCryptoServiceProvider().
                CreateEncryptor(Key, IV), CryptoStreamMode.Write);
            }
            catch (CryptographicException cex)
            {
                Console.WriteLine("A Cryptographic error occurred: {0}", cex.Message);
                fStreamOut.Close();
                fStreamOut.Dispose();
            }
            catch (UnauthorizedAccessException UAEx)
            {
                Console.WriteLine("A file access error occurred: {0}", UAEx.Message);
            }
            catch (Exception ex)
            {
                Console.WriteLine("A Cryptographic error occurred: {0}", ex.Message);
                fStreamOut.Close();
                fStreamOut.Dispose();
            }
          
            try
            {
                sw = new StreamWriter(encStream);
                sw.WriteLine(Data);
                sw.Close();
                sw.Dispose();
                encStream.Close();
                encStream.Dispose();
                fStreamOut.Close();
                fStreamOut.Dispose();
            }
            catch (Exception ex)
            {
                Console.WriteLine("An error occurred while opening the streamreader: {0}", ex.Message);
                fStreamOut.Close();
                fStreamOut.Dispose();
            }
        }
        
        //Read an encrypted file and return a string
        public string DecryptTextFromFile(string FileName, byte[] Key, byte[] IV)
        {
            FileStream fStreamIn = null;
            CryptoStream decStream = null;
            StreamReader sr = null;
            string roString = "";

            try
            {
                fStreamIn = File.Open(FileName, FileMode.OpenOrCreate);
            }
            catch (Exception ex)
            {
                Console.WriteLine("An error occurred while opening the file stream: {0}", ex.Message);
                return null;
            }

            try
            {
                decStream = new CryptoStream(fStreamIn, new TripleDESCryptoServiceProvider().
                CreateDecryptor(Key, IV), CryptoStreamMode.Read);
            }
            catch (CryptographicException cex)
            {
                Console.WriteLine("A Cryptographic error occurred: {0}", cex.Message);
                fStreamIn.Close();
                fStreamIn.Dispose();
                return null;
            }
            catch (UnauthorizedAccessException UAEx)
            {
                Console.WriteLine("A file access error occurred: {0}", UAEx.Message);
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("A Cryptographic error occurred: {0}", ex.Message);
                fStreamIn.Close();
                fStreamIn.Dispose();
                return null;
            }

            try
            {
                using (sr = new StreamReader(decStream))
                {
                    roString = sr.ReadToEnd();
                }

                sr.Close();
                decStream.Close();
                fStreamIn.Close();
                sr.Dispose();
                decStream.Dispose();
                fStreamIn.Dispose();
                return roString;
            }
            catch (Exception ex)
            {
                Console.WriteLine("An error occurred while opening the streamreader: {0}", ex.Message);
                fStreamIn.Close();
                fStreamIn.Dispose();
                return null;
            }
        }

        //Log errors to the Windows Event log
        private void ErrorHandler(Exception Exp)
        {
            try
            {
                EventLog xLog = new EventLog();
                String sSource = "Application";
                String sEvent = "Message: " + Exp.ToString();

                if (!EventLog.SourceExists(sSource))
                {
                    EventLog.CreateEventSource(sSource, sSource);
                }
                xLog.Source = sSource;
                xLog.Source = sSource;
                xLog.WriteEntry(sEvent);
                xLog.Close();
                xLog.Dispose();
            }
            catch
            { }
        }
    }
}
