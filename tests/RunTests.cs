/*
 * Drives macro playback, servo locking and project upload against a simulated robot link. Each
 * test builds a ProjectInfo and hands it to BLEHandler, advances frames through UnityEngine.Host,
 * and checks servo angles, the codes passed to a progress callback, and the frames captured from
 * the Android plugin stub. The callback gets the index of each macro item as it starts, once per
 * repetition, and -1 when the macro ends. Frames sent to the robot carry angles minus the servo's
 * angleCorrection and times divided by ten. Multi-step exchanges move on as replies with command
 * plus one arrive.
 */
using System.Collections.Generic;
using System.Linq;
using BLE.Manager;
using BLE.Receiver;
using BLE.Sender;
using Data.UserData;
using Project;
using ServoAction;
using Xunit;

public class RunTests : AppTest
{
    /// <summary>
    /// xUnit creates a new instance for each test, so pi and steps start empty every time.
    /// </summary>
    readonly ProjectInfo pi = new ProjectInfo();
    readonly List<int> steps = new List<int>();

    /// <summary>
    /// Servo 0x11 has angleCorrection 10 and 0x12 has none. Macro 21 plays action 1 (0x11 to 90 in
    /// 1000 ms, 0x12 to -40 in 500 ms), then a type 1 item of 300 that waits 300 ms, then child
    /// macro 20 as type 2 twice. Macro 20 plays action 2 once. Tuples read (code, type, scale,
    /// count) and (servo, angle, time).
    /// </summary>
    ProjectInfo.MacroInfo Setup()
    {
        Connect();
        BLEHandler.setCurProjectInfo(pi);
        pi.createNewServo(0x11).angleCorrection = 10;
        pi.createNewServo(0x12);
        pi.actionsList.Add(Action(1, (0x11, 90, 1000), (0x12, -40, 500)));
        pi.actionsList.Add(Action(2, (0x11, 0, 200)));
        ProjectInfo.MacroInfo child = Macro(20, (2, 0, 100, 1));
        ProjectInfo.MacroInfo mi = Macro(21, (1, 0, 100, 1), (300, 1, 100, 1), (20, 2, 100, 2));
        pi.macroList.Add(child);
        pi.macroList.Add(mi);
        return mi;
    }

    /// <summary>
    /// Advances 0.05 s frames until done holds, capped at 400 frames (20 s). The final assert turns
    /// a run that never finishes into a failure instead of an endless loop.
    /// </summary>
    static void RunUntil(System.Func<bool> done)
    {
        for (int i = 0; i < 400 && !done(); i++) UnityEngine.Host.Frame(0.05f);
        Assert.True(done());
    }

    [Fact]
    public void MacroPlaysActionsDelaysAndRepeatedChildMacros()
    {
        ProjectInfo.MacroInfo mi = Setup();
        RunMacroAction run = Add<RunMacroAction>("Robot");
        run.runMacroForBack(mi, false, steps.Add);
        // Index 0 is reported synchronously, before any frame runs.
        Assert.Equal(new[] { 0 }, steps);
        Frames(10);
        // After 10 frames (0.5 s) of the 1000 ms move towards 90, servo 0x11 is partway, near 45.
        // The 30–60 range allows for frame boundaries.
        float midway = pi.getServoByServoID(0x11).angle;
        Assert.InRange(midway, 30, 60);

        RunUntil(() => steps.Contains(1));
        // Local playback uses the action's raw angles; angleCorrection is not applied here.
        Assert.Equal((90, -40), (pi.getServoByServoID(0x11).angle, pi.getServoByServoID(0x12).angle));
        int delayed = 0;
        // Counts the frames between item 1 starting and item 2 starting. The 300 ms wait is 6
        // frames of 0.05 s, or 7 when it lands on a frame boundary.
        for (; !steps.Contains(2); delayed++) UnityEngine.Host.Frame(0.05f);
        Assert.InRange(delayed, 6, 7);

        RunUntil(() => steps.Contains(-1));
        // Child macro item 2 has count 2, so its index is reported twice before -1.
        Assert.Equal(new[] { 0, 1, 2, 2, -1 }, steps);
        Assert.Equal(0, pi.getServoByServoID(0x11).angle);
        // Playback with realTime false sends nothing to the robot.
        Assert.Empty(Sent());
    }

