/*
 * Checks app start-up: which BLE plugin calls are made as the adapter state changes, and how the
 * UI language column comes from the system language or a stored choice.
 */
using System.Linq;
using AppData;
using BLE.Manager;
using CSV;
using UnityEngine;
using Xunit;

public class StartTests : AppTest
{
    [Fact]
    public void FirstSceneStartsThePluginAndScansWhenTheAdapterIsOn()
    {
        Application.systemLanguage = SystemLanguage.ChineseTraditional;
        BLEScript ble = Add<BLEScript>("BLEManager");
        Add<AppStart>("AppStart");
        // ChineseTraditional yields stored language 2 and CSV column 2 after one frame.
        Host.Frame();
        Assert.Equal("2", AppUserData.getStringByKey(CSVManger.LanguageKey));
        Assert.Equal(2, CSVManger.GetInstance().mColIndex);

        // Adapter state 0 only initialises the plugin. State 1 sets the scan filters and UUIDs and
        // then starts scanning.
        ble.SendMessage("BTState", "0");
        Assert.Equal(new[] { "_InitBLE" }, AndroidJavaObject.calls.Select(c => c.method));
        ble.SendMessage("BTState", "1");
        Assert.Equal(new[] { "_InitBLE", "_SetScanUUID", "_SetScanName", "_SetReadUUID", "_SetWriteUUID", "_Scan" },
            AndroidJavaObject.calls.Select(c => c.method));
        // The plugin receives the manager object's name, the device name to scan for and the read
        // characteristic UUID.
        Assert.Equal("BLEManager", Calls("_InitBLE")[0][0]);
        Assert.Equal("FASHION-ROBOT", Calls("_SetScanName")[0][0]);
        Assert.Equal("0000ffe1-0000-1000-8000-00805f9b34fb", Calls("_SetReadUUID")[0][0]);
    }

    [Theory]
    [InlineData(SystemLanguage.ChineseSimplified, null, 1)]
    [InlineData(SystemLanguage.Chinese, null, 1)]
    [InlineData(SystemLanguage.English, null, 3)]
    [InlineData(SystemLanguage.English, "2", 2)]
    public void FirstRunLanguageComesFromTheSystemAndIsKeptAfter(SystemLanguage system, string stored, int column)
    {
        // A stored language wins over the system one, so English with stored 2 keeps column 2.
        // Otherwise the Chinese variants map to 1 and English to 3.
        if (stored != null) AppUserData.setStringByKey(CSVManger.LanguageKey, stored);
        Application.systemLanguage = system;
        Add<AppStart>();
        Assert.Equal(column.ToString(), AppUserData.getStringByKey(CSVManger.LanguageKey));
        Assert.Equal(column, CSVManger.GetInstance().mColIndex);
    }
}
