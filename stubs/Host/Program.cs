// Stand-in for the host: what BepInEx and Unity do for the plugin, no more. Opens the shop, loads
// the plugin the loader's way and plays about 30 frames a second; a KeyCode name typed on standard
// input presses that key for one frame, and `quit` or the end of input closes the game.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using BepInEx;
using BepInEx.Unity.Mono;
using ReStory;
using UnityEngine;

const int FRAME_MS = 33;

Shop shop = Shop.Open();

// The loader's way: the BaseUnityPlugin class marked [BepInPlugin] in the plugin's dll.
Assembly plugin = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "PriroTia.dll"));
Type pluginType = plugin.GetTypes().First(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && t.GetCustomAttribute<BepInPlugin>() != null);
GameObject host = new GameObject(pluginType.FullName);
host.AddComponent(pluginType);

ConcurrentQueue<string> input = new ConcurrentQueue<string>();
Thread reader = new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
    {
        input.Enqueue(line.Trim());
    }

    input.Enqueue(null);
}) { IsBackground = true };
reader.Start();

Stopwatch clock = Stopwatch.StartNew();
string screen = null;
for (int frame = 0; ; frame++)
{
    Input.KeyDownThisFrame = KeyCode.None;
    if (input.TryDequeue(out string typed))
    {
        if (typed == null)
        {
            break;
        }

        if (!Enum.TryParse(typed, true, out KeyCode key))
        {
            Console.WriteLine($"[host] not a key: {typed}");
        }
        else if (key == KeyCode.Escape)
        {
            shop.State.TogglePause();
        }

        Input.KeyDownThisFrame = key;
    }

    Time.frameCount = frame;
    Time.unscaledDeltaTime = (float)clock.Elapsed.TotalSeconds;
    clock.Restart();
    host.SendMessage("Update");
    GUI.DrawnThisFrame.Clear();
    host.SendMessage("OnGUI");
    string drawn = string.Join(" | ", GUI.DrawnThisFrame);
    if (drawn != screen)
    {
        screen = drawn;
        Console.WriteLine($"[screen] {drawn}");
    }

    if (frame == 0)
    {
        host.SendMessage("OnApplicationFocus", true);
    }

    Thread.Sleep(FRAME_MS);
}

host.SendMessage("OnApplicationQuit");
host.SendMessage("OnDestroy");
