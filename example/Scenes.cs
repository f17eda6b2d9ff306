/*
 * Builds every prefab and scene in code and registers them with the engine. Register clears the
 * sprite cache and builds the prefabs, filling static fields such as Player, ActionUI, the
 * list-item templates, Weapons and Ammo. It then registers each scene by name and build index with
 * the method that populates it; both maps share Map. Scene builders hand those prefabs to
 * NetServer, PrefabManager, MainMenu and Shop, so prefabs must exist before any scene loads. Small
 * helpers create plain and UI objects, cached placeholder sprites and layer masks. Relay wires the
 * ad manager's events to handler methods by name.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;
using Velnotia.Admob;

// A touch area (an event trigger in the scene): pointer down and up relayed to its events.
public class TouchArea : MonoBehaviour
{
    /// <summary>
    /// Both events are created here, so listeners can be added right after AddComponent, as
    /// BuildActionUI does. Program's touch and untouch actions invoke them.
    /// </summary>
    public UnityEvent onDown = new UnityEvent();
    public UnityEvent onUp = new UnityEvent();
}

// The scenes and prefabs as the editor would hold them, built in code. Art is blank placeholders.
public static class Scenes
{
    /// <summary>
    /// The player prefab's layer; the masks built with it let rays hit both the default layer 0 and
    /// players.
    /// </summary>
    public const int PlayerLayer = 9;
    /// <summary>
    /// Scene names, in the same order as the menu's map list and map slider.
    /// </summary>
    public static readonly string[] Maps = { "Arena", "Depot" };
    /// <summary>
    /// Null until Register has run BuildPrefabs.
    /// </summary>
    public static GameObject Player, ActionUI, JoinItem, BuyItem, SkinItem, Pointer, Ammo;
    public static GameObject[] Weapons;
    /// <summary>
    /// One sprite per name, so repeated names share a sprite; cleared on every Register so a new
    /// registration builds fresh sprites.
    /// </summary>
    static readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();

    public static void Register()
    {
        sprites.Clear();
        // Prefabs are built inside the disposable scope from Engine.Prefabs(), and before any
        // scene is registered, because scene builders read the fields it fills.
        using (Engine.Prefabs()) BuildPrefabs();
        Engine.RegisterScene("Menu", 0, Menu);
        Engine.RegisterScene(Maps[0], 1, Map);
        Engine.RegisterScene("AdmobSample", 2, Sample);
        Engine.RegisterScene(Maps[1], 3, Map);
    }

    // ---- helpers ----
    static Sprite Spr(string name)
    {
        // A cached name returns the same sprite. Otherwise an 8x8 texture carrying the name is
        // created, and the sprite covers all of it with a centred pivot, so Show can report images
        // and textures by name.
        Sprite s;
        if (sprites.TryGetValue(name, out s)) return s;
        Texture2D t = new Texture2D(8, 8);
        t.name = name;
        s = Sprite.Create(t, new Rect(0, 0, 8, 8), new Vector2(0.5f, 0.5f));
        return sprites[name] = s;
    }

    static LayerMask Mask(params int[] layers)
    {
        int m = 0;
        // Each layer sets its own bit: Mask(0, 9) = 1 | 512 = 513.
        foreach (int l in layers) m |= 1 << l;
        return m;
    }

    static GameObject Go(string name, Transform parent, float x = 0, float y = 0, float z = 0)
    {
        GameObject g = new GameObject(name);
        // The position is applied as local after parenting, so x, y, z are relative to the parent.
        if (parent != null) g.transform.SetParent(parent, false);
        g.transform.localPosition = new Vector3(x, y, z);
        return g;
    }

    static T Comp<T>(string name, Transform parent) where T : Component
    {
        return Ui(name, parent).AddComponent<T>();
    }

    static GameObject Ui(string name, Transform parent, bool active = true)
    {
        // Created with a RectTransform from the start. Passing active = false hides the object,
        // and with it everything below, from Program's lookups.
        GameObject g = new GameObject(name, typeof(RectTransform));
        if (parent != null) g.transform.SetParent(parent, false);
        g.SetActive(active);
        return g;
    }

    static Text Txt(string name, Transform p, string text = "")
    {
        Text t = Comp<Text>(name, p);
        t.text = text;
        return t;
    }

    static Image Img(string name, Transform p, string sprite = null)
    {
        Image i = Comp<Image>(name, p);
        if (sprite != null) i.sprite = Spr(sprite);
        return i;
    }

    static Button Btn(string name, Transform p, string label, params UnityAction[] calls)
    {
        Button b = Comp<Button>(name, p);
        // The child named "Label" gives the button the label that Find and Show use. Listeners are
        // added in the order given, so a button with two calls runs them in that order.
        Txt("Label", b.transform, label);
        foreach (UnityAction a in calls) b.onClick.AddListener(a);
        return b;
    }

    static Slider Sld(string name, Transform p, float min, float max, bool whole, UnityAction call)
    {
        Slider s = Comp<Slider>(name, p);
        s.minValue = min;
        s.maxValue = max;
        s.wholeNumbers = whole;
        // The new value is ignored; each handler reads the slider itself.
        s.onValueChanged.AddListener(v => call());
        return s;
    }

    static BoxCollider Box(string name, Transform p, Vector3 pos, Vector3 size)
    {
        // The collider sits on a new object at pos; size is its full extent.
        BoxCollider c = Go(name, p, pos.x, pos.y, pos.z).AddComponent<BoxCollider>();
        c.size = size;
        return c;
    }

    // Unity's persistent listeners: every event of the manager to the same-named method of each target.
    static void Relay(AdmobManager m, params MonoBehaviour[] targets)
    {
        // The same test id strings are set for both platforms.
        m.AndroidBannerId = m.iOSBannerId = "test-banner";
        m.AndroidInterstitialId = m.iOSInterstitialId = "test-interstitial";
        m.AndroidRewardedVideoId = m.iOSRewardedVideoId = "test-rewarded";
        // Each public UnityEvent field is replaced by a fresh event. For each target that has a
        // public method with the field's name, a listener invokes that method through reflection.
        // Targets without it are skipped, and if no target has it the event stays empty.
        foreach (FieldInfo f in typeof(AdmobManager).GetFields())
        {
            if (f.FieldType != typeof(UnityEvent)) continue;
            UnityEvent e = new UnityEvent();
            f.SetValue(m, e);
            // OnRewardedVideoLoaded alone is routed to a method with a different spelling,
            // OnRewardedVideolLoaded.
            string method = f.Name == "OnRewardedVideoLoaded" ? "OnRewardedVideolLoaded" : f.Name;
            foreach (MonoBehaviour t in targets)
            {
                MethodInfo mi = t.GetType().GetMethod(method);
                MonoBehaviour target = t;
                if (mi != null) e.AddListener(() => mi.Invoke(target, null));
            }
        }
    }

    // ---- prefabs ----
    static void BuildPrefabs()
    {
        // The join and skin items are buttons with empty labels. The buy item has Icon and Price
        // children but no label, so it is found only by name.
        JoinItem = Btn("JoinItem", null, "").gameObject;
        SkinItem = Btn("SkinItem", null, "").gameObject;
        Button buy = Comp<Button>("BuyItem", null);
        Img("Icon", buy.transform);
        Txt("Price", buy.transform);
        BuyItem = buy.gameObject;
        Pointer = Img("RadarPointer", null, "Point").gameObject;
        // The radar's pointer template and the pointer built inside the radar share this tag.
        Pointer.tag = "RadarPointer";

        // Order matters: Weapons[0] is the menu's default weapon and Weapons[1] is what the map's
        // weapon spawner makes. Arguments are slot, price, ammos, magazines, interval and damage.
        // Only slots 0 and 1 are used, matching the two-entry weapon array on the player.
        Weapons = new[]
        {
            Gun("Pistol", 0, 0, 12, 4, 0.3f, 15),
            Gun("Rifle", 1, 1000, 30, 3, 0.1f, 10),
            Gun("Shotgun", 1, 2500, 6, 3, 0.8f, 45),
        };
        GameObject ammo = Go("Ammo", null);
        // A networked pickup with a rigidbody; Menu registers it as a spawnable prefab and the
        // map's ammo spawner makes it.
        ammo.AddComponent<NetworkIdentity>();
        ammo.AddComponent<NetworkTransform>();
        ammo.AddComponent<Rigidbody>();
        ItemObject io = ammo.AddComponent<ItemObject>();
        io.name = "Ammo";
        io.icon = Spr("AmmoIcon");
        Ammo = ammo;

        BuildPlayer();
        BuildActionUI();
    }

    static GameObject Gun(string name, int slot, int price, int ammos, int mags, float interval, float damage)
    {
        // Each gun gets its own bullet prefab carrying that gun's damage, speed 60 and mass 0.02.
        // The hit and blood effects are empty objects.
        GameObject bullet = Go(name + "Bullet", null);
        Projectile pr = bullet.AddComponent<Projectile>();
        pr.info.speed = 60;
        pr.info.damage = damage;
        pr.info.mass = 0.02f;
        pr.info.rc_mask = Mask(0, PlayerLayer);
        pr.hit_effect = Go("Spark", null);
        pr.blood_effect = Go("BloodSplash", null);
        pr.destroy_time = 1;

        GameObject g = Go(name, null);
        g.tag = "Weapon";
        g.AddComponent<NetworkIdentity>();
        g.AddComponent<NetworkTransform>();
        g.AddComponent<Rigidbody>();
        Weapon w = g.AddComponent<Weapon>();
        w.name = name;
        w.icon = Spr(name + "Icon");
        w.slot = slot;
        w.price = price;
        w.ammos = ammos;
        w.def_magazines = mags;
        w.interval = interval;
        w.projectile = bullet;
        w.aim_mask = Mask(0, PlayerLayer);
        // The Hole child sits 0.4 forward on the gun's local z.
        w.Hole = Go("Hole", g.transform, 0, 0, 0.4f).transform;
        return g;
    }

    static void BuildPlayer()
    {
        // The collider is centred at y 1 and is 2.2 tall, so it spans y -0.1 to 2.1. The hips sit
        // at 1, with the feet 0.95 below them at y 0.05. The health bar is at 2.4, above the
        // collider.
        GameObject p = Go("Player", null);
        p.tag = "Player";
        p.layer = PlayerLayer;
        p.AddComponent<NetworkIdentity>();
        p.AddComponent<NetworkTransform>();
        Animator anim = p.AddComponent<Animator>();
        anim.forwardSpeed = anim.strafeSpeed = 3.5f; // the controller's root motion: metres a second
        PlayerControl pc = p.AddComponent<PlayerControl>();
        p.AddComponent<NavMeshAgent>().speed = 3.5f;
        BoxCollider body = p.AddComponent<BoxCollider>();
        body.center = new Vector3(0, 1, 0);
        body.size = new Vector3(0.8f, 2.2f, 0.8f);

        Transform hips = Go("Hips", p.transform, 0, 1, 0).transform;
        Go("Spine", hips, 0, 0.3f, 0);
        Go("LeftFoot", hips, -0.15f, -0.95f, 0);
        Go("RightFoot", hips, 0.15f, -0.95f, 0);
        pc.hand = Go("RightHand", p.transform, 0.3f, 1.3f, 0.5f).transform;
        pc.camera_pivot = Go("CameraPivot", p.transform, 0.8f, 1.6f, 0).transform;
        // Current and maximum health are both 100, so a spawned player starts full.
        pc.hp.value = pc.hp.maxvalue = 100;
        pc.wpn = new Weapon[2];

        GameObject bar = Go("HealthBar", p.transform, 0, 2.4f, 0);
        pc.hp_bar = bar.AddComponent<HealthBar>();
        bar.AddComponent<LookAtCam>();
        bar.AddComponent<Renderer>();
        Go("AimHead", p.transform, 0, 1.7f, 0).AddComponent<Aimer>();
        Go("AimBody", p.transform, 0, 1.1f, 0).AddComponent<Aimer>();

        PlayerLogics pl = p.AddComponent<PlayerLogics>();
        pl.resp_cd.maxvalue = 5;
        // The input, AI, UI and item picker components are disabled on the prefab; the AI settings
        // below are set anyway.
        p.AddComponent<PlayerInput>().enabled = false;
        PlayerAI ai = p.AddComponent<PlayerAI>();
        ai.enabled = false;
        ai.difficult = PlayerAI.Difficulty.expert;
        ai.RC_Mask = Mask(0, PlayerLayer);
        PlayeUI ui = p.AddComponent<PlayeUI>();
        ui.aimcross_color = Color.white;
        ui.enabled = false;
        ItemPicker ip = p.AddComponent<ItemPicker>();
        ip.enabled = false;
        ip.button_style = new GUIStyle();
        ip.pickables = new List<ItemObject>();
        ip.btn_padding = 5;
        p.AddComponent<RadarPoint>();
        p.AddComponent<FootPlacement>().rc_mask = Mask(0);
        SkinChanger sc = p.AddComponent<SkinChanger>();
        sc.skins = new GameObject[Skins.Length];
        // One child per skin in Skins order; only the first starts active.
        for (int i = 0; i < Skins.Length; i++)
        {
            sc.skins[i] = Go("Skin" + Skins[i], p.transform);
            sc.skins[i].SetActive(i == 0);
        }
        anim.SetState(1, new StrafeBehave());
        Player = p;
    }

    /// <summary>
    /// Index order is shared by the player's skins, the shop preview and the shop's names and
    /// prices; index 0 costs 0.
    /// </summary>
    static readonly string[] Skins = { "Soldier", "Ninja", "Pilot", "Doctor" };

    static void BuildActionUI()
    {
        // Every object name below is what Program's click, set and show use on the HUD.
        GameObject root = Ui("ActionUI", null);
        InputCanvas ic = root.AddComponent<InputCanvas>();
        UIPanels up = root.AddComponent<UIPanels>();
        Transform hud = Ui("HUD", root.transform).transform;

        ic.hp = Txt("HpText", hud);
        ic.hp_bar = Img("HpBar", hud, "Bar");
        ic.score = Txt("ScoreText", hud);
        ic.timer = Txt("TimerText", hud);
        ic.wpn_name = Txt("WeaponName", hud);
        ic.wpn_ammo = Txt("AmmoText", hud);
        ic.magazine_num = Txt("MagazineText", hud);
        ic.wpn_icon = Img("WeaponIcon", hud);
        ic.switch_wpn = Btn("SwitchButton", hud, "Switch");
        ic.shoot_btn = Img("FireButton", hud, "Fire").gameObject;
        ic.blood = Img("Blood", hud, "Blood");
        ic.blood_time = 1;
        ic.dbl_tap_time = 0.3f;
        ic.aimpoint = Spr("Aimpoint").texture;
        ic.aimpoint_size = 16;

        ic.radar = Img("Radar", hud, "Radar");
        RadarControl rc = ic.radar.gameObject.AddComponent<RadarControl>();
        rc.pointerSource = Pointer;
        rc.blueTeamSpr = Spr("Ally");
        rc.redTeamSpr = Spr("Enemy");
        rc.ScaleRadar = 2;
        GameObject first = Img("RadarPointer", ic.radar.transform, "Point").gameObject;
        first.tag = "RadarPointer";
        Text feed = Txt("KillFeed", hud);
        feed.gameObject.AddComponent<Logger>();

        Transform teams = Ui("TeamPanel", hud).transform;
        ic.team_join = new Button[2];
        ic.team_num = new Text[2];
        for (int i = 0; i < 2; i++)
        {
            // The copy gives each listener its own team. Capturing i would share the loop
            // variable, which is 2 after the loop, so both buttons would join team 2.
            int team = i;
            ic.team_join[i] = Btn("Team" + i + "Button", teams, "Join " + PlayerLogics.GetTeamName(i), () => InputCanvas.instance.JoinTeam(team));
            ic.team_num[i] = Txt("Team" + i + "Count", teams);
        }
        Button buyOpen = Btn("BuyButton", hud, "Buy");
        Btn("MenuButton", hud, "Menu", () => InputCanvas.instance.ToMenu());
        // An empty label, so this button can be clicked only by its name.
        Btn("TapOut", hud, "", () => UIPanels.instance.TapOut());
        TouchArea touch = Comp<TouchArea>("TouchArea", hud);
        touch.onDown.AddListener(() => InputCanvas.instance.OnTouch());
        touch.onUp.AddListener(() => InputCanvas.instance.OnTouchUp());

        // The result and buy panels start inactive; the die panel starts active.
        GameObject result = Ui("ResultPanel", hud, false);
        ic.result_panel = result;
        Transform r = result.transform;
        ic.result.team1 = Txt("Team1Total", r);
        ic.result.team1Name = Txt("Team1Names", r);
        ic.result.team1Score = Txt("Team1Scores", r);
        ic.result.team2 = Txt("Team2Total", r);
        ic.result.team2Name = Txt("Team2Names", r);
        ic.result.team2Score = Txt("Team2Scores", r);
        Btn("HideResultButton", r, "Close", () => GameControll.instance.HideResult());
        Btn("ResultMenuButton", r, "To menu", () => InputCanvas.instance.ToMenu());

        GameObject buyPanel = Ui("BuyPanel", root.transform, false);
        ic.buywpn_panel = buyPanel;
        ic.buywpn_cont = Ui("BuyList", buyPanel.transform);
        ic.buywpn_pref = BuyItem;
        Button buyBack = Btn("BuyBack", buyPanel.transform, "Back");

        GameObject die = Ui("DiePanel", root.transform);
        ic.die_panel = die;
        ic.resp_text = Txt("RespawnText", die.transform);
        ic.resp_btn = Btn("RespawnButton", die.transform, "Respawn");

        // The HUD is the base layer. The buy panel opens from BuyButton and closes through BuyBack
        // or a tap out; the die panel has no opening button.
        up.layers = new[]
        {
            new UIPanels.Layer { panel = hud.gameObject },
            new UIPanels.Layer { panel = buyPanel, enabler = buyOpen, back_btn = buyBack, exit_by_tap = true, overlayable = true },
            new UIPanels.Layer { panel = die },
        };
        ActionUI = root;
    }

    // ---- scenes ----
    static void Menu()
    {
        // The rig first: its Start publishes the instance and the stored sensitivity that Settinger reads.
        GameObject rig = Go("CameraRig", null, 0, 2, -6);
        // The rig also carries a Camera but is not tagged MainCamera; its child below is, and that
        // child is what Camera.main and Show report.
        rig.tag = "Orientator";
        rig.transform.rotation = Quaternion.Euler(0, 90, 0);
        CameraRig cr = rig.AddComponent<CameraRig>();
        rig.AddComponent<Camera>();
        cr.dont_destroy_on_load = true;
        cr.dist = 3;
        cr.mask = Mask(0);
        cr.aim_mask = Mask(0, PlayerLayer);
        cr.aimcross = Spr("Crosshair").texture;
        cr.aimcross_size = 24;
        GameObject cam = Go("MainCamera", rig.transform);
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();

        GameObject ns = Go("NetServer", null);
        // Player and Ammo are registered with the network server, and the weapon prefabs with the
        // prefab manager, with weapon 0 as the default.
        NetServer net = ns.AddComponent<NetServer>();
        ns.AddComponent<NetworkDiscovery>();
        ns.AddComponent<Immortal>();
        PrefabManager pm = ns.AddComponent<PrefabManager>();
        net.playerPrefab = Player;
        net.spawnPrefabs.Add(Ammo);
        pm.weapons = Weapons;
        pm.default_weapon = 0;
        pm.character_prefab = Player;
        pm.ActionUI = ActionUI;

        GameObject ads = Go("AdController", null);
        AdmobManager am = ads.AddComponent<AdmobManager>();
        // Both handler components are targets, so each ad event reaches whichever of them has the
        // matching method.
        Relay(am, ads.AddComponent<AdController>(), ads.AddComponent<AdmobController>());

        MainMenu mm = Go("MainMenu", null).AddComponent<MainMenu>();
        Shop shop = Go("Shop", null).AddComponent<Shop>();
        Settinger set = Go("Settinger", null).AddComponent<Settinger>();

        GameObject canvas = Ui("MenuCanvas", null);
        UIPanels up = canvas.AddComponent<UIPanels>();
        GameObject panels = Ui("Panels", canvas.transform);
        // Index matters: the buttons below open panels 1, 2, 3, 5 and 7 by number. Only panel 0
        // starts active, and every panel except 0 and 4 (loading) gets a Back button, named Back1
        // to Back8, that returns to panel 0.
        string[] names = { "MainPanel", "ControlsPanel", "HelpPanel", "JoinPanel", "LoadingPanel", "MatchPanel", "FailPanel", "AboutPanel", "MessagePanel" };
        mm.panels = new GameObject[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            mm.panels[i] = Ui(names[i], panels.transform, i == 0);
            if (i > 0 && i != 4) Btn("Back" + i, mm.panels[i].transform, "Back", () => mm.EnableSinglePanel(0));
        }
        Transform main = mm.panels[0].transform;
        mm.nick_field = Comp<InputField>("NickField", main);
        mm.nick_field.onEndEdit.AddListener(s => mm.UpdateNickName());
        mm.team_size_text = Txt("TeamSizeText", main);
        // Whole team sizes from 1 to 5.
        mm.team_size_field = Sld("TeamSizeSlider", main, 1, 5, true, mm.UpdateTeamSize);
        mm.map_text = Txt("MapText", main);
        mm.map_icon = Img("MapIcon", main);
        mm.maps = new MainMenu.MapInfo[Maps.Length];
        for (int i = 0; i < Maps.Length; i++)
        {
            mm.maps[i].name = Maps[i];
            mm.maps[i].icon = Spr(Maps[i] + "Icon");
        }
        // The range 0 to Maps.Length - 1 is 0 to 1, so each slider step picks one entry of
        // mm.maps.
        mm.map_slider = Sld("MapSlider", main, 0, Maps.Length - 1, true, mm.UpdateMap);
        Btn("SingleButton", main, "Single play", mm.StartSingle);
        Btn("HostButton", main, "Host LAN game", mm.Host);
        // Opens panel 3 first, then starts listening; the online button likewise opens panel 5
        // before refreshing the match list.
        Btn("LanButton", main, "Find LAN games", () => mm.EnableSinglePanel(3), mm.StartListening);
        Btn("OnlineButton", main, "Internet matches", () => mm.EnableSinglePanel(5), mm.UpdateMatchList);
        Btn("ControlsButton", main, "Controls", () => mm.EnableSinglePanel(1));
        Btn("HelpButton", main, "Help", () => mm.EnableSinglePanel(2));
        Btn("AboutButton", main, "About", () => mm.EnableSinglePanel(7));
        Btn("ExitButton", main, "Exit", mm.Exit);

        Transform controls = mm.panels[1].transform;
        mm.shootmode = Sld("ShootModeSlider", controls, 0, 1, true, mm.UpdateCamSet);
        mm.sens_x = Sld("CamSensSlider", controls, 0.1f, 10, false, mm.UpdateCamSet);
        Txt("HelpText", mm.panels[2].transform, "Join a team, fight, buy weapons, pick up items.");
        Transform join = mm.panels[3].transform;
        mm.JoinListContent = Ui("JoinList", join);
        mm.join_btn_pref = JoinItem;
        mm.UpdateJoins = Comp<Toggle>("UpdateToggle", join);
        // Starts on.
        mm.UpdateJoins.isOn = true;
        Btn("StopButton", join, "Stop", mm.StopBroadcasting);
        mm.loading_txt = Txt("LoadingText", mm.panels[4].transform);
        mm.loading_img = Img("LoadingBar", mm.panels[4].transform, "Bar");
        mm.FindMatchContent = Ui("MatchList", mm.panels[5].transform);
        Btn("MatchRefresh", mm.panels[5].transform, "Refresh", mm.UpdateMatchList);
        Txt("FailText", mm.panels[6].transform, "Could not join the match");
        Txt("AboutText", mm.panels[7].transform, "A team shooter.");
        mm.message = Txt("MessageText", mm.panels[8].transform);

        Button setOpen = Btn("SettingsButton", canvas.transform, "Settings");
        Button bonusOpen = Btn("BonusButton", canvas.transform, "Bonus");
        // An empty label, so it is reached by name only.
        Btn("TapOut", canvas.transform, "", up.TapOut);

        GameObject settings = Ui("SettingsPanel", canvas.transform, false);
        // Both settings sliders feed the same handler.
        set.sensitivity = Sld("SensSlider", settings.transform, 0.1f, 10, false, set.UpdateValues);
        set.volume = Sld("VolumeSlider", settings.transform, 0, 1, false, set.UpdateValues);
        Button setBack = Btn("SettingsBack", settings.transform, "Back");

        // Ads on demand, through AdController as the game's buttons reach it.
        GameObject bonus = Ui("BonusPanel", canvas.transform, false);
        // Every button calls into AdController.singleton when clicked rather than while the menu
        // is built.
        Transform bp = bonus.transform;
        Btn("TopBannerButton", bp, "Top banner", () => AdController.singleton.ShowTopBanner());
        Btn("BottomBannerButton", bp, "Bottom banner", () => AdController.singleton.ShowBottomBanner());
        Btn("HideBannerButton", bp, "Hide banner", () => AdController.singleton.HideBanner());
        Btn("LoadInterstitialButton", bp, "Load interstitial", () => AdController.singleton.LoadInterstitial());
        Btn("ShowInterstitialButton", bp, "Show interstitial", () => AdController.singleton.ShowInterstitial());
        Btn("LoadVideoButton", bp, "Load video", () => AdController.singleton.LoadRewardedVideo());
        Btn("ShowVideoButton", bp, "Show video", () => AdController.singleton.ShowRewardedVideo());
        Button bonusBack = Btn("BonusBack", bp, "Back");

        // The skin shop sits on the menu screen: its Start fills the skin list, which must be active then.
        Transform sp = Ui("ShopPanel", panels.transform).transform;
        // The preview skins are Text objects all named "Preview" with the skin name as their text;
        // only the first starts active, so a lookup by that name finds the shown one.
        shop.money_text = Txt("MoneyText", sp);
        SkinChanger preview = Ui("SkinPreview", sp).AddComponent<SkinChanger>();
        preview.skins = new GameObject[Skins.Length];
        for (int i = 0; i < Skins.Length; i++)
        {
            preview.skins[i] = Txt("Preview", preview.transform, Skins[i]).gameObject;
            preview.skins[i].SetActive(i == 0);
        }
        shop.skiner = preview;
        // The name, price and bought arrays line up with Skins by index.
        shop.Skins = new Shop.GenericShop
        {
            PlrPrefPrefix = "Skin",
            name = Skins,
            price = new[] { 0, 500, 1000, 2000 },
            bought = new bool[Skins.Length],
            price_text = Txt("PriceText", sp),
            buy_btn = Btn("SkinBuyButton", sp, "Buy"),
            btn_pref = SkinItem,
            Content = Ui("SkinList", sp),
        };
        Btn("EquippedButton", sp, "Equipped", shop.SetEquipped);

        // Settings opens from SettingsButton and bonus from BonusButton; both close through their
        // Back button or a tap out.
        up.layers = new[]
        {
            new UIPanels.Layer { panel = panels },
            new UIPanels.Layer { panel = settings, enabler = setOpen, back_btn = setBack, exit_by_tap = true },
            new UIPanels.Layer { panel = bonus, enabler = bonusOpen, back_btn = bonusBack, exit_by_tap = true, overlayable = true, showAd = true },
        };
    }

    static void Map()
    {
        // The ground is 40 by 40 with its top at y -0.01. Walls stand at ±20 from y 0 to 4, and
        // two covers sit at z ±5.
        Transform level = Go("Level", null).transform;
        Box("Ground", level, new Vector3(0, -0.51f, 0), new Vector3(40, 1, 40));
        Box("WallNorth", level, new Vector3(0, 2, 20), new Vector3(40, 4, 1));
        Box("WallSouth", level, new Vector3(0, 2, -20), new Vector3(40, 4, 1));
        Box("WallEast", level, new Vector3(20, 2, 0), new Vector3(1, 4, 40));
        Box("WallWest", level, new Vector3(-20, 2, 0), new Vector3(1, 4, 40));
        Box("CoverNorth", level, new Vector3(0, 1, 5), new Vector3(2, 2, 3));
        Box("CoverSouth", level, new Vector3(0, 1, -5), new Vector3(2, 2, 3));

        Spawns sp = Go("Spawns", null).AddComponent<Spawns>();
        sp.spawns = new Spawns.TeamSpawns[2];
        for (int t = 0; t < 2; t++)
        {
            // Team 0 spawns at x -12 and team 1 at x 12, each at z -0.5, 0 and 0.5.
            sp.spawns[t].positions = new Transform[3];
            for (int i = 0; i < 3; i++)
                sp.spawns[t].positions[i] = Go("Team" + t + "Spawn" + i, sp.transform, t == 0 ? -12 : 12, 0, (i - 1) * 0.5f).transform;
        }

        GameObject gc = Go("GameControll", null);
        gc.AddComponent<NetworkIdentity>();
        gc.AddComponent<GameControll>().secForLevel = 120;

        GameObject wp = Go("Way points", null);
        wp.tag = "Way points";
        ScriptForPoints pts = wp.AddComponent<ScriptForPoints>();
        // Four rings of six points each: walk and camp destinations at ground level, and look
        // targets 1.5 up at larger radii.
        pts.PointsDestination = Ring("Walk", wp.transform, 7, 0);
        pts.PointsTargeting = Ring("Look", wp.transform, 10, 1.5f);
        pts.PointsDestination_For_Camper = Ring("Camp", wp.transform, 5, 0);
        pts.PointsTargeting_For_Camper = Ring("CampLook", wp.transform, 11, 1.5f);

        // Both spawners sit near team 0's spawns at x -11. The weapon spawner makes Weapons[1]
        // with spawn_time 15; the ammo spawner uses 10.
        Spawner("WeaponSpawner", -11, -0.5f, Weapons[1], 15);
        Spawner("AmmoSpawner", -11, 0.5f, Ammo, 10);
        Go("FloatOrigin", null).AddComponent<FloatOrigin>();
    }

    static GameObject[] Ring(string name, Transform p, float radius, float y)
    {
        // Six points 60 degrees apart on a circle at height y. For radius 7, point 1 is at angle
        // pi/3, giving (3.5, y, 6.06).
        GameObject[] r = new GameObject[6];
        for (int i = 0; i < r.Length; i++)
        {
            float a = i * Mathf.PI / 3;
            r[i] = Go(name + i, p, radius * Mathf.Cos(a), y, radius * Mathf.Sin(a));
        }
        return r;
    }

    static void Spawner(string name, float x, float z, GameObject item, float time)
    {
        // Always placed at ground height y 0, with a NetworkIdentity.
        GameObject g = Go(name, null, x, 0, z);
        g.AddComponent<NetworkIdentity>();
        ItemSpawner s = g.AddComponent<ItemSpawner>();
        s.item_prefab = item;
        s.spawn_time = time;
    }

    static void Sample()
    {
        AdmobManager am = Go("AdmobManager", null).AddComponent<AdmobManager>();
        GameObject ctl = Go("SampleController", null);
        SampleSceneController sc = ctl.AddComponent<SampleSceneController>();
        // The scene controller and the ad controller both receive the manager's events. The info
        // label starts as "Info:\n", which Show prints as "Info:".
        Relay(am, sc, ctl.AddComponent<AdmobController>());
        Transform c = Ui("SampleCanvas", null).transform;
        sc.infoLabel = Txt("InfoLabel", c, "Info:\n");
        Btn("TopBannerButton", c, "Top banner", sc.ShowTopBanner);
        Btn("BottomBannerButton", c, "Bottom banner", sc.ShowBottomBanner);
        Btn("HideBannerButton", c, "Hide banner", sc.HideBanner);
        Btn("LoadInterstitialButton", c, "Load interstitial", sc.LoadInterstitial);
        Btn("ShowInterstitialButton", c, "Show interstitial", sc.ShowInterstitial);
        Btn("LoadVideoButton", c, "Load video", sc.LoadRewardedVideo);
        Btn("ShowVideoButton", c, "Show video", sc.ShowRewardedVideo);
        Btn("ClearButton", c, "Clear", sc.ClearInfo);
    }
}
