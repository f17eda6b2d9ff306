using UnityEngine;
using UnityEngine.Networking;

public class Weapon : ItemObject
{
    public int price;
    public int slot;
    public Transform Hole;
    public RaycastHit aim;
    public LayerMask aim_mask;
    public int ammos;
    public int magazines;
    public int def_magazines;
    public GameObject projectile;
    public float interval;

    int ammo;
    float next_shot;

    private static int kCmdCmdAddMagazine;

    void Awake()
    {
        ammo = ammos;
        magazines = def_magazines;
    }

    // ItemObject's Update keeps the pickup registration, so the aim is taken here.
    void LateUpdate()
    {
        PlayerControl owner = transform.root.GetComponent<PlayerControl>();
        RaycastHit hit;
        if (owner != null && Physics.Raycast(new Ray(Hole.position, owner.aim - Hole.position), out hit, Mathf.Infinity, aim_mask))
            aim = hit;
    }

    public int GetCurAmmo()
    {
        return ammo;
    }

    public bool CanShoot()
    {
        return ammo > 0 && Time.time >= next_shot;
    }

    public void Shoot()
    {
        ammo--;
        next_shot = Time.time + interval;
    }

    public void Reload()
    {
        if (magazines > 0 && ammo < ammos)
        {
            magazines--;
            ammo = ammos;
        }
    }

    [Command]
    public void CmdAddMagazine()
    {
        magazines++;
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
}
