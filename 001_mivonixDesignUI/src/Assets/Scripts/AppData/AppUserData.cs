/*
 * Stores string values under string keys in an XML file whose root is a UserData element with one
 * data element per key, holding key and value attributes. Every read and write reloads the file
 * from disk, and each write saves the whole document back, so no state is kept between calls.
 */
using System.IO;
using System.Xml;  
using UnityEngine;

namespace AppData {
	public class AppUserData   {
		/// <summary>
		/// Key passed to MyXML.UserDataXML.getFullPathByKey to find the file location.
		/// </summary>
		static string g_app_user_data_file = "g_app_user_data_file";

        public AppUserData()
        {
			
        }

		/// <summary>
		/// Overwrites the value of the first data element whose key matches, or appends a new
		/// element when none matches, then saves.
		/// </summary>
		public static void setStringByKey(string key, string data) {
			string filepath = getAppUserDataPath();
			XmlDocument xml = getAppUserDataXml();
			XmlNodeList root_data = xml.GetElementsByTagName("UserData");
			XmlElement tableNode = ((XmlElement)root_data[0]);
			XmlNodeList level_start_node_list = tableNode.GetElementsByTagName("data");
			bool bHas = false;
			foreach (XmlElement xe in level_start_node_list)
			{
				string current_key = xe.GetAttribute("key");
				if (current_key == key) {
					bHas = true;
					xe.SetAttribute("value", data);
					break;
				}
			}
			if (!bHas) {
				XmlElement xe = xml.CreateElement("data");
				xe.SetAttribute("key", key);
				xe.SetAttribute("value", data);
				tableNode.AppendChild(xe);
			}
			xml.Save(filepath);
		}

		public static string getStringByKey(string key) {
			XmlDocument xml = getAppUserDataXml();
			XmlNodeList root_data = xml.GetElementsByTagName("UserData");
			XmlElement tableNode = ((XmlElement)root_data[0]);
			XmlNodeList level_start_node_list = tableNode.GetElementsByTagName("data");
			foreach (XmlElement xe in level_start_node_list)
			{
				string current_key = xe.GetAttribute("key");
				if (current_key == key) {
					return xe.GetAttribute("value");
				}
			}
			// Null means no data element carries this key.
			return null;
		}
		private static XmlDocument getAppUserDataXml() {
			string filepath = getAppUserDataPath();
			// A missing file is first created with an empty UserData root, so callers can always
			// index that root element.
			if (!File.Exists(filepath)){
				XmlDocument xml = new XmlDocument();
				XmlElement tableNode = xml.CreateElement("UserData");
				xml.AppendChild(tableNode);
				xml.Save(filepath);
			} 
			
			XmlDocument doc = new XmlDocument();   
            doc.Load(filepath);
			return doc;
		}
        private static string getAppUserDataPath() {
			string filepath = MyXML.UserDataXML.getFullPathByKey(g_app_user_data_file);
			return filepath;
        }
	}
}
