/*
 * Maps string keys and integer IDs to files named key.svproj under Unity's persistentDataPath, and
 * reads or writes each whole file as text. Byte-array calls convert through UTF-8 and hand off to
 * the string calls. The string calls in turn use CreateTextFile and LoadTextFile. The shared
 * static flag _bEncryption decides, on both write and read, whether text passes through the
 * Rijndael Encrypt and Decrypt pair and is stored as Base64. A missing file reads back as an empty
 * string rather than raising an error.
 */
using UnityEngine;
using System.IO;
using System.Security.Cryptography;
using System.Text;  
using System;
using System.Xml.Serialization;
using System.Xml;
namespace MyXML
{
    public class UserDataXML 
    {
        /// <summary>
        /// Every save and load reads this flag, so it must hold the same value when a key is read
        /// as when it was written. Otherwise Decrypt gets plain text that is not Base64 and throws,
        /// or the Base64 ciphertext comes back undecrypted.
        /// </summary>
        public static bool _bEncryption = false;
        public static void saveDataOfKey(string key, byte[] data)
        {
            string xmlstr = UTF8ByteArrayToString(data);
            saveStringOfKey(key, xmlstr);
        }

        public static void saveStringOfKey(string key, string xmlstr)
        {
            string fullPath = getFullPathByKey(key);
            Debug.Log("写文件名字：" + fullPath);
            CreateTextFile(fullPath, xmlstr, _bEncryption);
        }

        public static byte[] getDataOfKey(string key)
        {
            string str = getStringOfKey(key);
            if (str == null)
            {
                return new byte[]{};
            }
            // A missing file reaches here as an empty string, which encodes to an empty array.
            return StringToUTF8ByteArray(str);
        }

        public static string getStringOfKey(string key)
        {
            string path = getFullPathByKey(key);
            string str = LoadTextFile(path, _bEncryption);
            return str;
        }

        public static void deleteFileOfKey(string key)
        {
            string fullPath = getFullPathByKey(key);
            // File.Delete does not throw when the file is absent, so deleting a key that was never
            // saved does nothing.
            File.Delete(fullPath);
        }

        public static string getFullPathByKey(string key)
        {
            string path = Application.persistentDataPath;

            // For example, key "12" becomes persistentDataPath/12.svproj. Every key, whether a
            // name or a numeric ID, shares this folder and extension.
            string fullPath = path + "/" + key + ".svproj";
            return fullPath;
        }

        public static string getFullPathByProjectID(int projectID)
        {
            string strKey = getKeyStringByID(projectID);
            return getFullPathByKey(strKey);
        }

        public static string getKeyStringByID(int projectID)
        {
            // Project 42 maps to key "42" and so to the file 42.svproj.
            return projectID.ToString();
        }

        /// <summary>
        /// Serializes with an XmlSerializer for the given type, through a UTF-8 XmlTextWriter over
        /// a memory stream, then decodes the stream's bytes back to a string. DeserializeObject
        /// reverses this by re-encoding the string to UTF-8 bytes.
        /// </summary>
        private string SerializeObject(object pObject, Type ty)
        {
            string XmlizedString = null;
            MemoryStream memoryStream = new MemoryStream();
            XmlSerializer xs = new XmlSerializer(ty);
            XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);
            xs.Serialize(xmlTextWriter, pObject);
            memoryStream = (MemoryStream)xmlTextWriter.BaseStream;
            XmlizedString = UTF8ByteArrayToString(memoryStream.ToArray());
            return XmlizedString;
        }

        private object DeserializeObject(string pXmlizedString, Type ty)
        {
            XmlSerializer xs = new XmlSerializer(ty);
            MemoryStream memoryStream = new MemoryStream(StringToUTF8ByteArray(pXmlizedString));
            return xs.Deserialize(memoryStream);
        }

        private static String UTF8ByteArrayToString(Byte[] characters)
        {
            
            UTF8Encoding encoding = new UTF8Encoding();
            String constructedString = encoding.GetString(characters);
            return (constructedString);
        }

        private static Byte[] StringToUTF8ByteArray(String pXmlString)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            Byte[] byteArray = encoding.GetBytes(pXmlString);
            return byteArray;
        }

        public static void CreateTextFile(string fileName, string strFileData, bool isEncryption)
        {
            StreamWriter sw1;
            string str;
            if (isEncryption)
                str = Encrypt(strFileData);
            else
                str = strFileData;
            // File.CreateText creates the file or truncates an existing one, so each save replaces
            // the whole file. The finally block closes the writer even if Write throws.
            sw1 = System.IO.File.CreateText(fileName);
            try { sw1.Write(str); }
            finally { sw1.Close(); }

        }

        private static string LoadTextFile(string fileName, bool isEncryption)
        {
            // A missing file returns String.Empty before any decryption, so an absent key reads as
            // empty even with encryption on.
            if (!File.Exists(fileName))
                return String.Empty;
            StreamReader sr = File.OpenText(fileName);
            string s;
            try { s = sr.ReadToEnd(); }
            finally { sr.Close(); }
            if (isEncryption)
                return Decrypt(s);
            return s;
        }

        /// <summary>
        /// 加密函数 (Rijndael)
        /// </summary>
        /// <param name="toE"></param>
        /// <returns></returns>
        private static string Encrypt(string toE)
        {
            // The key is the UTF-8 bytes of a fixed string shared with Decrypt. Both must stay
            // identical, or files written earlier no longer decrypt.
            byte[] text = System.Text.Encoding.UTF8.GetBytes("REPLACE_WITH_32_BYTE_SECRET_KEY!");
            RijndaelManaged rijndaelCipher = new RijndaelManaged();
            rijndaelCipher.Key = text;
            // ECB with PKCS7 padding uses no IV, so the ciphertext alone is enough to decrypt. The
            // result is converted to Base64 so it can be written as text.
            rijndaelCipher.Mode = CipherMode.ECB;
            rijndaelCipher.Padding = PaddingMode.PKCS7;
            ICryptoTransform transform = rijndaelCipher.CreateEncryptor();
            byte[] plainText = System.Text.Encoding.UTF8.GetBytes(toE);
            byte[] cipherBytes = transform.TransformFinalBlock(plainText, 0, plainText.Length);
            return Convert.ToBase64String(cipherBytes, 0, cipherBytes.Length);

        }

        /// <summary>
        /// 解密函数 (Rijndael)
        /// </summary>
        /// <param name="toD"></param>
        /// <returns></returns>
        private static string Decrypt(string toD)
        {
            byte[] text = System.Text.Encoding.UTF8.GetBytes("REPLACE_WITH_32_BYTE_SECRET_KEY!");
            RijndaelManaged rijndaelCipher = new RijndaelManaged();
            rijndaelCipher.Key = text;
            rijndaelCipher.Mode = CipherMode.ECB;
            rijndaelCipher.Padding = PaddingMode.PKCS7;
            ICryptoTransform transform = rijndaelCipher.CreateDecryptor();
            // Throws FormatException when the file text is not Base64, for instance a file written
            // with encryption off. TransformFinalBlock may throw a CryptographicException when the
            // padding does not check out.
            byte[] encryptedData = Convert.FromBase64String(toD);
            byte[] plainText = transform.TransformFinalBlock(encryptedData, 0, encryptedData.Length);
            return System.Text.Encoding.UTF8.GetString(plainText); 
        }

    }

}
