using UnityEngine;
using UnityEngine.Networking;

public class PlayerControl : NetworkBehaviour
{
  [System.Serializable]
  public struct Stat
  {
    public float value;
    public float maxvalue;
  }

  public struct HitInfo
  {
    public NetworkInstanceId from;
    public float amount;
  }

  public Stat hp;
  public HealthBar hp_bar;
  public Transform hand;
  public Weapon[] wpn;
  public int cur_wpn;
  public Vector3 aim;
  public float radar_time = 3f; // how long a shot shows the shooter on the radar

  Animator anim;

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

  public static GameObject FindById(uint id)
  {
    if (NetworkServer.active) return NetworkServer.FindLocalObject(new NetworkInstanceId(id));
    return ClientScene.FindLocalObject(new NetworkInstanceId(id));
  }

  // Radians, positive when v2 lies to the right of v1 around n.
  public static float AngleSigned(Vector3 v1, Vector3 v2, Vector3 n)
  {
    return Mathf.Atan2(Vector3.Dot(n, Vector3.Cross(v1, v2)), Vector3.Dot(v1, v2));
  }

  void Awake()
  {
    anim = GetComponent<Animator>();
  }

  void Update()
  {
    hp_bar.value = hp.value / hp.maxvalue;
  }

  public void SetMovement(float forward, float side, bool sprint)
  {
    anim.SetFloat("Forward", forward);
    anim.SetFloat("Strafe", side);
    anim.SetBool("Sprint", sprint);
  }

  void AimOrient()
  {
    Vector3 dir = Vector3.ProjectOnPlane(aim - transform.position, Vector3.up);
    if (dir.magnitude > 0.001f) transform.rotation = Quaternion.LookRotation(dir);
  }

  public void AddDefWpn()
  {
    Weapon w = Instantiate(PrefabManager.GetDefaultWeapon()).GetComponent<Weapon>();
    NetworkServer.Spawn(w.gameObject);
    CallRpcAddWeapon(w.netId);
  }

  [Command]
  public void CmdSetAim(Vector3 pos)
  {
    aim = pos;
  }

  [Command]
  public void CmdShoot()
  {
    Weapon w = wpn[cur_wpn];
    if (hp.value <= 0 || w == null || !w.CanShoot()) return;
    w.Shoot();
    CallRpcFire(aim);
  }

  [Command]
  public void CmdReload()
  {
    if (wpn[cur_wpn] != null) wpn[cur_wpn].Reload();
  }

  [Command]
  public void CmdSwitchWeapon(int dir)
  {
    for (int i = 1; i < wpn.Length; i++)
    {
      int s = ((cur_wpn + dir * i) % wpn.Length + wpn.Length) % wpn.Length;
      if (wpn[s] != null)
      {
        cur_wpn = s;
        return;
      }
    }
  }

  [Command]
  public void CmdAddWeapon(NetworkInstanceId id)
  {
    GameObject obj = NetworkServer.FindLocalObject(id);
    // A weapon already in someone's hand cannot be taken.
    if (obj == null || obj.GetComponent<Weapon>() == null || obj.transform.parent != null) return;
    CallRpcThrowWeapon(obj.GetComponent<Weapon>().slot, true);
    CallRpcAddWeapon(id);
  }

  [Command]
  public void CmdRespawn(bool bot)
  {
    if (hp.value > 0) return;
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
    GetComponent<PlayerAI>().enabled = false;
    GetComponent<PlayerInput>().enabled = hasAuthority;
    if (!hasAuthority) { RemoveHud(); return; }
    GetComponent<PlayeUI>().enabled = GetComponent<ItemPicker>().enabled = true;
    PlayerLogics plog = GetComponent<PlayerLogics>();
    CameraRig.instance.target = transform;
    Aimer.camgroup = plog.team;
    InputCanvas.instance.BuildWeaponList(plog);
    InputCanvas.instance.resp_btn.onClick.RemoveAllListeners();
    InputCanvas.instance.resp_btn.onClick.AddListener(() => { CallCmdRespawn(false); });
    InputCanvas.instance.switch_wpn.onClick.RemoveAllListeners();
    InputCanvas.instance.switch_wpn.onClick.AddListener(() => { CallCmdSwitchWeapon(1); });
  }

