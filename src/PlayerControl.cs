/*
 * Drives one networked player or bot. The server runs the commands a client sends (aim, shoot,
 * reload, switch, pick up, respawn) and answers with client RPCs that every copy of the character
 * applies, such as firing a projectile, taking damage, parenting a weapon into the hand or moving
 * to a spawn. cur_wpn and aim are synced variables, so server writes go through their Network
 * properties, which set dirty bits for OnSerialize. Each Call method either runs its command
 * directly on a host or packs its arguments behind the netId. The static constructor binds each
 * message id to the Invoke method that unpacks them.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Runtime.InteropServices;

public class PlayerControl : NetworkBehaviour
{
  /// <summary>
  /// Current and maximum amount of a stat. Update draws hp as value / maxvalue, so the bar reads 1
  /// at full health and 0 at death.
  /// </summary>
  [System.Serializable]
  public struct Stat
  {
    public float value;
    public float maxvalue;
  }

  /// <summary>
  /// Sent with the OnDamage and OnDoDamage messages from RpcTakeDamage: who dealt the hit and how
  /// much.
  /// </summary>
  public struct HitInfo
  {
    public NetworkInstanceId from;
    public float amount;
  }

  /// <summary>
  /// Not a synced variable: every copy changes its own hp only through RpcTakeDamage and
  /// RpcRespawn.
  /// </summary>
  public Stat hp;
  public HealthBar hp_bar;
  public Transform hand;
  public Transform camera_pivot; // the camera rig's target, at shoulder height
  /// <summary>
  /// Indexed by each weapon's slot, with null where a slot is empty. It is never resized here;
  /// RpcAddWeapon fills entries and RpcThrowWeapon clears them.
  /// </summary>
  public Weapon[] wpn;
  /// <summary>
  /// Index into wpn of the weapon in hand. Server writes go through Networkcur_wpn (dirty bit 1).
  /// </summary>
  [SyncVar]public int cur_wpn;
  /// <summary>
  /// World point the player aims at, set by CmdSetAim. Weapon.LateUpdate casts its ray toward it
  /// and CmdShoot passes it to RpcFire (dirty bit 2).
  /// </summary>
  [SyncVar]public Vector3 aim;
  public float radar_time = 3f; // how long a shot shows the shooter on the radar

  Animator anim;

  /// <summary>
  /// Message ids for each command and RPC, assigned and registered in the static constructor. A
  /// sender writes the id, and the receiver uses it to pick the matching Invoke method.
  /// </summary>
  private static int kCmdCmdSetAim;
  private static int kCmdCmdShoot;
  private static int kCmdCmdReload;
  private static int kCmdCmdSwitchWeapon;
  private static int kCmdCmdAddWeapon;
  private static int kCmdCmdRespawn;
  private static int kRpcRpcSetPosition;
  private static int kRpcRpcSetupPlayer;
  private static int kRpcRpcSetupBot;
  private static int kRpcRpcAddWeapon;
  private static int kRpcRpcThrowWeapon;
  private static int kRpcRpcTakeDamage;
  private static int kRpcRpcFire;
  private static int kRpcRpcRespawn;

  /// <summary>
  /// On a server or host this searches the server's object table; on a pure client it searches the
  /// client scene.
  /// </summary>
  public static GameObject FindById(uint id)
  {
    if (NetworkServer.active) return NetworkServer.FindLocalObject(new NetworkInstanceId(id));
    return ClientScene.FindLocalObject(new NetworkInstanceId(id));
  }

  // Radians, positive when v2 lies to the right of v1 around n.
  public static float AngleSigned(Vector3 v1, Vector3 v2, Vector3 n)
  {
    // Example: with v1 forward, v2 right and n up, Cross is up, so the result is atan2(1, 0) =
    // π/2. Swapping v1 and v2 gives −π/2.
    return Mathf.Atan2(Vector3.Dot(n, Vector3.Cross(v1, v2)), Vector3.Dot(v1, v2));
  }

  void Awake()
  {
    anim = GetComponent<Animator>();
    // A client's first RPCs (RpcAddWeapon builds the buy list from it) can come before PlayerLogics.Start.
    GetComponent<PlayerLogics>().pctrl = this;
  }

  void Update()
  {
    // Runs on every copy, so the bar follows hp as the RPCs change it locally.
    hp_bar.value = hp.value / hp.maxvalue;
  }

  /// <summary>
  /// Only sets animator parameters; no transform is moved here.
  /// </summary>
  public void SetMovement(float forward, float side, bool sprint)
  {
    anim.SetFloat("Forward", forward);
    anim.SetFloat("Strafe", side);
    anim.SetBool("Sprint", sprint);
  }

  /// <summary>
  /// Turns the body toward aim on the horizontal plane only, so aiming up or down never tilts the
  /// character.
  /// </summary>
  void AimOrient()
  {
    Vector3 dir = Vector3.ProjectOnPlane(aim - transform.position, Vector3.up);
    // When aim lies straight above, straight below or at the position, the flattened vector is
    // near zero and gives no heading, so the rotation is kept.
    if (dir.magnitude > 0.001f) transform.rotation = Quaternion.LookRotation(dir);
  }

  /// <summary>
  /// Server only. The new weapon is spawned on all clients before the RPC is sent, so clients can
  /// resolve w.netId when RpcAddWeapon runs.
  /// </summary>
  public void AddDefWpn()
  {
    Weapon w = Instantiate(PrefabManager.GetDefaultWeapon()).GetComponent<Weapon>();
    NetworkServer.Spawn(w.gameObject);
    CallRpcAddWeapon(w.netId);
  }

  [Command]
  public void CmdSetAim(Vector3 pos)
  {
    // Writing through the property sets dirty bit 2, so the new aim reaches every client on the
    // next sync.
    Networkaim = pos;
  }

  [Command]
  public void CmdShoot()
  {
    Weapon w = wpn[cur_wpn];
    // Dead players, empty weapons and weapons still inside their interval are refused silently.
    if (hp.value <= 0 || !w.CanShoot()) return;
    // Ammo and the next-shot time change on the server copy. Every client then spawns its own
    // projectile toward the server's current aim.
    w.Shoot();
    CallRpcFire(aim);
  }

  [Command]
  public void CmdReload()
  {
    // Weapon.Reload does nothing when no magazine is left or the weapon is already full.
    wpn[cur_wpn].Reload();
  }

  [Command]
  public void CmdSwitchWeapon(int dir)
  {
    // Steps through the other slots in direction dir and takes the first filled one. i stops
    // before wpn.Length, so the current slot is never picked again. If every other slot is empty,
    // cur_wpn stays as it is.
    for (int i = 1; i < wpn.Length; i++)
    {
      // The added Length and the second modulo keep a negative step in range. With 3 slots,
      // cur_wpn 0 and dir −1: (−1 % 3 + 3) % 3 = 2.
      int s = ((cur_wpn + dir * i) % wpn.Length + wpn.Length) % wpn.Length;
      if (wpn[s] != null)
      {
        Networkcur_wpn = s;
        return;
      }
    }
  }

  [Command]
  public void CmdAddWeapon(NetworkInstanceId id)
  {
    // The id comes from the client, so the object may be missing or may not be a weapon.
    GameObject obj = NetworkServer.FindLocalObject(id);
    // A weapon already in someone's hand cannot be taken.
    if (obj == null || obj.GetComponent<Weapon>() == null || obj.transform.parent != null) return;
    // The weapon this player holds in the new weapon's slot is dropped before the new one is
    // parented. The two RPCs are sent in that order.
    CallRpcThrowWeapon(obj.GetComponent<Weapon>().slot, true);
    CallRpcAddWeapon(id);
  }

  [Command]
  public void CmdRespawn(bool bot)
  {
    // Only a dead player (hp 0) can respawn.
    if (hp.value > 0) return;
    // Every held weapon gets its full ammo and default magazines back before the player reappears.
    foreach (Weapon w in wpn)
      if (w != null) w.Refill();
    // The spawn position is sent before RpcRespawn restores hp, so clients move the body first.
    CallRpcSetPosition(Spawns.GetTeamSpawnPos(GetComponent<PlayerLogics>().team));
    CallRpcRespawn();
  }

  [ClientRpc]
  public void RpcSetPosition(Vector3 pos)
  {
    transform.position = pos;
  }

  [ClientRpc]
  public void RpcSetupPlayer()
  {
    // Human players have no AI. Input runs only on the owning client.
    Destroy(GetComponent<PlayerAI>());
    GetComponent<PlayerInput>().enabled = hasAuthority;
    // Other clients' copies drop the HUD and take no camera or buttons.
    if (!hasAuthority) { RemoveHud(); return; }
    GetComponent<PlayeUI>().enabled = GetComponent<ItemPicker>().enabled = true;
    PlayerLogics plog = GetComponent<PlayerLogics>();
    // The shared camera rig follows this player's shoulder pivot.
    CameraRig.instance.target = camera_pivot;
    Aimer.camgroup = plog.team;
    // Listeners are cleared first, so a second setup does not make one click send two respawn or
    // switch commands.
    InputCanvas.instance.resp_btn.onClick.RemoveAllListeners();
    InputCanvas.instance.resp_btn.onClick.AddListener(() => { CallCmdRespawn(false); });
    InputCanvas.instance.switch_wpn.onClick.RemoveAllListeners();
    // The switch button always steps forward one slot.
    InputCanvas.instance.switch_wpn.onClick.AddListener(() => { CallCmdSwitchWeapon(1); });
  }

  [ClientRpc]
  public void RpcSetupBot()
  {
    // Bots think on the server only.
    GetComponent<PlayerAI>().enabled = isServer;
    // Bots take no input and show no HUD on any copy.
    GetComponent<PlayerInput>().enabled = false;
    RemoveHud();
    // is_bot is written through its synced property, and only on the server.
    if (isServer) GetComponent<PlayerLogics>().Networkis_bot = true;
  }

  // The HUD and the pick buttons belong to the local player alone.
  void RemoveHud()
  {
    Destroy(GetComponent<PlayeUI>());
    Destroy(GetComponent<ItemPicker>());
  }

  [ClientRpc]
  public void RpcAddWeapon(NetworkInstanceId id)
  {
    // Runs on every client, including the host, which finds the weapon in the client scene.
    GameObject obj = ClientScene.FindLocalObject(id);
    Weapon w = obj.GetComponent<Weapon>();
    // The weapon answers its holder's commands (CmdAddMagazine).
    NetworkConnection owner = GetComponent<NetworkIdentity>().clientAuthorityOwner;
    // Only the server can grant authority. When no client owns this player, the weapon stays with
    // the server.
    if (isServer && owner != null) obj.GetComponent<NetworkIdentity>().AssignClientAuthority(owner);
    // Kinematic, so physics does not pull the weapon out of the hand.
    obj.GetComponent<Rigidbody>().isKinematic = true;
    obj.transform.SetParent(hand);
    obj.transform.localPosition = Vector3.zero;
    obj.transform.localRotation = Quaternion.identity;
    // The weapon's slot decides where it goes and replaces any reference already there.
    wpn[w.slot] = w;
    // Written directly rather than through Networkcur_wpn, so this is a local change on each copy.
    cur_wpn = w.slot;
    // Only the owning client rebuilds its weapon list.
    if (hasAuthority) InputCanvas.instance.BuildWeaponList(GetComponent<PlayerLogics>());
  }

  [ClientRpc]
  public void RpcThrowWeapon(int slot, bool drop)
  {
    Weapon w = wpn[slot];
    // An empty slot makes the call do nothing.
    if (w == null) return;
    NetworkConnection owner = GetComponent<NetworkIdentity>().clientAuthorityOwner;
    // Authority goes back to the server before the weapon is unparented.
    if (isServer && owner != null) w.GetComponent<NetworkIdentity>().RemoveClientAuthority(owner);
    wpn[slot] = null;
    // With no parent, the weapon passes the transform.parent check in CmdAddWeapon, so any player
    // can pick it up again.
    w.transform.SetParent(null);
    // Physics resumes, so the weapon falls from where the hand held it.
    w.GetComponent<Rigidbody>().isKinematic = false;
    w.spawner = null;
  }

  [ClientRpc]
  public void RpcTakeDamage(float amount, Vector3 dir, NetworkInstanceId from)
  {
    // A player already at 0 hp ignores further hits, so the death messages fire once per life.
    if (hp.value <= 0) return;
    // Clamped at 0: a player with 30 hp hit for 50 ends at 0, not −20, and the death branch runs.
    hp.value = Mathf.Max(0, hp.value - amount);
    HitInfo info = new HitInfo();
    info.from = from;
    info.amount = amount;
    // The shooter may already be gone. Then only this player's own messages are sent.
    GameObject shooter = ClientScene.FindLocalObject(from);
    // SendMessage calls OnDamage on every component of this object that defines it; a receiver is
    // not required.
    SendMessage("OnDamage", info, SendMessageOptions.DontRequireReceiver);
    if (shooter != null) shooter.SendMessage("OnDoDamage", info, SendMessageOptions.DontRequireReceiver);
    // Only the owning client shows the blood effect.
    if (hasAuthority) InputCanvas.Blood();
    // Hits that leave hp above 0 stop here.
    if (hp.value > 0) return;
    // On death, this object gets OnDeath and OnKilled with the shooter's id. The shooter gets
    // OnKill with this player's netId.
    SendMessage("OnDeath", SendMessageOptions.DontRequireReceiver);
    SendMessage("OnKilled", from, SendMessageOptions.DontRequireReceiver);
    if (shooter != null) shooter.SendMessage("OnKill", netId, SendMessageOptions.DontRequireReceiver);
  }

  [ClientRpc]
  public void RpcFire(Vector3 to)
  {
    // Uses the synced cur_wpn on this client to pick the muzzle and the projectile prefab.
    Weapon w = wpn[cur_wpn];
    // The projectile is aimed from the muzzle at the server's aim point. It is created locally
    // with Instantiate, not network-spawned, so each client runs its own copy.
    GameObject p = (GameObject)Instantiate(w.projectile, w.Hole.position, Quaternion.LookRotation(to - w.Hole.position));
    // Tells the projectile which player fired it.
    p.GetComponent<Projectile>().from = this;
    GetComponent<RadarPoint>().TimeAfterLastShot = radar_time;
  }

  [ClientRpc]
  public void RpcRespawn()
  {
    // Health is restored on every copy, because each client keeps its own hp.
    hp.value = hp.maxvalue;
    GetComponent<RadarPoint>().isDeath = false;
    // Everything below concerns only the owner's UI.
    if (!hasAuthority) return;
    // Undoes PlayerInput.OnDeath: the die layer (2) goes and the layer below shows again.
    InputCanvas.instance.die_panel.SetActive(false);
    UIPanels.instance.VisiblePreviousPanel(2);
    CameraRig.instance.enableRotation = true;
  }

  void UNetVersion(){}

  /// <summary>
  /// Server writes go through this setter. SetSyncVar stores the value and sets dirty bit 1 so
  /// OnSerialize sends it.
  /// </summary>
  public int Networkcur_wpn
  {
    get
    {
      return this.cur_wpn;
    }
    [param: In]
    set
    {
      base.SetSyncVar<int>(value, ref this.cur_wpn, 1u);
    }
  }
  /// <summary>
  /// Same pattern as Networkcur_wpn, using dirty bit 2.
  /// </summary>
  public Vector3 Networkaim
  {
    get
    {
      return this.aim;
    }
    [param: In]
    set
    {
      base.SetSyncVar<Vector3>(value, ref this.aim, 2u);
    }
  }
  /// <summary>
  /// Runs on the server when the command arrives. It reads the arguments in the order CallCmdSetAim
  /// wrote them.
  /// </summary>
  protected static void InvokeCmdCmdSetAim(NetworkBehaviour obj, NetworkReader reader)
  {
    if (!NetworkServer.active)
    {
      Debug.LogError("Command CmdSetAim called on client.");
      return;
    }
    ((PlayerControl)obj).CmdSetAim(reader.ReadVector3());
  }
  /// <summary>
  /// On a host the command runs directly. On a pure client it is packed and sent on channel 0.
  /// </summary>
  public void CallCmdSetAim(Vector3 pos)
  {
    if (!NetworkClient.active)
    {
      Debug.LogError("Command function CmdSetAim called on server.");
      return;
    }
    if (base.isServer)
    {
      this.CmdSetAim(pos);
      return;
    }
    NetworkWriter networkWriter = new NetworkWriter();
    // Header: two shorts, 0 and then 5 for commands (the RPC senders use 2), followed by the
    // message id and the netId the receiver dispatches on.
    networkWriter.Write((short)0);
    networkWriter.Write((short)5);
    networkWriter.WritePackedUInt32((uint)PlayerControl.kCmdCmdSetAim);
    networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
    networkWriter.Write(pos);
    base.SendCommandInternal(networkWriter, 0, "CmdSetAim");
  }
  protected static void InvokeCmdCmdShoot(NetworkBehaviour obj, NetworkReader reader)
  {
    if (!NetworkServer.active)
    {
      Debug.LogError("Command CmdShoot called on client.");
      return;
    }
    ((PlayerControl)obj).CmdShoot();
  }
  /// <summary>
  /// Takes no arguments: the server uses its own aim and cur_wpn.
  /// </summary>
  public void CallCmdShoot()
  {
    if (!NetworkClient.active)
    {
      Debug.LogError("Command function CmdShoot called on server.");
      return;
    }
    if (base.isServer)
    {
      this.CmdShoot();
      return;
    }
    NetworkWriter networkWriter = new NetworkWriter();
    networkWriter.Write((short)0);
    networkWriter.Write((short)5);
    networkWriter.WritePackedUInt32((uint)PlayerControl.kCmdCmdShoot);
    networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
    base.SendCommandInternal(networkWriter, 0, "CmdShoot");
  }
  protected static void InvokeCmdCmdReload(NetworkBehaviour obj, NetworkReader reader)
  {
    if (!NetworkServer.active)
    {
      Debug.LogError("Command CmdReload called on client.");
      return;
    }
    ((PlayerControl)obj).CmdReload();
  }
  public void CallCmdReload()
  {
    if (!NetworkClient.active)
    {
      Debug.LogError("Command function CmdReload called on server.");
      return;
    }
    if (base.isServer)
    {
      this.CmdReload();
      return;
    }
    NetworkWriter networkWriter = new NetworkWriter();
    networkWriter.Write((short)0);
    networkWriter.Write((short)5);
    networkWriter.WritePackedUInt32((uint)PlayerControl.kCmdCmdReload);
    networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
    base.SendCommandInternal(networkWriter, 0, "CmdReload");
  }
  protected static void InvokeCmdCmdSwitchWeapon(NetworkBehaviour obj, NetworkReader reader)
  {
    if (!NetworkServer.active)
    {
      Debug.LogError("Command CmdSwitchWeapon called on client.");
      return;
    }
    ((PlayerControl)obj).CmdSwitchWeapon((int)reader.ReadPackedUInt32());
  }
  public void CallCmdSwitchWeapon(int dir)
  {
    if (!NetworkClient.active)
    {
      Debug.LogError("Command function CmdSwitchWeapon called on server.");
      return;
    }
    if (base.isServer)
    {
      this.CmdSwitchWeapon(dir);
      return;
    }
    NetworkWriter networkWriter = new NetworkWriter();
    networkWriter.Write((short)0);
    networkWriter.Write((short)5);
    networkWriter.WritePackedUInt32((uint)PlayerControl.kCmdCmdSwitchWeapon);
    networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
    // dir travels as a packed unsigned value. −1 becomes 4294967295, and the (int) cast in
    // InvokeCmdCmdSwitchWeapon turns it back into −1.
    networkWriter.WritePackedUInt32((uint)dir);
    base.SendCommandInternal(networkWriter, 0, "CmdSwitchWeapon");
  }
  protected static void InvokeCmdCmdAddWeapon(NetworkBehaviour obj, NetworkReader reader)
  {
    if (!NetworkServer.active)
    {
      Debug.LogError("Command CmdAddWeapon called on client.");
      return;
    }
    ((PlayerControl)obj).CmdAddWeapon(reader.ReadNetworkId());
  }
  public void CallCmdAddWeapon(NetworkInstanceId id)
  {
    if (!NetworkClient.active)
    {
      Debug.LogError("Command function CmdAddWeapon called on server.");
      return;
    }
    if (base.isServer)
    {
      this.CmdAddWeapon(id);
      return;
    }
    NetworkWriter networkWriter = new NetworkWriter();
    networkWriter.Write((short)0);
    networkWriter.Write((short)5);
    networkWriter.WritePackedUInt32((uint)PlayerControl.kCmdCmdAddWeapon);
    networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
    networkWriter.Write(id);
    base.SendCommandInternal(networkWriter, 0, "CmdAddWeapon");
  }
  protected static void InvokeCmdCmdRespawn(NetworkBehaviour obj, NetworkReader reader)
  {
    if (!NetworkServer.active)
    {
      Debug.LogError("Command CmdRespawn called on client.");
      return;
    }
    ((PlayerControl)obj).CmdRespawn(reader.ReadBoolean());
  }
  /// <summary>
  /// The respawn button set up in RpcSetupPlayer calls this with false.
  /// </summary>
  public void CallCmdRespawn(bool bot)
  {
    if (!NetworkClient.active)
    {
      Debug.LogError("Command function CmdRespawn called on server.");
      return;
    }
    if (base.isServer)
    {
      this.CmdRespawn(bot);
      return;
    }
    NetworkWriter networkWriter = new NetworkWriter();
    networkWriter.Write((short)0);
    networkWriter.Write((short)5);
    networkWriter.WritePackedUInt32((uint)PlayerControl.kCmdCmdRespawn);
    networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
    networkWriter.Write(bot);
    base.SendCommandInternal(networkWriter, 0, "CmdRespawn");
  }
  protected static void InvokeRpcRpcSetPosition(NetworkBehaviour obj, NetworkReader reader)
  {
    if (!NetworkClient.active)
    {
      Debug.LogError("RPC RpcSetPosition called on server.");
      return;
    }
    ((PlayerControl)obj).RpcSetPosition(reader.ReadVector3());
  }
  /// <summary>
  /// Server only. The RPC goes to every client, and on a host the local client runs it too, so
  /// unlike the command senders there is no direct call.
  /// </summary>
  public void CallRpcSetPosition(Vector3 pos)
  {
    if (!NetworkServer.active)
    {
      Debug.LogError("RPC Function RpcSetPosition called on client.");
      return;
    }
    NetworkWriter networkWriter = new NetworkWriter();
    networkWriter.Write((short)0);
    networkWriter.Write((short)2);
    networkWriter.WritePackedUInt32((uint)PlayerControl.kRpcRpcSetPosition);
    networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
    networkWriter.Write(pos);
    base.SendRPCInternal(networkWriter, 0, "RpcSetPosition");
  }
  protected static void InvokeRpcRpcSetupPlayer(NetworkBehaviour obj, NetworkReader reader)
  {
    if (!NetworkClient.active)
    {
      Debug.LogError("RPC RpcSetupPlayer called on server.");
      return;
    }
    ((PlayerControl)obj).RpcSetupPlayer();
  }
  public void CallRpcSetupPlayer()
  {
    if (!NetworkServer.active)
    {
      Debug.LogError("RPC Function RpcSetupPlayer called on client.");
      return;
    }
    NetworkWriter networkWriter = new NetworkWriter();
    networkWriter.Write((short)0);
    networkWriter.Write((short)2);
    networkWriter.WritePackedUInt32((uint)PlayerControl.kRpcRpcSetupPlayer);
    networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
    base.SendRPCInternal(networkWriter, 0, "RpcSetupPlayer");
  }
  protected static void InvokeRpcRpcSetupBot(NetworkBehaviour obj, NetworkReader reader)
  {
    if (!NetworkClient.active)
    {
      Debug.LogError("RPC RpcSetupBot called on server.");
      return;
    }
    ((PlayerControl)obj).RpcSetupBot();
  }
  public void CallRpcSetupBot()
  {
    if (!NetworkServer.active)
    {
      Debug.LogError("RPC Function RpcSetupBot called on client.");
      return;
    }
    NetworkWriter networkWriter = new NetworkWriter();
    networkWriter.Write((short)0);
    networkWriter.Write((short)2);
    networkWriter.WritePackedUInt32((uint)PlayerControl.kRpcRpcSetupBot);
    networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
    base.SendRPCInternal(networkWriter, 0, "RpcSetupBot");
  }
  protected static void InvokeRpcRpcAddWeapon(NetworkBehaviour obj, NetworkReader reader)
  {
    if (!NetworkClient.active)
    {
      Debug.LogError("RPC RpcAddWeapon called on server.");
      return;
    }
    ((PlayerControl)obj).RpcAddWeapon(reader.ReadNetworkId());
  }
  public void CallRpcAddWeapon(NetworkInstanceId id)
  {
    if (!NetworkServer.active)
    {
      Debug.LogError("RPC Function RpcAddWeapon called on client.");
      return;
    }
    NetworkWriter networkWriter = new NetworkWriter();
    networkWriter.Write((short)0);
    networkWriter.Write((short)2);
    networkWriter.WritePackedUInt32((uint)PlayerControl.kRpcRpcAddWeapon);
    networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
    networkWriter.Write(id);
    base.SendRPCInternal(networkWriter, 0, "RpcAddWeapon");
  }
  protected static void InvokeRpcRpcThrowWeapon(NetworkBehaviour obj, NetworkReader reader)
  {
    if (!NetworkClient.active)
    {
      Debug.LogError("RPC RpcThrowWeapon called on server.");
      return;
    }
    ((PlayerControl)obj).RpcThrowWeapon((int)reader.ReadPackedUInt32(), reader.ReadBoolean());
  }
  public void CallRpcThrowWeapon(int slot, bool drop)
  {
    if (!NetworkServer.active)
    {
      Debug.LogError("RPC Function RpcThrowWeapon called on client.");
      return;
    }
    NetworkWriter networkWriter = new NetworkWriter();
    networkWriter.Write((short)0);
    networkWriter.Write((short)2);
    networkWriter.WritePackedUInt32((uint)PlayerControl.kRpcRpcThrowWeapon);
    networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
    networkWriter.WritePackedUInt32((uint)slot);
    networkWriter.Write(drop);
    base.SendRPCInternal(networkWriter, 0, "RpcThrowWeapon");
  }
  protected static void InvokeRpcRpcTakeDamage(NetworkBehaviour obj, NetworkReader reader)
  {
    if (!NetworkClient.active)
    {
      Debug.LogError("RPC RpcTakeDamage called on server.");
      return;
    }
    ((PlayerControl)obj).RpcTakeDamage(reader.ReadSingle(), reader.ReadVector3(), reader.ReadNetworkId());
  }
  public void CallRpcTakeDamage(float amount, Vector3 dir, NetworkInstanceId from)
  {
    if (!NetworkServer.active)
    {
      Debug.LogError("RPC Function RpcTakeDamage called on client.");
      return;
    }
    NetworkWriter networkWriter = new NetworkWriter();
    networkWriter.Write((short)0);
    networkWriter.Write((short)2);
    networkWriter.WritePackedUInt32((uint)PlayerControl.kRpcRpcTakeDamage);
    networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
    networkWriter.Write(amount);
    networkWriter.Write(dir);
    networkWriter.Write(from);
    base.SendRPCInternal(networkWriter, 0, "RpcTakeDamage");
  }
  protected static void InvokeRpcRpcFire(NetworkBehaviour obj, NetworkReader reader)
  {
    if (!NetworkClient.active)
    {
      Debug.LogError("RPC RpcFire called on server.");
      return;
    }
    ((PlayerControl)obj).RpcFire(reader.ReadVector3());
  }
  public void CallRpcFire(Vector3 to)
  {
    if (!NetworkServer.active)
    {
      Debug.LogError("RPC Function RpcFire called on client.");
      return;
    }
    NetworkWriter networkWriter = new NetworkWriter();
    networkWriter.Write((short)0);
    networkWriter.Write((short)2);
    networkWriter.WritePackedUInt32((uint)PlayerControl.kRpcRpcFire);
    networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
    networkWriter.Write(to);
    base.SendRPCInternal(networkWriter, 0, "RpcFire");
  }
  protected static void InvokeRpcRpcRespawn(NetworkBehaviour obj, NetworkReader reader)
  {
    if (!NetworkClient.active)
    {
      Debug.LogError("RPC RpcRespawn called on server.");
      return;
    }
    ((PlayerControl)obj).RpcRespawn();
  }
  public void CallRpcRespawn()
  {
    if (!NetworkServer.active)
    {
      Debug.LogError("RPC Function RpcRespawn called on client.");
      return;
    }
    NetworkWriter networkWriter = new NetworkWriter();
    networkWriter.Write((short)0);
    networkWriter.Write((short)2);
    networkWriter.WritePackedUInt32((uint)PlayerControl.kRpcRpcRespawn);
    networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
    base.SendRPCInternal(networkWriter, 0, "RpcRespawn");
  }

  /// <summary>
  /// Binds each message id to its Invoke method, with commands and RPCs in separate tables. The ids
  /// must be identical on server and client, or incoming messages find no handler.
  /// </summary>
  static PlayerControl()
  {
    PlayerControl.kCmdCmdSetAim = -1626474290;
    NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerControl), PlayerControl.kCmdCmdSetAim, new NetworkBehaviour.CmdDelegate(PlayerControl.InvokeCmdCmdSetAim));
    PlayerControl.kCmdCmdShoot = -1425542542;
    NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerControl), PlayerControl.kCmdCmdShoot, new NetworkBehaviour.CmdDelegate(PlayerControl.InvokeCmdCmdShoot));
    PlayerControl.kCmdCmdReload = 1203733106;
    NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerControl), PlayerControl.kCmdCmdReload, new NetworkBehaviour.CmdDelegate(PlayerControl.InvokeCmdCmdReload));
    PlayerControl.kCmdCmdSwitchWeapon = -2069338452;
    NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerControl), PlayerControl.kCmdCmdSwitchWeapon, new NetworkBehaviour.CmdDelegate(PlayerControl.InvokeCmdCmdSwitchWeapon));
    PlayerControl.kCmdCmdAddWeapon = 1838471542;
    NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerControl), PlayerControl.kCmdCmdAddWeapon, new NetworkBehaviour.CmdDelegate(PlayerControl.InvokeCmdCmdAddWeapon));
    PlayerControl.kCmdCmdRespawn = -1954830006;
    NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerControl), PlayerControl.kCmdCmdRespawn, new NetworkBehaviour.CmdDelegate(PlayerControl.InvokeCmdCmdRespawn));
    PlayerControl.kRpcRpcSetPosition = -1062286494;
    NetworkBehaviour.RegisterRpcDelegate(typeof(PlayerControl), PlayerControl.kRpcRpcSetPosition, new NetworkBehaviour.CmdDelegate(PlayerControl.InvokeRpcRpcSetPosition));
    PlayerControl.kRpcRpcSetupPlayer = 1716590428;
    NetworkBehaviour.RegisterRpcDelegate(typeof(PlayerControl), PlayerControl.kRpcRpcSetupPlayer, new NetworkBehaviour.CmdDelegate(PlayerControl.InvokeRpcRpcSetupPlayer));
    PlayerControl.kRpcRpcSetupBot = -1355906592;
    NetworkBehaviour.RegisterRpcDelegate(typeof(PlayerControl), PlayerControl.kRpcRpcSetupBot, new NetworkBehaviour.CmdDelegate(PlayerControl.InvokeRpcRpcSetupBot));
    PlayerControl.kRpcRpcAddWeapon = -1540929978;
    NetworkBehaviour.RegisterRpcDelegate(typeof(PlayerControl), PlayerControl.kRpcRpcAddWeapon, new NetworkBehaviour.CmdDelegate(PlayerControl.InvokeRpcRpcAddWeapon));
    PlayerControl.kRpcRpcThrowWeapon = 1271390532;
    NetworkBehaviour.RegisterRpcDelegate(typeof(PlayerControl), PlayerControl.kRpcRpcThrowWeapon, new NetworkBehaviour.CmdDelegate(PlayerControl.InvokeRpcRpcThrowWeapon));
    PlayerControl.kRpcRpcTakeDamage = -2105427562;
    NetworkBehaviour.RegisterRpcDelegate(typeof(PlayerControl), PlayerControl.kRpcRpcTakeDamage, new NetworkBehaviour.CmdDelegate(PlayerControl.InvokeRpcRpcTakeDamage));
    PlayerControl.kRpcRpcFire = 823576950;
    NetworkBehaviour.RegisterRpcDelegate(typeof(PlayerControl), PlayerControl.kRpcRpcFire, new NetworkBehaviour.CmdDelegate(PlayerControl.InvokeRpcRpcFire));
    PlayerControl.kRpcRpcRespawn = -1296817134;
    NetworkBehaviour.RegisterRpcDelegate(typeof(PlayerControl), PlayerControl.kRpcRpcRespawn, new NetworkBehaviour.CmdDelegate(PlayerControl.InvokeRpcRpcRespawn));
    // Registers the behaviour name for the network CRC check that compares script sets between
    // peers.
    NetworkCRC.RegisterBehaviour("PlayerControl", 0);
  }

  /// <summary>
  /// With forceAll, both values go out with no mask, matching the initialState branch of
  /// OnDeserialize. Otherwise the dirty mask is written once, before the first changed value,
  /// followed by the changed values in bit order.
  /// </summary>
  public override bool OnSerialize(NetworkWriter writer, bool forceAll)
  {
    if (forceAll)
    {
      writer.WritePackedUInt32((uint)this.cur_wpn);
      writer.Write(this.aim);
      return true;
    }
    bool flag = false;
    // Example: when only aim changed, the mask 2 is written, then the Vector3. The reader sees 2 &
    // 1 == 0, skips cur_wpn and reads aim.
    if ((base.syncVarDirtyBits & 1u) != 0u)
    {
      if (!flag)
      {
        writer.WritePackedUInt32(base.syncVarDirtyBits);
        flag = true;
      }
      writer.WritePackedUInt32((uint)this.cur_wpn);
    }
    if ((base.syncVarDirtyBits & 2u) != 0u)
    {
      if (!flag)
      {
        writer.WritePackedUInt32(base.syncVarDirtyBits);
        flag = true;
      }
      writer.Write(this.aim);
    }
    // When nothing changed, the mask is still written so the reader has one to read, and false
    // reports no change.
    if (!flag)
    {
      writer.WritePackedUInt32(base.syncVarDirtyBits);
    }
    return flag;
  }
  /// <summary>
  /// Reads in exactly the order OnSerialize wrote. Any mismatch would shift every later field.
  /// </summary>
  public override void OnDeserialize(NetworkReader reader, bool initialState)
  {
    if (initialState)
    {
      this.cur_wpn = (int)reader.ReadPackedUInt32();
      this.aim = reader.ReadVector3();
      return;
    }
    int num = (int)reader.ReadPackedUInt32();
    if ((num & 1) != 0)
    {
      this.cur_wpn = (int)reader.ReadPackedUInt32();
    }
    if ((num & 2) != 0)
    {
      this.aim = reader.ReadVector3();
    }
  }
}
