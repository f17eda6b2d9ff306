/*
 * Runs whole battles through menu commands and checks the game's rules from the outside. A match
 * is started with Single, which sets the team size slider, clicks single play and optionally a
 * team button. Calm freezes bots when a test needs a still scene, and Hit delivers damage straight
 * through the damage RPC. Players are looked up from the scene on every access, so Me and Bot also
 * find objects spawned later. Many checks count frames with "wait n" or Engine.Frame, so the
 * numbers in the asserts are tied to the 30 frames a second the tests assume.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// Helpers for battle tests: single play or hosting through the menu, the players found in the scene.
public abstract class Play : GameTest
{
    /// <summary>
    /// A fresh scene search on each access, so respawned or newly spawned players are found too.
    /// </summary>
    protected static PlayerControl[] All => Object.FindObjectsOfType<PlayerControl>();
    /// <summary>
    /// First throws if no player has authority yet, for example before a team has been joined.
    /// </summary>
    protected static PlayerControl Me => All.First(p => p.hasAuthority);
    /// <summary>
    /// Each team numbers its own bots from 0, so team and n together pick one bot: Bot(0, 1) is the
    /// second bot of team 0.
    /// </summary>
    protected static PlayerControl Bot(int team, int n = 0) => All.First(p => p.name == "Bot " + n && Logic(p).team == team);
    protected static PlayerLogics Logic(PlayerControl p) => p.GetComponent<PlayerLogics>();
    protected static string Scene => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

    /// <summary>
    /// A join of -1 clicks no team button, which leaves only bots in the match; 0 or 1 joins that
    /// team. For example, Single(1, 0) gives one a side with the local player on team 0. Five
    /// frames are waited for the arena to load.
    /// </summary>
    protected static void Single(int size, int join = -1)
    {
        Do("set TeamSizeSlider " + size, "click SingleButton", "wait 5");
        if (join >= 0) Do("click Team" + join + "Button", "wait 2");
    }

    // Bots stand still: no AI, no walking.
    protected static void Calm()
    {
        // Besides disabling the AI, each bot's movement is set to zero, so it does not keep
        // walking on a command it was already given.
        foreach (PlayerAI a in Object.FindObjectsOfType<PlayerAI>())
        {
            a.enabled = false;
            a.GetComponent<PlayerControl>().SetMovement(0, 0, false);
        }
        foreach (NavMeshAgent a in Object.FindObjectsOfType<NavMeshAgent>()) a.enabled = false;
    }

    protected static void Hit(PlayerControl who, float dmg, PlayerControl by)
    {
        // Hits from the forward direction with the attacker's netId, then waits one frame so the
        // next asserts see the new health, money and score.
        who.CallRpcTakeDamage(dmg, Vector3.forward, by.netId);
        Do("wait 1");
    }

    // Frames (in real time, for sockets and other processes) until ok, each after a call of step.
    protected static void Until(Func<bool> ok, Action step = null, int max = 600)
    {
        // step runs before each frame, and the 5 ms sleep gives sockets and other processes real
        // time. The loop stops after max frames (600 by default), and the final assert fails the
        // test if ok is still false.
        for (int i = 0; i < max && !ok(); i++)
        {
            step?.Invoke();
            Engine.Frame();
            Thread.Sleep(5);
        }
        Assert.True(ok());
    }
}

public class BattleTests : Play
{
    [Fact]
    public void SinglePlay_FillsBothTeamsWithBots()
    {
        Single(2);
        Assert.Equal("Arena", Scene);
        // Single play allows just one connection, and the server must be running.
        Assert.Equal(1, NetServer.instance.maxConnections);
        Assert.True(UnityEngine.Networking.NetworkServer.active);
        // Counts bots per team ordered by team number, so the sequence is team 0 then team 1.
        Assert.Equal(new[] { 2, 2 }, All.Where(p => Logic(p).is_bot).GroupBy(p => Logic(p).team).OrderBy(g => g.Key).Select(g => g.Count()));
        // No human has joined yet, so team 0 shows 0 of its 2 places taken.
        Assert.Equal("0/2", TextOf("Team0Count"));
    }

    [Fact]
    public void JoinTeam_SpawnsPlayerWithNickSkinWeaponAndTeamColour()
    {
        // Each M press adds 400 credits, as the skin shop test shows. The first buy click buys the
        // previewed Pilot and the second equips it, so the player spawns with skin 2.
        Do("type NickField Ann", "click Pilot", "key M", "key M", "key M", "click SkinBuyButton", "click SkinBuyButton");
        Single(1, 1);
        PlayerControl me = Me;
        Assert.Equal("Ann", me.name);
        Assert.Equal(2, Logic(me).skin);
        // Team 1 spawns at x = 12, while the death test shows team 0 coming back at x = -12.
        Assert.Equal(12, me.transform.position.x);
        Assert.Equal("Pistol", me.wpn[me.cur_wpn].name);
        Assert.Equal(PlayerLogics.GetTeamColor(1), me.hp_bar.color);
        // Every Aimer on the player takes its team number as its group.
        Assert.All(me.GetComponentsInChildren<Aimer>(), a => Assert.Equal(1, a.group));
        Assert.Equal("1/1", TextOf("Team1Count"));
        // With one place per team, team 1 is full now, so its button is off while team 0's stays
        // on.
        Assert.False(Get<Button>("Team1Button").interactable);
        Assert.True(Get<Button>("Team0Button").interactable);
        Assert.Contains("already in use", MenuTests.Output(() => Do("click Team0Button", "wait 2"))); // one player a connection
        // The refused join adds no player, and team 0 still counts 0 of 1.
        Assert.Single(All, p => !Logic(p).is_bot);
        Assert.Equal("0/1", TextOf("Team0Count"));
    }

    [Fact]
    public void Bots_ArmedWithAiAndRespawnAfterCooldown()
    {
        Single(2);
        Assert.All(All, p =>
        {
            // A bot's name is "Bot " followed by its number within its team.
            Assert.Equal("Bot " + Logic(p).num_in_team, p.name);
            Assert.NotNull(p.wpn[p.cur_wpn]);
            Assert.True(p.GetComponent<PlayerAI>().enabled && Logic(p).is_bot);
            Assert.False(p.GetComponent<PlayerInput>().enabled);
        });
        PlayerControl b = Bot(1);
        // Calm freezes everyone, and then only this bot's AI is switched back on, so it alone
        // reacts.
        Calm();
        PlayerAI ai = b.GetComponent<PlayerAI>();
        ai.enabled = true;
        // alert is read by reflection as a non-public instance field of PlayerAI.
        Func<bool> alert = () => (bool)typeof(PlayerAI).GetField("alert", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ai);
        // OnBulletHit takes the shooter's netId value. After an enemy's hit and a mate's hit,
        // alert must be set.
        b.SendMessage("OnBulletHit", Bot(0).netId.Value);
        b.SendMessage("OnBulletHit", Bot(1, 1).netId.Value); // a mate's stray bullet
        Assert.True(alert());
        // 1000 damage kills each bot of team 0, which leaves the alerted bot no living enemy.
        Hit(Bot(0), 1000, b);
        Hit(Bot(0, 1), 1000, b);
        Assert.DoesNotContain("Exception", MenuTests.Output(() => Do("wait 110"))); // 3 s of memory, no living enemy
        // After that wait the AI has dropped both its target and its alert.
        Assert.Equal((null, false), (ai.Player, alert()));
        Weapon bw = b.wpn[b.cur_wpn];
        // Emptying the magazines first lets the last assert show that a respawn restores
        // def_magazines.
        bw.magazines = 0;
        Hit(b, 1000, Bot(0));
        int f = 0;
        // Steps one frame at a time until health comes back. The cap of 300 makes a missing
        // respawn fail the range check instead of hanging the test.
        for (; b.hp.value <= 0 && f < 300; f++) Engine.Frame();
        Assert.InRange(f, 140, 155); // 5 s cooldown at 30 frames a second
        Assert.Equal(100, b.hp.value);
        Assert.Equal(bw.def_magazines, bw.magazines); // armed again
    }

    [Fact]
    public void Control_MovesTurnsFiresReloadsAndSwitches()
    {
        // Shoot mode 1 is stored before the match, which later removes the fire button in favour
        // of a double tap.
        Do("click ControlsButton", "set ShootModeSlider 1", "click Back1");
        Single(1, 0);
        Calm();
        PlayerControl me = Me;
        Animator anim = me.GetComponent<Animator>();
        Transform rig = CameraRig.instance.transform;
        // 3.5 m a second by root motion, along the way the camera faces (or its right)
        Action<string, Func<Vector3>> walk = (axis, way) =>
        {
            Vector3 start = me.transform.position;
            // The axis is held for 30 frames, one second, so a walk of 3.5 m lands inside 3 to 4.
            // Dot keeps only the part of the move along way.
            Do("axis " + axis + " 1", "wait 30", "axis " + axis + " 0");
            Assert.InRange(Vector3.Dot(me.transform.position - start, way()), 3, 4);
        };
        walk("Vertical", () => rig.forward);
        walk("Horizontal", () => rig.rotation * Vector3.right);
        float yaw = rig.eulerAngles.y;
        Do("axis Vertical 1", "wait 1");
        // The third argument is the decimal precision, so the value must round to 1 at one place.
        Assert.Equal(1, anim.GetFloat("Forward"), 1);
        Assert.InRange(anim.GetFloat("Strafe"), -0.1, 0.1); // the body faces the look point, beside the camera's line
        Do("axis Mouse X 45", "axis Mouse X 0"); // sensitivity 2: the camera turns right, the body a frame later
        // 45 mouse units at sensitivity 2 turn the camera 90 degrees, give or take 5. With the
        // body turned, the same forward key now shows as a strafe to the right.
        Assert.InRange(rig.eulerAngles.y - yaw, 85, 95);
        Assert.InRange(anim.GetFloat("Forward"), -0.1, 0.1);
        Assert.Equal(1, anim.GetFloat("Strafe"), 1);
        Do("axis Vertical 0");
        // The walk follows the camera's new forward after the turn.
        walk("Vertical", () => rig.forward);
        Assert.Same(me.camera_pivot, CameraRig.instance.target);
        // The rig sits 3 m behind the camera pivot along its own forward.
        Assert.True(Vector3.Distance(rig.position, me.camera_pivot.position - rig.forward * 3) < 0.01f);

        Weapon w = me.wpn[0];
        Do("hold Fire", "wait 10", "release Fire");
        // Ten frames of held fire must spend at least one of the pistol's 12 rounds.
        Assert.True(w.GetCurAmmo() < 12);
        Do("hold Reload", "release Reload");
        // Reload fills the magazine again and spends one of the four magazines, leaving 3.
        Assert.Equal(12, w.GetCurAmmo());
        Assert.Equal(3, w.magazines);
        Assert.Null(GameObject.Find("FireButton")); // mode 1 fires by double tap
        // Touch, release and touch again make the double tap, and holding the second touch for 10
        // frames fires.
        Do("touch TouchArea", "untouch TouchArea", "touch TouchArea", "wait 10", "untouch TouchArea");
        Assert.True(w.GetCurAmmo() < 12);

        // In battle one M press gives exactly the 1000 credits the rifle costs. Buying puts the
        // rifle in slot 1 and selects it.
        Do("key M", "click BuyButton", "click 1000$", "click BuyBack");
        Assert.Equal(1, me.cur_wpn);
        // The E key and SwitchButton both switch between the two slots.
        Do("key E");
        Assert.Equal(0, me.cur_wpn);
        Do("click SwitchButton");
        Assert.Equal(1, me.cur_wpn);
    }

    [Fact]
    public void Shooting_DamagesRewardsKillsAndShowsBloodAndRadar()
    {
        Single(1, 0);
        Calm();
        Do("wait 30");
        PlayerControl me = Me, bot = Bot(1);
        PlayerLogics pl = Logic(me);
        Transform rig = CameraRig.instance.transform;
        // Places the bot 5 m ahead of the player, along the camera's forward flattened onto the
        // ground.
        bot.transform.position = me.transform.position + Vector3.ProjectOnPlane(rig.forward, Vector3.up).normalized * 5;
        bot.GetComponent<RadarPoint>().TimeAfterLastShot = 0;
        // The angle between the camera's forward and a point 1 m above the bot's feet. Aim assist
        // must shrink it by more than 0.4 degrees within two frames.
        Func<float> off = () => Vector3.Angle(rig.forward, bot.transform.position + Vector3.up - rig.position);
        float before = off();
        Do("wait 2");
        Assert.True(off() < before - 0.4f); // aim assist turns the camera at level view
        Image dot = bot.GetComponent<RadarPoint>().pointer.GetComponent<Image>();
        // The enemy's radar dot starts hidden.
        Assert.False(dot.enabled);

        // The bot aims at the player's chest height, and Until waits in real time for its one shot
        // to land.
        bot.aim = me.transform.position + Vector3.up;
        Do("wait 2");
        string log = MenuTests.Output(() =>
        {
            bot.CallCmdShoot();
            Until(() => me.hp.value < 100);
            Do("wait 1");
        });
        Assert.DoesNotContain("Exception", log);
        // Being hit shows blood and reveals the shooter's radar dot with the Enemy sprite.
        Assert.True(Get<Image>("Blood").color.a > 0);
        Assert.True(dot.enabled);
        Assert.Equal("Enemy", dot.sprite.name);

        Do("hold Fire");
        Until(() => bot.hp.value < 100);
        Assert.Equal(75, pl.money); // 15 damage, 5 credits a point
        // The bot has 100 health, so seven 15-damage hits are needed; six leave it 10. Each hit
        // pays 75, and the kill adds 500 more.
        Until(() => bot.hp.value <= 0);
        Do("release Fire");
        Assert.Equal(1, pl.score);
        Assert.Equal(7 * 75 + 500, pl.money);
        // KillFeed wraps names in rich-text bold, italic and colour tags.
        Assert.Contains("Noob</color></i></b> killed <b><i><color=#66C4EDFF>Bot 0", TextOf("KillFeed"));
    }

    [Fact]
    public void Death_CountsDownThenRespawnButtonRestoresPlayer()
    {
        Single(1, 0);
        Calm();
        PlayerControl me = Me;
        Weapon w = me.wpn[0];
        // A shot and a reload spend a magazine, 4 down to 3. After 10 frames a second shot leaves
        // 11 rounds, so the respawn check can show the weapon refilled.
        me.CallCmdShoot();
        me.CallCmdReload();
        Do("wait 10");
        me.CallCmdShoot();
        // Moves the player off the spawn point so that the return to x = -12 can be seen.
        me.transform.position = new Vector3(5, 0, 5);
        Hit(me, 1000, Bot(1));
        Assert.NotNull(GameObject.Find("DiePanel"));
        // The countdown starts at 5 with the button off. 160 frames, a little over 5 s at 30
        // frames a second, bring it to Ready.
        Assert.Equal("5", TextOf("RespawnText"));
        Assert.False(Get<Button>("RespawnButton").interactable);
        Do("wait 160");
        Assert.Equal("Ready", TextOf("RespawnText"));
        Assert.Equal(0, me.hp.value); // only bots come back by themselves
        Do("click RespawnButton");
        Assert.Equal(100, me.hp.value);
        Assert.Equal(-12, me.transform.position.x);
        Assert.Equal((12, 4), (w.GetCurAmmo(), w.magazines)); // the weapon full again
        Assert.Null(GameObject.Find("DiePanel"));
    }

    [Fact]
    public void BuyWeapon_PaysAndReplacesSlotOrIsRefused()
    {
        Single(1, 0);
        PlayerControl me = Me;
        // Reads the Text on each BuyList button's second child, in order. The owned pistol shows
        // bought and the others their price.
        Func<string> list = () => string.Join(",", Get<Transform>("BuyList").GetComponentsInChildren<Button>().Select(b => b.transform.GetChild(1).GetComponent<Text>().text));
        Do("click BuyButton");
        Assert.Equal("bought,1000$,2500$", list());
        Do("click 1000$");
        // With no money the rifle is refused and slot 1 stays empty.
        Assert.Null(me.wpn[1]);
        Do("key M", "click 1000$");
        Assert.Equal("Rifle", me.wpn[1].name);
        Assert.Equal(0, Logic(me).money);
        Assert.Equal("bought,bought,2500$", list());
        Weapon rifle = me.wpn[1];
        // Three M presses give 3000 credits, and the 2500 shotgun replaces the rifle, leaving 500.
        Do("key M", "key M", "key M", "click 2500$");
        Assert.Equal("Shotgun", me.wpn[1].name);
        Assert.Equal(500, Logic(me).money);
        // The replaced rifle is detached from the player.
        Assert.Null(rifle.transform.parent);
    }

    [Fact]
    public void Pickups_TakeWeaponAddMagazineAndRespawnItem()
    {
        Single(1, 0);
        Calm();
        PlayerControl me = Me;
        ItemSpawner sp = GameObject.Find("WeaponSpawner").GetComponent<ItemSpawner>();
        GameObject rifle = sp.spawned_item;
        Do("gui Pick Ammo");
        // Picking up ammo adds one magazine to the pistol, 4 to 5.
        Assert.Equal(5, me.wpn[0].magazines);
        Do("gui Pick Rifle");
        // The spawner's own item becomes slot 1, not a copy of it.
        Assert.Same(rifle, me.wpn[1].gameObject);
        // After 455 frames the spawner has made a new item.
        Do("wait 455");
        Assert.NotNull(sp.spawned_item);
        Assert.NotSame(rifle, sp.spawned_item);
        me.transform.position = Vector3.zero;
        Do("wait 2");
        // At the origin, no drawn button label starts with Pick.
        Assert.DoesNotContain(GUI.LastButtons, b => b.label.StartsWith("Pick"));
    }

    [Fact]
    public void Hud_ShowsPlayerStateRadarMatesAndHealthBars()
    {
        Single(2, 0);
        Calm();
        // One M press gives 1000 credits, and the 50 damage done below pays 250, which makes the
        // 1250 read later.
        Do("key M", "wait 30");
        PlayerControl me = Me, mate = Bot(0, 1), foe = Bot(1);
        Hit(me, 25, foe);
        Hit(foe, 50, me);
        Assert.Equal("75", TextOf("HpText"));
        // HpBar fills in proportion to health out of 100.
        Assert.Equal(0.75f, Get<Image>("HpBar").fillAmount);
        Assert.Equal("1250$ kills: 0", TextOf("ScoreText"));
        // Only a few seconds of the round have passed, so the timer still reads from 1:50 to 1:59.
        Assert.Matches(@"^1:5\d$", TextOf("TimerText"));
        Assert.Equal("Pistol", TextOf("WeaponName"));
        Assert.Equal("12/12", TextOf("AmmoText"));
        Assert.Equal("4/4", TextOf("MagazineText"));
        Image dot = mate.GetComponent<RadarPoint>().pointer.GetComponent<Image>();
        // A mate's radar dot shows without any shot, with the Ally sprite.
        Assert.True(dot.enabled);
        Assert.Equal("Ally", dot.sprite.name);
        // The foe's own health bar shows half after 50 damage.
        Assert.Equal(0.5f, foe.hp_bar.value);
    }

    [Fact]
    public void RoundEnd_ShowsScoresSlowsTimeStopsPlayers()
    {
        Single(1, 0);
        Calm();
        // The synced scores are set directly. With 0.1 s left, the round ends within the five
        // waited frames.
        Logic(Me).Networkscore = 3;
        Logic(Bot(1)).Networkscore = 2;
        GameControll.instance.timeToEnd = 0.1f;
        Do("wait 5");
        // The result panel numbers teams from 1, so Team1 lists the players of team 0, one name or
        // score per line.
        Assert.Equal("Noob\n", TextOf("Team1Names"));
        Assert.Equal("3\n", TextOf("Team1Scores"));
        Assert.Equal("Team 1:           3", TextOf("Team1Total"));
        Assert.Equal("Bot 0\n", TextOf("Team2Names"));
        Assert.Equal("Team 2:           2", TextOf("Team2Total"));
        // The round end slows time to 0.03 of normal.
        Assert.Equal(0.03f, Time.timeScale);
        // The ?. covers players without a PlayerAI, whose null is not equal to true.
        Assert.All(All, p => Assert.False(p.GetComponent<PlayerInput>().enabled || p.GetComponent<PlayerAI>()?.enabled == true));
        Assert.False(Me.GetComponent<PlayeUI>().enabled);
        Do("click HideResultButton");
        Assert.Null(GameObject.Find("ResultPanel"));
    }

    [Fact]
    public void Rules_DamageRewardsKillBonusAndTeamkill()
    {
        Single(2, 0);
        Calm();
        PlayerControl me = Me, foe = Bot(1), mate = Bot(0, 1);
        PlayerLogics pl = Logic(me);
        // 12.4 damage at 5 credits a point pays 62.
        Hit(foe, 12.4f, me);
        Assert.Equal(62, pl.money);
        // 100 more damage kills the foe, which has 87.6 health left.
        Hit(foe, 100, me);
        var killed = (pl.score, pl.money); // the kill's pay is tested with shooting
        // The asserted tuple must stay exactly as it was after the kill.
        Hit(foe, 50, me); // already dead: no damage, no pay
        Assert.Equal(killed, (pl.score, pl.money));
        Hit(mate, 100, me); // teamkill: the damage pays, the kill costs a point
        Assert.Equal((killed.score - 1, killed.money + 500), (pl.score, pl.money));
    }

    [Fact]
    public void Rules_WeaponAmmoIntervalMagazinesAndDeadShooter()
    {
        Single(1, 0);
        Calm();
        PlayerControl me = Me;
        Weapon w = me.wpn[0];
        me.CallCmdShoot();
        me.CallCmdShoot();
        Assert.Equal(11, w.GetCurAmmo()); // the interval holds the second shot
        // With no interval and 10 frames waited, twelve shots empty the 12-round magazine.
        w.interval = 0;
        Do("wait 10");
        for (int i = 0; i < 12; i++) me.CallCmdShoot();
        Assert.Equal(0, w.GetCurAmmo());
        me.CallCmdReload();
        // Reload refills the magazine and spends one of the four magazines.
        Assert.Equal((12, 3), (w.GetCurAmmo(), w.magazines));
        me.CallCmdReload(); // full: no magazine spent
        Assert.Equal(3, w.magazines);
        // With no magazines left, reload does nothing, so one shot leaves 11.
        w.magazines = 0;
        me.CallCmdShoot();
        me.CallCmdReload();
        Assert.Equal(11, w.GetCurAmmo());
        // A shooter with 0 health cannot fire, so the ammo stays at 11.
        me.hp.value = 0;
        me.CallCmdShoot();
        Assert.Equal(11, w.GetCurAmmo());
    }
}
