using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BLE.Manager;
using Project;
using UnityEngine;
using Xunit;

// The app keeps its state in static singletons, as Unity apps do: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts as a fresh app: statics as at start-up, an empty scene and its own data folder.
public abstract class AppTest
{
    /// <summary>
    /// Every writable static field of the app assembly is snapshotted once, when this class is
    /// first used, and written back on each Restart. Constants and readonly fields cannot be set,
    /// so they are skipped, and open generic types have no static values to read.
    /// </summary>
    static readonly List<(FieldInfo field, object value)> startValues = typeof(BLEScript).Assembly.GetTypes()
        .Where(t => !t.IsGenericTypeDefinition)
        .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
        .Where(f => !f.IsLiteral && !f.IsInitOnly)
        .Select(f => (f, f.GetValue(null))).ToList();

    protected const string Uuid = "6508B2B3-5F0C-0C78-FEBD-9D557297C095";
    /// <summary>
    /// Each test gets its own folder, so a Restart keeps that test's saved data while tests never
    /// see each other's files.
    /// </summary>
    protected readonly string dataFolder = Path.Combine(Path.GetTempPath(), "servo-tests", Guid.NewGuid().ToString("N"));

    protected AppTest()
    {
        Restart();
    }

    // The app quits and starts again on the same data.
    protected void Restart()
    {
        Host.Reset();
        foreach ((FieldInfo field, object value) in startValues) field.SetValue(null, value);
        Application.persistentDataPath = dataFolder;
    }

    protected static T Add<T>(string name = "obj") where T : Component
    {
        return new GameObject(name).AddComponent<T>();
    }

    // The BLE manager object as the first scene holds it, with the adapter on and the robot connected.
    protected static BLEScript Connect()
    {
        BLEScript ble = Add<BLEScript>("BLEManager");
        ble.SendMessage("BTState", "1");
        ble.SendMessage("scanBack", "FASHION-ROBOT," + Uuid);
        ble.SendMessage("connectBack", Uuid + ",1");
        ble.SendMessage("sendResult", "1");
        // Calls made while connecting are cleared, so a test sees only what it triggers itself.
        AndroidJavaObject.calls.Clear();
        return ble;
    }

    protected static List<object[]> Calls(string method)
    {
        return AndroidJavaObject.calls.Where(c => c.method == method).Select(c => c.args).ToList();
    }

    // The frames the app sent to the robot, as hex.
    protected static List<string> Sent()
    {
        return Calls("_SendData").Select(a => (string)a[1]).ToList();
    }

    protected static int Command(string frame)
    {
        // The command sits little-endian in bytes 4 and 5, which are hex characters 8-9 and 10-11,
        // so "0A00" there gives 10.
        return Convert.ToInt32(frame.Substring(10, 2) + frame.Substring(8, 2), 16);
    }

    // A reply frame as the board sends it: header, command, length, payload, checksum.
    protected static string Reply(int command, params byte[] payload)
    {
        // Command and length are little-endian, and the last byte is the low byte of the sum of
        // all the bytes before it.
        List<byte> f = new List<byte> { 0x13, 0x4C, 0x05, 0x1D, (byte)command, (byte)(command >> 8), (byte)payload.Length, (byte)(payload.Length >> 8) };
        f.AddRange(payload);
        f.Add((byte)f.Sum(b => b));
        return BLEScript.byteToHexStr(f.ToArray());
    }

    // The payload of a frame the app sent, after checking its header, command, length and checksum.
    protected static byte[] Payload(string frame, int command)
    {
        byte[] b = BLEScript.strToHexByte(frame);
        Assert.Equal(new byte[] { 0x13, 0x4C, 0x05, 0x1D }, b.Take(4));
        Assert.Equal(command, b[4] + b[5] * 256);
        // The length counts only the payload: the total less 8 header bytes and 1 checksum byte.
        Assert.Equal(b.Length - 9, b[6] + b[7] * 256);
        Assert.Equal((byte)b.Take(b.Length - 1).Sum(x => x), b[b.Length - 1]);
        return b.Skip(8).Take(b.Length - 9).ToArray();
    }

    protected static void Receive(string hexFrame)
    {
        BLEScript.getInstance().readData(Uuid + "," + hexFrame);
    }

    protected static byte[] Int(int value, int bytes)
    {
        // Little-endian, so Int(0x1234, 2) gives { 0x34, 0x12 }.
        return Enumerable.Range(0, bytes).Select(i => (byte)(value >> (8 * i))).ToArray();
    }

    protected static byte[] Name(string name)
    {
        // Names take a fixed 32 bytes of UTF-16, zero-padded. A name longer than 16 characters
        // does not fit and CopyTo throws.
        byte[] b = new byte[32];
        System.Text.Encoding.Unicode.GetBytes(name).CopyTo(b, 0);
        return b;
    }

    protected static byte[] Bytes(params object[] parts)
    {
        // Byte arrays are inlined as they are, and any other value becomes a single byte;
        // Convert.ToByte throws above 255.
        return parts.SelectMany(p => p is byte[] a ? a : new[] { Convert.ToByte(p) }).ToArray();
    }

    protected static ProjectInfo.ActionInfo Action(int id, params (int servo, int angle, int time)[] moves)
    {
        return new ProjectInfo.ActionInfo { actionID = id, moves = moves.Select(m => new ProjectInfo.ServoMove { servoID = m.servo, angle = m.angle, useTime = m.time }).ToList() };
    }

    protected static ProjectInfo.MacroInfo Macro(int id, params (int code, int type, int scale, int count)[] items)
    {
        return new ProjectInfo.MacroInfo { macroID = id, name = "M" + id, items = items.Select(i => new ProjectInfo.MacroItem { codeID = i.code, type = i.type, scale = i.scale, count = i.count }).ToList() };
    }

    protected static void Frames(int count, float deltaTime = 0.05f)
    {
        // The default of 0.05 s per frame gives 20 frames per second.
        for (int i = 0; i < count; i++) Host.Frame(deltaTime);
    }
}
