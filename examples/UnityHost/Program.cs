// The host's part, which Unity and the Android BLE plug-in do on the phone: it creates the first scene's objects,
// runs frames, and hands each plug-in message read from standard input ("Method message") to the BLE manager
// object with SendMessage, as the plug-in's UnitySendMessage does. After each line it prints the plug-in calls
// the app made in answer. Usage: UnityHost [data folder, default ./userdata]
using System;
using System.IO;
using BLE.Manager;
using UnityEngine;

Application.persistentDataPath = args.Length > 0 ? args[0] : "userdata";
Directory.CreateDirectory(Application.persistentDataPath);

BLEScript ble = new GameObject("BLEManager").AddComponent<BLEScript>();
new GameObject("AppStart").AddComponent<AppStart>();
new GameObject("Logo").AddComponent<Logo>();
int printed = 0;
Run(() => { });

string line;
while ((line = Console.ReadLine()) != null)
{
    string[] parts = line.Trim().Split(' ', 2);
    if (parts.Length < 2)
    {
        Console.WriteLine("skipped, not \"Method message\": " + line);
        continue;
    }
    Run(() => ble.SendMessage(parts[0], parts[1]));
}

void Run(Action deliver)
{
    deliver();
    Host.Frame();
    for (; printed < AndroidJavaObject.calls.Count; printed++)
        Console.WriteLine("=> plug-in call: " + AndroidJavaObject.calls[printed].method + " " + string.Join(" ", AndroidJavaObject.calls[printed].args));
}
