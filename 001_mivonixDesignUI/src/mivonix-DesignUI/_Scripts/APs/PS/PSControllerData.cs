/*
 * Keeps every project's button layout in one in-memory list and mirrors that list to a single XML
 * file, located through UserDataXML by a fixed key. getInstance creates the shared instance and
 * loads the file once. savePSData then replaces or appends one project's entry and rewrites the
 * whole file from the list. XmlDocument.Save writes the file directly, so it stays plain XML
 * whatever UserDataXML's encryption flag says.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using System.Xml;

using MyXML;

namespace PS
{
	public class PSControllerData
	{
		private static string g_ps_data_key = "g_ps_data_key";  //保存 PS数据 的 键值

		public ArrayList AllPS;
		private static PSControllerData _instance;

		/// <summary>
		/// 构造函数
		/// </summary>
		public PSControllerData()
		{
			
		}

		public static PSControllerData getInstance()
		{
			if(_instance == null)
			{
				_instance = new PSControllerData();
				// Loading here means AllPS is non-null for any instance obtained through
				// getInstance. An instance made with new has a null list until readAllPSData runs.
				_instance.readAllPSData();
			}
			return _instance;
		}

		/// <summary>
		/// 通过项目ID 获取 数据表
		/// </summary>
		/// <param name="projectID"></param>
		public PSData getPSDataByProjectID(int projectID)
		{
			// A linear search that returns the first entry with a matching projectID, or null when
			// none matches.
			foreach(PSData psd in AllPS)
			{
				if(psd.projectID == projectID)
				{
					return psd;
				}
			}
			return null;
		}
		
		/// <summary>
		/// 保存 PS数据 
		/// 如果 PS数据 已存在，重写该数据
		/// </summary>
		/// <param name="pd">PD.</param>
		public void savePSData(PSData pd)
		{
			// Project IDs act as a unique key. A match is replaced in place and keeps its
			// position; only an unknown ID is appended.
			for(int i=0; i<AllPS.Count; i++)
			{
				PSData tmpPD = (PSData)AllPS[i];
				if(tmpPD.projectID == pd.projectID)
				{
					AllPS[i] = pd;
					this.saveAllPSData();   //存到本地文件
					return;
				}
			}

			AllPS.Add(pd);
			this.saveAllPSData();
		}
		
		
		/// <summary>
		/// 保存 全部的 PS数据 
		/// 存储到 APP本地
		/// </summary>
		public void saveAllPSData()
		{
			if(AllPS == null)
				return;

			string fullPaht = this.getPSDataPath();

			if(File.Exists(fullPaht)){
				File.Delete(fullPaht);
			}

			XmlDocument xml = new XmlDocument();
			// Produces a ProjectPS root holding one PS element per project with an ID attribute.
			// Each PS holds Button elements with X, Y, Type, downID, longID and upID attributes,
			// and readAllPSData expects exactly these names.
			XmlElement root = xml.CreateElement("ProjectPS");//创建xml根节点
			
			foreach(PSData psData in AllPS)
			{
				XmlElement psElement = xml.CreateElement("PS");

				psElement.SetAttribute("ID", (psData.projectID).ToString());

				foreach(PSButton psButton in psData.btnList )
				{
					XmlElement buttonElement = xml.CreateElement("Button");

					buttonElement.SetAttribute("X", 		psButton.x.ToString());
					buttonElement.SetAttribute("Y", 		psButton.y.ToString());
					buttonElement.SetAttribute("Type", 	psButton.type.ToString());
					buttonElement.SetAttribute("downID",  	psButton.marcoIDDown.ToString());
					buttonElement.SetAttribute("longID",  	psButton.marcoIDLong.ToString());
					buttonElement.SetAttribute("upID",  	psButton.marcoIDUp.ToString());

					psElement.AppendChild(buttonElement);
				}
				
				root.AppendChild(psElement);
				
			}
			
			xml.AppendChild(root);
			xml.Save(fullPaht);
		}

		
		/// <summary>
		/// 加载 所有的 PS数据
		/// </summary>
		public void readAllPSData()
		{
			if(AllPS == null)
			{
				AllPS = new ArrayList();
			}
			AllPS.Clear();

			string xmlPath = this.getPSDataPath();
			XmlDocument xmlDoc = new XmlDocument();
			// A null resolver stops the loader from fetching any external resources the file
			// refers to.
			xmlDoc.XmlResolver = null;
			Debug.Log("加载 PS 的 xml文档:" + xmlPath);
			// A missing file leaves AllPS empty rather than null.
			if(!File.Exists(xmlPath)){
				Debug.Log("文件不存在");
				return;
			}
			
			xmlDoc.Load(xmlPath);
			
			// Requires a ProjectPS root. Every child must be an element, since the loops cast each
			// node to XmlElement. int.Parse throws on any missing or non-numeric attribute, which
			// leaves AllPS partly filled.
			XmlNodeList psNodeList  = xmlDoc.SelectSingleNode("ProjectPS").ChildNodes;    //node1

			foreach(XmlElement psEle in psNodeList )    //node1 的节点 node2
			{
				PSData psData = new PSData();

				psData.btnList = new ArrayList();
				psData.projectID = int.Parse(psEle.GetAttribute("ID"));

				foreach(XmlElement buttonEle in psEle.ChildNodes)    //node2 的节点 node3
				{
					PSButton psButton = new PSButton();

					psButton.x = int.Parse(buttonEle.GetAttribute("X"));    //node3 定义的属性X
					psButton.y = int.Parse(buttonEle.GetAttribute("Y"));
					psButton.type = int.Parse(buttonEle.GetAttribute("Type"));
					psButton.marcoIDDown = int.Parse(buttonEle.GetAttribute("downID"));
					psButton.marcoIDLong = int.Parse(buttonEle.GetAttribute("longID"));
					psButton.marcoIDUp = int.Parse(buttonEle.GetAttribute("upID"));
					
					psData.btnList.Add(psButton);
				}
				
				AllPS.Add(psData);
			}
		}
		
		private string getPSDataPath()
		{
			return MyXML.UserDataXML.getFullPathByKey(PSControllerData.g_ps_data_key);
		}


	}
}
