/*
 * Saves objects as encrypted XML files and loads them back. Writing serializes the object into
 * memory with XmlSerializer, re-encodes the text as UTF-8 and encrypts it with DES into the file.
 * Reading decrypts the whole file into memory and deserializes from there. Key and IV both come
 * from MiscUtils.GetUniqueName, so a file reads back only where that name is unchanged. A file
 * that fails to decrypt or deserialize is deleted and the reader gets default(T).
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Text;

namespace zenteVia.Utils
{
    static class XmlSerialization
    {
        public static void WriteToXmlFile<T>(string filePath, T objectToWrite, bool append = false) where T : new()
        {
            if (filePath == null)
                return;

            FileStream fileStream = null;
            try
            {
                // FileMode.Create truncates an existing file, so its earlier contents are gone
                // even if serialization then fails.
                fileStream = new FileStream(filePath, FileMode.Create,FileAccess.ReadWrite);
                WriteToXmlStream<T>(fileStream, objectToWrite);
            }
            catch (InvalidOperationException)
            {
                // Only serialization failures are handled here, by closing and removing the
                // partial file. Other exceptions, such as I/O errors, reach the caller.
                if (fileStream != null)
                    fileStream.Close();
                if (File.Exists(filePath))
                    File.Delete(filePath);
            }
            finally
            {
                if (fileStream != null)
                    fileStream.Close();
            }
        }

        /// <summary>
        /// Closes the writer in every case, so the stream passed in cannot be used afterwards.
        /// </summary>
        public static void WriteToXmlStream<T>(Stream writer, T objectToWrite) where T : new()
        {
            try
            {
                XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(T));
                MemoryStream stream = new MemoryStream();
                xmlSerializer.Serialize(stream, objectToWrite);
                stream.Flush();
                // Rewinding is needed because the reader in encryptStream starts at the current
                // position. Without it, nothing would be encrypted.
                stream.Seek(0, SeekOrigin.Begin);
                encryptStream(stream, writer);
            }
            catch (InvalidOperationException ex)
            {
                if (writer != null)
                    writer.Close();
                throw ex;
            }
            finally
            {
                if (writer != null)
                    writer.Close();
            }
        }

        private static void encryptStream(MemoryStream inputXmlStream, Stream outputStream)
        {
            // Create encryptor and decryptor
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();

            // Assign the key and iv for the cryptography
            string salt = getSalt();
            des.Key = Encoding.ASCII.GetBytes(salt);
            des.IV = Encoding.ASCII.GetBytes(salt);

            //Read all the input XML and clear the memory
            StreamReader inputStreamReader = new StreamReader(inputXmlStream);
            string inputXMlStr = inputStreamReader.ReadToEnd();
            inputStreamReader.Close();
            inputXmlStream.Close();

            //Encrypted stream
            byte[] bInput = Encoding.UTF8.GetBytes(inputXMlStr);
            CryptoStream cStreamEncrypted = new CryptoStream(outputStream, des.CreateEncryptor(), CryptoStreamMode.Write);
            cStreamEncrypted.Write(bInput, 0, bInput.Length);
            // Closing the CryptoStream flushes the final padded block. Without it the file would
            // end mid-block and fail to decrypt.
            cStreamEncrypted.Close();
            outputStream.Close();
        }

        public static T ReadFromXmlFile<T>(string filePath) where T : new()
        {
            if (filePath == null)
                return default(T);

            FileStream fileStream  = null;
            if (File.Exists(filePath))
                try
                {
                    XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(T));
                    fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);

                    // Decrypt stream
                    MemoryStream outputStream = decryptStream(fileStream);
                    // Null means decryption threw a CryptographicException. A file that decrypts
                    // but is not valid XML for T reaches the InvalidOperationException handler
                    // below instead, and both paths delete the file.
                    if (outputStream != null)
                        return (T)xmlSerializer.Deserialize(outputStream);
                    else
                    {
                        //Encryption failed - try to delete the settings file and create a new file next time
                        if (fileStream != null)
                            fileStream.Close();
                        File.Delete(filePath);
                        return default(T);
                    }

                }
                catch (InvalidOperationException)
                {
                    if (fileStream != null)
                        fileStream.Close();
                    //Try to delete the file
                    File.Delete(filePath);
                    return default(T);
                }
                finally
                {
                    if (fileStream != null)
                        fileStream.Close();
                }
            // Reached when the file does not exist; nothing is created.
            return default(T);
        }

        private static MemoryStream decryptStream(Stream inputStream)
        {
            // Create encryptor and decryptor
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();

            // Assign the key and iv for the cryptography
            string salt = getSalt();
            des.Key = Encoding.ASCII.GetBytes(salt);
            des.IV = Encoding.ASCII.GetBytes(salt);

            //Decrypted stream
            String inputXMlStr = "";
            StreamReader outputStreamReader = null;
            CryptoStream cStreamDecrypted = null;
            try
            {
                // The whole decrypted text is read into a string and re-encoded into a
                // MemoryStream at position 0. The deserializer therefore gets a seekable stream
                // that no longer depends on the file.
                cStreamDecrypted = new CryptoStream(inputStream, des.CreateDecryptor(), CryptoStreamMode.Read);
                outputStreamReader = new StreamReader(cStreamDecrypted);
                inputXMlStr = outputStreamReader.ReadToEnd();
            }
            catch (CryptographicException)
            {
                // Returned before the readers are closed; ReadFromXmlFile closes the file stream
                // itself.
                return null;
            }
         
            byte[] bOutput = Encoding.UTF8.GetBytes(inputXMlStr);
            MemoryStream outputStream = new MemoryStream(bOutput);
            outputStreamReader.Close();
            inputStream.Close();
            cStreamDecrypted.Close();
            return outputStream;
        }

        private static string getSalt()
        {
            // Eight ASCII characters become the 8-byte key DES requires, and the same bytes serve
            // as the IV.
            return MiscUtils.GetUniqueName();
        }
    }
}
