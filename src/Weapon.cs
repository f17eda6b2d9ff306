/*
 * A held firearm whose ammo and magazine counts are synced from the server. Shoot, Reload and
 * Refill change them through the Network properties, which set dirty bits for OnSerialize.
 * PlayerControl checks CanShoot and calls Shoot and Reload inside its commands, and calls Refill
 * when the holder respawns. Each frame the weapon casts a ray from its muzzle toward the holder's
 * aim and keeps the hit. A client that joins later learns from the initial state which player
 * holds the weapon and parents it there.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Runtime.InteropServices;

public class Weapon : ItemObject
{
    public int price;
    /// <summary>
    /// Index into PlayerControl.wpn; it decides which held weapon this one replaces.
    /// </summary>
    public int slot;
    public Transform Hole;
    public RaycastHit aim;
    public LayerMask aim_mask;
    /// <summary>
    /// Rounds per magazine; ammo is refilled to this value.
    /// </summary>
    public int ammos;
    [SyncVar]
    public int magazines;
    /// <summary>
    /// Spare magazines given by Refill.
    /// </summary>
    public int def_magazines;
    public GameObject projectile;
    /// <summary>
    /// Minimum seconds between shots, enforced through next_shot.
    /// </summary>
    public float interval;

    [SyncVar]
    int ammo;
    /// <summary>
    /// Not synced: the Time.time before which CanShoot returns false. Shots are taken in CmdShoot,
    /// so only the server's value gates them.
    /// </summary>
    float next_shot;

    private static int kCmdCmdAddMagazine;

    void Awake()
    {
        Refill();
    }

    // Full again: on creation and when the holder respawns.
    public void Refill()
    {
        Networkammo = ammos;
        Networkmagazines = def_magazines;
    }

    // ItemObject's Update keeps the pickup registration, so the aim is taken here.
    void LateUpdate()
    {
        // transform.root is the holder once RpcAddWeapon parents the weapon into a hand. A dropped
        // weapon has no PlayerControl at its root and keeps its last hit.
        PlayerControl owner = transform.root.GetComponent<PlayerControl>();
        RaycastHit hit;
        // aim keeps its previous value when the ray hits nothing in aim_mask.
        if (owner != null && Physics.Raycast(new Ray(Hole.position, owner.aim - Hole.position), out hit, Mathf.Infinity, aim_mask))
            aim = hit;
    }

    public int GetCurAmmo()
    {
        return ammo;
    }

    public bool CanShoot()
    {
        // Example: with interval 0.2, a shot at 10.0 s blocks the next one until 10.2 s.
        return ammo > 0 && Time.time >= next_shot;
    }

    public void Shoot()
    {
        Networkammo = ammo - 1;
        next_shot = Time.time + interval;
    }

    public void Reload()
    {
        // Example: with ammos 30, ammo 5 and magazines 2, a reload leaves ammo 30 and magazines 1;
        // the 5 rounds left are not kept.
        if (magazines > 0 && ammo < ammos)
        {
            Networkmagazines = magazines - 1;
            Networkammo = ammos;
        }
    }

    [Command]
    public void CmdAddMagazine()
    {
        // Runs on the server. Only the client that owns the weapon can send it, and RpcAddWeapon
        // grants that ownership.
        Networkmagazines = magazines + 1;
    }

    void UNetVersion() { }

    public int Networkammo
    {
        get
        {
            return this.ammo;
        }
        [param: In]
        set
        {
            // SetSyncVar stores the value and sets dirty bit 1 for OnSerialize.
            base.SetSyncVar<int>(value, ref this.ammo, 1u);
        }
    }
    public int Networkmagazines
    {
        get
        {
            return this.magazines;
        }
        [param: In]
        set
        {
            // Same pattern using dirty bit 2.
            base.SetSyncVar<int>(value, ref this.magazines, 2u);
        }
    }

    protected static void InvokeCmdCmdAddMagazine(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdAddMagazine called on client.");
            return;
        }
        ((Weapon)obj).CmdAddMagazine();
    }
    public void CallCmdAddMagazine()
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdAddMagazine called on server.");
            return;
        }
        if (base.isServer)
        {
            this.CmdAddMagazine();
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)Weapon.kCmdCmdAddMagazine);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        base.SendCommandInternal(networkWriter, 0, "CmdAddMagazine");
    }

    static Weapon()
    {
        Weapon.kCmdCmdAddMagazine = 1417462214;
        NetworkBehaviour.RegisterCommandDelegate(typeof(Weapon), Weapon.kCmdCmdAddMagazine, new NetworkBehaviour.CmdDelegate(Weapon.InvokeCmdCmdAddMagazine));
        NetworkCRC.RegisterBehaviour("Weapon", 0);
    }

    /// <summary>
    /// The initial state also names the player holding the weapon, so a client that joins later
    /// puts it in that hand.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        if (forceAll)
        {
            writer.WritePackedUInt32((uint)this.ammo);
            writer.WritePackedUInt32((uint)this.magazines);
            PlayerControl holder = transform.root.GetComponent<PlayerControl>();
            // When no player holds the weapon, a default id is written. The reader parents the
            // weapon only if the id resolves to an object.
            writer.Write(holder != null ? holder.netId : new NetworkInstanceId());
            return true;
        }
        bool flag = false;
        if ((base.syncVarDirtyBits & 1u) != 0u)
        {
            if (!flag)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
                flag = true;
            }
            writer.WritePackedUInt32((uint)this.ammo);
        }
        if ((base.syncVarDirtyBits & 2u) != 0u)
        {
            if (!flag)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
                flag = true;
            }
            writer.WritePackedUInt32((uint)this.magazines);
        }
        if (!flag)
        {
            writer.WritePackedUInt32(base.syncVarDirtyBits);
        }
        return flag;
    }
    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        if (initialState)
        {
            this.ammo = (int)reader.ReadPackedUInt32();
            this.magazines = (int)reader.ReadPackedUInt32();
            // A late joiner gets the holder's id here. It then parents the weapon by running
            // RpcAddWeapon locally, not over the network.
            GameObject holder = ClientScene.FindLocalObject(reader.ReadNetworkId());
            if (holder != null)
            {
                PlayerControl pctrl = holder.GetComponent<PlayerControl>();
                // RpcAddWeapon sets the holder's cur_wpn to this slot, so the synced value saved
                // here is put back afterwards.
                int cur = pctrl.cur_wpn;
                pctrl.RpcAddWeapon(base.netId);
                pctrl.cur_wpn = cur;
            }
            return;
        }
        // The mask comes first and is followed only by the values whose bits are set.
        int num = (int)reader.ReadPackedUInt32();
        if ((num & 1) != 0)
        {
            this.ammo = (int)reader.ReadPackedUInt32();
        }
        if ((num & 2) != 0)
        {
            this.magazines = (int)reader.ReadPackedUInt32();
        }
    }
}
