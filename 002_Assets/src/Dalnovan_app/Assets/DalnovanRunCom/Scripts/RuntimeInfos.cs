/**
 * 临时存储当前任务打开的各大场景入口
 * 场景定义如下：
 * ====================
 *  主场景             
 *      智动力场景
 *      舵机演示         
 *          手控制         
 *          Group Action   
 *      用CP编程         
 *          Control      
 *              MacroList Action
 * ====================
 * 场景调用关系为：
 * 主场景
 * >>智动力场景
 * >>>>舵机演示
 * >>>>>>手控制
 * >>>>>>Group Action
 * >>>>用CP编程
 * >>>>>>Control
 * >>>>>>>>MacroList Action
 * 
 * 用户Back到上一个场景
 *  在
 * RuntimeInfos.SceneList中存储，
 * 以键值对方式关联
 * 其中(Key)为场景名
 * 当前Key存储的依次为：
 * ZhuanAnDang >> DuojiDisplay >> RockerList >> ScriptController >> ScriptList
 * */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

/// <summary>
/// A lazily created singleton that is not a MonoBehaviour, so its static instance keeps the scene
/// stack and stored values across scene loads.
/// </summary>
public class RuntimeInfos
{
    #region 变量初始化

    static RuntimeInfos instance;
    //得到当前类的实例
    public static RuntimeInfos GetInstance()
    {
        if (instance == null)
        {
            instance = new RuntimeInfos();
        }
        return instance;
    }
    //用于存储场景名称的列表
    List<string> SceneList = new List<string>();
    //用于存储按开键时调用信息
    Dictionary<string, string> SceneInfos = new Dictionary<string, string>();


    public struct SundryStruct
    {
        public int ID;
        public string Name;
        public string Type;
        public void Clear()
        {
            // Resets all fields to their defaults: ID 0, Name and Type null.
            this = new SundryStruct();
        }
    }


    //需要传递的信息
    public RuntimeInfos.SundryStruct RuntimeSundryInfos = new RuntimeInfos.SundryStruct();
    
    #endregion
    //进入下一个场景
    public void NextScene()
    {
        // Pushes the scene being left; BackToLastScene pops the most recent one.
        SceneList.Add(SceneManager.GetActiveScene().name);
        Debug.Log("===========================\nNext: ");
        for (int i = 0; i < SceneList.Count; ++i)
        {
            Debug.Log(SceneList[i]);
        }
    }
    //返回上一个场景

    public string BackToLastScene()
    {
        // Indexing with Count - 1 on an empty list throws ArgumentOutOfRangeException.
        string lastSceneName = SceneList[SceneList.Count - 1];
        SceneList.RemoveAt(SceneList.Count - 1);

        Debug.Log("||||||||||||||||||||||||||\nBack: ");
        for (int i = 0; i < SceneList.Count; ++i)
        {
            Debug.Log(SceneList[i]);
        }
        return lastSceneName;
    }
    //设置键值对的值
    public void SetDictionaryDate(string key, string date)
    {
        // The key is suffixed with the active scene name, so equal keys in different scenes stay
        // apart: "page" in ScriptList becomes "page_ScriptList".
        key += ("_" + SceneManager.GetActiveScene().name);
        if (!SceneInfos.ContainsKey(key))
        {
            SceneInfos.Add(key, date);
        }
        else
        {
            SceneInfos[key] = date;
        }
    }
    //得到键值对的值
    public string GetDictionaryDate(string key)
    {
        key += ("_" + SceneManager.GetActiveScene().name);
        // Uses the same scene suffix as the setter; a missing key yields an empty string, not
        // null.
        if (!SceneInfos.ContainsKey(key))
        {
            Debug.Log("Key(" + key + ") not found!");
            return string.Empty;
        }
        else
        {
            return SceneInfos[key];
        }

    }

}