  [ClientRpc]
  public void RpcSetupBot()
  {
    GetComponent<PlayerAI>().enabled = true;
    GetComponent<PlayerInput>().enabled = false;
    RemoveHud();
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
    GameObject obj = ClientScene.FindLocalObject(id);
    Weapon w = obj.GetComponent<Weapon>();
    obj.GetComponent<Rigidbody>().isKinematic = true;
    obj.transform.SetParent(hand);
    obj.transform.localPosition = Vector3.zero;
    obj.transform.localRotation = Quaternion.identity;
    wpn[w.slot] = w;
    cur_wpn = w.slot;
    if (hasAuthority) InputCanvas.instance.BuildWeaponList(GetComponent<PlayerLogics>());
  }

  [ClientRpc]
  public void RpcThrowWeapon(int slot, bool drop)
  {
    Weapon w = wpn[slot];
    if (w == null) return;
    wpn[slot] = null;
    w.transform.SetParent(null);
    w.GetComponent<Rigidbody>().isKinematic = false;
    w.spawner = null;
  }

  [ClientRpc]
  public void RpcTakeDamage(float amount, Vector3 dir, NetworkInstanceId from)
  {
    if (hp.value <= 0) return;
    hp.value = Mathf.Max(0, hp.value - amount);
    HitInfo info = new HitInfo();
    info.from = from;
    info.amount = amount;
    GameObject shooter = ClientScene.FindLocalObject(from);
    SendMessage("OnDamage", info, SendMessageOptions.DontRequireReceiver);
    if (shooter != null) shooter.SendMessage("OnDoDamage", info, SendMessageOptions.DontRequireReceiver);
    if (hasAuthority) InputCanvas.Blood();
    if (hp.value > 0) return;
    SendMessage("OnDeath", SendMessageOptions.DontRequireReceiver);
    SendMessage("OnKilled", from, SendMessageOptions.DontRequireReceiver);
    if (shooter != null) shooter.SendMessage("OnKill", netId, SendMessageOptions.DontRequireReceiver);
  }

  [ClientRpc]
  public void RpcFire(Vector3 to)
  {
    Weapon w = wpn[cur_wpn];
    if (w == null) return;
    GameObject p = (GameObject)Instantiate(w.projectile, w.Hole.position, Quaternion.LookRotation(to - w.Hole.position));
    p.GetComponent<Projectile>().from = this;
    GetComponent<RadarPoint>().TimeAfterLastShot = radar_time;
  }

  [ClientRpc]
  public void RpcRespawn()
  {
    hp.value = hp.maxvalue;
    GetComponent<RadarPoint>().isDeath = false;
    if (!hasAuthority) return;
    // Undoes PlayerInput.OnDeath: the die layer (2) goes and the layer below shows again.
    InputCanvas.instance.die_panel.SetActive(false);
    UIPanels.instance.VisiblePreviousPanel(2);
    CameraRig.instance.enableRotation = true;
  }

