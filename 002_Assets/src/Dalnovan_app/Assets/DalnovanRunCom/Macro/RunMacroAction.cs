/*
 * Plays a robot macro, which is a list of actions, delays and nested macros, either by asking the
 * device over BLE to run it or by animating the servo angles locally frame by frame.
 * runMacroForBackInDevice sends the request and sets mRunUseTime from the project's macro time,
 * and Update raises a timeout each time the counter passes a multiple of that time. When the
 * registered BLE receive callback finds mSettingResult at 0, runMacroForBack flattens the macro
 * into mActionList. updateAction then works through that list each frame, counting delays and
 * moving servos from the positions in mServoStartPos toward their targets. runningEnd starts the
 * next queued macro, or repeats the current one while mLongPressMark is set. The callback gets 0
 * at start, the top-level item index as each item begins, and -1 at the end or on timeout.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Project;
using BLE.Receiver;
using BLE.Sender;
using System;



namespace ServoAction
{
    public class RunMacroAction : MonoBehaviour
    {
        /// <summary>
        /// May be null; servo angles are then still written into the project's servo info, but no
        /// 3D model is moved.
        /// </summary>
        public Robot3D mRobot3D;
        /// <summary>
        /// When true, a new runMacroForBack call clears the running list and the queue instead of
        /// queuing behind the current macro.
        /// </summary>
        public bool bInterruptible = false;

        /// <summary>
        /// Requests that arrived while mActionList was non-null; runningEnd starts the first one
        /// and then removes it.
        /// </summary>
        List<RunMacroInfo> mRunMacroInfos = new List<RunMacroInfo>();
        /// <summary>
        /// Flattened items of the current macro, with the item in progress at index 0; null means
        /// no local playback, and runningEnd sets it back to null.
        /// </summary>
        List<RunAction> mActionList;
        /// <summary>
        /// Progress callback: 0 on start, the item index when advancing, -1 on end or timeout.
        /// </summary>
        System.Action<int> mActionBack;
        RunMacroInfo mCurRunMacro;
        /// <summary>
        /// While true, each action is also sent to the device with ExecuteActionRequest and its
        /// servos are marked beLock = 1; runNextAction clears it at the end of the list.
        /// </summary>
        public bool bRealTime = false;


        /// <summary>
        /// Start angle and useTime per servo of the action being animated; an entry is removed when
        /// its servo reaches the target, and the list is set to null once it is empty and the
        /// action time has passed.
        /// </summary>
        List<ProjectInfo.ServoMove> mServoStartPos;
        /// <summary>
        /// Seconds since the current delay began; compared in milliseconds against delateTime.
        /// </summary>
        float mDelayTimeSpend = 0.0F;
        /// <summary>
        /// Seconds since the current action began; compared in milliseconds against servo and
        /// action use times.
        /// </summary>
        float mActionTimeSpend = 0.0F;
        /// <summary>
        /// Copy of the front action being animated; its timeout flag makes the advance to the next
        /// item happen only once.
        /// </summary>
        RunAction mActionRunInfo;

        private ProjectInfo.MacroInfo runningMacro;
        private bool bIsRunning;
        private float mRunTimeCounter = 0;//累计时间
        private float mRunUseTime = 0;//总用时
        private int mLastSecond;//记录现在的秒
        private int mLastMillisecond;//记录现在的毫秒
        /// <summary>
        /// Static, so it is shared by every instance; while true, a finished or timed-out macro is
        /// started again.
        /// </summary>
        public static bool mLongPressMark = false;
        //触发器：  如果是长按 mLongPressMark==true ;

        int runcounter;
        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame  检查超时
        void Update()
        {
            // Local animation advances before the device timeout check in the same frame.
            updateAction();
            if (mRunUseTime > 0.0001f)
            {
                // A timeout fires when the counter crosses a whole multiple of mRunUseTime. For
                // example, with 2.5 s, a step from 2.48 to 2.51 gives parts 0 and 1. A repeat
                // started from runMacroTimeOut does not reset the counter, so it times out next
                // near 5.0 s.
                float old = mRunTimeCounter;
                mRunTimeCounter += Time.deltaTime;
                int old_part = (int)(old / mRunUseTime);
                int now_part = (int)(mRunTimeCounter / mRunUseTime);

                if (now_part > old_part)
                {
                    Debug.Log("时间差：mRunUseTime=" + mRunUseTime + ";  tmpTimeCounter=" + old + ",  mRunTimeCounter=" + mRunTimeCounter);
                    // Zeroed before runMacroTimeOut so that its long-press check sees 0; this also
                    // stops further checks until a new request sets the time again.
                    mRunUseTime = 0;
                    //timeout
                    runMacroTimeOut();
                }
            }

        }
        /// <summary>
        /// Drops the pending list, the animation, the queue and the device timing without calling
        /// the callback; mRunTimeCounter is left unchanged.
        /// </summary>
        public void interruptibleRunning()
        {
            Debug.Log("中断所有动作");
            if (mActionList != null)
            {
                mActionList.Clear();
                mActionList = null;
            }
            if (mServoStartPos != null)
            {
                mServoStartPos.Clear();
                mServoStartPos = null;
            }
            mRunMacroInfos.Clear();
            mRunUseTime = 0;
            bIsRunning = false;
        }

        public bool isRunning()
        {
            return bIsRunning;
        }

        /// <summary>
        /// Reports -1 to the current callback and, while long press is held, sends the same macro
        /// to the device again with the same callback.
        /// </summary>
        void runMacroTimeOut()
        {
            bIsRunning = false;
            if (mActionBack != null)
            {
                //-1 未完成
                mActionBack(-1);
            }

            //在5秒超时打断后，如果调用了“重复执行”，mLongPressMark已为true，应该继续执行
            if (mLongPressMark && mRunUseTime == 0)
            {
                // Goes through the EX variant, so mRunTimeCounter is not reset and keeps counting
                // toward the next multiple.
                runMacroForBackInDeviceEX(runningMacro, mActionBack);
            }
        }



        public void runMacroForBackInDevice(ProjectInfo.MacroInfo mi, System.Action<int> back)
        {
            // The counter is reset after the request, so the timeout is measured from this call.
            runMacroForBackInDeviceEX(mi, back);
            //设备计时器重置
            mRunTimeCounter = 0;
        }

        /// <summary>
        /// Stores the macro and callback, registers the BLE reply handler, spaces requests at least
        /// 100 ms apart, sends the request and records the expected duration.
        /// </summary>
        void runMacroForBackInDeviceEX(ProjectInfo.MacroInfo mi, System.Action<int> back)
        {
            runningMacro = mi;
            mActionBack = back;
            bIsRunning = true;
            //检查单片机连接是否正确
            //请求执行动作,检查返回数据  BLEHandler.ReceiveData
            BLEHandler.getInstance().setReceiveDataBackFunction(delegate (int obj) {
                // The delegate ignores its argument and starts local playback with realTime true
                // only when the sender reports mSettingResult 0.
                if (BLESender.getInstance().mSettingResult == 0)
                {
                    runMacroForBack(runningMacro, true, mActionBack);
                }
            });
            runcounter++;
            int seconde = System.DateTime.Now.Second;
            int millisecond = System.DateTime.Now.Millisecond;
            int diffseconde = 0;
            // Only the seconds field of the clock is compared, so a wrap past the minute is
            // unfolded: the last request at 58 s and now at 3 s gives 60 - 58 + 3 = 5.
            if (seconde < mLastSecond)
            {//爆表
                diffseconde = 60 - mLastSecond + seconde;
            }
            else
            {
                diffseconde = seconde - mLastSecond;
            }
            // If less than 100 ms has passed since the previous request, the calling thread sleeps
            // for the rest of that time. Example: last 10 s 950 ms, now 11 s 20 ms gives 1000 + 20
            // - 950 = 70, so it sleeps 30 ms. Gaps of a whole minute look like 0 s.
            if (diffseconde * 1000 + millisecond - mLastMillisecond >= 0 && diffseconde * 1000 + millisecond - mLastMillisecond < 100)
            {
                Debug.Log("出问题了...[" + runcounter + "]前秒=" + mLastSecond + ",前毫秒=" + mLastMillisecond + ";   现秒=" + seconde + ", 现毫秒=" + millisecond);
                System.Threading.Thread.Sleep(100 - (diffseconde * 1000 + millisecond - mLastMillisecond));
                seconde = System.DateTime.Now.Second;
                millisecond = System.DateTime.Now.Millisecond;
                Debug.Log("继续执行..." + seconde + ",  " + millisecond);
            }
            BLESender.getInstance().ExecuteMacroRequest(mi.macroID);

            ProjectInfo pi = BLEHandler.getCurProjectInfo();
            int uitime = pi.getMacrolAllTime(mi);
            // The macro total is treated as milliseconds and stored in seconds for Update's
            // timeout.
            mRunUseTime = uitime / 1000F;
            Debug.Log("巨集总执行时间：" + uitime / 1000F);
            // Records the time of this request, after any sleep, for the next spacing check.
            mLastSecond = seconde;
            mLastMillisecond = millisecond;
        }

        /// <summary>
        /// Wraps the request, then either clears everything (interruptible), queues it while a list
        /// is active, or starts it: mActionList is filled through runMacro and the callback gets 0.
        /// </summary>
        public void runMacroForBack(ProjectInfo.MacroInfo mi, bool realTime, System.Action<int> back)
        {
            RunMacroInfo rmi = new RunMacroInfo();
            rmi.mi = mi;
            rmi.realTime = realTime;
            rmi.back = back;


            if (bInterruptible)
            {
                //中断其它动作
                interruptibleRunning();
            }
            else if (mActionList != null)
            {
                mRunMacroInfos.Add(rmi);
                //保存，运行结束后会开始执行
                return;
            }

            // Kept so runningEnd can replay it on long press.
            mCurRunMacro = rmi;

            Debug.Log("执行巨集：" + mi.name + " ; 是否同步：" + realTime + ";  " + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff"));
            if (mActionList == null)
            {
                mActionList = new List<RunAction>();
            }

            // Both timers restart so the first item is timed from this frame.
            mActionList.Clear();
            mDelayTimeSpend = 0.0F;
            mActionTimeSpend = 0.0F;

            bRealTime = realTime;
            mActionBack = back;
            // Only fills mActionList; nothing moves until the next updateAction.
            runMacro(mi);
            if (mActionBack != null)
            {
                mActionBack(0);
            }
        }

        /// <summary>
        /// With inIndex -1 (top level), items are numbered 0, 1, 2 and so on. A nested call passes
        /// its parent's index to every child, so the callback reports top-level positions. Example:
        /// top-level item 2 is a macro of 3 actions with count 2, giving six entries that all have
        /// index 2.
        /// </summary>
        void runMacro(ProjectInfo.MacroInfo mi, int inIndex = -1)
        {
            int startIndex = 0;
            if (inIndex != -1)
            {
                startIndex = inIndex;
            }
            foreach (ProjectInfo.MacroItem mtem in mi.items)
            {
                runMacroItem(mtem, startIndex);
                if (inIndex == -1)
                {
                    startIndex++;
                }
            }
        }

        void runMacroItem(ProjectInfo.MacroItem mi, int index)
        {
            ProjectInfo pi = BLEHandler.getCurProjectInfo();

            ProjectInfo.ActionInfo ai = pi.findActionByActionID(mi.codeID);

            RunAction ra = new RunAction();
            ra.index = index;
            // scale becomes runRatio, a percentage of the action's use time before the next item
            // starts.
            ra.runRatio = mi.scale;
            //动作判断
            if (mi.type == 0)
            {
                ra.ai = ai;
                ra.delateTime = 0.0F;
                mActionList.Add(ra);
            }
            //延时判断
            else if (mi.type == 1)
            {
                ra.ai = null;
                //毫秒，延时结束后计算
                ra.delateTime = mi.codeID * 1.0F;
                mActionList.Add(ra);
            }
            //巨集判断
            else
            {
                ProjectInfo.MacroInfo rmi = pi.findMacroByMacroID(mi.codeID);
                // Nested macros are expanded count times when the list is built, so a count of 0
                // adds nothing.
                for (int index1 = 0; index1 < mi.count; index1++)
                {
                    //巨集重复次数
                    runMacro(rmi, index);
                }


            }
        }

        /// <summary>
        /// Prepares one action: in real-time mode it sends the current moves and locks those
        /// servos, then records each servo's current angle as the start of the animation and copies
        /// ra into mActionRunInfo.
        /// </summary>
        void runActionFun(RunAction ra)
        {
            Debug.Log("播放动作：" + ra.ai.name + ";  " + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff"));
            mServoStartPos = new List<ProjectInfo.ServoMove>();
            // Callers in updateAction may overwrite this afterwards to carry overshoot from the
            // previous item.
            mActionTimeSpend = 0.0F;

            if (bRealTime)
            {
                ProjectInfo pInfo = BLEHandler.getCurProjectInfo();
                System.Collections.ArrayList arArg = new System.Collections.ArrayList();
                List<ProjectInfo.ServoMove> sMoves = pInfo.getCurrectMovesOfAction(ra.ai);
                arArg.AddRange(sMoves);
                for (int movIndex = 0; movIndex < sMoves.Count; movIndex++)
                {
                    ProjectInfo.ServoInfo servoInfo = pInfo.getServoByServoID(sMoves[movIndex].servoID);
                    servoInfo.beLock = 1;
                }
                BLESender.getInstance().ExecuteActionRequest(arArg);
            }

            foreach (ProjectInfo.ServoMove move in ra.ai.moves)
            {
                ProjectInfo.ServoMove startInfo = new ProjectInfo.ServoMove();
                startInfo.servoID = move.servoID;
                startInfo.useTime = move.useTime;

                ProjectInfo.ServoInfo curSInfo = BLEHandler.getCurProjectInfo().getServoByServoID(startInfo.servoID);
                // Moves whose servo is not found in the project are skipped and so are not
                // animated.
                if (curSInfo == null)
                    continue;
                startInfo.angle = curSInfo.angle;//要从当前页面指令表里得到角度，而不是从project文件得到当前角度
                mServoStartPos.Add(startInfo);
            }

            // A fresh object, so timeout starts false for every new action.
            mActionRunInfo = new RunAction();
            mActionRunInfo.index = ra.index;
            mActionRunInfo.ai = ra.ai;
            mActionRunInfo.runRatio = ra.runRatio;
            mActionRunInfo.delateTime = ra.delateTime;
        }

        //下一个动作，自动进行重新计时；返回：0 延时；1 动作；-1 操作结束
        int runNextAction()
        {
            // Drops the finished front item; the callback then gets the index of the new front
            // item.
            mActionList.RemoveAt(0);
            if (mActionList.Count > 0)
            {
                RunAction ra = mActionList[0];
                int re = 0;
                if (ra.ai != null)
                {
                    runActionFun(ra);
                    re = 1;
                }
                else
                {
                    // A new delay counts from zero; the caller may add the previous overshoot.
                    mDelayTimeSpend = 0.0F;
                }
                if (mActionBack != null)
                {
                    mActionBack(ra.index);
                }
                return re;
            }
            else
            {
                bRealTime = false;
                runningEnd();
                return -1;
            }
        }

        //手动结束动作
        void runningEnd()
        {
            // Reports -1 and clears the callback and list before starting anything else, so the
            // next run's reports go only to its own callback. The queue takes precedence over a
            // long-press repeat.
            bIsRunning = false;
            if (mActionBack != null)
            {
                mActionBack(-1);
            }
            mActionBack = null;
            mActionList = null;

            if (mRunMacroInfos.Count > 0)
            {
                RunMacroInfo rmi = mRunMacroInfos[0];
                mCurRunMacro = rmi;
                // Called before Remove while mActionList is null, so the request starts at once
                // instead of being queued again.
                runMacroForBack(rmi.mi, rmi.realTime, rmi.back);
                mRunMacroInfos.Remove(rmi);
            }
            //长按=====
            else if (mLongPressMark)
            {
                Debug.Log("重复长按");
                // mCurRunMacro was set when the finished macro started, so the same macro, mode
                // and callback repeat.
                runMacroForBack(mCurRunMacro.mi, mCurRunMacro.realTime, mCurRunMacro.back);
            }
        }

        /// <summary>
        /// Runs each frame: it ends an empty list, advances both timers, finishes delays at the
        /// front, then animates the current action and advances when its scaled time has passed.
        /// </summary>
        void updateAction()
        {
            if (mActionList == null && mServoStartPos == null)
            {
                return;
            }
            else if (mActionList != null && mActionList.Count == 0 && mServoStartPos == null)
            {
                runningEnd();
                return;
            }

            mDelayTimeSpend += Time.deltaTime;//这才是真的更新时间
            mActionTimeSpend += Time.deltaTime;

            if (mActionList != null && mActionList.Count > 0)
            {
                RunAction ra = mActionList[0];
                // A delay ends once elapsed milliseconds exceed delateTime, and the overshoot plus
                // 1 ms is carried over. Example: delay 500, elapsed 0.516 s gives difTime 16, so
                // the next timer starts at 0.017 s.
                if (ra.ai == null && ra.delateTime < mDelayTimeSpend * 1000F)
                {//延时超过，当前时间应该等于刚好符合：延时定义值
                    float difTime = mDelayTimeSpend * 1000F - ra.delateTime;
                    int cRet = runNextAction();
                    if (cRet == 0)
                    {//下一个依然是延时
                        mDelayTimeSpend = (difTime + 1f) / 1000F;
                    }
                    else if (cRet == 1)
                    {//下一个是动作
                        mActionTimeSpend = (difTime + 1f) / 1000F;
                    }
                    Debug.Log("时间差异：" + mDelayTimeSpend);
                }
            }

            // Animates while servos are still moving, or when the front item is an action not yet
            // started (mServoStartPos null).
            if ((mServoStartPos != null && mServoStartPos.Count > 0) ||
               (mActionList != null && mActionList.Count > 0 && mActionList[0].ai != null))
            {

                if (mServoStartPos == null)
                {
                    runActionFun(mActionList[0]);
                }
                // Starts from the action's use time and is raised to the longest useTime among the
                // servos still moving.
                float useTime = BLEHandler.getCurProjectInfo().getActionUseTime(mActionRunInfo.ai.actionID);
                List<ProjectInfo.ServoMove> compMoves = new List<ProjectInfo.ServoMove>();

                for (int index = 0; index < mServoStartPos.Count; index++)
                {//移动舵机位置，动作模式
                    ProjectInfo.ServoMove src = mServoStartPos[index];

                    ProjectInfo.ServoInfo sInfo = BLEHandler.getCurProjectInfo().getServoByServoID(src.servoID);

                    ProjectInfo.ServoMove target = mActionRunInfo.ai.moves.Find(delegate (ProjectInfo.ServoMove obj)
                    {
                        return obj.servoID == src.servoID;
                    });

                    int line = src.servoID / 16;
                    int lineIndex = src.servoID % 16;


                    // The fraction of this servo's own useTime that has passed, capped at 1,
                    // interpolates the angle linearly. Example: start 30, target 90, useTime 1000,
                    // 250 ms elapsed gives 0.25, so the angle is 45.
                    float comp = mActionTimeSpend * 1000F / src.useTime;
                    comp = Mathf.Min(1.0F, comp);
                    float targetAngle = target.angle;
                    float difAngle = targetAngle - src.angle;
                    float servoAngle = src.angle + difAngle * comp;
                    if (mRobot3D != null)
                    {
                        mRobot3D.updateServoAngle(line, lineIndex, servoAngle);
                    }

                    if (src.useTime > useTime)
                    {
                        useTime = src.useTime;
                    }
                    if (comp >= 1.0F)
                    {
                        // Angles are stored truncated to int. Finished servos are collected and
                        // removed after the loop, so the indexed loop does not skip entries.
                        sInfo.angle = (int)(targetAngle);
                        compMoves.Add(src);
                    }
                    else
                    {
                        sInfo.angle = (int)(servoAngle);
                    }

                }

                for (int index = 0; index < compMoves.Count; index++)
                {
                    mServoStartPos.Remove(compMoves[index]);
                }
                compMoves.Clear();

                // runRatio is a percentage: useTime 1000 with runRatio 50 allows the advance at
                // 500 ms.
                if (mServoStartPos.Count == 0 && mActionTimeSpend * 1000F >= useTime * mActionRunInfo.runRatio / 100F)
                {
                    mServoStartPos = null;
                }

                if (mActionTimeSpend * 1000F >= useTime * mActionRunInfo.runRatio / 100F && !mActionRunInfo.timeout)
                {
                    mActionRunInfo.timeout = true;
                    // Saved first because runNextAction replaces mActionRunInfo and resets timers.
                    float _mActionTimeSpend = mActionTimeSpend;
                    float _runRatio = mActionRunInfo.runRatio;
                    int cRet = runNextAction();
                    if (cRet == 0)
                    {//下一个依然是延时
                        // Overshoot plus 1 ms is carried into the next item. Example: 1.020 s
                        // spent, useTime 1000, ratio 100 gives 0.021 s.
                        mDelayTimeSpend = (_mActionTimeSpend * 1000F - useTime * _runRatio / 100F + 1.0F) / 1000F;
                    }
                    else if (cRet == 1)
                    {//下一个是动作
                        mActionTimeSpend = (_mActionTimeSpend * 1000F - useTime * _runRatio / 100F + 1.0F) / 1000F;
                    }
                }
            }
        }

        /// <summary>
        /// One flattened item; ai null marks a delay, whose length is in delateTime.
        /// </summary>
        class RunAction
        {
            public int index;
            public ProjectInfo.ActionInfo ai;
            /// <summary>
            /// Percentage of the action's use time; 100 waits for the whole action.
            /// </summary>
            public int runRatio = 100;
            public float delateTime;
            public bool timeout;
        };

        /// <summary>
        /// A request waiting in mRunMacroInfos, holding the arguments runMacroForBack needs later.
        /// </summary>
        class RunMacroInfo
        {
            public ProjectInfo.MacroInfo mi;
            public bool realTime;
            public System.Action<int> back;
        }

    }
}
