using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using Project;
using UnityEngine;

namespace JaltaVik
{
	public class DataBase  {
		/// <summary>
		/// 加载Xml文件.
		/// </summary>
		/// <param name="xmlFile">Xml file.</param>
		public static ProjectInfo LoadXml (string xmlFile) {
			ProjectInfo projectInfo = new ProjectInfo();
			XmlDocument xmlDoc = ReadAndLoadXml(xmlFile);
			if(xmlDoc == null){
				return null;
			}
			// The file must contain a Project element. If it doesn't, projectList[0] is null and
			// the GetAttribute calls below throw.
			XmlNodeList projectList = xmlDoc.GetElementsByTagName("Project");
			XmlElement projectEle = (XmlElement)projectList[0];

			string Version = projectEle.GetAttribute("Version");
			string ID = projectEle.GetAttribute("ID");

			string name = projectEle.GetAttribute("name");
			name = BLEPublic.cleanStringLastData(name);

			Debug.Log("projectID:" + ID);
			// ID and Version are required. An absent attribute reads as an empty string, and
			// int.Parse throws on it.
			projectInfo.projectID = int.Parse(ID);
			projectInfo.transmissionMode = int.Parse(Version);
			if(name != null && name.Length > 0){
				projectInfo.projectName =name;
			}


			//记录舵机的转动方向 角度还是弧度
			string IsAngleUnitDegreeString = projectEle.GetAttribute("IsAngleUnitDegree");
			// Only the exact lowercase "true" enables degrees. "True", "1" or a missing attribute
			// all give false.
			projectInfo.IsAngleUnitDegree = IsAngleUnitDegreeString == "true" ? true : false;
			
			string lineMaxString = projectEle.GetAttribute("lineMax");
			if(lineMaxString != null && lineMaxString.Length>0){
				projectInfo.lineMax = int.Parse(lineMaxString);
			}
			string indexMaxString = projectEle.GetAttribute("indexMax");
			if(indexMaxString != null && indexMaxString.Length>0){
				projectInfo.indexMax = int.Parse(indexMaxString);
			}
			string servoSpeedFastString = projectEle.GetAttribute("servoSpeedFast");
			if(servoSpeedFastString != null && servoSpeedFastString.Length>0){
				projectInfo.servoSpeedFast = int.Parse(servoSpeedFastString);
			}

			string servoSpeedMediumString = projectEle.GetAttribute("servoSpeedMedium");
			if(servoSpeedMediumString != null && servoSpeedMediumString.Length>0){
				projectInfo.servoSpeedMedium = int.Parse(servoSpeedMediumString);
			}
			
			string servoSpeedSlowString = projectEle.GetAttribute("servoSpeedSlow");
			if(servoSpeedSlowString != null && servoSpeedSlowString.Length>0){
				projectInfo.servoSpeedSlow = int.Parse(servoSpeedSlowString);
			}
			
			string userServoSpeedString = projectEle.GetAttribute("userServoSpeed");
			if(userServoSpeedString != null && userServoSpeedString.Length>0){
				projectInfo.userServoSpeed = int.Parse(userServoSpeedString);
			}
			
			

			XmlNode root = xmlDoc.SelectSingleNode("Project");
			XmlNodeList nodes = root.ChildNodes;
			Debug.Log("开始遍历...");

			// isSavePos becomes true only when at least one servo carries Px. Without it, servos
			// are sorted and given default positions after loading.
			projectInfo.isSavePos = false;
			// Every child of Project is cast to XmlElement, so a comment or text node here would
			// throw InvalidCastException. The sections are matched by name, so their order in the
			// file does not matter.
			foreach (XmlElement aTemp in nodes) {
				string str = aTemp.LocalName;
				if(str == "Servos") {		//加载舵机信息

					// Clearing first makes the file's servo list replace whatever the new
					// ProjectInfo already holds instead of appending to it.
					projectInfo.servos.Clear();
					projectInfo.onLineServoIDs.Clear();

					foreach (XmlElement sTemp in aTemp.ChildNodes) {
						ProjectInfo.ServoInfo info = new ProjectInfo.ServoInfo();

						

						string Stream = sTemp.GetAttribute("Stream");
						string Order = sTemp.GetAttribute("Order");

						string caption = sTemp.GetAttribute("Caption");
						caption = BLEPublic.cleanStringLastData(caption);
						string adjust = sTemp.GetAttribute("Adjust");

						// AngleSet also seeds the current angle, so a loaded servo starts at its
						// set angle.
						if(sTemp.GetAttribute("AngleSet") != null && sTemp.GetAttribute("AngleSet").Length > 0) {
							info.angleSet = int.Parse(sTemp.GetAttribute("AngleSet"));
							info.angle = info.angleSet;
						}
						

						if(sTemp.GetAttribute("Px") != null && sTemp.GetAttribute("Px").Length > 0) {
							info.posX = float.Parse(sTemp.GetAttribute("Px"));
							projectInfo.isSavePos = true;
						}
						if(sTemp.GetAttribute("Py") != null && sTemp.GetAttribute("Py").Length > 0) {
							info.posY = float.Parse(sTemp.GetAttribute("Py"));
						}
						if(sTemp.GetAttribute("Pz") != null && sTemp.GetAttribute("Pz").Length > 0) {
							info.posZ = float.Parse(sTemp.GetAttribute("Pz"));
						}
						if(sTemp.GetAttribute("Rx") != null && sTemp.GetAttribute("Rx").Length > 0) {
							info.rotationX = int.Parse(sTemp.GetAttribute("Rx"));
						}
						if(sTemp.GetAttribute("Ry") != null && sTemp.GetAttribute("Ry").Length > 0) {
							info.rotationY = int.Parse(sTemp.GetAttribute("Ry"));
						}
						if(sTemp.GetAttribute("Rz") != null && sTemp.GetAttribute("Rz").Length > 0) {
							info.rotationZ = int.Parse(sTemp.GetAttribute("Rz"));
						}

						if(sTemp.GetAttribute("Parent") != null && sTemp.GetAttribute("Parent").Length > 0) {
							info.ParentInUnity = sTemp.GetAttribute("Parent");
						}

						if(sTemp.GetAttribute("AngleType") != null && sTemp.GetAttribute("AngleType").Length > 0){
							// The enum is stored as its integer value. Saving writes it back with
							// an (int) cast.
							info.unitType =(ProjectInfo.UnitType)int.Parse(sTemp.GetAttribute("AngleType"));
						}


						Debug.Log("(" + info.posX + "," + info.posY + "," + info.posZ + ");   (" + info.rotationX + "," + info.rotationY + "," + info.rotationZ + ")  "+info.ParentInUnity);

						info.servoID = int.Parse(Stream) * 16 + int.Parse(Order);
						info.name = caption;

						// Adjust, Stream and Order are required. int.Parse throws if any of them
						// is absent.
						info.angleCorrection = int.Parse(adjust);

						projectInfo.addNewServo(info);
					}	
					
				}
				else if(str == "Actions") {				//加载动作组
					projectInfo.actionsList.Clear();
					XmlNodeList actionList = aTemp.GetElementsByTagName("Action");

					foreach (XmlElement action in actionList) {
						//设置动作id
						string actionID = action.GetAttribute("ID");

						//加载字符串...cleanStringLastData
						string aName = action.GetAttribute("Caption");
						aName = BLEPublic.cleanStringLastData(aName);

						ProjectInfo.ActionInfo actionInfo = new ProjectInfo.ActionInfo();
						actionInfo.actionID = int.Parse(actionID);
						actionInfo.name = aName;

						actionInfo.moves = new List<ProjectInfo.ServoMove>();
						//设置动作指令列表
						XmlNodeList steps = action.GetElementsByTagName("Steps");
						// Only the first Steps element of each action is read. Each of its
						// children is one servo move, kept in file order.
						XmlElement move = (XmlElement)steps[0];

						foreach(XmlElement m in move.ChildNodes)
						{
							string stream = m.GetAttribute("Stream");
							string order = m.GetAttribute("Order");
							string degree = m.GetAttribute("Degree");
							string interval = m.GetAttribute("Interval");

							ProjectInfo.ServoMove servoMove = new ProjectInfo.ServoMove();
							servoMove.servoID = int.Parse(stream) * 16 + int.Parse(order);
							servoMove.angle = int.Parse(degree);
							servoMove.useTime = int.Parse(interval);

							actionInfo.moves.Add(servoMove);
						}

						projectInfo.actionsList.Add(actionInfo);
					}
				}
				else if(str == "Marcos") {				//加载巨集
					projectInfo.macroList.Clear();
					XmlNodeList marcoList = aTemp.GetElementsByTagName("Marco");

					foreach(XmlElement marco in marcoList){
						string marcoID = marco.GetAttribute("ID");
						string marcoName = marco.GetAttribute("Caption");
						marcoName = BLEPublic.cleanStringLastData(marcoName);
						Debug.Log("巨集ID：" + marcoID + " 巨集标题：" + marcoName);

						ProjectInfo.MacroInfo macroInfo = new ProjectInfo.MacroInfo();
						macroInfo.macroID = int.Parse(marcoID);
						macroInfo.name = marcoName;

						string reserved = marco.GetAttribute("Reserved");
						// Reserved is read only when it is exactly one character, so only a single
						// digit 0..9 loads. Anything else keeps the default.
						if(reserved != null && reserved.Length == 1){
							macroInfo.Reserved = int.Parse(reserved);
						}



						macroInfo.items = new List<ProjectInfo.MacroItem>();

						XmlNodeList commandList = marco.GetElementsByTagName("Commands");
						XmlElement commands = (XmlElement)commandList[0];

						foreach(XmlElement command in commands.ChildNodes){
							string cID = command.GetAttribute("ID");
							string cType = command.GetAttribute("Type");

							string ratio = command.GetAttribute("Ratio");
							string loop = command.GetAttribute("Loop");
				

							ProjectInfo.MacroItem item = new ProjectInfo.MacroItem();
							item.codeID = int.Parse(cID);
							// An unrecognised Type becomes -1.
							item.type = getTypeInt(cType);
							item.scale = int.Parse(ratio);
							item.count = int.Parse(loop);
							

					
							macroInfo.items.Add(item);



						}


						projectInfo.macroList.Add(macroInfo);
					}


				}
				else if(str == "JoystickTables"){		//加载手柄
					XmlNodeList joystickList = aTemp.GetElementsByTagName("JoystickTable");

					foreach(XmlElement joy in joystickList){
						string joyID = joy.GetAttribute("ID");
						string joyName = joy.GetAttribute("Caption");
						joyName = BLEPublic.cleanStringLastData(joyName);
						// Every JoystickTable found is written into the first existing joystick
						// entry, so joystickList must already hold at least one entry.
						ProjectInfo.JoystickInfo joyObj = projectInfo.joystickList[0];
						joyObj.joystickID = int.Parse(joyID);
						joyObj.name = joyName;

						XmlNodeList buttonList = xmlDoc.GetElementsByTagName("Buttons");
						XmlElement buttons = (XmlElement)buttonList[0];

						foreach(XmlElement button in buttons.ChildNodes){
							string bName = button.GetAttribute("Caption");
							bName = BLEPublic.cleanStringLastData(bName);
							
							string bID = button.GetAttribute("ID");
							string bPress = button.GetAttribute("ButtonPress");
							string bPressLong = button.GetAttribute("ButtonLongPress");
							string bUp = button.GetAttribute("ButtonUp");

							string Uninterruptible = null;
							// Uninterruptible is optional. When it is absent or empty, the button
							// keeps its existing value.
							if(button.HasAttribute("Uninterruptible")){
								Uninterruptible =  button.GetAttribute("Uninterruptible");
							}

							// The button must already exist in the project for this ID. The fields
							// below are assigned on the returned object.
							ProjectInfo.JoystickButton jBtn = projectInfo.getJoystickButtonByButtonID(int.Parse(bID));

							jBtn.name = bName;
							jBtn.buttonID = int.Parse(bID);
							jBtn.pressDownID = int.Parse(bPress);
							jBtn.pressLongID = int.Parse(bPressLong);
							jBtn.pressUpID = int.Parse(bUp);
							if(Uninterruptible != null && Uninterruptible.Length > 0){
								jBtn.Uninterruptible = int.Parse(Uninterruptible);
							}
							
						}
					}


				}
				else if(str == "Robot"){

					string pxStr = aTemp.GetAttribute("Px");
					string pyStr = aTemp.GetAttribute("Py");
					string pzStr = aTemp.GetAttribute("Pz");

					// All nine Robot attributes are required. float.Parse and getStringFromFloat
					// both use the current culture, so values round-trip only under the culture
					// they were written in.
					projectInfo.robotPosition = new Vector3(float.Parse(pxStr),float.Parse(pyStr),float.Parse(pzStr));


					string rxStr = aTemp.GetAttribute("Rx");
					string ryStr = aTemp.GetAttribute("Ry");
					string rzStr = aTemp.GetAttribute("Rz");

					projectInfo.robotRotation = new Vector3(float.Parse(rxStr),float.Parse(ryStr),float.Parse(rzStr));




					string sxStr = aTemp.GetAttribute("Sx");
					string syStr = aTemp.GetAttribute("Sy");
					string szStr = aTemp.GetAttribute("Sz");
					
					projectInfo.robotScale = new Vector3(float.Parse(sxStr),float.Parse(syStr),float.Parse(szStr));


				}else if(str == "EditServoIDs"){
					string IDs = aTemp.GetAttribute("IDs");
					// The saved list ends with a comma, for example "3,5,", so the last split
					// entry is empty. The length check below skips it.
					string[] IDarry =IDs.Split(',');

					for(int i = 0; i < IDarry.Length;i ++){
						if(IDarry[i].Length > 0){
							int servoID = int.Parse(IDarry[i]);
							// Duplicate IDs in the list are added only once.
							if(!projectInfo.isDisplayServoIDsContainServoID(servoID)){
								projectInfo.displayServoIDs.Add(servoID);
							}
						}
					}
				}
			}

			// These calls run after the loop so that every section has been loaded before any
			// cross-checks, whatever order the sections appear in.
			projectInfo.initDisplayServoIDs();

			projectInfo.checkServoInAllActions();
			projectInfo.checkActionInAllMacro();
		
			if(!projectInfo.isSavePos){
				projectInfo.sortServoByIDs();
				projectInfo.setAllServoDefaultPos();
			}
			projectInfo.updateMacroParent();

			//rocker
			projectInfo.rocker = new Rocker.RockerInfo();
			// The rocker reads its own data from the same document and Project element.
			projectInfo.rocker.loadFromXml(xmlDoc,projectEle);


			return projectInfo;
		}


