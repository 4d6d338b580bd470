/*
 * Round-trips app state that outlives a scene or a restart: the scene stack with its per-scene
 * values, custom rocker layouts, pad button maps and servo 3D positions. Restart resets statics
 * but keeps the data folder, so each reload reads back only what was written to disk.
 */
using System.Collections;
using System.IO;
using System.Linq;
using MyXML;
using PS;
using Rocker;
using Servo;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StoreTests : AppTest
{
    [Fact]
    public void SceneStackGoesBackAndKeepsDataPerScene()
    {
        RuntimeInfos ri = RuntimeInfos.GetInstance();
        SceneManager.LoadScene("Menu");
        // NextScene pushes the active scene before the next one loads.
        ri.NextScene();
        SceneManager.LoadScene("ZhuanAnDang");
        ri.SetDictionaryDate("DeleteMode", "1");
        ri.NextScene();
        SceneManager.LoadScene("ZhuanAn");
        // A scene reached going forward starts with empty values, not those of the scene before
        // it.
        Assert.Equal(string.Empty, ri.GetDictionaryDate("DeleteMode"));
        ri.SetDictionaryDate("DeleteMode", "0");

        // BackToLastScene pops and returns the previous scene name, and that scene's values, here
        // 1, come back with it.
        SceneManager.LoadScene(ri.BackToLastScene());
        Assert.Equal("ZhuanAnDang", SceneManager.GetActiveScene().name);
        Assert.Equal("1", ri.GetDictionaryDate("DeleteMode"));
        ri.SetDictionaryDate("DeleteMode", "2");
        Assert.Equal("2", ri.GetDictionaryDate("DeleteMode"));
        // A second pop returns Menu, the bottom of the stack.
        Assert.Equal("Menu", ri.BackToLastScene());
    }

    [Fact]
    public void CustomRockersAreCreatedEditedReloadedAndDeleted()
    {
        Assert.Empty(RockerInfo.getAllRockerInfos());
        RockerInfo ri = RockerInfo.createNewRockerInfo();
        // New rockers get a default name.
        Assert.Equal("自定义摇杆", ri.mRockerName);
        ri.mRockerName = "Arm pad";
        // Item type 8 gets eight events, indexes 0–7, and type 1 gets one. Index 8 is out of range
        // and returns null.
        RockerInfo.RockerItem wasd = ri.addItem(8, new Vector2(120.7f, -40));
        RockerInfo.RockerItem key = ri.addItem(1, new Vector2(5, 6));
        Assert.Equal((8, 1), (wasd.events.Count, key.events.Count));
        ri.getRockerEventByIDAndIndex(wasd.ID, 7).pressUpID = 33;
        Assert.Null(ri.getRockerEventByIDAndIndex(wasd.ID, 8));
        // Only the type 8 item survives the deletion and is saved.
        ri.deleteItemByID(key.ID);
        ri.saveTheRockerInfo();

        Restart();
        RockerInfo back = Assert.Single(RockerInfo.getAllRockerInfos());
        Assert.Equal((ri.mRockerID, "Arm pad"), (back.mRockerID, back.mRockerName));
        RockerInfo.RockerItem item = Assert.Single(back.mItems);
        // x is kept as an integer, so 120.7 reads back as 120.
        Assert.Equal((wasd.ID, 120, -40, RockerInfo.RockerYuansuType.RockerYuansuType8, 33), (item.ID, item.x, item.y, item.type, item.events[7].pressUpID));
        Assert.Equal(120, RockerInfo.getRockerInfoByRockerID(ri.mRockerID).getRockerItemById(wasd.ID).x);

        // Deleting removes the rocker's file, whose path comes from the project path helper, so no
        // rocker returns after a restart.
        RockerInfo.deleteRockerInfoByID(ri.mRockerID);
        Assert.False(File.Exists(UserDataXML.getFullPathByProjectID(ri.mRockerID)));
        Restart();
        Assert.Empty(RockerInfo.getAllRockerInfos());

        // A rocker created before the list was ever read is kept.
        Restart();
        // The new rocker must be the single entry returned, with the same ID.
        RockerInfo first = RockerInfo.createNewRockerInfo();
        Assert.Equal(first.mRockerID, Assert.Single(RockerInfo.getAllRockerInfos()).mRockerID);
    }

    [Fact]
    public void PadDataIsSavedPerProjectAndReadBack()
    {
        PSControllerData.getInstance().savePSData(new PSData { projectID = 5, btnList = new ArrayList { new PSButton { x = 1, y = 2, type = 3, marcoIDDown = 4 } } });
        // A second save for project 5 replaces the first button list.
        PSControllerData.getInstance().savePSData(new PSData { projectID = 5, btnList = new ArrayList { new PSButton { x = 7, marcoIDUp = 9 } } });
        PSControllerData.getInstance().savePSData(new PSData { projectID = 6, btnList = new ArrayList() });

        Restart();
        PSData pd = PSControllerData.getInstance().getPSDataByProjectID(5);
        PSButton b = (PSButton)Assert.Single(pd.btnList);
        // Unset fields read back as 0 for position and type and -1 for macro IDs. Projects 5 and 6
        // make two entries, and unknown project 8 gives null.
        Assert.Equal((7, 0, 0, -1, -1, 9), (b.x, b.y, b.type, b.marcoIDDown, b.marcoIDLong, b.marcoIDUp));
        Assert.Equal(2, PSControllerData.getInstance().AllPS.Count);
        Assert.Null(PSControllerData.getInstance().getPSDataByProjectID(8));
    }

    [Fact]
    public void ServoPositionsAreSavedPerProjectAndReadBack()
    {
        // Loads the store before saving; after the restart it has to be read again before lookups.
        ServoPosition.getInstance().readAllServoPosition();
        ServoPosition.getInstance().saveServoPosition(new ServoData { projectID = 5, servoPosList = new ArrayList { new ServoPos { servoID = 0x11, parentServoID = 0x12, x = 1, y = -2, z = 3, rx = 90, ry = 180, rz = 270 } } });

        Restart();
        ServoPosition.getInstance().readAllServoPosition();
        ServoPos p = (ServoPos)Assert.Single(ServoPosition.getInstance().getServoDataByProjectID(5).servoPosList);
        // All eight fields survive the restart; project 6 was never saved and gives null.
        Assert.Equal((0x11, 0x12, 1, -2, 3, 90, 180, 270), (p.servoID, p.parentServoID, p.x, p.y, p.z, p.rx, p.ry, p.rz));
        Assert.Null(ServoPosition.getInstance().getServoDataByProjectID(6));
    }
}
