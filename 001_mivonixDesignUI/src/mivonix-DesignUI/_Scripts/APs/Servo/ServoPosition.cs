/*
 * Keeps servo data for every project in one in-memory list and mirrors that list to a single XML
 * file, located through UserDataXML by a fixed key. getInstance only creates the shared instance,
 * so readAllServoPosition must be called before the list is used; until then AllServoPos is null.
 * saveServoPosition replaces or appends one project's entry and rewrites the whole file as plain
 * XML through XmlDocument.Save.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using System.Xml;

using MyXML;

namespace Servo
{
	/// <summary>
	/// Holds six integer values (x, y, z, rx, ry and rz) for one servo, plus its own and its
	/// parent's servo IDs. All of them are written and parsed as ints.
	/// </summary>
	public class ServoPos
	{
		public int servoID;
		public int parentServoID;
		public int x;
		public int y;
		public int z;
		public int rx;
		public int ry;
		public int rz;
	}

	public class ServoData
	{
		public int projectID;
		/// <summary>
		/// An untyped list; the save and load loops treat every element as a ServoPos.
		/// </summary>
		public ArrayList servoPosList;
	}
	
	public class ServoPosition
	{
		private static string g_servo_position_data_key = "g_servo_position_data_key";
		
		public ArrayList AllServoPos;
		private static ServoPosition _instance;

		/// <summary>
		/// 构造函数
		/// </summary>
		public ServoPosition()
		{
			
		}

		public static ServoPosition getInstance()
		{
			if(_instance == null)
			{
				// Unlike PSControllerData.getInstance, nothing is loaded here.
				_instance = new ServoPosition();
			}
			return _instance;
		}

		/// <summary>
		/// 通过项目ID 获取 ServoData
		/// </summary>
		/// <param name="projectID"></param>
		public ServoData getServoDataByProjectID(int projectID)
		{
			// Throws NullReferenceException if readAllServoPosition has not run yet. Otherwise it
			// returns the first matching entry, or null.
			foreach(ServoData sd in AllServoPos)
			{
				if(sd.projectID == projectID)
				{
					return sd;
				}
			}
			return null;
		}
		
		/// <summary>
		/// 保存 ServoData 
		/// 如果 ServoData 已存在，重写该数据
		/// </summary>
		public void saveServoPosition(ServoData sd)
		{
			// A matching projectID is replaced in place, and only an unknown ID is appended. This
			// also requires the list to be loaded.
			for(int i=0; i<AllServoPos.Count; i++)
			{
				ServoData tmpSD = (ServoData)AllServoPos[i];
				if(tmpSD.projectID == sd.projectID)
				{
					AllServoPos[i] = sd;
					this.saveAllServoPosition();   //存到本地文件
					return;
				}
			}
			
			AllServoPos.Add(sd);
			this.saveAllServoPosition();
		}
		
		
		/// <summary>
		/// 保存 全部的 舵机位置数据 
		/// 存储到 APP本地
		/// </summary>
		public void saveAllServoPosition()
		{
			// Before any load, saving does nothing and leaves the file untouched.
			if(AllServoPos == null)
				return;
			
			string fullPaht = this.getServoPositionDataPath();
			
			if(File.Exists(fullPaht)){
				File.Delete(fullPaht);
			}
			
			XmlDocument xml = new XmlDocument();
			// Produces a ServoPos root holding one Project element with an ID attribute per entry,
			// each holding Servo elements. The parentServoID field is written under the attribute
			// name parentID.
			XmlElement root = xml.CreateElement("ServoPos");//创建xml根节点
			
			foreach(ServoData sd in AllServoPos)
			{
				XmlElement projectElement = xml.CreateElement("Project");
				
				projectElement.SetAttribute("ID", (sd.projectID).ToString());
				
				foreach(ServoPos servoPos in sd.servoPosList )
				{
					XmlElement servoElement = xml.CreateElement("Servo");
					
					servoElement.SetAttribute("servoID", 			servoPos.servoID.ToString());
					servoElement.SetAttribute("parentID", 			servoPos.parentServoID.ToString());
					servoElement.SetAttribute("x", 				servoPos.x.ToString());
					servoElement.SetAttribute("y", 				servoPos.y.ToString());
					servoElement.SetAttribute("z", 				servoPos.z.ToString());
					servoElement.SetAttribute("rx", 				servoPos.rx.ToString());
					servoElement.SetAttribute("ry", 				servoPos.ry.ToString());
					servoElement.SetAttribute("rz", 				servoPos.rz.ToString());

					projectElement.AppendChild(servoElement);
				}
				
				root.AppendChild(projectElement);
				
			}
			
			xml.AppendChild(root);
			xml.Save(fullPaht);
		}
		
		
		/// <summary>
		/// 加载 所有的 舵机位置数据
		/// </summary>
		public void readAllServoPosition()
		{
			if(AllServoPos == null)
			{
				AllServoPos = new ArrayList();
			}
			AllServoPos.Clear();
			
			string xmlPath = this.getServoPositionDataPath();
			XmlDocument xmlDoc = new XmlDocument();
			// A null resolver keeps the loader from fetching external resources.
			xmlDoc.XmlResolver = null;
			Debug.Log("加载 舵机位置 的 xml文档:" + xmlPath);
			// A missing file leaves an empty list, after which saves work normally.
			if(!File.Exists(xmlPath)){
				Debug.Log("文件不存在");
				return;
			}
			
			xmlDoc.Load(xmlPath);
			
			// Requires a ServoPos root whose children, and their children, are all elements.
			// int.Parse throws on any missing or non-numeric attribute, which leaves the list
			// partly filled.
			XmlNodeList projectNodeList  = xmlDoc.SelectSingleNode("ServoPos").ChildNodes;    //node1
			
			foreach(XmlElement projectEle in projectNodeList )    //node1 的节点 node2
			{
				ServoData sd = new ServoData();

				sd.servoPosList = new ArrayList();
				sd.projectID = int.Parse(projectEle.GetAttribute("ID"));
				
				foreach(XmlElement servoEle in projectEle.ChildNodes)    //node2 的节点 node3
				{
					ServoPos servoPos = new ServoPos();
					
					servoPos.servoID = int.Parse(servoEle.GetAttribute("servoID"));
					servoPos.parentServoID = int.Parse(servoEle.GetAttribute("parentID"));
					servoPos.x = int.Parse(servoEle.GetAttribute("x"));
					servoPos.y = int.Parse(servoEle.GetAttribute("y"));
					servoPos.z = int.Parse(servoEle.GetAttribute("z"));
					servoPos.rx = int.Parse(servoEle.GetAttribute("rx"));
					servoPos.ry = int.Parse(servoEle.GetAttribute("ry"));
					servoPos.rz = int.Parse(servoEle.GetAttribute("rz"));

					
					sd.servoPosList.Add(servoPos);
				}
				
				AllServoPos.Add(sd);
			}
		}
		
		private string getServoPositionDataPath()
		{
			return MyXML.UserDataXML.getFullPathByKey(ServoPosition.g_servo_position_data_key);
		}


	}
}