		public static void SaveXmlToFile(ProjectInfo di){
			string fileName = MyXML.UserDataXML.getFullPathByProjectID(di.projectID);
		
			// Any existing file for this project is removed before the new document is written to
			// the same path.
			if(File.Exists (fileName)) {
				File.Delete (fileName);

			}


			XmlDocument doc = new XmlDocument();

			//创建专案节点
			XmlElement project = doc.CreateElement("Project");
			// This ID is replaced by the project's own ID once the element has been added to the
			// document.
			project.SetAttribute("ID","536489725");
			project.SetAttribute ("Version", di.transmissionMode.ToString());
			project.SetAttribute("LockScreen","false");



			project.SetAttribute("IsAngleUnitDegree",(di.IsAngleUnitDegree == true?"true":"false"));
		
			project.SetAttribute("lineMax", (di.lineMax).ToString());
			project.SetAttribute("indexMax", (di.indexMax).ToString());
			project.SetAttribute("servoSpeedFast", (di.servoSpeedFast).ToString());
			project.SetAttribute("servoSpeedMedium", (di.servoSpeedMedium).ToString());
			project.SetAttribute("servoSpeedSlow", (di.servoSpeedSlow).ToString());
			project.SetAttribute("userServoSpeed", (di.userServoSpeed).ToString());
			



			XmlElement robot = doc.CreateElement("Robot");

			robot.SetAttribute("Px",getStringFromFloat(di.robotPosition.x));
			robot.SetAttribute("Py",getStringFromFloat(di.robotPosition.y));
			robot.SetAttribute("Pz",getStringFromFloat(di.robotPosition.z));

			robot.SetAttribute("Rx",getStringFromFloat(di.robotRotation.x));
			robot.SetAttribute("Ry",getStringFromFloat(di.robotRotation.y));
			robot.SetAttribute("Rz",getStringFromFloat(di.robotRotation.z));

			robot.SetAttribute("Sx",getStringFromFloat(di.robotScale.x));
			robot.SetAttribute("Sy",getStringFromFloat(di.robotScale.y));
			robot.SetAttribute("Sz",getStringFromFloat(di.robotScale.z));


			XmlElement editServoIDs = doc.CreateElement("EditServoIDs");
			string ids = string.Empty;
			for(int i  = 0; i < di.displayServoIDs.Count;i ++){
				ids = ids + di.displayServoIDs[i] + ",";
			}
			editServoIDs.SetAttribute("IDs",ids);

			//创建Servos节点
			XmlElement servoList = doc.CreateElement("Servos");

			//创建Positions节点
			XmlElement positionList = doc.CreateElement("Positions");

			//创建Actions节点
			XmlElement actionList = doc.CreateElement("Actions");

			//创建Marcos节点
			XmlElement macroList = doc.CreateElement("Marcos");

			//创建JoyStickTable节点
			XmlElement joyStickTableList = doc.CreateElement("JoystickTables");

			// The empty section elements are attached first. The loop below finds them by name and
			// fills each one; Positions has no branch and stays empty.
			project.AppendChild(robot);
			project.AppendChild(editServoIDs);
			project.AppendChild(servoList);
			project.AppendChild(positionList);
			project.AppendChild(actionList);
			project.AppendChild(macroList);
			project.AppendChild(joyStickTableList);

			doc.AppendChild(project);

			//设置专案id和专案名
			XmlNodeList projectRoot = doc.GetElementsByTagName("Project");
			XmlElement projectelement = (XmlElement)projectRoot[0];

			projectelement.SetAttribute("ID",di.projectID.ToString());	
			// This cleans the name on the passed-in project itself, not only in the written file.
			// The same happens for servo, action, macro, joystick and button names.
			di.projectName = BLEPublic.cleanStringLastData(di.projectName);  
			projectelement.SetAttribute("name",di.projectName);	

			XmlNode root = doc.SelectSingleNode("Project");
			XmlNodeList nodes = root.ChildNodes;
			foreach (XmlElement aTemp in nodes) {
				string str = aTemp.LocalName;
				if(str == "Servos") {		//保存舵机信息

					for(int i = 0; i < di.servos.Count; i ++){
						ProjectInfo.ServoInfo servo = di.servos[i];
						//创建servo节点
						XmlElement xservo = doc.CreateElement("Servo");
						// This reverses the load encoding. For example, servoID 37 is written as
						// Stream 2 and Order 5.
						xservo.SetAttribute("Stream",(servo.servoID / 16).ToString());
						xservo.SetAttribute("Order",(servo.servoID % 16).ToString());
						xservo.SetAttribute("X","-1");
						xservo.SetAttribute("Y","-1");
						servo.name = BLEPublic.cleanStringLastData(servo.name);  
						xservo.SetAttribute("Caption", servo.name);
						xservo.SetAttribute("Adjust", (servo.angleCorrection).ToString());
						xservo.SetAttribute("Skin", "-1");
						xservo.SetAttribute("AngleSet", (servo.angleSet).ToString());

						xservo.SetAttribute("Px",getStringFromFloat(servo.posX));
						xservo.SetAttribute("Py",getStringFromFloat(servo.posY));
						xservo.SetAttribute("Pz",getStringFromFloat(servo.posZ));

						xservo.SetAttribute("Rx",(servo.rotationX).ToString());
						xservo.SetAttribute("Ry",(servo.rotationY).ToString());
						xservo.SetAttribute("Rz",(servo.rotationZ).ToString());

						xservo.SetAttribute("Parent",servo.ParentInUnity);

						xservo.SetAttribute("AngleType",((int)servo.unitType).ToString());

						servoList.AppendChild(xservo);

					}
				}
				else if(str == "Actions") {				//保存动作组

					for(int i = 0; i < di.actionsList.Count; i ++){
						ProjectInfo.ActionInfo action= di.actionsList[i];

						//创建action节点
						XmlElement xAction = doc.CreateElement("Action");
						xAction.SetAttribute("ID",action.actionID.ToString());
						action.name = BLEPublic.cleanStringLastData(action.name);  
						xAction.SetAttribute("Caption",action.name);

						XmlElement xSteps = doc.CreateElement("Steps");
						for(int j = 0; j < action.moves.Count; j ++){
							ProjectInfo.ServoMove move = action.moves[j];

							//Step节点
							XmlElement xServoMove = doc.CreateElement("Step");
							xServoMove.SetAttribute("Stream",(move.servoID / 16).ToString());
							xServoMove.SetAttribute("Order",(move.servoID % 16).ToString());
							xServoMove.SetAttribute("Degree",(move.angle).ToString());
							xServoMove.SetAttribute("Interval",(move.useTime).ToString());
							xSteps.AppendChild(xServoMove);
						}
						xAction.AppendChild(xSteps);
						actionList.AppendChild(xAction);
					}


				}
				else if(str == "Marcos") {				//保存巨集

					for(int i = 0; i < di.macroList.Count; i ++){
						ProjectInfo.MacroInfo macro= di.macroList[i];
						
						//创建macro节点
						XmlElement xMacro = doc.CreateElement("Marco");
						xMacro.SetAttribute("ID",macro.macroID.ToString());
						macro.name = BLEPublic.cleanStringLastData(macro.name);  
						xMacro.SetAttribute("Caption",macro.name);
						xMacro.SetAttribute("Reserved",macro.Reserved.ToString());
						
						XmlElement xCommands = doc.CreateElement("Commands");
						for(int j = 0; j < macro.items.Count; j ++){
							ProjectInfo.MacroItem item = macro.items[j];
							
							//command节点
							XmlElement xItem = doc.CreateElement("Command");
							xItem.SetAttribute("ID",item.codeID.ToString());
							xItem.SetAttribute("Type",getTypeString(item.type));
							xItem.SetAttribute("Ratio",(item.scale).ToString());
							xItem.SetAttribute("Loop",(item.count).ToString());

							xCommands.AppendChild(xItem);
						}
						xMacro.AppendChild(xCommands);
						macroList.AppendChild(xMacro);
					}
					
					
				}else if(str == "JoystickTables"){		//保存手柄

					for(int i = 0; i < di.joystickList.Count; i ++){
						ProjectInfo.JoystickInfo info = di.joystickList[i];

						XmlElement xInfo = doc.CreateElement("JoystickTable");
						xInfo.SetAttribute("ID",info.joystickID.ToString());
						info.name = BLEPublic.cleanStringLastData(info.name);  
						xInfo.SetAttribute("Caption",info.name);

						XmlElement xButtons = doc.CreateElement("Buttons");
						
						List<ProjectInfo.JoystickButton> bitems = di.joystickList[0].buttons;
						for(int j = 0; j < bitems.Count; j++){
							ProjectInfo.JoystickButton bitem = bitems[j];
							
							XmlElement xButton = doc.CreateElement("Button");
							bitem.name = BLEPublic.cleanStringLastData(bitem.name);  
							xButton.SetAttribute("Caption",bitem.name);
							xButton.SetAttribute("ID",bitem.buttonID.ToString());
							xButton.SetAttribute("ButtonPress",bitem.pressDownID.ToString());
							xButton.SetAttribute("ButtonLongPress",bitem.pressLongID.ToString());
							xButton.SetAttribute("ButtonUp",bitem.pressUpID.ToString());
							xButton.SetAttribute("Uninterruptible",bitem.Uninterruptible.ToString());

							xButtons.AppendChild(xButton);
						}

						xInfo.AppendChild(xButtons);
						joyStickTableList.AppendChild(xInfo);

					}



				}
			}


			if(di.rocker != null){
				// The rocker is optional. When present, it adds its data under the same Project
				// element.
				di.rocker.saveToXml(doc,projectelement);
			}


			doc.Save(fileName);
		}
		