    [Fact]
    public void ScaledActionHoldsForItsScaledTime()
    {
        Setup();
        RunMacroAction run = Add<RunMacroAction>("Robot");
        // Scale 200 doubles the action's time. The longest move of 1000 ms becomes 2000 ms, which
        // is 40 frames, with up to two frames of slack.
        run.runMacroForBack(Macro(22, (1, 0, 200, 1)), false, steps.Add);
        int frames = 0;
        for (; !steps.Contains(-1) && frames < 400; frames++) UnityEngine.Host.Frame(0.05f);
        Assert.InRange(frames, 40, 42);
        Assert.Equal(new[] { 0, -1 }, steps);
        // Scale stretches time only, so the end angle is still 90.
        Assert.Equal(90, pi.getServoByServoID(0x11).angle);
    }

    [Fact]
    public void SecondRunWaitsUnlessInterruptible()
    {
        ProjectInfo.MacroInfo mi = Setup();
        RunMacroAction run = Add<RunMacroAction>("Robot");
        List<int> second = new List<int>();
        run.runMacroForBack(mi, false, steps.Add);
        // mi.items[2].codeID is 20, the child macro. Without bInterruptible, this request waits
        // for the running one.
        run.runMacroForBack(pi.findMacroByMacroID(mi.items[2].codeID), false, second.Add);
        Assert.Empty(second);
        RunUntil(() => steps.Contains(-1));
        // The queued macro starts only after the first has reported -1.
        Assert.Equal(new[] { 0 }, second);
        RunUntil(() => second.Contains(-1));

        List<int> third = new List<int>();
        // With bInterruptible set, the new request replaces the running one. The third list gets a
        // full run, and the interrupted run never reports a second -1, so steps keeps only the -1
        // from the first run.
        run.bInterruptible = true;
        run.runMacroForBack(mi, false, steps.Add);
        run.runMacroForBack(pi.findMacroByMacroID(mi.items[2].codeID), false, third.Add);
        RunUntil(() => third.Contains(-1));
        Assert.Equal(new[] { 0, -1 }, third);
        Assert.Single(steps, s => s == -1);
    }

    [Fact]
    public void RealTimeRunSendsEachActionToTheRobot()
    {
        ProjectInfo.MacroInfo mi = Setup();
        // Adds a move for servo 0x14, which the project doesn't have. The frame checked below for
        // action 2 carries only servo 0x11.
        pi.actionsList[1].moves.Add(new ProjectInfo.ServoMove { servoID = 0x14, angle = 5, useTime = 100 });
        RunMacroAction run = Add<RunMacroAction>("Robot");
        // realTime true sends one 20050 frame per action played: action 1, then action 2 twice
        // from the child macro, three in all.
        run.runMacroForBack(mi, true, steps.Add);
        RunUntil(() => steps.Contains(-1));
        List<string> sent = Sent();
        Assert.Equal(3, sent.Count);
        // The payload is the move count, then for each servo its ID, a 2-byte angle minus
        // correction and a 2-byte time in tens of ms. For 0x11 that is 90 - 10 = 80 and 1000 / 10
        // = 100; for 0x12 it is -40 and 500 / 10 = 50.
        Assert.Equal(Bytes(2, 0x11, Int(80, 2), Int(100, 2), 0x12, Int(-40, 2), Int(50, 2)), Payload(sent[0], 20050));
        // Action 2 gives 0 - 10 = -10 and 200 / 10 = 20.
        Assert.Equal(Bytes(1, 0x11, Int(-10, 2), Int(20, 2)), Payload(sent[1], 20050));
        // Sending an action leaves its servos locked, and bRealTime is cleared once the run ends.
        Assert.Equal(1, pi.getServoByServoID(0x11).beLock);
        Assert.False(run.bRealTime);
    }

    [Fact]
    public void RunOnTheBoardTimesOutAfterTheMacroTimeOrRunsHereWhenRefused()
    {
        ProjectInfo.MacroInfo mi = Setup();
        RunMacroAction run = Add<RunMacroAction>("Robot");
        // Asks the board to run the macro itself with a 30090 frame holding the 4-byte macro ID,
        // then waits out the macro's duration.
        run.runMacroForBackInDevice(mi, steps.Add);
        Assert.Equal(Int(mi.macroID, 4), Payload(Sent().Single(), 30090));
        Assert.True(run.isRunning());
        // There is no callback after 1.4 s, but -1 arrives by 1.55 s, when isRunning turns false.
        Frames(28);
        Assert.Empty(steps);
        Frames(3);
        Assert.Equal(new[] { -1 }, steps);
        Assert.False(run.isRunning());

        steps.Clear();
        run.runMacroForBackInDevice(mi, steps.Add);
        // A 30091 reply with 1 leaves the board run waiting. With 0 the macro plays here instead:
        // it reports index 0 and sends its first 20050 action frame on the next frame.
        Receive(Reply(30091, 1));
        Assert.Empty(steps);
        Receive(Reply(30091, 0));
        Assert.Equal(new[] { 0 }, steps);
        Frames(1);
        Assert.Equal(20050, Command(Sent().Last()));
    }
}

