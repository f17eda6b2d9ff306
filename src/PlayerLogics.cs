/*
 * Keeps each player's networked score, money, team, skin, team slot and bot flag, and applies the
 * game rules that change them: weapon purchase on the server, rewards for damage and kills, and
 * the respawn countdown. Values change through the Network* properties, each of which marks its
 * own dirty bit (1 score, 2 money, 4 team, 8 skin, 16 num_in_team, 32 is_bot). OnSerialize writes
 * the marked fields and OnDeserialize reads them back in the same order, routing team and skin
 * through SetTeam and SetSkin. Clients reach CmdBuyWeapon through CallCmdBuyWeapon, whose message
 * InvokeCmdCmdBuyWeapon unpacks on the server.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Runtime.InteropServices;

[RequireComponent(typeof(PlayerControl))]
public class PlayerLogics : NetworkBehaviour // только для игрока 
{
  /// <summary>
  /// Write score and money through Networkscore and Networkmoney so the change is marked and sent;
  /// a direct field write stays local.
  /// </summary>
  [SyncVar]public int score;
  [SyncVar]public int money;
  [SyncVar(hook="SetTeam")]public int team;//действия при изменении значения на сервере

  [SyncVar(hook="SetSkin")]public int skin;

  [SyncVar]public int num_in_team;
  [SyncVar]public bool is_bot;

  /// <summary>
  /// Respawn countdown: OnDeath resets it to maxvalue, and Update lowers it while hp is at or below
  /// zero.
  /// </summary>
  public PlayerControl.Stat resp_cd;
  [HideInInspector]public PlayerControl pctrl;

  SkinnedMeshRenderer[] rends;

  bool started;

  /// <summary>
  /// Command id set in the static constructor, registered with InvokeCmdCmdBuyWeapon and written
  /// into each outgoing CmdBuyWeapon message.
  /// </summary>
  private static int kCmdCmdBuyWeapon;

  /// <summary>
  /// Teams 0 and 1 get fixed colours; any other number, e.g. 2 or -1, falls through to red.
  /// </summary>
  public static Color GetTeamColor(int num)//возращает цвет
  {
    switch(num)
    {
      case 0: return new Color(1.00f,0.60f,0.00f); 
      case 1: return new Color(0.40f,0.77f,0.93f);
    }

    return Color.red;
  }

  public static string GetTeamName(int num) // возвращает имя
  {
    switch(num)
    {
      case 0: return "yellow";
      case 1: return "blue";
    }

    return "undefined";
  }

  /// <summary>
  /// Can also run from SetTeam when a hook fires before Unity calls Start, so it may execute twice.
  /// </summary>
  void Start () // при создании игрока
  {
    rends = GetComponentsInChildren<SkinnedMeshRenderer>();
    pctrl = GetComponent<PlayerControl>();

    SetTeam(team);

    started=true;
  }

  /// <summary>
  /// Sets the group of every child Aimer and the hp bar colour, then stores the team through
  /// Networkteam. On a host that setter calls back here once, and syncVarHookGuard stops any deeper
  /// nesting.
  /// </summary>
  public void SetTeam(int tm) // выбор команды
  {
    // Without pctrl the hp_bar access below would throw.
    if(pctrl==null) Start(); // если компоненты ещё не получены, то инициализируем
    Aimer[] aims = GetComponentsInChildren<Aimer>();//берем маркеры(квадратики)
    foreach(Aimer a in aims) a.group = tm; // меняем групу на текущую

    pctrl.hp_bar.color = GetTeamColor(tm);
    /* изменяем цвет хп бара на цвет команды*/
    Networkteam = tm; // выставляем команду для игрока
  }

  /// <summary>
  /// SkinChanger.current hides the previous skin object and shows this one, so num must index its
  /// skins array.
  /// </summary>
  public void SetSkin(int num)
  {
    GetComponent<SkinChanger>().current = num;
  }

  [Command]
  public void CmdBuyWeapon(int num)
  {
    /* Покупка оружия */
    Debug.Log("CmdBuyWeapon");
    // Rejects bad indices before any prefab lookup; with 4 weapons only 0 to 3 pass.
    if(num < 0 || num >= PrefabManager.GetWeaponCount()) return;
    // With money 300 and a price of 500 the purchase stops here, with no change.
    if(money<PrefabManager.GetWeapon(num).GetComponent<Weapon>().price) return;

    // Goes through Networkmoney so dirty bit 2 is set and clients get the new balance.
    Networkmoney = money - PrefabManager.GetWeapon(num).GetComponent<Weapon>().price;

    Weapon wp = Instantiate(PrefabManager.GetWeapon(num)).GetComponent<Weapon>();
    // Spawning comes before the RPCs so wp.netId is valid when it is sent.
    NetworkServer.Spawn(wp.gameObject);/* Создаем объект на сервере и у клиентов */

    // The weapon in the same slot is thrown first, then the new one is added.
    pctrl.CallRpcThrowWeapon(wp.slot, true);
    pctrl.CallRpcAddWeapon(wp.netId);
  }

  void Update () // вызывается каждый раз когда кадр обновлен
  {
    if(Input.GetKeyDown(KeyCode.M))
      Networkmoney = money + 1000;

    // The timer runs only while dead; with maxvalue 5 it reaches zero about 5 seconds after
    // OnDeath.
    if (pctrl.hp.value <= 0)/*Отсчет перед повторением игрока */
    {
      if (resp_cd.value > 0)
        resp_cd.value -= Time.deltaTime;
      // Only bots respawn here. The server calls the respawn command directly, while a client
      // sends OnCanRespawn to the other scripts on this object.
      if (resp_cd.value <= 0 && is_bot)
      {
        if (isServer)
        {
          pctrl.CallCmdRespawn(true);
        }else
          SendMessage("OnCanRespawn", SendMessageOptions.DontRequireReceiver);
      }
    }
  }

  void OnDeath() // по данным смерти
  {
    resp_cd.value = resp_cd.maxvalue; // нужно, чтобы новый игрок после смерти показывался спустя какое-то время
  }

  void OnBulletHit(uint from_id)
  {
    GameObject from = PlayerControl.FindById(from_id);
  }


  void OnDamage(PlayerControl.HitInfo info) // вызывается при получении урона
  {
    GameObject from = ClientScene.FindLocalObject(info.from);//поиск противника по его id
  }

  /// <summary>
  /// Pays 5 money per damage point, rounded; 12.2 damage gives 61. Only the server changes money.
  /// </summary>
  void OnDoDamage(PlayerControl.HitInfo info)/* Награда за урон */
  {
    if(isServer)Networkmoney = money + Mathf.RoundToInt(info.amount*5);
  }
  /// <summary>
  /// Killing a teammate costs one point. Killing an enemy gives one point and 500 money. The lookup
  /// runs everywhere, but only the server changes values.
  /// </summary>
  void OnKill(NetworkInstanceId who)
  {
    GameObject from = ClientScene.FindLocalObject(who); /* Получаем игрока и...*/
    PlayerLogics plr = from.GetComponent<PlayerLogics>();
    if(isServer)
    {
      if(plr.team==team)
      {
        Networkscore = score-1;
      }else{
        Networkscore = score+1;
        Networkmoney = money + 500;
      }
    }
  }

  /// <summary>
  /// Logs "killer killed victim" with team-tagged nicknames, resolving the killer from its network
  /// id.
  /// </summary>
  void OnKilled(NetworkInstanceId from) // при убийстве по данным NetworkInstanceId откуда пришло команда на убийство
  {
    PlayerControl pp =  ClientScene.FindLocalObject(from).GetComponent<PlayerControl>(); // получаем объект плеера, который заскриптил убийство
    PlayerLogics plr = pp.GetComponent<PlayerLogics>();

    Logger.Log(Logger.Nickname(pp.name, plr.team)+" killed "+Logger.Nickname(pctrl.name,team)); // это вывод в логе
  }

  void UNetVersion(){}

  public int Networkscore
  {
    get
    {
      return score;
    }
    [param: In]
    set
    {
      SetSyncVar(value, ref score, 1u);
    }
  }
  public int Networkmoney
  {
    get
    {
      return money;
    }
    [param: In]
    set
    {
      SetSyncVar(value, ref money, 2u);
    }
  }
  /// <summary>
  /// On a host the setter runs SetTeam locally before storing, with syncVarHookGuard held so that
  /// SetTeam's own write here does not recurse.
  /// </summary>
  public int Networkteam
  {
    get
    {
      return team;
    }
    [param: In]
    set
    {
      if (NetworkServer.localClientActive && !base.syncVarHookGuard)
      {
        base.syncVarHookGuard = true;
        this.SetTeam(value);
        base.syncVarHookGuard = false;
      }
      base.SetSyncVar<int>(value, ref team, 4u);
    }
  }
  public int Networkskin
  {
    get
    {
      return skin;
    }
    [param: In]
    set
    {
      if (NetworkServer.localClientActive && !base.syncVarHookGuard)
      {
        base.syncVarHookGuard = true;
        this.SetSkin(value);
        base.syncVarHookGuard = false;
      }
      base.SetSyncVar<int>(value, ref skin, 8u);
    }
  }
  public int Networknum_in_team
  {
    get
    {
      return this.num_in_team;
    }
    [param: In]
    set
    {
      base.SetSyncVar<int>(value, ref this.num_in_team, 16u);
    }
  }
  public bool Networkis_bot
  {
    get
    {
      return this.is_bot;
    }
    [param: In]
    set
    {
      base.SetSyncVar<bool>(value, ref this.is_bot, 32u);
    }
  }
  /// <summary>
  /// Server-side entry for the command; reads the weapon index as a packed uint and refuses when no
  /// server is active.
  /// </summary>
  protected static void InvokeCmdCmdBuyWeapon(NetworkBehaviour obj, NetworkReader reader)
  {
    if (!NetworkServer.active)
    {
      Debug.LogError("Command CmdBuyWeapon called on client.");
      return;
    }
    ((PlayerLogics)obj).CmdBuyWeapon((int)reader.ReadPackedUInt32());
  }
  /// <summary>
  /// Host players call CmdBuyWeapon directly. Others send a message ending with the index as a
  /// packed uint; -1 becomes 4294967295, reads back as -1 and is rejected by the bounds check.
  /// </summary>
  public void CallCmdBuyWeapon(int num)
  {
    if (!NetworkClient.active)
    {
      Debug.LogError("Command function CmdBuyWeapon called on server.");
      return;
    }
    if (base.isServer)
    {
      this.CmdBuyWeapon(num);
      return;
    }
    NetworkWriter networkWriter = new NetworkWriter();
    networkWriter.Write((short)0);
    networkWriter.Write((short)5);
    networkWriter.WritePackedUInt32((uint)PlayerLogics.kCmdCmdBuyWeapon);
    networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
    networkWriter.WritePackedUInt32((uint)num);
    base.SendCommandInternal(networkWriter, 0, "CmdBuyWeapon");
  }

  /// <summary>
  /// Registers the command handler under kCmdCmdBuyWeapon so incoming CmdBuyWeapon messages reach
  /// InvokeCmdCmdBuyWeapon.
  /// </summary>
  static PlayerLogics()
  {
    PlayerLogics.kCmdCmdBuyWeapon = -1225989524;
    NetworkBehaviour.RegisterCommandDelegate(typeof(PlayerLogics), PlayerLogics.kCmdCmdBuyWeapon, new NetworkBehaviour.CmdDelegate(PlayerLogics.InvokeCmdCmdBuyWeapon));
    NetworkCRC.RegisterBehaviour("PlayerLogics", 0);
  }
  
  /// <summary>
  /// forceAll writes all six fields in a fixed order and returns true. Otherwise the dirty mask
  /// goes out once, before the first changed field, followed by the changed fields in bit order.
  /// With money and skin dirty it writes 10, money, skin. With nothing dirty it writes only the
  /// mask and returns false.
  /// </summary>
  public override bool OnSerialize(NetworkWriter writer, bool forceAll)
  {
    if (forceAll)
    {
      writer.WritePackedUInt32((uint)this.score);
      writer.WritePackedUInt32((uint)this.money);
      writer.WritePackedUInt32((uint)this.team);
      writer.WritePackedUInt32((uint)this.skin);
      writer.WritePackedUInt32((uint)this.num_in_team);
      writer.Write(this.is_bot);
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
      writer.WritePackedUInt32((uint)this.score);
    }
    if ((base.syncVarDirtyBits & 2u) != 0u)
    {
      if (!flag)
      {
        writer.WritePackedUInt32(base.syncVarDirtyBits);
        flag = true;
      }
      writer.WritePackedUInt32((uint)this.money);
    }
    if ((base.syncVarDirtyBits & 4u) != 0u)
    {
      if (!flag)
      {
        writer.WritePackedUInt32(base.syncVarDirtyBits);
        flag = true;
      }
      writer.WritePackedUInt32((uint)this.team);
    }
    if ((base.syncVarDirtyBits & 8u) != 0u)
    {
      if (!flag)
      {
        writer.WritePackedUInt32(base.syncVarDirtyBits);
        flag = true;
      }
      writer.WritePackedUInt32((uint)this.skin);
    }
    if ((base.syncVarDirtyBits & 16u) != 0u)
    {
      if (!flag)
      {
        writer.WritePackedUInt32(base.syncVarDirtyBits);
        flag = true;
      }
      writer.WritePackedUInt32((uint)this.num_in_team);
    }
    if ((base.syncVarDirtyBits & 32u) != 0u)
    {
      if (!flag)
      {
        writer.WritePackedUInt32(base.syncVarDirtyBits);
        flag = true;
      }
      writer.Write(this.is_bot);
    }
    if (!flag)
    {
      writer.WritePackedUInt32(base.syncVarDirtyBits);
    }
    return flag;
  }
  /// <summary>
  /// Must read in the same order OnSerialize writes. The initial state sets the fields without
  /// hooks, while updates apply SetTeam and SetSkin for bits 4 and 8.
  /// </summary>
  public override void OnDeserialize(NetworkReader reader, bool initialState)
  {
    if (initialState)
    {
      this.score = (int)reader.ReadPackedUInt32();
      this.money = (int)reader.ReadPackedUInt32();
      this.team = (int)reader.ReadPackedUInt32();
      this.skin = (int)reader.ReadPackedUInt32();
      this.num_in_team = (int)reader.ReadPackedUInt32();
      this.is_bot = reader.ReadBoolean();
      return;
    }
    int num = (int)reader.ReadPackedUInt32();
    if ((num & 1) != 0)
    {
      this.score = (int)reader.ReadPackedUInt32();
    }
    if ((num & 2) != 0)
    {
      this.money = (int)reader.ReadPackedUInt32();
    }
    if ((num & 4) != 0)
    {
      this.SetTeam((int)reader.ReadPackedUInt32());
    }
    if ((num & 8) != 0)
    {
      this.SetSkin((int)reader.ReadPackedUInt32());
    }
    if ((num & 16) != 0)
    {
      this.num_in_team = (int)reader.ReadPackedUInt32();
    }
    if ((num & 32) != 0)
    {
      this.is_bot = reader.ReadBoolean();
    }
  }
}