		/// <summary>
		/// 加载并且读取Xml文档
		/// </summary>
		/// <returns>The and read xml.</returns>
		/// <param name="xmlFile">Xml file.</param>
		private static XmlDocument ReadAndLoadXml(string xmlFile) {
			Debug.Log("加载xml文档:"+xmlFile);
			// A missing file gives null, and LoadXml passes that null on to its caller.
			if(!File.Exists(xmlFile))
			{
				Debug.Log("文件不存在");
				return null;
			}

            XmlDocument xmlDoc = new XmlDocument();
			// With no resolver, external DTDs and entities referenced by the file are not fetched
			// during Load.
			xmlDoc.XmlResolver = null;
			xmlDoc.Load(xmlFile);
			Debug.Log("BaseURI:" + xmlDoc.BaseURI);
			return xmlDoc;
		}



		/// <summary>
		/// This is the inverse of getTypeInt. An unknown type writes an empty string, which reads
		/// back as -1.
		/// </summary>
		private static string getTypeString(int type){
			string typeString = string.Empty;
			switch(type)
			{
			case 0:
				typeString = "Action";
				break;
			case 1:
				typeString = "Delay";
				break;
			case 2:
				typeString = "Macro";
				break;
			}
			return typeString;
		}

		private static int getTypeInt(string type){
			int typeInt = -1;
			switch(type){
			case "Action":
				typeInt =  0;
				break;
			case "Delay":
				typeInt =  1;
				break;
			case "Macro":
				typeInt =  2;
				break;
			}
			return typeInt;
		}

		private static string getStringFromFloat(float f){
			string fString = f.ToString();
			return fString;
		}
		
		private static float getFloatFromString(string str){
			for(int i = 0; i < str.Length; i ++){
				if(str[i] == '-' && i != 0){
					return 0;
				}
				if((str[i] != '.' && (str[i] < '0' || str[i] > '9'))&& str[i] != '-') {
					return 0;
				}
			}
			
			return float.Parse(str);
		}
	}
}