  protected static void InvokeCmdCmdSetAim(NetworkBehaviour obj, NetworkReader reader)
  {
    if (!NetworkServer.active) { Debug.LogError("Command CmdSetAim called on client."); return; }
    ((PlayerControl)obj).CmdSetAim(reader.ReadVector3());
  }
  public void CallCmdSetAim(Vector3 pos)
  {
    if (!NetworkClient.active) { Debug.LogError("Command function CmdSetAim called on server."); return; }
    if (isServer) { CmdSetAim(pos); return; }
    NetworkWriter writer = new NetworkWriter();
    writer.Write((short)0);
    writer.Write((short)5);
    writer.WritePackedUInt32((uint)kCmdCmdSetAim);
    writer.Write(GetComponent<NetworkIdentity>().netId);
    writer.Write(pos);
    SendCommandInternal(writer, 0, "CmdSetAim");
  }
  protected static void InvokeCmdCmdShoot(NetworkBehaviour obj, NetworkReader reader)
  {
    if (!NetworkServer.active) { Debug.LogError("Command CmdShoot called on client."); return; }
    ((PlayerControl)obj).CmdShoot();
  }
  public void CallCmdShoot()
  {
    if (!NetworkClient.active) { Debug.LogError("Command function CmdShoot called on server."); return; }
    if (isServer) { CmdShoot(); return; }
    NetworkWriter writer = new NetworkWriter();
    writer.Write((short)0);
    writer.Write((short)5);
    writer.WritePackedUInt32((uint)kCmdCmdShoot);
    writer.Write(GetComponent<NetworkIdentity>().netId);
    SendCommandInternal(writer, 0, "CmdShoot");
  }
  protected static void InvokeCmdCmdReload(NetworkBehaviour obj, NetworkReader reader)
  {
    if (!NetworkServer.active) { Debug.LogError("Command CmdReload called on client."); return; }
    ((PlayerControl)obj).CmdReload();
  }
  public void CallCmdReload()
  {
    if (!NetworkClient.active) { Debug.LogError("Command function CmdReload called on server."); return; }
    if (isServer) { CmdReload(); return; }
    NetworkWriter writer = new NetworkWriter();
    writer.Write((short)0);
    writer.Write((short)5);
    writer.WritePackedUInt32((uint)kCmdCmdReload);
    writer.Write(GetComponent<NetworkIdentity>().netId);
    SendCommandInternal(writer, 0, "CmdReload");
  }
  protected static void InvokeCmdCmdSwitchWeapon(NetworkBehaviour obj, NetworkReader reader)
  {
    if (!NetworkServer.active) { Debug.LogError("Command CmdSwitchWeapon called on client."); return; }
    ((PlayerControl)obj).CmdSwitchWeapon((int)reader.ReadPackedUInt32());
  }
  public void CallCmdSwitchWeapon(int dir)
  {
    if (!NetworkClient.active) { Debug.LogError("Command function CmdSwitchWeapon called on server."); return; }
    if (isServer) { CmdSwitchWeapon(dir); return; }
    NetworkWriter writer = new NetworkWriter();
    writer.Write((short)0);
    writer.Write((short)5);
    writer.WritePackedUInt32((uint)kCmdCmdSwitchWeapon);
    writer.Write(GetComponent<NetworkIdentity>().netId);
    writer.WritePackedUInt32((uint)dir);
    SendCommandInternal(writer, 0, "CmdSwitchWeapon");
  }
  protected static void InvokeCmdCmdAddWeapon(NetworkBehaviour obj, NetworkReader reader)
  {
    if (!NetworkServer.active) { Debug.LogError("Command CmdAddWeapon called on client."); return; }
    ((PlayerControl)obj).CmdAddWeapon(reader.ReadNetworkId());
  }
  public void CallCmdAddWeapon(NetworkInstanceId id)
  {
    if (!NetworkClient.active) { Debug.LogError("Command function CmdAddWeapon called on server."); return; }
    if (isServer) { CmdAddWeapon(id); return; }
    NetworkWriter writer = new NetworkWriter();
    writer.Write((short)0);
    writer.Write((short)5);
    writer.WritePackedUInt32((uint)kCmdCmdAddWeapon);
    writer.Write(GetComponent<NetworkIdentity>().netId);
    writer.Write(id);
    SendCommandInternal(writer, 0, "CmdAddWeapon");
  }
  protected static void InvokeCmdCmdRespawn(NetworkBehaviour obj, NetworkReader reader)
  {
    if (!NetworkServer.active) { Debug.LogError("Command CmdRespawn called on client."); return; }
    ((PlayerControl)obj).CmdRespawn(reader.ReadBoolean());
  }
  public void CallCmdRespawn(bool bot)
  {
    if (!NetworkClient.active) { Debug.LogError("Command function CmdRespawn called on server."); return; }
    if (isServer) { CmdRespawn(bot); return; }
    NetworkWriter writer = new NetworkWriter();
    writer.Write((short)0);
    writer.Write((short)5);
    writer.WritePackedUInt32((uint)kCmdCmdRespawn);
    writer.Write(GetComponent<NetworkIdentity>().netId);
    writer.Write(bot);
    SendCommandInternal(writer, 0, "CmdRespawn");
  }
  protected static void InvokeRpcRpcSetPosition(NetworkBehaviour obj, NetworkReader reader)
  {
    if (!NetworkClient.active) { Debug.LogError("RPC RpcSetPosition called on server."); return; }
    ((PlayerControl)obj).RpcSetPosition(reader.ReadVector3());
  }
  public void CallRpcSetPosition(Vector3 pos)
  {
    if (!NetworkServer.active) { Debug.LogError("RPC Function RpcSetPosition called on client."); return; }
    NetworkWriter writer = new NetworkWriter();
    writer.Write((short)0);
    writer.Write((short)2);
    writer.WritePackedUInt32((uint)kRpcRpcSetPosition);
    writer.Write(GetComponent<NetworkIdentity>().netId);
    writer.Write(pos);
    SendRPCInternal(writer, 0, "RpcSetPosition");
  }
  protected static void InvokeRpcRpcSetupPlayer(NetworkBehaviour obj, NetworkReader reader)
  {
    if (!NetworkClient.active) { Debug.LogError("RPC RpcSetupPlayer called on server."); return; }
    ((PlayerControl)obj).RpcSetupPlayer();
  }
  public void CallRpcSetupPlayer()
  {
    if (!NetworkServer.active) { Debug.LogError("RPC Function RpcSetupPlayer called on client."); return; }
    NetworkWriter writer = new NetworkWriter();
    writer.Write((short)0);
    writer.Write((short)2);
    writer.WritePackedUInt32((uint)kRpcRpcSetupPlayer);
    writer.Write(GetComponent<NetworkIdentity>().netId);
    SendRPCInternal(writer, 0, "RpcSetupPlayer");
  }
  protected static void InvokeRpcRpcSetupBot(NetworkBehaviour obj, NetworkReader reader)
  {
    if (!NetworkClient.active) { Debug.LogError("RPC RpcSetupBot called on server."); return; }
    ((PlayerControl)obj).RpcSetupBot();
  }
  public void CallRpcSetupBot()
  {
    if (!NetworkServer.active) { Debug.LogError("RPC Function RpcSetupBot called on client."); return; }
    NetworkWriter writer = new NetworkWriter();
    writer.Write((short)0);
    writer.Write((short)2);
    writer.WritePackedUInt32((uint)kRpcRpcSetupBot);
    writer.Write(GetComponent<NetworkIdentity>().netId);
    SendRPCInternal(writer, 0, "RpcSetupBot");
  }
  protected static void InvokeRpcRpcAddWeapon(NetworkBehaviour obj, NetworkReader reader)
  {
    if (!NetworkClient.active) { Debug.LogError("RPC RpcAddWeapon called on server."); return; }
    ((PlayerControl)obj).RpcAddWeapon(reader.ReadNetworkId());
  }
  public void CallRpcAddWeapon(NetworkInstanceId id)
  {
    if (!NetworkServer.active) { Debug.LogError("RPC Function RpcAddWeapon called on client."); return; }
    NetworkWriter writer = new NetworkWriter();
    writer.Write((short)0);
    writer.Write((short)2);
    writer.WritePackedUInt32((uint)kRpcRpcAddWeapon);
    writer.Write(GetComponent<NetworkIdentity>().netId);
    writer.Write(id);
    SendRPCInternal(writer, 0, "RpcAddWeapon");
  }
  protected static void InvokeRpcRpcThrowWeapon(NetworkBehaviour obj, NetworkReader reader)
  {
    if (!NetworkClient.active) { Debug.LogError("RPC RpcThrowWeapon called on server."); return; }
    ((PlayerControl)obj).RpcThrowWeapon((int)reader.ReadPackedUInt32(), reader.ReadBoolean());
  }
  public void CallRpcThrowWeapon(int slot, bool drop)
  {
    if (!NetworkServer.active) { Debug.LogError("RPC Function RpcThrowWeapon called on client."); return; }
    NetworkWriter writer = new NetworkWriter();
    writer.Write((short)0);
    writer.Write((short)2);
    writer.WritePackedUInt32((uint)kRpcRpcThrowWeapon);
    writer.Write(GetComponent<NetworkIdentity>().netId);
    writer.WritePackedUInt32((uint)slot);
    writer.Write(drop);
    SendRPCInternal(writer, 0, "RpcThrowWeapon");
  }
  protected static void InvokeRpcRpcTakeDamage(NetworkBehaviour obj, NetworkReader reader)
  {
    if (!NetworkClient.active) { Debug.LogError("RPC RpcTakeDamage called on server."); return; }
    ((PlayerControl)obj).RpcTakeDamage(reader.ReadSingle(), reader.ReadVector3(), reader.ReadNetworkId());
  }
  public void CallRpcTakeDamage(float amount, Vector3 dir, NetworkInstanceId from)
  {
    if (!NetworkServer.active) { Debug.LogError("RPC Function RpcTakeDamage called on client."); return; }
    NetworkWriter writer = new NetworkWriter();
    writer.Write((short)0);
    writer.Write((short)2);
    writer.WritePackedUInt32((uint)kRpcRpcTakeDamage);
    writer.Write(GetComponent<NetworkIdentity>().netId);
    writer.Write(amount);
    writer.Write(dir);
    writer.Write(from);
    SendRPCInternal(writer, 0, "RpcTakeDamage");
  }
  protected static void InvokeRpcRpcFire(NetworkBehaviour obj, NetworkReader reader)
  {
    if (!NetworkClient.active) { Debug.LogError("RPC RpcFire called on server."); return; }
    ((PlayerControl)obj).RpcFire(reader.ReadVector3());
  }
  public void CallRpcFire(Vector3 to)
  {
    if (!NetworkServer.active) { Debug.LogError("RPC Function RpcFire called on client."); return; }
    NetworkWriter writer = new NetworkWriter();
    writer.Write((short)0);
    writer.Write((short)2);
    writer.WritePackedUInt32((uint)kRpcRpcFire);
    writer.Write(GetComponent<NetworkIdentity>().netId);
    writer.Write(to);
    SendRPCInternal(writer, 0, "RpcFire");
  }
  protected static void InvokeRpcRpcRespawn(NetworkBehaviour obj, NetworkReader reader)
  {
    if (!NetworkClient.active) { Debug.LogError("RPC RpcRespawn called on server."); return; }
    ((PlayerControl)obj).RpcRespawn();
  }
  public void CallRpcRespawn()
  {
    if (!NetworkServer.active) { Debug.LogError("RPC Function RpcRespawn called on client."); return; }
    NetworkWriter writer = new NetworkWriter();
    writer.Write((short)0);
    writer.Write((short)2);
    writer.WritePackedUInt32((uint)kRpcRpcRespawn);
    writer.Write(GetComponent<NetworkIdentity>().netId);
    SendRPCInternal(writer, 0, "RpcRespawn");
  }

