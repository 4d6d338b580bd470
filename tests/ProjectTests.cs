/*
 * Checks persistence and the rules of ProjectInfo. ProjectTests saves a project through UserData,
 * calls Restart and reloads it field by field. It then loads a bare project XML, keeps app
 * settings across a restart, and reads back an encrypted key. ProjectRuleTests checks ProjectInfo
 * alone: default servo positions, angle-unit conversion, macro timing and parents, servo removal,
 * copies, name numbering, and the moves sent to the robot. Action tuples are (servo ID, angle,
 * time), and Macro tuples are (code ID, type, scale, count).
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppData;
using BLE.Manager;
using CSV;
using Data.UserData;
using MyXML;
using Project;
using UnityEngine;
using Xunit;

public class ProjectTests : AppTest
{
    [Fact]
    public void ProjectIsSavedRenamedReloadedAndDeleted()
    {
        Add<BLEScript>("BLEManager");
        CSVManger.GetInstance().LoadFile("Language/Language");
        // The first project in the default language column is named with the number 1.
        ProjectInfo pi = UserData.getInstance().createNewProject();
        Assert.Equal("专案1", pi.projectName);
        pi.IsAngleUnitDegree = false;
        (pi.lineMax, pi.indexMax, pi.servoSpeedFast, pi.servoSpeedMedium, pi.servoSpeedSlow, pi.userServoSpeed) = (8, 7, 150, 450, 900, 3);
        (pi.robotPosition, pi.robotRotation, pi.robotScale) = (new Vector3(1.5f, 2, 3), new Vector3(10, 20, 30), new Vector3(2, 2, 2));
        pi.servos.Add(new ProjectInfo.ServoInfo { servoID = 0x12, name = "Arm", angleCorrection = -4, angleSet = 30, posX = 1.25f, posY = -2, posZ = 3,
            rotationX = 90, rotationZ = 180, ParentInUnity = "Body", unitType = ProjectInfo.UnitType.UnitTypeADC });
        pi.displayServoIDs.Add(0x12);
        pi.actionsList.Add(Action(11, (0x12, -20, 700)));
        pi.actionsList[0].name = "Wave";
        pi.macroList.Add(Macro(13, (200, 1, 100, 1)));
        pi.macroList.Add(Macro(12, (11, 0, 80, 1), (13, 2, 100, 3)));
        pi.macroList[1].Reserved = 0;
        ProjectInfo.JoystickButton up = pi.getJoystickButtonByButtonID(4096);
        (pi.joystickList[0].name, up.name, up.pressDownID, up.pressLongID, up.Uninterruptible) = ("Pad", "Up", 12, 13, 0);
        (pi.rocker.mRockerID, pi.rocker.mRockerName) = (99, "Rocker");
        // addItem returns the new rocker item, and its second event gets a press-down ID.
        pi.rocker.addItem(6, new Vector2(10, 20)).events[1].pressDownID = 12;
        pi.projectName = "Renamed";
        UserData.getInstance().saveProjectInfo(pi);

        Restart();
        Add<BLEScript>("BLEManager");
        ProjectInfo back = (ProjectInfo)Assert.Single(UserData.getInstance().getAllProjectInfo());
        // The project keeps its ID through a rename and reload.
        Assert.Equal((pi.projectID, "Renamed", false), (back.projectID, back.projectName, back.IsAngleUnitDegree));
        Assert.Equal((8, 7, 150, 450, 900, 3), (back.lineMax, back.indexMax, back.servoSpeedFast, back.servoSpeedMedium, back.servoSpeedSlow, back.userServoSpeed));
        Assert.Equal((pi.robotPosition, pi.robotRotation, pi.robotScale), (back.robotPosition, back.robotRotation, back.robotScale));
        ProjectInfo.ServoInfo s = Assert.Single(back.servos);
        // angle was never set, yet it loads as 30, the same as angleSet.
        Assert.Equal((0x12, "Arm", -4, 30, 30, 1.25f, -2f, 3f, 90, 0, 180, "Body", ProjectInfo.UnitType.UnitTypeADC),
            (s.servoID, s.name, s.angleCorrection, s.angleSet, s.angle, s.posX, s.posY, s.posZ, s.rotationX, s.rotationY, s.rotationZ, s.ParentInUnity, s.unitType));
        Assert.Equal(new[] { 0x12 }, back.displayServoIDs);
        ProjectInfo.ServoMove m = Assert.Single(back.findActionByActionID(11).moves);
        Assert.Equal(("Wave", 0x12, -20, 700), (back.findActionByActionID(11).name, m.servoID, m.angle, m.useTime));
        ProjectInfo.MacroInfo dance = back.findMacroByMacroID(12);
        Assert.Equal(("M12", 0), (dance.name, dance.Reserved));
        Assert.Equal(new[] { (11, 0, 80, 1), (13, 2, 100, 3) }, dance.items.Select(i => (i.codeID, i.type, i.scale, i.count)));
        // Macro 13's parent list was never filled before the save. Loading still shows macro 12 as
        // its parent.
        Assert.Equal(new ArrayList { 12 }, back.findMacroByMacroID(13).parents);
        ProjectInfo.JoystickButton bup = back.getJoystickButtonByButtonID(4096);
        Assert.Equal((pi.joystickList[0].joystickID, "Pad", "Up", 12, 13, 0, 0), (back.joystickList[0].joystickID, back.joystickList[0].name, bup.name, bup.pressDownID, bup.pressLongID, bup.pressUpID, bup.Uninterruptible));
        Assert.Equal((99, "Rocker"), (back.rocker.mRockerID, back.rocker.mRockerName));
        Rocker.RockerInfo.RockerItem item = Assert.Single(back.rocker.mItems);
        // A type-6 rocker item comes back with four events.
        Assert.Equal((10, 20, Rocker.RockerInfo.RockerYuansuType.RockerYuansuType6, 4, 12), (item.x, item.y, item.type, item.events.Count, item.events[1].pressDownID));

        UserData.getInstance().deleteProjectByProjectID(pi.projectID);
        Assert.Empty(UserData.getInstance().getAllProjectInfo());
        // Deleting the project removes its file, and after another restart nothing is loaded.
        Assert.False(File.Exists(UserDataXML.getFullPathByProjectID(pi.projectID)));
        Restart();
        Assert.Empty(UserData.getInstance().getAllProjectInfo());
    }

    [Fact]
    public void ProjectFileWithoutPositionsGetsDefaultPositions()
    {
        // This file has line and index attributes but no positions. The servos are listed with
        // Order 3 first.
        File.WriteAllText(UserDataXML.getFullPathByProjectID(5), "<Project ID=\"5\" Version=\"1\" name=\"Old\"><Servos>" +
            "<Servo Stream=\"1\" Order=\"3\" Caption=\"B\" Adjust=\"2\" /><Servo Stream=\"1\" Order=\"1\" Caption=\"A\" Adjust=\"0\" /></Servos></Project>");
        ProjectInfo back = UserData.getInstance().loadProjectInfoByProjectID(5);
        Assert.False(back.isSavePos);
        Assert.Equal(("Old", 6, 6), (back.projectName, back.lineMax, back.indexMax));
        Assert.Equal(new[] { "A", "B" }, back.servos.Select(s => s.name));
        Assert.Equal((-1.8f, -2.5f, 4f), (back.servos[1].posX, back.servos[1].posY, back.servos[1].posZ));
        // A project with no file loads as null.
        Assert.Null(UserData.getInstance().loadProjectInfoByProjectID(1));
    }

    [Fact]
    public void AppSettingsKeepTheirKeys()
    {
        Assert.Null(AppUserData.getStringByKey("LanguageKey"));
        AppUserData.setStringByKey("LanguageKey", "2");
        AppUserData.setStringByKey("getShareFileKey", "/a/b.svproj");
        // Setting a key again replaces the value, and both keys survive a restart.
        AppUserData.setStringByKey("LanguageKey", "3");
        Restart();
        Assert.Equal("3", AppUserData.getStringByKey("LanguageKey"));
        Assert.Equal("/a/b.svproj", AppUserData.getStringByKey("getShareFileKey"));
    }

    [Fact]
    public void EncryptedKeysAreUnreadableOnDiskAndReadBack()
    {
        UserDataXML._bEncryption = true;
        UserDataXML.saveStringOfKey("secret", "专案,1001,");
        // With encryption on, the plain value does not appear in the file, but reading returns it
        // unchanged. A key that is missing reads as an empty string.
        Assert.DoesNotContain("1001", File.ReadAllText(UserDataXML.getFullPathByKey("secret")));
        Assert.Equal("专案,1001,", UserDataXML.getStringOfKey("secret"));
        Assert.Equal(string.Empty, UserDataXML.getStringOfKey("missing"));
        // Each call hands out the next project ID above g_project_default_id.
        Assert.Equal(ProjectInfo.g_project_default_id + 1, ProjectInfo.getNextProjectID());
        Assert.Equal(ProjectInfo.g_project_default_id + 2, ProjectInfo.getNextProjectID());
    }
}

public class ProjectRuleTests : AppTest
{
    [Fact]
    public void NewServosGetDefaultPositionsByLineAndIndex()
    {
        ProjectInfo pi = new ProjectInfo();
        ProjectInfo.ServoInfo first = pi.createNewServo(0x11), third = pi.createNewServo(0x13), right = pi.createNewServo(0x41);
        Assert.Equal((-1.8f, -2.5f, 0f), (first.posX, first.posY, first.posZ));
        Assert.Equal((-1.8f, -2.5f, 4f), (third.posX, third.posY, third.posZ));
        Assert.Equal((1.8f, -2.5f, 0f), (right.posX, right.posY, right.posZ));
        Assert.Equal("#1-3", third.name);
        // Asking for an ID that already exists returns the existing servo.
        Assert.Same(first, pi.createNewServo(0x11));

        ProjectInfo crowded = new ProjectInfo();
        crowded.addNewServo(new ProjectInfo.ServoInfo { servoID = 0x21, posX = -1.8f, posY = -2.5f, posZ = 0 });
        ProjectInfo.ServoInfo moved = crowded.createNewServo(0x11);
        // Servo 0x21 already stands at 0x11's default spot, so the new servo is placed at (0, 1,
        // 0).
        Assert.Equal((0f, 1f, 0f), (moved.posX, moved.posY, moved.posZ));
    }

    [Fact]
    public void AngleUnitChangesConvertAndClamp()
    {
        ProjectInfo pi = new ProjectInfo();
        pi.addNewServo(new ProjectInfo.ServoInfo { servoID = 0x11, angle = 90, angleSet = 45, angleCorrection = 5 });
        pi.actionsList.Add(Action(1, (0x11, 95, 100), (0x11, -95, 100)));
        // Changing to the unit already in use returns false and converts nothing.
        Assert.False(pi.changeAngleUnityType(ProjectInfo.UnitType.UnitTypeDegree));
        Assert.True(pi.changeAngleUnityType(ProjectInfo.UnitType.UnitTypeADC));
        ProjectInfo.ServoInfo s = pi.servos[0];
        // Every degree value is multiplied by 19.4 and truncated: 90 → 1746, 45 → 873, 5 → 97.
        // Move angles change the same way, 95 → 1843.
        Assert.Equal((1746, 873, 97, ProjectInfo.UnitType.UnitTypeADC, false), (s.angle, s.angleSet, s.angleCorrection, s.unitType, pi.IsAngleUnitDegree));
        Assert.Equal(new[] { 1843, -1843 }, pi.actionsList[0].moves.Select(m => m.angle));

        pi.actionsList[0].moves[0].angle = 3000;
        Assert.True(pi.changeAngleUnityType(ProjectInfo.UnitType.UnitTypeDegree));
        // On the way back, 3000 comes out as 95, the same result as 1843, so converted angles are
        // clamped.
        Assert.Equal((90, 45, 5), (s.angle, s.angleSet, s.angleCorrection));
        Assert.Equal(new[] { 95, -95 }, pi.actionsList[0].moves.Select(m => m.angle));
    }

    [Fact]
    public void MacroTimesParentsAndDanglingItems()
    {
        ProjectInfo pi = new ProjectInfo();
        pi.actionsList.Add(Action(1, (0x11, 10, 400), (0x12, 10, 1000)));
        ProjectInfo.MacroInfo child = Macro(3, (1, 0, 50, 1), (250, 1, 100, 1));
        ProjectInfo.MacroInfo parent = Macro(2, (1, 0, 100, 1), (3, 2, 100, 1), (99, 0, 100, 1));
        pi.macroList.Add(child);
        pi.macroList.Add(parent);

        // The action lasts 1000, its longest move, not the 1400 sum. At scale 50 that is 500, and
        // the type-1 item with code 250 adds 250, giving 750.
        Assert.Equal(750, pi.getMacrolAllTime(child));
        // The parent is the action at full scale (1000) plus the child macro (750). Item 99 has no
        // action and adds nothing.
        Assert.Equal(1000 + 750, pi.getMacrolAllTime(parent));
        pi.updateMacroParent();
        Assert.Equal(new ArrayList { 2 }, child.parents);
        Assert.Empty(parent.parents);
        Assert.True(ProjectInfo.bChackMacroHaveMacroChild(parent));

        // Items pointing at an action that does not exist are removed, and so is every item for a
        // removed macro.
        pi.checkActionInAllMacro();
        Assert.Equal(new[] { 1, 3 }, parent.items.Select(i => i.codeID));
        pi.removeMacroFromMacro(3);
        Assert.Equal(new[] { 1 }, parent.items.Select(i => i.codeID));
    }

    [Fact]
    public void ServosNeitherShownNorUsedAreRemoved()
    {
        ProjectInfo pi = new ProjectInfo();
        foreach (int id in new[] { 0x11, 0x12, 0x13, 0x71 }) pi.createNewServo(id);
        pi.actionsList.Add(Action(1, (0x12, 0, 100)));
        // 0x11 is neither shown nor used by an action, so it is removed. 0x12 is kept because
        // action 1 uses it.
        pi.removeServo(0x11);
        pi.removeServo(0x12);
        Assert.Equal(new[] { 0x12, 0x13, 0x71 }, pi.servos.Select(s => s.servoID));
        Assert.Equal(new[] { 0x71 }, pi.updateServosOfLineAndIndex());
        Assert.Equal(new[] { 0x12, 0x13 }, pi.servos.Select(s => s.servoID));
    }

    [Fact]
    public void CopiesAreDeepAndNamedClone()
    {
        ProjectInfo pi = new ProjectInfo();
        ProjectInfo.ActionInfo ai = Action(1, (0x11, 10, 400));
        ai.name = "Wave";
        // The copy gets its own moves, a new ID and the " Clone" suffix, and it is added to
        // actionsList.
        ProjectInfo.ActionInfo ac = pi.copyActionInfo(ai);
        ac.moves[0].angle = 50;
        Assert.Equal(("Wave Clone", 10, 400), (ac.name, ai.moves[0].angle, ac.moves[0].useTime));
        Assert.NotEqual(ai.actionID, ac.actionID);

        ProjectInfo.MacroInfo mi = Macro(2, (1, 0, 70, 2));
        ProjectInfo.MacroInfo mc = pi.copyMacroInfo(mi);
        mc.items[0].scale = 10;
        Assert.Equal(("M2 Clone", 70, 2), (mc.name, mi.items[0].scale, mc.items[0].count));
        Assert.Equal(new[] { ac.actionID }, pi.actionsList.Select(a => a.actionID));
        Assert.Same(mc, Assert.Single(pi.macroList));
    }

    [Fact]
    public void NextNameNumberFollowsTheLastNumberedName()
    {
        // With no names the number starts at 1. Otherwise it is one above the number at the end of
        // the last numbered name, so "A1b2" gives 3.
        Assert.Equal(1, ProjectInfo.getLastNameIndex(new List<string>()));
        Assert.Equal(13, ProjectInfo.getLastNameIndex(new List<string> { "Macro1", "Macro12", "Other" }));
        Assert.Equal(3, ProjectInfo.getLastNameIndex(new List<string> { "A1b2" }));
        ProjectInfo pi = new ProjectInfo();
        pi.actionsList.Add(new ProjectInfo.ActionInfo { name = "Action4" });
        Assert.Equal("Action5", pi.getNextActionName("Action"));
        Assert.Equal("Macro1", pi.getNextMacroName("Macro"));
    }

    [Fact]
    public void MovesToSendAreCorrectedClampedAndOffsetForAdc()
    {
        ProjectInfo pi = new ProjectInfo();
        pi.addNewServo(new ProjectInfo.ServoInfo { servoID = 0x11, angleCorrection = 10 });
        pi.addNewServo(new ProjectInfo.ServoInfo { servoID = 0x12, angleCorrection = -10 });
        pi.addNewServo(new ProjectInfo.ServoInfo { servoID = 0x13, unitType = ProjectInfo.UnitType.UnitTypeADC });
        List<ProjectInfo.ServoMove> moves = pi.getCurrectMovesOfAction(Action(1, (0x11, 50, 300), (0x12, 90, 300), (0x13, 100, 300), (0x14, 10, 300)));
        // The correction is subtracted: 50 - 10 = 40. 90 + 10 = 100 is clamped to 95. An ADC servo
        // gets 2048 added, giving 2148, and 0x14, which has no servo, is dropped.
        Assert.Equal(new[] { 40, 95, 2148 }, moves.Select(m => m.angle));
        Assert.All(moves, m => Assert.Equal(300, m.useTime));

        // Putting the correction back skips a servo the project does not have.
        pi.actionsList.Add(Action(2, (0x14, 10, 300), (0x11, 50, 300)));
        // Each move gets its servo's correction added back, so 50 becomes 60.
        pi.resetAllActionByAngleCorrection();
        Assert.Equal(new[] { 10, 60 }, pi.actionsList[0].moves.Select(m => m.angle));
    }
}
