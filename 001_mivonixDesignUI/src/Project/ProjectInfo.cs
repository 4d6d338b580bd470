/*
 * Holds one robot project's model in memory: servos, actions made of servo moves, macros that
 * sequence actions, delays and other macros, joysticks, and display settings. A servo ID encodes a
 * line and an index (ID/16 and ID%16), which drive the servo's default 3D placement, its name and
 * range pruning. Removing things cascades: macros drop items whose action is gone, and servos that
 * are neither displayed nor used by any action are dropped. New actions, macros and joysticks take
 * IDs from one counter stored through MyXML.UserDataXML. Angles convert between degree and ADC
 * units with clamping, and ADC values are shifted by 2048 for sending.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MyXML;


/// <summary>
/// 工程的结构信息
/// </summary>
namespace Project{
	
	/// <summary>
	/// Fields are public and set directly by callers; the lists are created in the constructor, and
	/// most methods assume they are non-null.
	/// </summary>
	public class ProjectInfo
	{
		public string uuid;//专案的唯一标示符，用于云储存的id
		public string projectName="专案";
		public int projectID ;
		public string iconPath=string.Empty;
		public int transmissionMode=1;//用于连线模式
		public int canUseMemerySize=0;
		public int allMemerySize=0;
		public  bool  IsAngleUnitDegree=true;//是否采用的是度数表示角度
		public bool isSavePos=true;//是否保存了舵机的位置信息
		/// <summary>
		/// IDs consulted by isServoOnLine; nothing in this class fills it.
		/// </summary>
		public List<int>onLineServoIDs;
		/// <summary>
		/// Durations returned by getServoSpeed for userServoSpeed 1, 2 and 3.
		/// </summary>
		public int servoSpeedFast=200;
		public int servoSpeedMedium=500;
		public int servoSpeedSlow=1000;
		public int userServoSpeed=2;//1:fast 2:medium 3:slow
		public int lineMax=6;
		public int indexMax=6;
		public List<ServoInfo>servos;//舵机的信息
		public List<int>displayServoIDs;//显示的舵机的id
		public List<ActionInfo>actionsList;//动作的列表
		public List<MacroInfo>macroList;//宏文件的列表
		public List<JoystickInfo> joystickList;//摇捍的列表
		public int useJoystickID;//当前使用的摇捍的id
		public Rocker.RockerInfo rocker;//遥杆的列表
		//机器人3d位置移动旋转的信息
		public Vector3 robotPosition=new Vector3(0,0,30);
		public Vector3 robotScale=new Vector3(1,1,1);
		public Vector3 robotRotation=new Vector3(250,0,45);
		
		/// <summary>
		/// Starts with empty collections and one default joystick; building that joystick calls
		/// getNextProjectID, so each new ProjectInfo advances the stored ID counter.
		/// </summary>
		public ProjectInfo ()
		{
			servos=new List<ServoInfo>();
			displayServoIDs=new List<int>();
			onLineServoIDs=new List<int>();
			actionsList=new List<ActionInfo>();
			macroList=new List<MacroInfo>();
			joystickList=new List<JoystickInfo>();
			joystickList.Add(createJoystickInfo());
			rocker=new Rocker.RockerInfo();
		}
		
		
		
		#region servos动作
		/// <summary>
		/// Returns the first servo with that ID, or null.
		/// </summary>
		public ServoInfo getServoByServoID(int servoID)
		{
			return servos.Find(obj=>	obj.servoID==servoID);
		}
		
		
		/// <summary>
		/// Walks downward from servoID-1 and stops at a multiple of 16, so it returns the nearest
		/// existing servo with a lower index on the same line; e.g. for 35 it checks 34, then 33,
		/// and stops at 32. Index 0 is never checked.
		/// </summary>
		private ServoInfo getPrevServoInfo(int servoID)
		{
			for(int i=servoID-1;i%16!=0;i--)
			{
				ServoInfo si=getServoByServoID(i);
				if(si!=null)
				{
					return si;
				}
			}
			return null;
		}
		/// <summary>
		/// Parks a servo at (0,0,-2); setAllServoDefaultPos does this to every servo before
		/// re-placing them.
		/// </summary>
		public void setServoLowerPos(ServoInfo si)
		{
			si.posX=0;
			si.posY=0;
			si.posZ=-2;
		}
		/// <summary>
		/// Places a servo in the editor's 3D layout, then nudges it until it is clear of every
		/// other servo in the list.
		/// </summary>
		public void setServoDefaultPos(ServoInfo si)
		{
			int Line=si.servoID/16;
			int index=si.servoID%16;
			ServoInfo prevSI=getPrevServoInfo(si.servoID);
			// Stacks the servo after the previous servo on the line, two units per index step: a
			// previous servo at index 1 with Z 0 gives index 3 a Z of 4.
			if(prevSI!=null)
			{//设置默认的位置
				si.posX=prevSI.posX;
				si.posY=prevSI.posY;
				si.posZ=prevSI.posZ+(index-prevSI.servoID%16)*2.0f;
			}else{
				//初始化第一个 
				si.posX=Line<=3?-1.8f:1.8f;
				si.posY=((Line-1)%3+1-2)*2.5f;
				si.posZ=(index-1)*2.0f;
			}
			// Collision fallback: each hit bumps one of three counters in turn (Y, Z, X by
			// loopNum%3) and replaces the position with those counters, so successive tries are
			// (0,1,0), (0,1,1), (1,1,1), (1,2,1) and so on; the whole list is rescanned after
			// every move.
			int[]add=new int[3];
			int loopNum=0;
			bool isEnd=true;
			do{
				isEnd=true;
				for(int j=0;j<servos.Count;j++)
				{
					// Skips the servo itself by ID, which matters when it is already in the list.
					if(si.servoID==servos[j].servoID) continue;
					bool isTooNear=bTwoServosTooNear(si,servos[j]);
					if(isTooNear)
					{
						isEnd=false;
						loopNum++;
						add[loopNum%3]++;
						si.posX=add[0];
						si.posY=add[1];
						si.posZ=add[2];
						break;
					}
				}
				
			}while(!isEnd);
		}
		/// <summary>
		/// Axis-aligned box test: two servos count as too near only if their gaps on X, Y and Z are
		/// all under 1.2, 0.6 and 1.54 respectively.
		/// </summary>
		private bool bTwoServosTooNear(ServoInfo s1,ServoInfo s2)
		{
			if((Mathf.Abs(s1.posX-s2.posX)<1.2f)
			   &&(Mathf.Abs(s1.posY-s2.posY)<0.6f)
			   &&(Mathf.Abs(s1.posZ-s2.posZ)<1.54f)
			   )
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Straight-line distance between two servo positions.
		/// </summary>
		private float getTwoServoDistance(ServoInfo s1,ServoInfo s2)
		{
			Vector3 v1=new Vector3(s1.posX,s1.posY,s1.posZ);
			Vector3 v2=new Vector3(s2.posX,s2.posY,s2.posZ);
			return Vector3.Distance(v1,v2);
		}
		
		/// <summary>
		/// Rebuilds each macro's parents from scratch: the first pass empties every list, and the
		/// second records each macro as a parent of every macro it directly contains. Child IDs
		/// with no matching macro are ignored.
		/// </summary>
		public void updateMacroParent()
		{
			for(int i=0;i<macroList.Count;i++)
			{
				 MacroInfo mi=macroList[i];
				if(mi.parents==null)
				{
					mi.parents=new ArrayList();
				}else{
					mi.parents.Clear();
				}
			}
			for(int i=0;i<macroList.Count;i++)
			{
				 MacroInfo mi=macroList[i];
				for(int j=0;j<mi.items.Count;j++)
				{
					 MacroItem mitem=mi.items[j];
					if(mitem.type==(int)MacroItemType.Macro)
					{
						 MacroInfo childMi=findMacroByMacroID(mitem.codeID);
						if(childMi!=null)
						{
							addParentMacroIDOfMacro(childMi,mi.macroID);
						}
					}
				}
			}
		}
		
		public void updateMacroAction()
		{
			
		} 
		/// <summary>
		/// Returns the macro's own parents list, not a copy, holding only direct parents as of the
		/// last updateMacroParent; returns null when the macro is unknown.
		/// </summary>
		public ArrayList getAllParentsOfMacroID(int macroID)
		{
			MacroInfo mi=findMacroByMacroID(macroID);
			if(mi!=null)
			{
				return mi.parents;
			}
			return null;
		}
		
		/// <summary>
		/// Fills the display list with every servo only when the list is empty; a non-empty list is
		/// left as it is.
		/// </summary>
		public void initDisplayServoIDs()
		{
			if(displayServoIDs.Count==0)
			{
				for(int i=0;i<servos.Count;i++)
				{
					displayServoIDs.Add(servos[i].servoID);
				}
			}
		}
		public bool isDisplayServoIDsContainServoID(int servoID)
		{
			// List.Find yields 0 when nothing matches, so a result of 0 counts as absent; an ID of
			// 0 therefore always reads as not contained.
			return !(0==displayServoIDs.Find(obj=> servoID==obj));
		}
		/// <summary>
		/// Hides the servo; checkServoInAllActions then deletes it from servos only if no action
		/// still moves it.
		/// </summary>
		public void removeServo(int servoID)
		{
			displayServoIDs.Remove(servoID);
			checkServoInAllActions();
		}
		public void addNewServo(ServoInfo si)
		{
			ServoInfo si2=getServoByServoID(si.servoID);
			if(si2!=null)
				return ;
			servos.Add(si);
		}
		public bool isServoInAction(int servoID, ActionInfo ai)
		{
			if(ai.moves!=null)
			{
				for(int i=0;i<ai.moves.Count;i++)
				{
					if(ai.moves[i].servoID==servoID)
					{
						return true;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Keeps a servo only if it is displayed or moved by some action; any other servo is
		/// removed from servos.
		/// </summary>
		public void checkServoInAllActions()
		{
			List<int>servoIds=new List<int>(displayServoIDs);
			for(int i=0;i<actionsList.Count;i++)
			{
				if(actionsList[i].moves!=null)
				{
					List<ServoMove>moves=actionsList[i].moves;
					for(int j=0;j<moves.Count;j++)
					{
						if(servoIds.Find(obj=>{return moves[j].servoID==obj;})==0)
						{
							servoIds.Add(moves[j].servoID);
						}
					}
				}
			}
			// RemoveAt shifts later entries, so after each removal the scan restarts from the
			// start, until a full pass removes nothing.
			bool bEnd=true;
			while(bEnd)
			{
				bEnd=false;
				for(int j=0;j<servos.Count;j++)
				{
					if(0==servoIds.Find(obj=>{return servos[j].servoID==obj;}))
					{
						servos.RemoveAt(j);
						bEnd=true;break;
					}
				}
			}
		}
		/// <summary>
		/// Removes servos outside lineMax/indexMax one at a time, restarting the scan after each
		/// removal, then prunes servos that are neither displayed nor used. The returned list holds
		/// only the out-of-range IDs, not those pruned afterwards.
		/// </summary>
		public List<int> updateServosOfLineAndIndex()
		{
			List<int>removeServoIds=new List<int>();
			while(true)
			{
				bool isNeedRemove=false;
				for(int i=0;i<servos.Count;i++){
					ServoInfo si=servos[i];
					int Line=si.servoID/16;
					int index=si.servoID%16;
					if(Line>lineMax||index>indexMax)
					{
						isNeedRemove=true;
						removeServoIds.Add(si.servoID);
						servos.Remove(si);break;
					}
				}
				if(isNeedRemove==false)
				{
					break;
				}
			}
			checkServoInAllActions();
			return removeServoIds;
		}
		
		/// <summary>
		/// Makes sure every servo referenced by a move exists, creating missing ones with a default
		/// name and position.
		/// </summary>
		public void addAllActionsServos()
		{
			for(int i=0;i<actionsList.Count;i++)
			{
				if(actionsList[i].moves!=null)
				{
					List<ServoMove>moves=actionsList[i].moves;
					for(int j=0;j<moves.Count;j++)
					{
						ServoMove sm=moves[j];
						ServoInfo si=getServoByServoID(sm.servoID);
						if(si==null)
						{
							si=createNewServo(sm.servoID);
						}
					}
				}
			}
		}
		/// <summary>
		/// Adds the ID to the display list even when the servo already exists; in that case it logs
		/// and returns the existing servo instead of creating a second one.
		/// </summary>
		public ServoInfo createNewServo(int servoID)
		{
			if(!isDisplayServoIDsContainServoID(servoID))
			{
				displayServoIDs.Add(servoID);
			}
			ServoInfo si=new ServoInfo();
			ServoInfo si2=servos.Find(obj=>obj.servoID==servoID);
			if(si2!=null)
			{
				Debug.Log("创建的舵机已经存在，请检查逻辑是否正确！！！");
				return si2;
			}
			si.servoID= servoID;
			si.name=getServoNameByServoID(servoID);
			// Placement runs before the servo joins the list, so the collision check compares it
			// only with servos already present.
			setServoDefaultPos(si);
			addNewServo(si);
			return si;
		}
		public void sortServoByIDs()
		{
			servos.Sort((x,y)=>{return x.servoID-y.servoID;});
		}
		/// <summary>
		/// Parks every servo first so that old positions cannot block the collision check, then
		/// places the servos in list order; servos not yet re-placed still sit at (0,0,-2) while
		/// earlier ones are checked against them.
		/// </summary>
		public void setAllServoDefaultPos()
		{
			for (int i=0;i<servos.Count;i++)
			{
				setServoLowerPos(servos[i]);
			}
			for (int i=0;i<servos.Count;i++)
			{
				setServoDefaultPos(servos[i]);
			}
		}
		/// <summary>
		/// IDs below 16 are named "None"; other IDs become "#line-index", e.g. 35 gives "#2-3".
		/// </summary>
		public static string getServoNameByServoID(int servoID)
		{
			if(servoID<16)
				return "None";
			int Line=servoID/16;
			int index=servoID%16;
			return "#"+Line+"-"+index;
		}
		#endregion
		#region Action动作
		//检查所有宏文件的动作的正确性
		public void checkActionInAllMacro()
		{
			if(macroList!=null)
			{
				for(int i=0;i<macroList.Count;i++)
				{
					if(macroList[i].items!=null)
					{
						for(int j=0;j<macroList[i].items.Count;j++)
						{
							// Drops Action items whose action no longer exists; j-- revisits the
							// index that the next item shifts into.
							if(macroList[i].items[j].type==(int)MacroItemType.Action &&(findActionByActionID(macroList[i].items[j].codeID)==null)){
								macroList[i].items.RemoveAt(j);j--;
							}
						}
					}
				}
			}
		}
		
		
		/// <summary>
		/// Deletes every item that references the given macro from all macros; matches are
		/// collected first because removing inside foreach would throw. The macro itself and the
		/// parents lists are left untouched.
		/// </summary>
		public void removeMacroFromMacro(int macroID)
		{
			List<MacroItem> needRemove=new List<MacroItem>();
			for(int i=0;i<macroList.Count;i++)
			{
				needRemove.Clear();
				foreach(MacroItem mi in macroList[i].items)
				{
					if(mi.codeID==macroID&&mi.type==(int)MacroItemType.Macro)
						needRemove.Add(mi);
				}
				for(int j=0;j<needRemove.Count;j++)
				{
					macroList[i].items.Remove(needRemove[j]);
				}
			}
		}
		public MacroInfo findMacroByMacroID(int macroID)
		{
			for(int i=0;i<macroList.Count;i++)
			{
				MacroInfo mi=macroList[i];
				if(mi.macroID==macroID)
				{
					return mi;
				}
			}
			return null;
		}
		/// <summary>
		/// Removes only the first macro with that ID; references to it inside other macros are
		/// handled separately by removeMacroFromMacro.
		/// </summary>
		public void removeMacroOfMacroID(int macroID)
		{
			for(int i=0;i<macroList.Count;i++)
			{
				MacroInfo mi=macroList[i];
				if(mi.macroID==macroID)
				{
					macroList.RemoveAt(i);
					break;;
				}
			}
		}
		/// <summary>
		/// Removing an action also strips, from every macro, the Action items that pointed at it.
		/// </summary>
		public void removeActionOfActionID(int actionID)
		{
			for(int i=0;i<actionsList.Count;i++)
			{
				ActionInfo ai=actionsList[i];
				if(ai.actionID==actionID)
				{
					actionsList.RemoveAt(i);
					break;
				}
			}
			checkActionInAllMacro();
		}
		/// <summary>
		/// Adds a parent ID once; Contains keeps the list free of duplicates when a macro includes
		/// the same child several times.
		/// </summary>
		private void addParentMacroIDOfMacro(MacroInfo mi,int macroID)
		{
			if(mi.parents==null)
			{
				mi.parents=new ArrayList();
			}
			if(!mi.parents.Contains(macroID))
			{
				mi.parents.Add(macroID);
			}
		}
		//更新时间信息
		public void updateMacroUseTime()
		{
			// Recomputes allTime for every macro and its items; a nested macro is recomputed each
			// time a parent reaches it.
			for(int i=0;i<macroList.Count;i++)
			{
				MacroInfo mi=macroList[i];
				getMacrolAllTime(mi);
			}
		}
		/// <summary>
		/// Derives an item's duration and caches it in allTime: an Action uses its longest move
		/// scaled by scale percent (longest 1000 at scale 50 gives 500), a Delay uses codeID itself
		/// as the time, and a Macro recurses into that macro's total. Any other type gives 0.
		/// </summary>
		private int  getMacroItemAllTime(MacroItem mi)
		{
			mi.allTime=0;
			if(mi.type==(int)MacroItemType.Action)
			{//动作单元
				mi.allTime=getActionUseTime(mi.codeID);
				mi.allTime=(int)(mi.allTime*mi.scale/100f);
			}else if(mi.type==(int)MacroItemType.Delay)
			{
				mi.allTime=mi.codeID;
			}else if(mi.type==(int)MacroItemType.Macro)
			{
				mi.allTime=getMacrolAllTime(findMacroByMacroID(mi.codeID));
			}
			return mi.allTime;
		}
		/// <summary>
		/// Sums item durations in order, storing the total on the macro and each item's share on
		/// that item.
		/// </summary>
		public int getMacrolAllTime(MacroInfo m)
		{
			m.allTime=0;
			for(int i=0;i<m.items.Count;i++)
			{
				MacroItem mi=m.items[i];
				m.allTime+=getMacroItemAllTime(mi);
			}
			return m.allTime;
		}
		
		public ActionInfo findActionByActionID(int actionID)
		{
			if(actionsList!=null)
			{
				for(int i=0;i<actionsList.Count;i++)
				{
					ActionInfo ai=actionsList[i];
					if(ai.actionID==actionID)
					{
						return ai;
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Deep-copies the moves under a fresh ID and a name ending in " Clone", and appends the
		/// copy to actionsList.
		/// </summary>
		public ActionInfo copyActionInfo(ActionInfo ai)
		{
			ActionInfo nai=new ActionInfo();
			nai.actionID=getNextProjectID();
			nai.name= ai.name+" Clone";
			nai.moves=new List<ServoMove>();
			for(int i=0;i<ai.moves.Count;i++)
			{
				ServoMove sm=new ServoMove();
				sm.servoID=ai.moves[i].servoID;
				sm.angle=ai.moves[i].angle;
				sm.useTime=ai.moves[i].useTime;
				nai.moves.Add(sm);
			}
			actionsList.Add(nai);
			return nai;
		}
		/// <summary>
		/// Copies items field by field under a new ID and appends the copy; the copy starts with an
		/// empty parents list, and its children record it as a parent only after updateMacroParent
		/// runs.
		/// </summary>
		public MacroInfo copyMacroInfo(MacroInfo mi)
		{
			MacroInfo nmi=new MacroInfo();
			nmi.macroID=getNextProjectID();
			nmi.name=mi.name+" Clone";
			nmi.Reserved=mi.Reserved;
			nmi.items=new List<MacroItem>();
			for(int i=0;i<mi.items.Count;i++)
			{
				MacroItem nmai=new MacroItem();
				nmai.codeID=mi.items[i].codeID;
				nmai.type=mi.items[i].type;
				nmai.scale=mi.items[i].scale;
				nmai.count=mi.items[i].count;
				nmai.allTime=mi.items[i].allTime;
				nmi.items.Add(nmai);
			}
			nmi.parents=new ArrayList();
			nmi.allTime=mi.allTime;
			macroList.Add(nmi);
			return nmi;
		}
		public JoystickInfo getJoyStickInfoByID(int joystickID)
		{
			for(int i=0;i<joystickList.Count;i++)
			{
				JoystickInfo ji=joystickList[i];
				if(ji.joystickID==joystickID)
				{
					return ji;
				}
			}
			return null;
		}
		//动作中耗时最长的舵机的时间
		public int getActionUseTime(int actionID)
		{
			// An action lasts as long as its slowest move; unknown actions and empty move lists
			// give 0.
			ActionInfo ai=findActionByActionID(actionID);
			if(ai==null)
			{
				return 0;
			}
			int maxTime=0;
			for(int i=0;i<ai.moves.Count;i++)
			{
				ServoMove sm=ai.moves[i];
				if(maxTime<sm.useTime)
				{
					maxTime=sm.useTime;
				}
			}
			return maxTime;
		}
		public MacroInfo getMacroInfoByMacroIDInProjectInfo(int macroID)
		{
			for(int i=0;i<macroList.Count;i++)
			{
				MacroInfo mi=macroList[i];
				if(mi.macroID==macroID)
				{
					return mi;
				}
			}
			return null;
		}
		/// <summary>
		/// True as soon as any item is a Macro reference.
		/// </summary>
		public static bool bChackMacroHaveMacroChild(MacroInfo mi)
		{
			foreach(MacroItem item in mi.items)
			{
				if(item.type==(int)MacroItemType.Macro)
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Snapshots the current angle of every servo into a new action with one shared time; the
		/// action is returned but not added to actionsList.
		/// </summary>
		public ActionInfo createNewActionInfoWithNameAndTime(string name,int mSec)
		{
			ActionInfo ai=new ActionInfo();
			ai.actionID=getNextProjectID();
			ai.name=name;
			ai.moves=new List<ServoMove>();
			foreach(ServoInfo si in servos)
			{
				ServoMove sm=new ServoMove();
				sm.servoID=si.servoID;
				sm.angle=si.angle;
				sm.useTime=mSec;
				ai.moves.Add(sm);
			}
			return ai;
		}
		/// <summary>
		/// Static factory that takes a new ID from the shared counter; it does not add the macro to
		/// macroList.
		/// </summary>
		public static MacroInfo createNewMacroInfo(string name)
		{
			MacroInfo mi=new MacroInfo();
			mi.macroID=getNextProjectID();
			mi.name=name;
			mi.items=new List<MacroItem>();
			mi.parents=new ArrayList();
			mi.allTime=0;
			return mi;
		}

		#endregion
		#region   Servo相关的信息
		//得到舵机的数据
		public class ServoInfo
		{
			public int servoID;
			public string name=string.Empty;
			public int angle;
			public int useTime=1000;
			public int temperature;
			public int electric;
			public int servoType;
			/// <summary>
			/// 1 when locked and 0 otherwise, as set by setAllServosLock.
			/// </summary>
			public int beLock;
			public UnitType unitType=UnitType.UnitTypeDegree;//ADC or angle
			public int canUse=1;//是否存在舵机 
			
			/// <summary>
			/// Subtracted from move angles before sending and converted along with the unit.
			/// </summary>
			public int angleCorrection;//角度修订
			//fot transmission
			public int angleSet;//设置该舵机当前的角度
			
			//for 编辑器的信息;
			public float posX=2;
			public float posY=2;
			public float posZ=2;
			//舵机的旋转
			public int rotationX;
			public int rotationY;
			public int rotationZ;
			public string ParentInUnity=string.Empty;//string
		}
		/// <summary>
		/// One servo's target angle and travel time within an action; getActionUseTime takes the
		/// largest useTime.
		/// </summary>
		public class ServoMove
		{
			public int servoID;
			public int angle;
			public int useTime=1000;
		}
		public class ActionInfo
		{
			public int actionID;
			public string name=string.Empty;
			public List<ServoMove> moves;
		}
		//宏
		public enum MacroItemType
		{
			Action=0,
			Delay=1,
			Macro=2
		}
		/// <summary>
		/// codeID holds an action ID, a delay duration or a macro ID depending on type; scale is a
		/// percentage applied to action time.
		/// </summary>
		public class MacroItem
		{
			public int codeID;
			public int type;
			public int allTime;
			public int scale=100;
			public int count=1;
		}
		public class MacroInfo
		{
			public int macroID;
			public string name=string.Empty;
			public int Reserved=1;
			public List<MacroItem> items;
			//以下需从文件里面去掉，需要计算
			public ArrayList parents;
			public int allTime;//完成动作需要的时间
		}
		/// <summary>
		/// pressDownID, pressLongID and pressUpID are compared with macro IDs by
		/// isMacroBeUserInJoystick.
		/// </summary>
		public class JoystickButton
		{
			public int buttonID;
			public int pressDownID;
			public int pressLongID;
			public int pressUpID;
			public string name=string.Empty;
			public int Uninterruptible=1;
		}
		public class JoystickInfo
		{
			public int joystickID;
			public List<JoystickButton>buttons;
			public string name="搖桿";
		}
		#endregion
		
		#region 工程相关
		/// <summary>
		/// Reads the last issued ID stored under g_projects_id_index_key, falling back to
		/// g_project_default_id when nothing is stored; int.Parse throws if the stored text is not
		/// a number.
		/// </summary>
		public static int getCurrectProjectID()
		{
			int srcTag=g_project_default_id;
			string ftag=MyXML.UserDataXML.getStringOfKey(g_projects_id_index_key);
			if(ftag!=null&&ftag.Length>0)
			{
				srcTag=int.Parse(ftag);
			}
			return srcTag;
		}
		/// <summary>
		/// Returns stored+1 and stores that same value, so successive calls give 100000001,
		/// 100000002 and so on from the default; actions, macros and joysticks here all draw from
		/// this one counter.
		/// </summary>
		public static int getNextProjectID()
		{
			int ret= getCurrectProjectID();
			addProjectIDIndex(ret);
			return ret+1;
		}
		public static void addProjectIDIndex(int ID)
		{
			MyXML.UserDataXML.saveStringOfKey(g_projects_id_index_key, (ID+1).ToString());
		}
		/// <summary>
		/// 得到初始工程项目的名字；有时候，多个工程重名了，需要使用这个新的命名来避免
		/// </summary>
		/// <returns>The next project init name index.</returns>
		public static int getNextProjectInitNameIndex()
		{
			// A separate counter with the same default: it increments, stores and returns the
			// value, so the first call yields 100000001.
			int srcTag=g_project_default_id;
			string ftag=MyXML.UserDataXML.getStringOfKey(g_projects_ids_forprojectinitname_key);
			if(ftag!=null&&ftag.Length>0)
			{
				srcTag=int.Parse(ftag);
			}
			srcTag++;
			MyXML.UserDataXML.saveStringOfKey(g_projects_ids_forprojectinitname_key, srcTag.ToString());
			return srcTag;
		}
		/// <summary>
		/// Returns the first move for that servo, or null; ai.moves must not be null.
		/// </summary>
		public ServoMove getServoMoveInActionByServoID(ActionInfo ai,int servoID)
		{
			for(int i=0;i<ai.moves.Count;i++)
			{
				ServoMove sm=ai.moves[i];
				if(sm.servoID==servoID)
				{
					return sm;
				}
			}
			return null;
		}
		//得到当前缩一个动作当前的角度
		public List<ServoMove> getCurrectMovesOfAction(ActionInfo ai)
		{
			// Builds send-ready copies: moves for servos missing from the project are skipped, the
			// correction is subtracted and the result clamped, then ADC values get the 2048
			// offset. E.g. ADC angle 100 with correction 20 becomes 80 and is sent as 2128.
			List<ServoMove> getSM=new List<ServoMove>();
			for(int i=0;i<ai.moves.Count;i++)
			{
				ServoMove sm=new ServoMove();
				ServoInfo si=getServoByServoID(ai.moves[i].servoID);
				if(si==null)
					continue;
				sm.servoID=ai.moves[i].servoID;
				int cAngle=getCurrectAngle(si,ai.moves[i].angle,si.angleCorrection);
				sm.angle=getSendDataAngle(si.unitType,cAngle);
				sm.useTime=ai.moves[i].useTime;
				getSM.Add(sm);
			}
			return  getSM;
		}
		#endregion
		#region Joystick

		/// <summary>
		/// Searches every joystick and returns the first button with that ID, or null.
		/// </summary>
		public JoystickButton getJoystickButtonByButtonID(int buttonID)
		{
			for(int i=0;i<joystickList.Count;i++)
			{
				JoystickInfo ji=joystickList[i];
				for(int j=0;j<ji.buttons.Count;j++)
				{
					JoystickButton jb=ji.buttons[j];
					if(jb.buttonID==buttonID)
					{
						return jb;
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Builds a joystick with 14 buttons, pairing each label with the ID at the same position;
		/// every ID is a distinct single bit. The joystick takes its joystickID from the shared
		/// counter.
		/// </summary>
		public JoystickInfo createJoystickInfo()
		{
			JoystickInfo ji=new JoystickInfo();
			string[] addText=new string[]{"↑","←","→","↓","△","○","☐","✕","L1","L2","L3","R1","R2","R3"};
			int[] buttonIDs=new int[]{4096,32768,8192,16384,
				1,2,8,4,16,
				64,1024,32,128,2048
			};
			ji.buttons=new List<JoystickButton>();
			ji.joystickID=getNextProjectID();
			// 14 matches the length of both arrays; changing one array requires changing the other
			// array and this count.
			for(int i=0;i<14;i++)
			{
				JoystickButton jb=new JoystickButton();
				jb.buttonID=buttonIDs[i];
				jb.name=addText[i];
				ji.buttons.Add(jb);
			}
			return ji;
		}
		/// <summary>
		/// Checks only the first joystick's down, long and up bindings; it throws if joystickList
		/// is empty.
		/// </summary>
		public bool isMacroBeUserInJoystick(int macroID)
		{
			JoystickInfo ji=joystickList[0];
			for(int i=0;i<ji.buttons.Count;i++)
			{
				JoystickButton jtb=ji.buttons[i];
				if(jtb.pressDownID==macroID||jtb.pressLongID==macroID||jtb.pressUpID==macroID)
				{
					return true;
				}
			} 
			return false;
		}
		#endregion
		public bool isServoOnLine(int servoID)
		{
			foreach(int id in onLineServoIDs)
			{
				if(id==servoID)
				{
					return true;
				}
			}
			return false;
		}
		
		#region Tools
		/// <summary>
		/// Appends one more than the number found in the last macro name that has digits, e.g. a
		/// last name "Macro3" gives the prefix followed by "4".
		/// </summary>
		public string getNextMacroName(string macrotxt)
		{
			List<string> mNames=getMacroNames();
			int nameIndex=getLastNameIndex(mNames);
			return macrotxt+nameIndex.ToString();
		}
		private List<string> getMacroNames()
		{
			List<string> mNames=new List<string>();
			for(int i=0;i<macroList.Count;i++)
			{
				MacroInfo mi=macroList[i];
				mNames.Add(mi.name);
			}
			return  mNames;
		}
		public string getNextActionName(string actiontxt)
		{
			List<string> aNames=getActionNames();
			int nameIndex=getLastNameIndex(aNames);
			return actiontxt+nameIndex.ToString();
		}
		private List<string> getActionNames()
		{
			List<string> aNames=new List<string>();
			for(int i=0;i<actionsList.Count;i++)
			{
				ActionInfo ai=actionsList[i];
				aNames.Add(ai.name);
			}
			return  aNames;
		}
		/// <summary>
		/// Gets the last index of the name.
		/// </summary>
		/// <returns>The last name index.</returns>
		/// <param name="names">Names.</param>
		public static int getLastNameIndex(List<string> names)
		{
			// Scans names from the end of the list and stops at the first name containing a digit.
			// Within that name it reads the last run of consecutive digits, right to left, so
			// "Action12" gives 12 and "a1b23" gives 23; the result is that number plus 1, or 1
			// when no name has a digit.
			int nextNameInt=1;
			List<int>ints=new List<int>();
			for(int i=names.Count-1;i>=0;i--)
			{
				string name=names[i];
				bool isBegin=false;
				int lastIndex=0;
				ints.Clear();
				for(int j=name.Length-1;j>=0;j--)
				{
					if(name[j]>='0'&&name[j]<='9')
					{
						if(isBegin==false)
						{
							isBegin=true;
							lastIndex=j;
							int jint=int.Parse(name[j].ToString());
							ints.Add(jint);
						}else if(j==lastIndex-1)
						{
							lastIndex=j;
							int jint=int.Parse(name[j].ToString());
							ints.Add(jint);
						}
					}
				}
				// Digits were collected least significant first, so digit j is weighted by 10^j:
				// [2,1] becomes 2+10=12.
				if(ints.Count>0)
				{
					for(int j=0;j<ints.Count;j++)
					{
						nextNameInt+=(int)Mathf.Pow(10,j)*ints[j];
					}
					break;
				}
			}
			return nextNameInt;
		}
		#endregion
		
		#region Angle Change
		/// <summary>
		/// Applies the correction, then clamps to ±max for the servo's unit: degree angle 100 with
		/// adjust 0 becomes 95.
		/// </summary>
		public static int getCurrectAngle(ServoInfo si,int angle,int adjust)
		{
			int ret=angle-adjust;//经过校准之后
			int  max=getAngleMax(si);
			ret=Mathf.Max(ret,-max);
			ret=Mathf.Min(ret,max);
			return ret;
		}
		public static int getAngleMax(ServoInfo si)
		{
			// A null servo falls back to the degree limit.
			if(si==null)
			{//没有设配的舵机
				return gAngleMaxDegree;
				
			}else{
				if(si.unitType==UnitType.UnitTypeDegree)
				{
					return gAngleMaxDegree;
				}else{
					return gAngleMaxADC;
				}
			}
		}
		public int getAngleMax(bool isDegree)
		{
			if(isDegree==true)
			{
				return gAngleMaxDegree;
			}else{
				return gAngleMaxADC;
			}
		}
		/// <summary>
		/// Scales the magnitude by 19.4 and rounds half up using the first decimal digit, then
		/// restores the sign: 3 gives 58.2, rounded to 58, and -10 gives -194. The degree limit 95
		/// maps to 1843, the ADC limit.
		/// </summary>
		public static int getADCAngleFromDegreeAngle(int degreeAngle)
		{
			bool isPositive=degreeAngle>=0?true:false;
			float sumFloat=Mathf.Abs(	degreeAngle*gAngleADCScale);
			int	sum=(int)sumFloat;
			if((int)(sumFloat*10)%10>=5)
			{
				sum++;
			}
			if(isPositive==false)
			{
				return -sum;
			}
			
			return sum;
		}
		/// <summary>
		/// Inverse scaling with the same rounding: 100 gives 5.15, rounded to 5, and converting 5
		/// back gives 97, so round trips can lose precision.
		/// </summary>
		public static int getDegreeAngleFromADCAngle(int ADCAngle)
		{
			bool isPositive=ADCAngle>=0?true:false;
			
			float sumDouble=Mathf.Abs(	ADCAngle/gAngleADCScale);
			int sum=(int)sumDouble;
			if((int)(sumDouble*10)%10>=5)
			{
				sum++;
			}
			if(isPositive==false)
			{
				return -sum;
			}
			return sum;
		}
		/// <summary>
		/// Converts only when the requested unit differs from the current one, which prevents
		/// scaling the same values twice; returns whether a conversion happened. Servo values are
		/// converted without clamping, while action moves are clamped.
		/// </summary>
		public bool changeAngleUnityType(UnitType type)
		{
			if(IsAngleUnitDegree==true&&type==UnitType.UnitTypeADC
			   ||(IsAngleUnitDegree==false&&type==UnitType.UnitTypeDegree))
			{
				IsAngleUnitDegree=type==UnitType.UnitTypeDegree?true:false;
				setAllServosAngleByUnitType(type);
				setAllServoMovesAngleByUnitType(type);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Sets each servo's unit and converts angle, angleSet and angleCorrection without
		/// clamping.
		/// </summary>
		public void setAllServosAngleByUnitType(UnitType type)
		{
			for(int i=0;i<servos.Count;i++)
			{
				ServoInfo si=servos[i];
				si.unitType=type;
				if(type==UnitType.UnitTypeDegree)
				{
					si.angle=getDegreeAngleFromADCAngle(si.angle);
					si.angleSet=getDegreeAngleFromADCAngle(si.angleSet);
					si.angleCorrection=getDegreeAngleFromADCAngle(si.angleCorrection);
				}else {
					si.angle=getADCAngleFromDegreeAngle(si.angle);
					si.angleSet=getADCAngleFromDegreeAngle(si.angleSet);
					si.angleCorrection=getADCAngleFromDegreeAngle(si.angleCorrection);
				}
				
			}
		}
		/// <summary>
		/// Adds each servo's correction back into every move angle, the reverse of the subtraction
		/// in getCurrectAngle; moves for unknown servos are logged and left unchanged.
		/// </summary>
		public void resetAllActionByAngleCorrection()
		{
			for(int j=0;j<actionsList.Count;j++)
			{
				ActionInfo ai=actionsList[j];
				for(int i=0;i<ai.moves.Count;i++)
				{
					ServoMove move=ai.moves[i];
					ServoInfo si=getServoByServoID(move.servoID);
					if(si==null)
					{
						Debug.Log("resetAllActionByAngleCorrection 出错了 没有这个舵机！！!!");
						continue;
					}
					move.angle+=si.angleCorrection;
				}
			}
		}
		/// <summary>
		/// Converts each move and clamps it to the target unit's range: ADC 1900 converts to 97.9,
		/// rounded to 98 degrees, and is clamped to 95.
		/// </summary>
		public void setAllServoMovesAngleByUnitType(UnitType type)
		{
			int max=getAngleMax(type==UnitType.UnitTypeDegree);
			for(int j=0;j<actionsList.Count;j++)
			{
				for(int i=0;i<actionsList[j].moves.Count;i++)
				{
					ServoMove move=actionsList[j].moves[i];
					if(type==UnitType.UnitTypeDegree)
					{
						move.angle=getDegreeAngleFromADCAngle(move.angle);
					}else{
						move.angle=getADCAngleFromDegreeAngle(move.angle);
					}
					move.angle=Mathf.Max(move.angle,-max);
					move.angle=Mathf.Min(move.angle,max);
				}
			}
		}
		/// <summary>
		/// Stores the lock state as 1 or 0 on every servo.
		/// </summary>
		public void setAllServosLock(bool bLock)
		{
			for(int i=0;i<servos.Count;i++)
			{
				servos[i].beLock=bLock==true?1:0;
			}
		}
		public List<int> getAllServoIDs()
		{
			List<int>ret=new List<int>();
			for(int i=0;i<servos.Count;i++)
			{
				ret.Add(servos[i].servoID);
			}
			return ret;
		}
		#endregion
		
		#region Servo Speed 
		/// <summary>
		/// Maps userServoSpeed 1, 2 and 3 to the fast, medium and slow durations; any other value
		/// gives 0.
		/// </summary>
		public int getServoSpeed()
		{
			if(userServoSpeed==1)
			{
				return servoSpeedFast;
			}else if(userServoSpeed==2)
			{
				return servoSpeedMedium;
			}else if(userServoSpeed==3)
			{
				return servoSpeedSlow;
			}
			return 0;
		}
		#endregion
		/// <summary>
		/// Ten colours, indexed from 0.
		/// </summary>
		public static UnityEngine.Color[]gLineColors=new UnityEngine.Color[]{
			new Color(1,0,0),new Color(1,0.482f,0),new Color(1,1,0),new Color(0,1,0),new Color(0,1,1),new Color(1,0,1),new Color(1,0.5f,0.5f),new Color(0.375f,0,1),new Color(0,0.5f,1),new Color(0,0,1)
		};
		/// <summary>
		/// ADC angles are sent shifted by 2048, so the clamped range -1843..1843 becomes 205..3891;
		/// degree angles pass through unchanged.
		/// </summary>
		public static int getSendDataAngle(UnitType type,int angle)
		{
			if(type==UnitType.UnitTypeDegree)
			{
				return angle;
			}else{
				return angle+2048;
			}
		}
		/// <summary>
		/// Undoes getSendDataAngle: ADC 2048 reads back as 0.
		/// </summary>
		public static int getReadDataAngle(UnitType type,int angle)
		{
			if(type==UnitType.UnitTypeDegree)
			{
				return angle;
			}else{
				return angle-2048;
			}
		}
		/// <summary>
		/// Keys for the two counters stored through MyXML.UserDataXML.
		/// </summary>
		private static string g_projects_ids_forprojectinitname_key="g_projects_ids_forprojectinitname_key";
		private static string g_projects_id_index_key="g_projects_id_index_key";
		//referent to   ID
		public static int g_project_default_id=1000*1000*100;
		
		//用到的常量值
		public static int gAngleMaxDegree=95;//默认角度的最大角度
		/// <summary>
		/// ADC limit; it equals the degree limit 95 times gAngleADCScale.
		/// </summary>
		public static int gAngleMaxADC=1843;
		public static float gAngleADCScale=19.4f;//点击转换时需要的比例系数
		/// <summary>
		/// Degree or ADC; stored per servo and switched project-wide through changeAngleUnityType.
		/// </summary>
		public enum UnitType{
			UnitTypeDegree=0,
			UnitTypeADC=1
		};
	}//  end class
}//  end namespace