  static PlayerControl()
  {
    kCmdCmdSetAim = -1626474290;
    RegisterCommandDelegate(typeof(PlayerControl), kCmdCmdSetAim, new CmdDelegate(InvokeCmdCmdSetAim));
    kCmdCmdShoot = -1425542542;
    RegisterCommandDelegate(typeof(PlayerControl), kCmdCmdShoot, new CmdDelegate(InvokeCmdCmdShoot));
    kCmdCmdReload = 1203733106;
    RegisterCommandDelegate(typeof(PlayerControl), kCmdCmdReload, new CmdDelegate(InvokeCmdCmdReload));
    kCmdCmdSwitchWeapon = -2069338452;
    RegisterCommandDelegate(typeof(PlayerControl), kCmdCmdSwitchWeapon, new CmdDelegate(InvokeCmdCmdSwitchWeapon));
    kCmdCmdAddWeapon = 1838471542;
    RegisterCommandDelegate(typeof(PlayerControl), kCmdCmdAddWeapon, new CmdDelegate(InvokeCmdCmdAddWeapon));
    kCmdCmdRespawn = -1954830006;
    RegisterCommandDelegate(typeof(PlayerControl), kCmdCmdRespawn, new CmdDelegate(InvokeCmdCmdRespawn));
    kRpcRpcSetPosition = -1062286494;
    RegisterRpcDelegate(typeof(PlayerControl), kRpcRpcSetPosition, new CmdDelegate(InvokeRpcRpcSetPosition));
    kRpcRpcSetupPlayer = 1716590428;
    RegisterRpcDelegate(typeof(PlayerControl), kRpcRpcSetupPlayer, new CmdDelegate(InvokeRpcRpcSetupPlayer));
    kRpcRpcSetupBot = -1355906592;
    RegisterRpcDelegate(typeof(PlayerControl), kRpcRpcSetupBot, new CmdDelegate(InvokeRpcRpcSetupBot));
    kRpcRpcAddWeapon = -1540929978;
    RegisterRpcDelegate(typeof(PlayerControl), kRpcRpcAddWeapon, new CmdDelegate(InvokeRpcRpcAddWeapon));
    kRpcRpcThrowWeapon = 1271390532;
    RegisterRpcDelegate(typeof(PlayerControl), kRpcRpcThrowWeapon, new CmdDelegate(InvokeRpcRpcThrowWeapon));
    kRpcRpcTakeDamage = -2105427562;
    RegisterRpcDelegate(typeof(PlayerControl), kRpcRpcTakeDamage, new CmdDelegate(InvokeRpcRpcTakeDamage));
    kRpcRpcFire = 823576950;
    RegisterRpcDelegate(typeof(PlayerControl), kRpcRpcFire, new CmdDelegate(InvokeRpcRpcFire));
    kRpcRpcRespawn = -1296817134;
    RegisterRpcDelegate(typeof(PlayerControl), kRpcRpcRespawn, new CmdDelegate(InvokeRpcRpcRespawn));
    NetworkCRC.RegisterBehaviour("PlayerControl", 0);
  }
}
