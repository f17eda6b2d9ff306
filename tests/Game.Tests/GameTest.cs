using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the example's game afresh: engine reset, a new PlayerPrefs file, the menu loaded.
public abstract class GameTest : IDisposable
{
    protected readonly string prefs = Path.GetTempFileName();

    protected GameTest()
    {
        Engine.Reset();
        // Immortal's list of kept names is static: a new game starts without it.
        typeof(Immortal).GetField("loaded", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        PlayerPrefs.FilePath = prefs;
        Scenes.Register();
        Do("scene Menu", "wait 2");
    }

    public void Dispose()
    {
        Engine.Reset();
        File.Delete(prefs);
    }

    // Runs the example's actions, as a user's script with --fast.
    protected static void Do(params string[] lines)
    {
        foreach (string l in lines) Program.Run(l);
    }

    protected static T Get<T>(string name) where T : Component
    {
        GameObject go = GameObject.Find(name);
        Assert.True(go != null, name + " is not shown");
        return go.GetComponent<T>();
    }

    protected static string TextOf(string name) { return Get<Text>(name).text; }
}