public class LockTests : AppTest
{
    readonly ProjectInfo pi = new ProjectInfo();
    readonly List<int> backs = new List<int>();

    /// <summary>
    /// connected chooses between a linked robot and a bare BLE manager. Both servos start at known
    /// angles (30 and -20) and are listed as online.
    /// </summary>
    PublicNode Setup(bool connected)
    {
        if (connected) Connect(); else Add<BLEScript>("BLEManager");
        BLEHandler.setCurProjectInfo(pi);
        pi.createNewServo(0x11).angle = 30;
        pi.createNewServo(0x12).angle = -20;
        pi.onLineServoIDs.AddRange(new[] { 0x11, 0x12 });
        return Add<PublicNode>("Screen");
    }

    [Fact]
    public void LockAllQueriesTheServosThenHoldsThemWhereTheyAre()
    {
        PublicNode node = Setup(true);
        // Locking all marks every servo locked at once and sends the 20010 and 20020 queries. The
        // callback waits for both replies.
        node.setAllServosLock(true, backs.Add);
        Assert.Equal(new[] { 20010, 20020 }, Sent().Select(Command));
        Assert.All(pi.servos, s => Assert.Equal(1, s.beLock));
        Receive(Reply(20011, 2, 0x11, 0x12));
        Assert.Empty(backs);
        // Once the servo info reply arrives, a 20050 frame holds each servo at its stored angle
        // with time 0, and only then does the callback get 0.
        Receive(Reply((int)ReceiveData.ReceiveType.AllServoInfo, 0));
        Assert.Equal(Bytes(2, 0x11, Int(30, 2), Int(0, 2), 0x12, Int(-20, 2), Int(0, 2)), Payload(Sent()[2], 20050));
        Assert.Equal(new[] { 0 }, backs);
    }

    [Fact]
    public void UnlockAllWaitsForTheParameterAck()
    {
        PublicNode node = Setup(true);
        pi.setAllServosLock(true);
        node.setAllServosLock(false, backs.Add);
        // Unlocking all sends one 20030 frame with 0xFF in place of a servo ID. Locks clear at
        // once, but the callback waits for the ack.
        Assert.Equal(Bytes(0xFF, 0, 0), Payload(Sent().Single(), 20030));
        Assert.All(pi.servos, s => Assert.Equal(0, s.beLock));
        Assert.Empty(backs);
        Receive(Reply((int)ReceiveData.ReceiveType.SetServoParaAck, 0xFF, 0, 0));
        Assert.Equal(new[] { 0 }, backs);
    }

    [Fact]
    public void WithoutARobotLockAnswersAtOnce()
    {
        // Without a connection, both calls answer 0 at once, still set the lock flags, and send
        // nothing.
        PublicNode node = Setup(false);
        node.setAllServosLock(true, backs.Add);
        Assert.Equal(new[] { 0 }, backs);
        Assert.All(pi.servos, s => Assert.Equal(1, s.beLock));
        node.setAllServosLock(false, backs.Add);
        Assert.Equal(new[] { 0, 0 }, backs);
        Assert.Empty(Sent());
    }

    [Fact]
    public void SomeServosAreLockedOrUnlockedOneByOne()
    {
        PublicNode node = Setup(true);
        // Locking a subset sends only the 20010 query at first. The hold frame follows the 20011
        // and 20021 replies and covers 0x12 alone.
        node.setSameServosLock(new List<int> { 0x12 }, true);
        Assert.Equal(new[] { 20010 }, Sent().Select(Command));
        Receive(Reply(20011, 2, 0x11, 0x12));
        Receive(Reply(20021, 0));
        Assert.Equal(Bytes(1, 0x12, Int(-20, 2), Int(0, 2)), Payload(Sent()[2], 20050));
        Assert.Equal((0, 1), (pi.servos[0].beLock, pi.servos[1].beLock));

        // Clears captured calls so the Sent() indexes below count from this unlock.
        UnityEngine.AndroidJavaObject.calls.Clear();
        // Unlocking sends one 20030 frame per servo, each after the previous 20031 ack. The fourth
        // frame is the one for 0x12.
        node.setSameServosLock(new List<int> { 0x11, 0x12 }, false);
        Receive(Reply(20011, 0));
        Receive(Reply(20021, 0));
        Receive(Reply(20031, 0x11, 0, 0));
        Assert.Equal(new[] { 20010, 20020, 20030, 20030 }, Sent().Select(Command));
        Assert.Equal(Bytes(0x12, 0, 0), Payload(Sent()[3], 20030));
        Assert.All(pi.servos, s => Assert.Equal(0, s.beLock));
    }

