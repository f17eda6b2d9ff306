// Stand-in for the touch-controls asset's input class (ETCInput): joystick axes and buttons, fed by code.
using System.Collections.Generic;
using UnityEngine;

public class ETCInput
{
    static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
    static readonly Dictionary<string, bool> held = new Dictionary<string, bool>();
    static readonly Dictionary<string, int> downFrame = new Dictionary<string, int>();

    static ETCInput()
    {
        Engine.Resetting += () => { axes.Clear(); held.Clear(); downFrame.Clear(); };
    }

    public static float GetAxis(string axis)
    {
        float v;
        return axes.TryGetValue(axis, out v) ? v : 0f;
    }

    public static bool GetButton(string buttonName)
    {
        bool h;
        return held.TryGetValue(buttonName, out h) && h;
    }

    public static bool GetButtonDown(string buttonName)
    {
        int f;
        return downFrame.TryGetValue(buttonName, out f) && f == Time.frameCount;
    }

    // Stand-in only: fed between frames with what the on-screen joystick and buttons would report.
    public static void SetAxis(string name, float v) { axes[name] = v; }

    public static void SetButton(string name, bool down)
    {
        if (down && !GetButton(name))
            downFrame[name] = Time.frameCount + 1;
        held[name] = down;
    }
}
