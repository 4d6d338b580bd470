/*
 * Describes custom rockers, each a named set of positioned items with per-item event slots, and
 * saves each rocker to its own XML file named after its ID. A comma-separated list of rocker IDs,
 * stored under a fixed key, records which rockers exist. getAllRockerIDs loads that list once into
 * the static mIDs, and saveRockerInfoID writes it back. getAllRockerInfos rebuilds the static
 * mRockerInfos cache from disk on every call, and deleteRockerInfoByID depends on both static
 * lists being loaded first. saveToXml and loadFromXml can also work under a caller's parent
 * element, so a rocker can sit inside a larger document.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using UnityEngine;

using Project;
using MyXML;

namespace Rocker
{
    public class RockerInfo
    {
        private static List<string> mIDs;  //存储 该项目 的 所有 projectID
        private static List<RockerInfo> mRockerInfos = null;//自定义的所有摇杆 info

        /// <summary>
        /// Holds the three IDs stored per event slot. Uninterruptible is never written to or read
        /// from XML, so a loaded event always has the default 1.
        /// </summary>
        public class RockerEvent
        {
            public int Uninterruptible = 1;
            public int pressDownID = 0;
            public int pressLongID = 0;
            public int pressUpID = 0;
        }

        public class RockerItem
        {
            public int ID;
            public int x;
            public int y;
            public RockerYuansuType type;
            public List<RockerEvent> events;
        }

        /// <summary>
        /// Values start at 1 and are stored as their integer in the type attribute. addItem sizes
        /// the event list from these values.
        /// </summary>
        public enum RockerYuansuType
        { 
            RockerYuansuType1 = 1,  //keycode按键
            RockerYuansuType2,      //marco按键
            RockerYuansuType3,      //滚轮
            RockerYuansuType4,      //3D视角
            RockerYuansuType5,      //方向键_keycode
            RockerYuansuType6,      //方向键_marco
            RockerYuansuType7,      //WSAD
            RockerYuansuType8,      //WSAD和鼠标
        }

        public string mRockerName = string.Empty;
        public int mRockerID;
        public List<RockerItem> mItems;


        private static string g_RockerIDsKey = "g_RockerIDsKey";   //该项目 的 摇杆 ID集合 的 key

        public RockerInfo()
        {
            mItems = new List<RockerItem>();
        }

        //添加
        public RockerItem addItem(int type, Vector2 pos)
        {
            RockerItem newItem = new RockerItem();
            // Item IDs come from the same Project.ProjectInfo.getNextProjectID call that
            // createNewRockerInfo uses for rocker IDs.
            newItem.ID = Project.ProjectInfo.getNextProjectID();
            // The casts truncate toward zero, so a position of (10.7, -3.2) stores x = 10 and y =
            // -3.
            newItem.x = (int)pos.x;
            newItem.y = (int)pos.y;
            // Any int is accepted here; a value outside the enum simply gets one event slot.
            newItem.type = (RockerYuansuType)type;
            newItem.events = new List<RockerEvent>();

            // Slot count by type: types 5, 6 and 7 get four, type 8 gets eight, and all others get
            // one. For example, addItem(8, pos) adds eight default events.
            int num = 1;
            if (newItem.type == RockerYuansuType.RockerYuansuType5 ||
                newItem.type == RockerYuansuType.RockerYuansuType6 ||
                newItem.type == RockerYuansuType.RockerYuansuType7
                )
            {
                num = 4;
            }
            else if(newItem.type == RockerYuansuType.RockerYuansuType8)
            {
                num = 8;
            }

            for (int i = 0; i < num; i++)
            {
                RockerEvent e = new RockerEvent();
                newItem.events.Add(e);
            }

            mItems.Add(newItem);
            return newItem;
        }

        //删除（内存中）
        public void deleteItemByID(int id)
        {
            // Removes only the first item with that ID, and only in memory; saveTheRockerInfo must
            // run to persist the change.
            for(int i = 0; i < mItems.Count; i++)
            {
                if(mItems[i].ID == id)
                {
                    mItems.RemoveAt(i);
                    break;
                }
            }
        }

        public RockerItem getRockerItemById(int id)
        {
            for(int i = 0; i < mItems.Count; i++)
            {
                if(mItems[i].ID == id)
                {
                    return mItems[i];
                }
            }
            return null;
        }

        public RockerEvent getRockerEventByIDAndIndex(int id, int index)
        {
            for (int i = 0; i < mItems.Count; i++)
            {
                // An item whose ID matches but whose index is out of range is skipped and the
                // search goes on. Null comes back if no item both matches and has that index.
                if (mItems[i].ID == id && index >= 0 && index < mItems[i].events.Count)
                {
                    return mItems[i].events[index];
                }
            }
            return null;
        }

        //获取 该项目 编辑过的 摇杆 信息
        public static List<RockerInfo> getAllRockerInfos()
        {
            // The old list is cleared before being replaced, so a list returned by an earlier call
            // is emptied too.
            if(mRockerInfos != null)
            { 
                mRockerInfos.Clear();
            }
            mRockerInfos = new List<RockerInfo>();

            getAllRockerIDs();
            for (int i = 0; i < mIDs.Count; i++)
            {
                RockerInfo ri = new RockerInfo();
                // Each ID is parsed with int.Parse, so a non-numeric entry in the ID list throws
                // here.
                ri.loadRockerInfo(int.Parse(mIDs[i]));  //根据ID 获取摇杆
                mRockerInfos.Add(ri);
            }
            return mRockerInfos;
        }

        public static RockerInfo getRockerInfoByRockerID(int rockerID)
        {
            // Reloads every rocker from disk, so the result is a fresh object and does not reflect
            // unsaved changes made to one returned earlier.
            getAllRockerInfos();
            for (int i = 0; i < mRockerInfos.Count; i++)
            {
                if (mRockerInfos[i].mRockerID == rockerID)
                {
                    return mRockerInfos[i];
                }
            }
            return null;
        }

        //创建一个新摇杆
        public static RockerInfo createNewRockerInfo()
        {
            // Loads mIDs if needed, so the new ID is appended to the stored list rather than
            // replacing it.
            getAllRockerIDs();

            RockerInfo info = new RockerInfo();
            info.mRockerID = Project.ProjectInfo.getNextProjectID();
            info.mRockerName = "自定义摇杆";
            // The cache receives the new rocker only if getAllRockerInfos has already created the
            // cache.
            if (mRockerInfos != null)
                mRockerInfos.Add(info);
            // Writes the rocker's file first and records its ID afterwards. If the file write
            // throws, the ID list is left unchanged.
            info.saveTheRockerInfo();

            mIDs.Add(info.mRockerID.ToString());
            saveRockerInfoID();

            return info;
        }

        //删除一个摇杆
        public static void deleteRockerInfoByID(int rockerID)
        {
            //删文件
            string path = UserDataXML.getFullPathByProjectID(rockerID);
            // File.Delete ignores a missing file. The loops below dereference mIDs and
            // mRockerInfos, so both must already be loaded, as getAllRockerInfos does.
            File.Delete(path);

            //从ID集合中删除
            for(int i = 0; i < mIDs.Count; i++)
            {
                if(int.Parse(mIDs[i]) == rockerID)
                {
                    mIDs.RemoveAt(i);
                    break;
                }
            }
            saveRockerInfoID();

            //删除内存中的信息
            for(int i = 0; i < mRockerInfos.Count; i++)
            {
                if(mRockerInfos[i].mRockerID == rockerID)
                {
                    mRockerInfos.RemoveAt(i);
                    break;
                }
            }
        }

        //获取 该项目 编辑过的 摇杆 ID集合
        private static List<string> getAllRockerIDs()
        {
            // Reads the stored list only on the first call; later calls return the in-memory list.
            // Empty pieces are skipped, so "3,7," gives [3, 7], and a missing file, read as an
            // empty string, gives an empty list.
            if (mIDs == null)
            {
                mIDs = new List<string>();

                string str = UserDataXML.getStringOfKey(g_RockerIDsKey);
                string[] strArr = str.Split(',');
                for (int i = 0; i < strArr.Length; i++)
                {
                    if (strArr[i].Length > 0)
                    {
                        mIDs.Add(strArr[i]);
                    }
                }
            }
            return mIDs;
        }

        //保存 该项目 编辑过的 摇杆 ID集合
        private static void saveRockerInfoID()
        {
            // Writes every ID followed by a comma, so [3, 7] becomes "3,7," and an empty list
            // writes an empty string. This goes through saveStringOfKey and so follows the
            // encryption flag, unlike the rocker files.
            string str = string.Empty;
            for (int i = 0; i < mIDs.Count; i++)
            {
                str += (mIDs[i] + ",");
            }
            UserDataXML.saveStringOfKey(g_RockerIDsKey, str);
        }

        //存储一份摇杆信息
        public void saveTheRockerInfo()
        {
            // The file name is the rocker ID; for example, rocker 42 is saved as 42.svproj.
            // XmlDocument.Save writes plain XML regardless of the encryption flag.
            string path = UserDataXML.getFullPathByProjectID(this.mRockerID);
            if (File.Exists(path)){
				File.Delete(path);
			}

            XmlDocument xml = new XmlDocument();
            saveToXml(xml, null);
            xml.Save(path);
        }


        public void saveToXml(XmlDocument xml, XmlElement parent)
        {
            // The layout is a Rocker element with ID and name, holding Item elements with id, x, y
            // and type as an int. Each Item holds one Event element with down, long and up per
            // slot, in order, and loadFromXml reads exactly these names.
            XmlElement rocker = xml.CreateElement("Rocker");
            rocker.SetAttribute("ID", mRockerID.ToString());
            rocker.SetAttribute("name", mRockerName);

            for(int i = 0; i < mItems.Count; i++)
            {
                RockerItem item = mItems[i];

                XmlElement xe = xml.CreateElement("Item");
                xe.SetAttribute("id", item.ID.ToString());
                xe.SetAttribute("x", item.x.ToString());
                xe.SetAttribute("y", item.y.ToString());
                xe.SetAttribute("type", ((int)item.type).ToString());

                for(int j = 0; j < mItems[i].events.Count; j++)
                {
                    RockerEvent re = mItems[i].events[j];
                    XmlElement element = xml.CreateElement("Event");
                    element.SetAttribute("down", re.pressDownID.ToString());
                    element.SetAttribute("long", re.pressLongID.ToString());
                    element.SetAttribute("up", re.pressUpID.ToString());

                    xe.AppendChild(element);
                }

                rocker.AppendChild(xe);
            }

            // With no parent, the Rocker element becomes the document root, which requires an
            // empty document. Otherwise it is nested under the given element.
            if (parent == null)
            {
                xml.AppendChild(rocker);
            }
            else
            { 
                parent.AppendChild(rocker);
            }
        }

        public void loadRockerInfo(int rokerID)
        {
            // The ID is set and the items cleared first, so a missing file leaves this rocker with
            // the requested ID, no items and its current name.
            this.mRockerID = rokerID;
            mItems.Clear();

            string path = UserDataXML.getFullPathByProjectID(rokerID);
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            Debug.Log("加载xml文档:" + path);
            if (!File.Exists(path))
            {
                Debug.Log("文件不存在");
                return;
            }

            xmlDoc.Load(path);
            loadFromXml(xmlDoc, null);
        }

        /// <summary>
        /// Appends to mItems without clearing it, so calling this directly on a rocker that already
        /// has items adds to them. loadRockerInfo clears the items first.
        /// </summary>
        public void loadFromXml(XmlDocument xml, XmlElement parent)
        {
            XmlElement root = null;
            XmlNodeList items = null;

            if (parent == null)
            {
                XmlNodeList rootNode = xml.GetElementsByTagName("Rocker");
                root = (XmlElement)rootNode[0];
                // Requires a Rocker root element; without one, SelectSingleNode returns null and
                // reading ChildNodes throws.
                items = xml.SelectSingleNode("Rocker").ChildNodes;    //node1
            }
            else
            {
                // Looks for a direct Rocker child of parent. If there is none, neither the ID nor
                // the items change.
                root = (XmlElement)parent.SelectSingleNode("Rocker");
                XmlNode tmpNode = parent.SelectSingleNode("Rocker");
                if (tmpNode != null)
                {
                    items = tmpNode.ChildNodes;
                }
            }

            if (root != null)
            {
                string ID = root.GetAttribute("ID");
                // Overrides the ID passed to loadRockerInfo with the one stored in the file.
                this.mRockerID = int.Parse(ID);
                this.mRockerName = root.GetAttribute("name");
            }

            if (items != null)
            {
                Debug.Log("开始遍历...");
                foreach (XmlElement item in items)    //node1 的节点 node2
                {
                    RockerItem newItem = new RockerItem();
                    newItem.events = new List<RockerEvent>();
                
                    newItem.ID = int.Parse(item.GetAttribute("id"));    //node2 定义的属性id
                    newItem.x = int.Parse(item.GetAttribute("x"));
                    newItem.y = int.Parse(item.GetAttribute("y"));
                    newItem.type = (RockerYuansuType)int.Parse(item.GetAttribute("type"));

                    // Iterates the item's child nodes, casting each to XmlElement. Events are
                    // restored in document order, which keeps each one at its slot index.
                    foreach (XmlElement surface in item)    //node2 的节点 node3
                    {
                        RockerEvent rcEvent = new RockerEvent();
                        rcEvent.pressDownID = int.Parse(surface.GetAttribute("down"));
                        rcEvent.pressLongID = int.Parse(surface.GetAttribute("long"));
                        rcEvent.pressUpID = int.Parse(surface.GetAttribute("up"));
                        newItem.events.Add(rcEvent);
                    }
                    mItems.Add(newItem);
                }
            }
        }

    }
}
