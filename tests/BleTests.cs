/*
 * Exercises the Bluetooth layer through its entry points. BLEScript takes scan, connect and
 * send-result messages and reaches the device through native calls, which the tests read back with
 * Calls. BLESender turns requests into hex frames, read back with Sent and Payload. Incoming hex
 * is fed in with Receive or readData and applied to whichever ProjectInfo was last given to
 * BLEHandler.setCurProjectInfo. Each frame the tests expect is a fixed four-byte header, a
 * two-byte command, a two-byte little-endian payload length, the payload, and one checksum byte.
 * Callbacks registered on BLEHandler and BLEScript show what reaches the rest of the app.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BLE.Manager;
using BLE.Receiver;
using BLE.Sender;
using Project;
using UnityEngine;
using Xunit;

public class BleTests : AppTest
{
    [Fact]
    public void SenderFramesACommandWithItsPayloadAndChecksum()
    {
        Connect();
        // The three arguments become the three payload bytes 11 01 00: the servo ID as one byte
        // and the value 1 as two little-endian bytes.
        BLESender.getInstance().SetServoParameterRequest(0x11, 1, 0);
        object[] call = Calls("_SendData")[0];
        Assert.Equal(Uuid, call[0]);
        // The length field 0300 is 3, the payload size. The checksum is the low byte of the sum of
        // every earlier byte, header included:
        // 0x13+0x4C+0x05+0x1D+0x3E+0x4E+0x03+0x00+0x11+0x01+0x00 = 290 = 0x122, which leaves 0x22.
        Assert.Equal("134C051D" + "3E4E" + "0300" + "110100" + "22", call[1]);
        // The third argument is the character count of the hex string, here 24 characters for 12
        // bytes.
        Assert.Equal(24, call[2]);
    }

    [Fact]
    public void ReplyFrameIsAppliedToTheCurrentProject()
    {
        Connect();
        ProjectInfo pi = new ProjectInfo();
        BLEHandler.setCurProjectInfo(pi);
        // The payload 69E1F505 is 100000105 as four little-endian bytes. Once the frame is
        // complete it is written straight into the project that was set.
        Receive("134C051DB375040069E1F505F1");
        Assert.Equal(100000105, pi.projectID);
    }

    [Fact]
    public void ScanKeepsOnlyTheRobotAndConnectSettlesTheSendLength()
    {
        BLEScript ble = Add<BLEScript>("BLEManager");
        List<string> found = new List<string>();
        List<string> connected = new List<string>();
        // scanBack carries "name,uuid". Only a device whose name matches the robot reaches the
        // scan callback, so OTHER-BOARD is filtered out.
        ble.setScanBackFunction(item => found.Add(item.name));
        BLEHandler.getInstance().setConnectBackFunction((uuid, name, on) => connected.Add(uuid + " " + name + " " + on));
        ble.SendMessage("scanBack", "OTHER-BOARD,11111111-2222-3333-4444-555555555555");
        ble.SendMessage("scanBack", "FASHION-ROBOT," + Uuid);
        Assert.Equal(new[] { "FASHION-ROBOT" }, found);

        // Connecting calls the native connect with the UUID and also stops the scan exactly once.
        ble.connect(Uuid);
        Assert.Equal(Uuid, Calls("_Connect")[0][0]);
        Assert.Single(Calls("_StopScan"));
        // A "uuid,1" connectBack marks the item connected and asks the native side for a send
        // length of 20. The connect callback fires once, reporting connected.
        ble.SendMessage("connectBack", Uuid + ",1");
        Assert.Equal(BLEScript.BLEState.BLEStateConnected, ble.getConnectedBLEItem().bleState);
        Assert.Equal("20", Calls("_SetSendDataLength")[0][0]);
        Assert.Equal(new[] { Uuid + " FASHION-ROBOT True" }, connected);

        // A successful sendResult ends the length negotiation with the same "20" and fires the
        // connect callback a second time.
        ble.SendMessage("sendResult", "1");
        Assert.Equal("20", Calls("_SetSendDataLengthEnd")[0][0]);
        Assert.Equal(2, connected.Count);

        ProjectInfo pi = new ProjectInfo();
        BLEHandler.setCurProjectInfo(pi);
        pi.onLineServoIDs.Add(0x11);
        // A "uuid,0" connectBack clears the connected item, empties the project's online servo
        // list, reports false through the callback and starts one new scan.
        ble.SendMessage("connectBack", Uuid + ",0");
        Assert.Null(ble.getConnectedBLEItem());
        Assert.Empty(pi.onLineServoIDs);
        Assert.Equal(Uuid + " FASHION-ROBOT False", connected.Last());
        Assert.Single(Calls("_Scan"));
    }

    [Fact]
    public void ConnectionFromAnUnknownDeviceIsDropped()
    {
        BLEScript ble = Add<BLEScript>("BLEManager");
        // The UUID was never seen in a scan, so the connection is dropped through the native
        // disconnect, a scan is restarted and no item is kept.
        ble.SendMessage("connectBack", Uuid + ",1");
        Assert.Equal(Uuid, Calls("_DisConnect")[0][0]);
        Assert.Single(Calls("_Scan"));
        Assert.Null(ble.getConnectedBLEItem());
    }

    [Fact]
    public void FailedSendLengthTriesAShorterDummyFrame()
    {
        BLEScript ble = Add<BLEScript>("BLEManager");
        ble.SendMessage("scanBack", "FASHION-ROBOT," + Uuid);
        ble.SendMessage("connectBack", Uuid + ",1");
        // A failed sendResult retries with a length of 10. It sends a single frame with command
        // 10050 whose payload is one zero byte, and it never ends the negotiation.
        ble.SendMessage("sendResult", "0");
        Assert.Equal(new[] { "20", "10" }, Calls("_SetSendDataLength").Select(a => a[0]));
        Assert.Equal(new byte[1], Payload(Sent().Single(), 10050));
        Assert.Empty(Calls("_SetSendDataLengthEnd"));
    }

    [Fact]
    public void SenderEncodesEachCommandFamily()
    {
        Connect();
        BLESender bs = BLESender.getInstance();
        bs.QueryServoListRequest();
        bs.QueryActionRequest(100000107);
        bs.ExecuteActionRequest(new ArrayList { new ProjectInfo.ServoMove { servoID = 0x11, angle = -10, useTime = 1000 }, new ProjectInfo.ServoMove { servoID = 0x21, angle = 2100, useTime = 250 } });
        bs.AddActionRequest(100000107, "动作1", new ArrayList { new ProjectInfo.ServoMove { servoID = 0x11, angle = 5, useTime = 500 } });
        bs.AddMacroRequest(100000106, "M", new List<ProjectInfo.MacroItem> { new ProjectInfo.MacroItem { codeID = 100000107, type = 0, scale = 150, count = 2, allTime = 1000 } });
        bs.AddJoystickTableRequest(7, "J", new ArrayList { new ProjectInfo.JoystickButton { buttonID = 4096, name = "↑", pressDownID = 1, pressLongID = -1, pressUpID = 3, Uninterruptible = 0 } });
        bs.AddServoParameterRequest(new List<ProjectInfo.ServoInfo> { new ProjectInfo.ServoInfo { servoID = 0x11, angleCorrection = -3, name = "#1-1" }, new ProjectInfo.ServoInfo { servoID = 0x12, name = null } });
        List<string> sent = Sent();

        // A query with no payload has a length of 0000. Its checksum F9 is 249, the sum of the
        // other eight bytes.
        Assert.Equal("134C051D2A4E0000F9", sent[0]);
        Assert.Equal(Int(100000107, 4), Payload(sent[1], 30020));
        // Each move is the servo ID, a signed two-byte angle and a two-byte time in tens of
        // milliseconds, so 1000 becomes 100 and 250 becomes 25. All of it follows a one-byte move
        // count.
        Assert.Equal(Bytes(2, 0x11, Int(-10, 2), Int(100, 2), 0x21, Int(2100, 2), Int(25, 2)), Payload(sent[2], 20050));
        // Unlike the one-byte count used by ExecuteActionRequest, an action's move count takes two
        // bytes and follows the ID and name. Its time is divided by ten as well: 500 is sent as
        // 50.
        Assert.Equal(Bytes(Int(100000107, 4), Name("动作1"), Int(1, 2), 0x11, Int(5, 2), Int(50, 2)), Payload(sent[3], 30030));
        // A macro item is a four-byte code ID, a one-byte type, a one-byte scale, a two-byte count
        // and a four-byte total time.
        Assert.Equal(Bytes(Int(100000106, 4), Name("M"), Int(1, 2), Int(100000107, 4), 0, 150, Int(2, 2), Int(1000, 4)), Payload(sent[4], 30070));
        // A joystick button carries its three event IDs as four signed bytes each, so -1 is sent
        // as FFFFFFFF. A single uninterruptible byte follows them.
        Assert.Equal(Bytes(Int(7, 4), Name("J"), Int(1, 2), Int(4096, 4), Name("↑"), Int(1, 4), Int(-1, 4), Int(3, 4), 0), Payload(sent[5], 40030));
        // A null servo name is sent as 32 zero bytes.
        Assert.Equal(Bytes(Int(2, 2), 0x11, Int(-3, 2), Name("#1-1"), 0x12, Int(0, 2), new byte[32]), Payload(sent[6], 30110));
    }

    [Fact]
    public void OneByOneQueueSendsTheNextFrameAfterEachReply()
    {
        BLEScript ble = Connect();
        BLEHandler.setCurProjectInfo(new ProjectInfo());
        // While bOneByOne is set, requests are queued rather than sent, which is why nothing goes
        // out until sendOneByOneList.
        BLEScript.bOneByOne = true;
        BLESender.getInstance().QueryMemorySizeRequest();
        BLESender.getInstance().QueryProjectIDRequest();
        BLESender.getInstance().QueryServoListRequest();
        BLEScript.bOneByOne = false;
        Assert.Empty(Sent());

        // Draining sends only the first queued frame. The reply 10031 to 10030 then releases the
        // next frame, 30130.
        ble.sendOneByOneList();
        Assert.Equal(new[] { 10030 }, Sent().Select(Command));
        Receive(Reply(10031, Bytes(Int(1000, 4), Int(4096, 4))));
        Assert.Equal(new[] { 10030, 30130 }, Sent().Select(Command));

        // Two resend calls add only one more copy of the last frame.
        ble.resendMsg();
        ble.resendMsg();
        Assert.Equal(new[] { 10030, 30130, 30130 }, Sent().Select(Command));

        // After stopAllSendList, a reply no longer releases the queued servo-list request, so the
        // count stays at three.
        ble.stopAllSendList();
        Assert.Single(Calls("_StopAllSendList"));
        Receive(Reply(30131, Int(5, 4)));
        Assert.Equal(3, Sent().Count);

        // Draining while frames are still being queued sends the first one.
        BLEScript.bOneByOne = true;
        BLESender.getInstance().QueryMemorySizeRequest();
        BLESender.getInstance().QueryProjectIDRequest();
        ble.sendOneByOneList();
        Assert.Equal(new[] { 10030, 30130, 30130, 10030 }, Sent().Select(Command));
    }

    [Fact]
    public void ChunkedReplyIsReassembled()
    {
        Connect();
        ProjectInfo pi = new ProjectInfo();
        BLEHandler.setCurProjectInfo(pi);
        string frame = "134C051D957548000200110A00230031002D003100000000000000000000000000000000000000000000000000210A00230032002D00310000000000000000000000000000000000000000000000000080";
        // The frame is fed in 40-hex-character pieces of 20 bytes each, with a shorter last piece.
        // Nothing is applied until the whole frame has arrived.
        for (int i = 0; i < frame.Length; i += 40) Receive(frame.Substring(i, System.Math.Min(40, frame.Length - i)));
        Assert.Equal(new[] { "#1-1", "#2-1" }, pi.servos.Select(s => s.name));
        Assert.Equal(new[] { 10, 10 }, pi.servos.Select(s => s.angleCorrection));
    }

    [Fact]
    public void BrokenFramesAreDropped()
    {
        Connect();
        ProjectInfo pi = new ProjectInfo();
        BLEHandler.setCurProjectInfo(pi);
        List<int> replies = new List<int>();
        BLEHandler.getInstance().setReceiveDataBackFunction(replies.Add);
        string good = Reply(30131, Int(42, 4));

        // Each of these is rejected: a wrong checksum, bytes without the header, a frame with an
        // extra byte, a second half that comes from another device name, and a reassembled frame
        // with two bytes too many.
        Receive(good.Substring(0, good.Length - 2) + "00");
        Receive("0102030405");
        Receive(good + "00");
        Receive(good.Substring(0, 20));
        BLEScript.getInstance().readData("OTHER," + good.Substring(20));
        Receive(good.Substring(0, 20));
        Receive(good.Substring(20) + "0000");
        Assert.Equal(0, pi.projectID);
        Assert.Empty(replies);

        // A leftover partial piece does not stop a following whole frame from being applied, and
        // that frame reaches the receive callback once.
        Receive(good.Substring(0, 20));
        Receive(good);
        Assert.Equal(42, pi.projectID);
        Assert.Equal(new[] { 30131 }, replies);
    }

    [Fact]
    public void BatteryIsReportedWithOrWithoutAProject()
    {
        BLEScript ble = Connect();
        float battery = 0;
        BLEHandler.getInstance().setElectricQuantityBackFun(v => battery = v);
        // A 10041 reply carries a two-byte battery value. It reaches the callback and the
        // connected item whether or not a project has been set.
        Receive(Reply(10041, Int(7800, 2)));
        Assert.Equal(7800, battery);
        Assert.Equal(7800, ble.getConnectedBLEItem().ElectricQuantity);
        BLEHandler.setCurProjectInfo(new ProjectInfo());
        Receive(Reply(10041, Int(7000, 2)));
        Assert.Equal(7000, battery);
        Assert.Equal(7000, ble.getConnectedBLEItem().ElectricQuantity);
    }

    [Fact]
    public void ServoRepliesUpdateTheServos()
    {
        Connect();
        ProjectInfo pi = new ProjectInfo();
        BLEHandler.setCurProjectInfo(pi);
        // The memory reply carries two four-byte values: first the usable size, then the total
        // size.
        Receive(Reply(10031, Bytes(Int(1000, 4), Int(4096, 4))));
        Assert.Equal((1000, 4096), (pi.canUseMemerySize, pi.allMemerySize));

        // The online-servo reply is a one-byte count followed by one byte for each servo ID.
        Receive("134C051D2B4E04000311121337");
        Assert.Equal(new[] { 0x11, 0x12, 0x13 }, pi.onLineServoIDs);

        Receive("134C051D354E220003115B000000120B2D0000001200000000350BA1F600001300000000020BCBEF0000A2");
        Assert.Equal(new[] { 0x11, 0x12, 0x13 }, pi.servos.Select(s => s.servoID));
        Assert.Equal(new[] { 91, 0, 0 }, pi.servos.Select(s => s.angle));
        Assert.Equal("#1-2", pi.servos[1].name);
        Assert.True(pi.IsAngleUnitDegree);

        // An ADC reading (2048 + value) turns the project to ADC units; a servo on a line past lineMax ends the list.
        byte[] servo = Bytes(0x14, Int(2048 + 194, 2), Int(0, 2), Int(30, 2), Int(1, 2), 1, 1);
        byte[] beyond = Bytes(0x71, Int(10, 2), Int(0, 2), Int(30, 2), Int(1, 2), 1, 1);
        // The leading 2 is the servo count. The first entry's 2048 + 194 is read back as 194 in
        // ADC units.
        Receive(Reply(20021, Bytes(2, servo, beyond)));
        Assert.False(pi.IsAngleUnitDegree);
        Assert.Equal(194, pi.getServoByServoID(0x14).angle);
        Assert.Equal(ProjectInfo.UnitType.UnitTypeADC, pi.getServoByServoID(0x14).unitType);
        // Switching the project to ADC also converts the servo already stored at 91 degrees,
        // giving 91 × 19.4 ≈ 1765.
        Assert.Equal(91 * 19.4, pi.servos[0].angle, 0);
        Assert.Null(pi.getServoByServoID(0x71));

        // A servo ID of 0xFF applies the flag to every servo, so each one ends with canUse 0.
        Receive(Reply(20031, 0xFF, 0, 1));
        Assert.All(pi.servos, s => Assert.Equal(0, s.canUse));
        Receive(Reply(20041, 0x11, 1));
        Assert.Equal(ProjectInfo.UnitType.UnitTypeADC, pi.servos[0].unitType);
    }

    [Fact]
    public void ActionMacroAndParameterRepliesFillTheProject()
    {
        Connect();
        ProjectInfo pi = new ProjectInfo();
        BLEHandler.setCurProjectInfo(pi);
        // These replies come in this order: action list, macro list, action contents, macro
        // contents, and then the project ID.
        Receive("134C051D3B75260001006BE1F505A8525C4F3100000000000000000000000000000000000000000000000000000074");
        Receive("134C051D6375260001006AE1F505E85DC6963100000000000000000000000000000000000000000000000000000097");
        Receive("134C051D457530006BE1F505A8525C4F31000000000000000000000000000000000000000000000000000000020011F6FF640021F6FF64006D");
        Receive("134C051D6D7532006AE1F505E85DC6963100000000000000000000000000000000000000000000000000000001006BE1F50500640100E803000043");
        Receive("134C051DB375040069E1F505F1");

        Assert.Equal(100000105, pi.projectID);
        ProjectInfo.ActionInfo ai = pi.findActionByActionID(100000107);
        Assert.Equal("动作1", ai.name);
        // Each move's time reads back as ten times its two-byte value, matching the tens used when
        // sending.
        Assert.Equal(new[] { (0x11, -10, 1000), (0x21, -10, 1000) }, ai.moves.Select(m => (m.servoID, m.angle, m.useTime)));
        ProjectInfo.MacroInfo mi = pi.findMacroByMacroID(100000106);
        Assert.Equal("巨集1", mi.name);
        ProjectInfo.MacroItem item = Assert.Single(mi.items);
        Assert.Equal((100000107, 0, 100, 1, 1000), (item.codeID, item.type, item.scale, item.count, item.allTime));

        // Contents of an action that already has moves only rename it; an unknown macro is added whole.
        Receive(Reply(30021, Bytes(Int(100000107, 4), Name("A"), Int(1, 2), 0x11, Int(50, 2), Int(10, 2))));
        Assert.Equal("A", ai.name);
        Assert.Equal(2, ai.moves.Count);
        // The new macro 9 lists macro 100000106 as a type-2 item, so 100000106 records 9 as its
        // parent.
        Receive(Reply(30061, Bytes(Int(9, 4), Name("M2"), Int(1, 2), Int(100000106, 4), 2, 100, Int(3, 2), Int(0, 4))));
        Assert.Equal(new ArrayList { 9 }, mi.parents);
        // An action with ID 0 and no moves is not added to the project.
        Receive(Reply(30021, Bytes(Int(0, 4), Name("X"), Int(0, 2))));
        Assert.Single(pi.actionsList);
    }

    [Fact]
    public void JoystickRepliesReadOldAndNewTables()
    {
        Connect();
        ProjectInfo pi = new ProjectInfo();
        BLEHandler.setCurProjectInfo(pi);
        // The first joystick read from the list also becomes the project's joystick in use.
        Receive("134C051D4B9C2600010068E1F50547644667000000000000000000000000000000000000000000000000000000002A");
        Assert.Equal((100000104, "摇杆", 100000104), (pi.joystickList[0].joystickID, pi.joystickList[0].name, pi.useJoystickID));

        byte[] up = Bytes(Int(4096, 4), Name("↑"), Int(11, 4), Int(12, 4), Int(13, 4));
        // This button record ends without an uninterruptible byte. The table takes ID 77, and the
        // button's three event IDs are updated in place.
        Receive(Reply(40021, Bytes(Int(77, 4), Name("J"), Int(1, 2), up)));
        ProjectInfo.JoystickButton jb = pi.getJoystickButtonByButtonID(4096);
        Assert.Equal((77, 11, 12, 13, 1), (pi.joystickList[0].joystickID, jb.pressDownID, jb.pressLongID, jb.pressUpID, jb.Uninterruptible));

        // The same record with a trailing byte sets Uninterruptible from that byte.
        Receive(Reply(40021, Bytes(Int(77, 4), Name("J"), Int(1, 2), up, 0)));
        Assert.Equal(0, jb.Uninterruptible);
        // A button the project does not know is stepped over.
        byte[] unknown = Bytes(Int(9999, 4), Name("?"), Int(1, 4), Int(2, 4), Int(3, 4));
        Receive(Reply(40021, Bytes(Int(77, 4), Name("J"), Int(2, 2), unknown, Int(4096, 4), Name("↑"), Int(21, 4), Int(22, 4), Int(23, 4))));
        Assert.Equal((21, 22, 23), (jb.pressDownID, jb.pressLongID, jb.pressUpID));
        // A 40061 reply changes only the joystick in use.
        Receive(Reply(40061, Int(78, 4)));
        Assert.Equal(78, pi.useJoystickID);
    }

    [Fact]
    public void AcksReachTheSenderAndTheReceiveCallback()
    {
        Connect();
        BLEHandler.setCurProjectInfo(new ProjectInfo());
        List<int> replies = new List<int>();
        BLEHandler.getInstance().setReceiveDataBackFunction(replies.Add);
        // Each one-byte setting result lands in BLESender.mSettingResult. Both replies are also
        // passed to the receive callback, in the order they arrived.
        Receive(Reply(30071, 1));
        Assert.Equal(1, BLESender.getInstance().mSettingResult);
        Receive(Reply(40051, 0));
        Assert.Equal(0, BLESender.getInstance().mSettingResult);
        Assert.Equal(new[] { 30071, 40051 }, replies);
    }
}
