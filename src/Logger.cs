/*
 * Shows the latest log lines in a UI Text and rebuilds the whole string on every AddText. The
 * static Log returns false until Start has registered the instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class Logger : MonoBehaviour {
    Text text;
    public int max_line_num = 14;
    public static Logger instance;//singleton

    Queue<string> logs;

    public static string ColorToHex(Color32 color)
    {
        // Gives eight hex digits in RGBA order, for example #FF0000FF for opaque red, for use in
        // rich-text color tags.
        return "#" + color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2") + color.a.ToString("X2");
    }

    void RebuildList()
    {
        text.text = string.Empty;
        foreach (string str in logs)
        {
            // Each line gets a newline in front of it, so the text starts with an empty line.
            text.text += "\n" + str;
        }
    }

    public void AddText(string new_line)
    {
        logs.Enqueue(new_line);

        // With the default cap of 14, adding a fifteenth line drops the oldest.
        if (logs.Count > max_line_num)
        {
            logs.Dequeue();
        }
        RebuildList();
    }

    public static bool Log(string new_line)
    {
        if (instance == null)
        {
            return false;
        }
        instance.AddText(new_line);
        return true;
    }

    public static string Nickname(string name, int team)
    {
        return "<b><i><color="+ColorToHex(PlayerLogics.GetTeamColor(team))+">"+name+"</color></i></b>";
    }

	// Use this for initialization
	void Start () {
        instance = this;
        text = GetComponent<Text>();
        text.text = string.Empty;
        logs = new Queue<string>(max_line_num);
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
