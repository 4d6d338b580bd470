/*
 * Keeps an in-memory list of projects backed by one XML file per project plus a comma-separated ID
 * index stored under a single key. The singleton is built lazily, and init reads the index, loads
 * each project's file and skips any that load as null. Lookups scan the cached list first and fall
 * back to loading from file, caching what they find. Saving replaces or appends the cached entry,
 * adds the ID to the index, writes the file and passes the project to
 * BLEHandler.setCurProjectInfo. Deleting removes the file, the index entry and the cached entry,
 * in that order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Project;
using UnityEngine;

namespace Data.UserData
{
	public class UserData
	{
		public class ProjectBasicInfo
		{
			public int projectID;
		}

		/// <summary>
		/// Holds ProjectInfo objects, which the loops cast to. It is only filled once init has run
		/// through getInstance.
		/// </summary>
		private ArrayList allProject;
		//UserData 相关
		private static UserData _instance;
		/// <summary>
		/// Key of the ID index, stored as "id,id,...," with a trailing comma.
		/// </summary>
		private static string g_projects_ids_key = "g_projects_ids_key";

		public UserData()
		{

		}

		/// <summary>
		/// The first call builds the instance and runs init, so the cache is already loaded from
		/// disk when the instance is returned.
		/// </summary>
		public static UserData getInstance(){
			if(_instance == null) {
				Debug.Log("UserData getInstance null");
				_instance = new UserData();
				_instance.init();
			}
			return _instance;
		}


		private void init(){
			allProject = new ArrayList();
			ArrayList projectIDs = getAllProjectBasicInfo();

			foreach(ProjectBasicInfo projectBasicInfo in projectIDs){
				string fileName = MyXML.UserDataXML.getFullPathByProjectID(projectBasicInfo.projectID);
				
				ProjectInfo info = JaltaVik.DataBase.LoadXml(fileName);
				if(info != null){
					allProject.Add(info);
				}
			}
		}

		/// <summary>
		/// 获得所有的专案信息
		/// </summary>
		public ArrayList getAllProjectInfo(){
			return allProject;
		}

		/// <summary>
		/// 通过专案id来得到专案信息
		/// </summary>
		/// <returns>The project info by project I.</returns>
		/// <param name="projectID">Project I.</param>
		public ProjectInfo getProjectInfoByProjectID(int projectID){
			// The loop has no break, so if two cached entries share an ID, the last one wins.
			ProjectInfo projectInfo = null;
			foreach(ProjectInfo temp in allProject){
				if(temp.projectID == projectID){
					projectInfo = temp;
				}
			}

			//文件系统加载
			if(projectInfo == null) {
				// On a cache miss the project is read from its file, and a non-null result is
				// cached so later lookups skip the file.
				projectInfo = loadProjectInfoByProjectID(projectID);
				if(projectInfo != null) {
					allProject.Add(projectInfo);
				}
			}
			return projectInfo;
		}


		public ProjectInfo loadProjectInfoByProjectID(int projectID) {
			return JaltaVik.DataBase.LoadXml(MyXML.UserDataXML.getFullPathByProjectID(projectID));
		}

		/// <summary>
		/// Create a project
		/// </summary>
		public ProjectInfo createNewProject(){

			ProjectInfo info = new ProjectInfo();
			info.projectID = ProjectInfo.getNextProjectID();

			ArrayList ids = getAllProjectBasicInfo();
		
			info.projectName = getNextProjectName();
			
			// Saving puts the project into the cache, the index and its file, so the next name
			// computation counts it.
			saveProjectInfo(info);

		
			return info;
		}

		/// <summary>
		/// Gets the next name of the project.
		/// </summary>
		/// <returns>The next project name.</returns>
		public string getNextProjectName(){
			List<string> names = getProjectNames();

			// The number comes from ProjectInfo.getLastNameIndex over all cached names. For
			// example, if the looked-up text were "Project" and the index 3, the name would be
			// "Project3".
			int index =  ProjectInfo.getLastNameIndex(names);

			string str = CSV.CSVManger.GetInstance().GetStringByKey("Project");

			return str + index.ToString();
		}

		private List<string> getProjectNames(){
			List<string> names = new List<string>();


			for(int i = 0;i < allProject.Count; i ++){
				ProjectInfo projectInfo = (ProjectInfo)allProject[i];
				names.Add(projectInfo.projectName);
			}
			return names;
		}


		//得到下一可用的宏名称
		public string getNextMacroName(ProjectInfo pi){
			string str = CSV.CSVManger.GetInstance().GetStringByKey("Macro");
			return pi.getNextMacroName(str);
		}
		//得到下一可用的动作名称
		public string getNextActionName(ProjectInfo pi){
			string str = CSV.CSVManger.GetInstance().GetStringByKey("Action");
			return pi.getNextActionName(str);
		}


		/// <summary>
		/// Save the project.
		/// </summary>
		/// <param name="pi">Pi.</param>
		public void saveProjectInfo(ProjectInfo pi){

			// Macro parents and use times are refreshed before the project is cached and written.
			pi.updateMacroParent();
			pi.updateMacroUseTime();

			bool isFind = false;
			// Matching by ID replaces the existing entry in place, keeping one cache entry per ID.
			for(int i = 0; i < allProject.Count; i ++){
				ProjectInfo p = (ProjectInfo)allProject[i];
				if(p.projectID == pi.projectID){
					allProject[i] = pi;
					isFind = true;
					break;
				}
			}

			if(!isFind) {
				allProject.Add(pi);
			}

			ProjectBasicInfo pbi = new ProjectBasicInfo();
			pbi.projectID = pi.projectID;

			//保存ID，以供索引
			saveProjectBasicInfo(pbi);
			//保存文件
			JaltaVik.DataBase.SaveXmlToFile(pi);

			BLE.Receiver.BLEHandler.setCurProjectInfo(pi);

		}

		/// <summary>
		/// 通过projectID删除专案
		/// </summary>
		public void deleteProjectByProjectID(int projectID){
			Debug.Log("删除专案：" + projectID);
			// The file key is derived from the ID, and the index entry is removed right after the
			// file.
			MyXML.UserDataXML.deleteFileOfKey(MyXML.UserDataXML.getKeyStringByID(projectID));
			deleteProjectBasicInfo(projectID);

			// Breaking right after Remove stops the foreach before it advances over the modified
			// ArrayList, which would throw InvalidOperationException.
			foreach(ProjectInfo temp in allProject){
				if(temp.projectID == projectID){
					allProject.Remove(temp);
					break;
				}
			}
		}




		/// <summary>
		/// 得到所有专案ID
		/// </summary>
		/// <returns>The all project I ds.</returns>
		private ArrayList getAllProjectBasicInfo(){

			string  str = MyXML.UserDataXML.getStringOfKey(g_projects_ids_key);

			// A null or empty index means no projects, so an empty list is returned.
			if(str == null || str.Length == 0) return new ArrayList();

			// For example, "3,7," splits into "3", "7" and "". The empty last piece fails the
			// length check, and int.Parse throws on non-numeric text.
			string[] ids = str.Split(',');
			ArrayList list = new ArrayList();

			for(int i = 0; i < ids.Length; i ++){
				string[] items  = ids[i].Split(',');
				if(items!= null && items[0].Length > 0){
					ProjectBasicInfo pbi = new ProjectBasicInfo();
					pbi.projectID = int.Parse(items[0]);
					list.Add(pbi);
				}
			}


			return list;
		}
	
		/// <summary>
		/// 添加一个新的专案ID
		/// </summary>
		/// <param name="projectBasic">Project basic info.</param>
		public void saveProjectBasicInfo(ProjectBasicInfo projectBasic){
			ArrayList pbis = getAllProjectBasicInfo();

			string  str = string.Empty;
			bool isFound = false;
			// Both branches append the same text, so existing IDs keep their order and a new ID
			// goes at the end. Saving 9 against "3,7," gives "3,7,9,".
			for(int i = 0; i < pbis.Count; i ++){

				ProjectBasicInfo pbi = (ProjectBasicInfo)pbis[i];
				if(projectBasic.projectID == pbi.projectID){
					//更新projectbasic信息
					isFound = true;
					str = str + pbi.projectID.ToString() + ",";
				}else{
					str = str + pbi.projectID.ToString() + ",";
				}

			}

			if(!isFound){
				str = str + projectBasic.projectID + ",";
			}

			MyXML.UserDataXML.saveStringOfKey(g_projects_ids_key,str);

		}


		/// <summary>
		/// 通过projectid删除专案基本信息
		/// </summary>
		/// <param name="projectID">Project ID.</param>
		private void deleteProjectBasicInfo(int projectID){
			ArrayList ids = getAllProjectBasicInfo();

			string  str = string.Empty;

			// Rebuilds the index without the given ID. Deleting 3 from "3,7," stores "7,".
			for(int i = 0; i < ids.Count; i ++){
				ProjectBasicInfo pbi = (ProjectBasicInfo)ids[i];
			
				if(projectID != pbi.projectID){
					//更新projectbasic信息
					str = str + pbi.projectID.ToString() + ",";
				}
				
			}

			MyXML.UserDataXML.saveStringOfKey(g_projects_ids_key,str);

		}


	}
}