    [Fact]
    public void SyncSendsTheCorrectedActionAndTurnsOnRealTime()
    {
        PublicNode node = Setup(true);
        // The runner is added to the node's own GameObject, and the sync turns its bRealTime on.
        RunMacroAction run = node.gameObject.AddComponent<RunMacroAction>();
        pi.getServoByServoID(0x11).angleCorrection = 5;
        pi.actionsList.Add(Action(4, (0x11, 50, 300)));
        node.syncActionToDevice(4);
        // 50 - 5 = 45 and 300 / 10 = 30, and the servo ends locked.
        Assert.Equal(Bytes(1, 0x11, Int(45, 2), Int(30, 2)), Payload(Sent().Single(), 20050));
        Assert.Equal(1, pi.getServoByServoID(0x11).beLock);
        Assert.True(run.bRealTime);
    }

    [Fact]
    public void OpeningAProjectSetsTheUnitAndUnlocksOnceTheListArrives()
    {
        PublicNode node = Setup(true);
        // IsAngleUnitDegree false is sent as 1 after 0xFF in the 20040 frame.
        pi.IsAngleUnitDegree = false;
        node.initZhuanAn(backs.Add);
        Assert.Equal(new[] { 20010, 20040 }, Sent().Select(Command));
        Assert.Equal(Bytes(0xFF, 1), Payload(Sent()[1], 20040));
        // The unlocking 20030 frame waits for the servo list reply, and the callback waits for its
        // 20031 ack.
        Receive(Reply((int)ReceiveData.ReceiveType.ServosInfo, 0));
        Assert.Equal(20030, Command(Sent().Last()));
        Receive(Reply(20031, 0xFF, 0, 0));
        Assert.Equal(new[] { 0 }, backs);
    }
}

public class UploadTests : AppTest
{
    [Fact]
    public void UploadSendsTheProjectOneFrameAfterEachReply()
    {
        Connect();
        // The project is created and saved through UserData so ExportToDevice can load it by ID.
        ProjectInfo pi = UserData.getInstance().createNewProject();
        pi.createNewServo(0x11).angleCorrection = 10;
        pi.actionsList.Add(Action(7, (0x11, 50, 300)));
        pi.actionsList[0].name = "Wave";
        ProjectInfo.MacroInfo mi = Macro(8, (7, 0, 100, 1));
        pi.macroList.Add(mi);
        UserData.getInstance().saveProjectInfo(pi);

        ZhuanAnDang screen = Add<ZhuanAnDang>("ZhuanAnDang");
        screen.ExportToDevice(pi.projectID);
        // Expected command order. Each loop pass checks the sent prefix, then answers the newest
        // frame with command + 1, so the next frame goes out only after that reply. The last frame
        // is left unanswered.
        int[] order = { 10020, 10030, 30120, 40030, 30070, 30030, 30110 };
        for (int i = 0; i < order.Length; i++)
        {
            Assert.Equal(order.Take(i + 1), Sent().Select(Command));
            if (i < order.Length - 1) Receive(Reply(order[i] + 1, 1));
        }
        List<string> sent = Sent();
        // 30120 carries the project ID, and 40030 starts with the first joystick's ID, although
        // none is added here.
        Assert.Equal(Int(pi.projectID, 4), Payload(sent[2], 30120));
        Assert.Equal(Int(pi.joystickList[0].joystickID, 4), Payload(sent[3], 40030).Take(4));
        // Macro frame layout: 4-byte ID, name as 32 bytes of UTF-16, item count, 4-byte code,
        // type, scale, count, then 300 in 4 bytes, matching action 7's 300 ms at scale 100.
        Assert.Equal(Bytes(Int(mi.macroID, 4), Name("M8"), Int(1, 2), Int(7, 4), 0, 100, Int(1, 2), Int(300, 4)), Payload(sent[4], 30070));
        // The action frame uses the corrected angle 50 - 10 = 40 and time 300 / 10 = 30. The servo
        // list frame sends correction 10 and the name #1-1.
        Assert.Equal(Bytes(Int(7, 4), Name("Wave"), Int(1, 2), 0x11, Int(40, 2), Int(30, 2)), Payload(sent[5], 30030));
        Assert.Equal(Bytes(Int(1, 2), 0x11, Int(10, 2), Name("#1-1")), Payload(sent[6], 30110));

        // With the last reply withheld for 72 frames (3.6 s), the final frame is sent exactly once
        // more.
        Frames(72);
        Assert.Equal(sent[6], Sent().Last());
        Assert.Equal(8, Sent().Count);
    }
}
