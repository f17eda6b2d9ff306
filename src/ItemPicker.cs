/*
 * Holds the items that ItemObject instances report as within reach. It draws one centred Pick
 * button for each item that still exists and is not kinematic. A press sends OnPick to this
 * object's components and drops that item from the list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;



public class ItemPicker : NetworkBehaviour
{
    public GUIStyle button_style;
    public List<ItemObject> pickables;

    public float btn_width;
    public float btn_height;
    public float btn_padding;

	// Use this for initialization
	void Start () {
        // Replaces the inspector values: buttons are 20% of screen width and 10% of screen height.
        btn_width = Screen.width * 0.2f;
        btn_height = Screen.height * 0.1f;

    }
	
	// Update is called once per frame
	void Update () {
        
	}

    void OnGUI()
    {
        // Starts at the top of the vertically centred stack, then steps down while the list is
        // walked backwards.
        float cur_pos_y = (Screen.height - pickables.Count * (btn_height + btn_padding)) / 2;
        // Walking backwards means removing a pressed item leaves the entries still to visit at
        // their indexes. The stack height also counts hidden entries, so 3 entries with 108-pixel
        // buttons and 10 padding on a 1080 screen start at (1080 - 354) / 2 = 363.
        for (int i = pickables.Count - 1; i >= 0; i--)
        {
            ItemObject obj = pickables[i];

            bool canShow = true;

            // Destroyed items compare equal to null in Unity; they stay in the list but get no
            // button.
            if (obj == null)
            {
                canShow = false;
            }
            else
            {
                if (obj.rb != null)
                    canShow = !(obj.rb.isKinematic);

                    
            }

            if (canShow)
            {
                Rect btn = new Rect((Screen.width - btn_width) / 2, cur_pos_y, btn_width, btn_height);
                if (GUI.Button(btn, "Pick " + obj.name, button_style))
                {
                    // The item is dropped after OnPick, and ItemObject.Update adds it back with a
                    // new OnFoundItem if it still exists and is within range.
                    SendMessage("OnPick", obj, SendMessageOptions.DontRequireReceiver);
                    pickables.Remove(obj);
                }
                cur_pos_y += (btn_padding + btn_height);
            }
        }
    }
}
