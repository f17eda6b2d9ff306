/*
 * Runs on the server only and keeps one item from item_prefab at this spawner's position. When
 * none exists it waits spawn_time seconds, then instantiates and network-spawns a new one and
 * links it back to this spawner. Because cur_time starts at 0, the first item appears on the first
 * server frame.
 */
using UnityEngine;
using UnityEngine.Networking;

public class ItemSpawner : NetworkBehaviour {
    public GameObject item_prefab;
    public GameObject spawned_item;

    public float spawn_time;

    float cur_time;

	// Use this for initialization
	void Start () {
	}

    public void Reset()
    {
        // Called from ItemObject.CmdResetSpawner; the item is only forgotten, not destroyed, and
        // that alone starts the countdown.
        spawned_item = null;
    }

	// Update is called once per frame
	void Update () {

        if (NetworkServer.active)
            if (spawned_item == null)
            {
                if (cur_time > 0f)
                {
                    cur_time -= Time.deltaTime;
                }
                else
                {
                    spawned_item = (GameObject)Instantiate(item_prefab, transform.position, transform.rotation);
                    NetworkServer.Spawn(spawned_item);
                    // Set on the server's copy after spawning, which is where CmdResetSpawner
                    // reads it.
                    spawned_item.GetComponent<ItemObject>().spawner = this;
                    cur_time = spawn_time;
                }
            }

	}
}
