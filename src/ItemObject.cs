/*
 * Represents a pickable item in the world. Each frame it adds itself to every ItemPicker within 2
 * units and removes itself from those farther away, sending OnFoundItem or OnLostItem on each
 * change. While its rigidbody is not kinematic, it draws its icon as a blinking on-screen marker.
 * A client asks the server to clear the item's spawner through CallCmdResetSpawner. On a host that
 * runs CmdResetSpawner directly; otherwise it sends a serialized command, which the delegate
 * registered in the static constructor routes to InvokeCmdCmdResetSpawner on the server.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class ItemObject : NetworkBehaviour
{
    public string name;
    public Sprite icon;
    public ItemSpawner spawner;//null for players dropped items
    public Rigidbody rb;
    Camera cam;

    /// <summary>
    /// Command id that CallCmdResetSpawner writes into outgoing messages and the static constructor
    /// registers with the receiving delegate; both sides must use the same value.
    /// </summary>
    private static int kCmdCmdResetSpawner;

    /// <summary>
    /// Runs on the server; clearing the spawner's spawned_item makes that ItemSpawner start its
    /// countdown to a replacement, while an item with no spawner does nothing here.
    /// </summary>
    [Command]
    public void CmdResetSpawner()
    {
        if (spawner != null)
            spawner.Reset();
    }

    /// <summary>
    /// Server-side entry for a received command: the registered delegate lands here, and the cast
    /// assumes obj is an ItemObject.
    /// </summary>
    protected static void InvokeCmdCmdResetSpawner(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdResetSpawner called on client.");
            return;
        }
        ((ItemObject)obj).CmdResetSpawner();
    }
    /// <summary>
    /// Client-side path: on a host the command body runs locally and no message is sent; otherwise
    /// the command id and this object's netId are written and sent on channel 0 so the server can
    /// find the target object.
    /// </summary>
    public void CallCmdResetSpawner()
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdResetSpawner called on server.");
            return;
        }
        if (base.isServer)
        {
            this.CmdResetSpawner();
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)ItemObject.kCmdCmdResetSpawner);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        base.SendCommandInternal(networkWriter, 0, "CmdResetSpawner");
    }

    /// <summary>
    /// Registers the command delegate for the type before any instance exists, so the server can
    /// dispatch incoming command ids to InvokeCmdCmdResetSpawner.
    /// </summary>
    static ItemObject()
    {
        ItemObject.kCmdCmdResetSpawner = 1760248413;
        NetworkBehaviour.RegisterCommandDelegate(typeof(ItemObject), ItemObject.kCmdCmdResetSpawner, new NetworkBehaviour.CmdDelegate(ItemObject.InvokeCmdCmdResetSpawner));
        NetworkCRC.RegisterBehaviour("ItemObject", 0);
    }
	// Use this for initialization
	void Start () {
        rb = GetComponent<Rigidbody>();
        // Needs an object tagged MainCamera in the scene; OnGUI uses this camera for both distance
        // and screen position.
        cam = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
	}
	
	// Update is called once per frame
	void Update () {
        // Every item searches all pickers every frame, so the cost grows with the number of items
        // times the number of pickers.
        ItemPicker[] pickers = FindObjectsOfType<ItemPicker>();


        foreach (ItemPicker picker in pickers)
        {
            if (Vector3.Distance(picker.transform.position, transform.position) <= 2f)
            {
                // The Contains checks keep each item in a picker's list at most once and send each
                // found or lost message only when the item crosses the 2-unit range.
                if (!picker.pickables.Contains(this))
                {
                    picker.pickables.Add(this);
                    picker.SendMessage("OnFoundItem", this, SendMessageOptions.DontRequireReceiver);
                }
            }
            else
            {
                if (picker.pickables.Contains(this))
                {
                    picker.pickables.Remove(this);
                    picker.SendMessage("OnLostItem", this, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
	}

    void OnGUI()
    {

        // Items with a kinematic rigidbody draw no marker; ItemPicker hides their buttons by the
        // same test.
        if (rb != null)
            if (rb.isKinematic)
                return;

        // Fades with camera distance d as (7 - d) / 6 clamped to 0..1, so d = 1 gives 1, d = 4
        // gives 0.5, and d of 7 or more gives 0.
        float alpha = Mathf.Clamp01((7f - Vector3.Distance(cam.transform.position, transform.position)) / 6f);


        // The sine has a period of about 0.63 seconds and makes the marker blink; for half of each
        // period alpha is negative and nothing is drawn.
        alpha *= Mathf.Sin(Time.time * 10);

        if (alpha > 0f)
        {
            GUI.color = new Color(1f, 1f, 1f, alpha);
            float height = 64;
            // Keeps the sprite's aspect ratio at a fixed 64-pixel height, so a 32 by 16 sprite
            // becomes 128 wide.
            float width = height * icon.rect.width / icon.rect.height;
            Vector3 pos = cam.WorldToScreenPoint(transform.position);
            // A negative z means the point is behind the camera, where the projected position
            // would be mirrored onto the screen.
            if (pos.z < 0)
                return;
            // GUI coordinates start at the top left while screen points start at the bottom left,
            // hence Screen.height - pos.y.
            Rect scrRect = new Rect(pos.x - width / 2f, Screen.height - pos.y - height / 2f, width, height);
            // Converts the sprite's pixel rectangle into 0..1 coordinates of its texture, so only
            // that sprite's region of a shared texture is drawn.
            Rect texRect = new Rect(
                icon.textureRect.x / icon.texture.width,
                icon.textureRect.y / icon.texture.height,
                icon.textureRect.width / icon.texture.width,
                icon.textureRect.height / icon.texture.height
                );


            GUI.DrawTextureWithTexCoords(scrRect, icon.texture, texRect);
            GUI.color = Color.white;
        }
    }
}
