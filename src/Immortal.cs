/*
 * Keeps the first GameObject with each name alive across scene loads. A later object with the same
 * name instead sends ImmortalAwake to the object found by that name.
 */
using UnityEngine;
using System.Collections.Generic;

public class Immortal : MonoBehaviour
{
    static List<string> loaded;

    void Awake()
    {
        if (loaded == null) loaded = new List<string>();

        if (loaded.Contains(gameObject.name))
        {
            GameObject.Find(name).SendMessage("ImmortalAwake");
        }
        else
        {
            loaded.Add(gameObject.name);
            DontDestroyOnLoad(gameObject);
        }
    }
}
