/*
 * Checks the smaller game pieces one at a time, mostly by driving the UI with Do and capturing
 * what it logs through Out. The ad tests follow the bonus screen and the ad sample scene through
 * their log lines, the flags on AdController.singleton and the info label. Other tests cover
 * floating origin shifts, keeping the first object of a name across scenes, marshalling structs to
 * bytes, look and foot-IK helpers, network message and PlayerLogics round trips, the line-limited
 * logger and time formatting. Probe counts calls to two private methods that can only be reached
 * by name, so a test can see how many such messages an object received.
 */
using System;
using System.Linq;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Velnotia.Admob;
using Xunit;

public class PartsTests : GameTest
{
    /// <summary>
    /// Both methods are private and bump the same counter, so calls counts how many of these named
    /// messages reached the object.
    /// </summary>
    public class Probe : MonoBehaviour
    {
        public int calls;
        void ImmortalAwake() { calls++; }
        void AimOrient() { calls++; }
    }

    /// <summary>
    /// Pair has only value fields; Named adds a string so that marshalling a reference field is
    /// exercised as well.
    /// </summary>
    struct Pair { public int a; public float b; }
    struct Named { public string name; public int a; }

    static string Out(params string[] lines) { return MenuTests.Output(() => Do(lines)); }
    static AdController Ads => AdController.singleton;

    [Fact]
    public void Banners_TopBottomHide()
    {
        Do("click BonusButton");
        string log = Out("click TopBannerButton", "click BottomBannerButton", "click HideBannerButton");
        // Each show request destroys the current banner first, even on the first show, and
        // switching from top to bottom destroys the top banner before the bottom one appears,
        // while hide only hides it.
        Assert.Equal("Banner destroyed: Top|Banner shown: Top|Banner destroyed: Top|Banner shown: Bottom|Banner hidden: Bottom",
            string.Join("|", log.Split('\n', StringSplitOptions.RemoveEmptyEntries)));
    }

    [Fact]
    public void Interstitial_LoadedFlagAndShowOnlyWhenLoaded()
    {
        Do("click BonusButton");
        // Show logs nothing before a load, and after one show the loaded flag is spent, so the
        // next show logs nothing either.
        Assert.Equal("", Out("click ShowInterstitialButton"));
        Assert.Contains("Interstitial loaded", Out("click LoadInterstitialButton"));
        Assert.True(Ads.interstitialWasLoaded);
        Assert.Equal("Interstitial opened\nInterstitial closed\n", Out("click ShowInterstitialButton"));
        Assert.Equal("", Out("click ShowInterstitialButton"));
        // Calls the handler directly with null sender and arguments to check that it only logs.
        Assert.Contains("Leaving app", MenuTests.Output(() => AdmobManager.Instance.HandleOnAdLeavingApplication(null, null)));
    }

    [Fact]
    public void RewardedVideo_LoadOnceShowRewardTimer()
    {
        Do("click BonusButton");
        string log = Out("click LoadVideoButton", "click LoadVideoButton");
        // Two loads log "loaded" only once, so a second load while a video is ready does nothing.
        Assert.Single(log.Split('\n').Where(l => l == "Rewarded Video loaded"));
        Assert.True(Ads.videoWasLoaded);
        // NextReward sets what the next shown video pays, and the reward line echoes it as amount
        // then type.
        RewardBasedVideoAd.NextReward = new Reward { Type = "coins", Amount = 5 };
        log = Out("click ShowVideoButton");
        Assert.Contains("User rewarded with: 5 coins", log);
        Assert.Contains("Rewarded Video opened", log);
        // Showing the video stamps _timer with the current time.
        Assert.InRange((DateTime.Now - Ads._timer).TotalSeconds, 0, 5);
        Assert.Contains("Rewarded Video loaded", Out("click LoadVideoButton"));
    }

    [Fact]
    public void AdController_FlagsFallOnAFailedLoad()
    {
        Do("click BonusButton", "click LoadInterstitialButton", "click LoadVideoButton", "click ShowVideoButton");
        // With earlier successful loads behind them, empty ids make the next loads fail, which
        // must clear both flags so that the shows that follow log nothing.
        AdmobManager.Instance.AndroidInterstitialId = AdmobManager.Instance.AndroidRewardedVideoId = "";
        string log = Out("click LoadInterstitialButton", "click LoadVideoButton");
        Assert.Equal((false, false), (Ads.interstitialWasLoaded, Ads.videoWasLoaded));
        Assert.Contains("Interstitial failed to load", log);
        Assert.Contains("Rewarded Video failed to load", log);
        Assert.Equal("", Out("click ShowInterstitialButton", "click ShowVideoButton"));
    }

    [Fact]
    public void AdmobSample_ButtonsFillInfoLabel()
    {
        Do("scene AdmobSample", "wait 1", "click LoadInterstitialButton");
        // Right after the load the label still holds only its heading, though the controller flag
        // is already set.
        Assert.Equal("Info:\n", TextOf("InfoLabel"));
        Assert.True(Ads.interstitialWasLoaded);

        // Resetting the engine and registering the scenes again starts the second run from a fresh
        // sample scene.
        Engine.Reset();
        Scenes.Register();
        Do("scene AdmobSample", "wait 1");
        RewardBasedVideoAd.NextReward = new Reward { Type = "coins", Amount = 5 };
        string log = Out("click TopBannerButton", "click BottomBannerButton", "click HideBannerButton", "click LoadInterstitialButton",
            "click ShowInterstitialButton", "click LoadVideoButton", "click ShowVideoButton");
        Assert.Contains("Banner shown: Top", log);
        Assert.Contains("Banner hidden: Bottom", log);
        Assert.Contains("Rewarded  Video ended. Get your reward!", log);
        // The label collects one line per event in order, and ClearButton returns it to its
        // heading.
        Assert.Equal("Info:\nInterstitial Loaded\nInterstitial opened\nInterstitial closed\nRewarded Video loaded\nRewarded Video opened\n" +
            "Rewarded  Video started\nRewarded  Video ended. Get your reward!\nRewardedV ideo closed\n", TextOf("InfoLabel"));
        Do("click ClearButton");
        Assert.Equal("Info:\n", TextOf("InfoLabel"));
    }

    [Fact]
    public void FloatOrigin_RecentresRootsKeepsOffset()
    {
        FloatOrigin fo = new GameObject("Origin").AddComponent<FloatOrigin>();
        Do("wait 1");
        fo.transform.position = new Vector3(10, 0, 0);
        // With the origin at x=10, recalculating moves every root back by 10: the origin returns
        // to zero and MainMenu goes to x=-10.
        FloatOrigin.Recalculate();
        Assert.Equal(Vector3.zero, fo.transform.position);
        Assert.Equal(new Vector3(-10, 0, 0), GameObject.Find("MainMenu").transform.position);
        fo.transform.position = new Vector3(0, 0, 5);
        FloatOrigin.Recalculate();
        // The offset accumulates: 10 on x from the first shift plus 5 on z from this one gives
        // (10,0,5), and MainMenu ends at (-10,0,-5).
        Assert.Equal(new Vector3(10, 0, 5), FloatOrigin.GetOffset());
        Assert.Equal(new Vector3(-10, 0, -5), GameObject.Find("MainMenu").transform.position);
    }

    [Fact]
    public void Immortal_KeepsFirstOfANameAcrossScenes()
    {
        GameObject first = new GameObject("Keeper");
        Probe p = first.AddComponent<Probe>();
        first.AddComponent<Immortal>();
        GameObject second = new GameObject("Keeper");
        second.AddComponent<Immortal>();
        // Only the first Keeper received ImmortalAwake, once; after Menu loads the first object
        // survives and the second has been destroyed.
        Assert.Equal(1, p.calls);
        Do("scene Menu", "wait 1");
        Assert.True(first);
        Assert.False(second);
    }

    [Fact]
    public void NetUtils_StructToBytesAndBack()
    {
        var pair = new Pair { a = 7, b = 2.5f };
        byte[] bytes = NetUtils.StructureToByteArray(pair);
        // Pair marshals as a four-byte int and a four-byte float, eight bytes in all.
        Assert.Equal(8, bytes.Length);
        // The target is boxed as object because ByteArrayToStructure fills it by reference.
        object back = new Pair();
        NetUtils.ByteArrayToStructure(bytes, ref back);
        Assert.Equal(pair, (Pair)back);
        for (int i = 0; i < 3; i++) // fresh memory holds no old string to free
        {
            object named = new Named();
            NetUtils.ByteArrayToStructure(NetUtils.StructureToByteArray(new Named { a = i, name = "Ann" }), ref named);
            Assert.Equal(new Named { a = i, name = "Ann" }, (Named)named);
        }
    }

    [Fact]
    public void LookParts_MouseLookClampsLookAtCamCopiesHealthBarCutoff()
    {
        MouseLook ml = new GameObject("Look").AddComponent<MouseLook>();
        LookAtCam lc = new GameObject("Face").AddComponent<LookAtCam>();
        GameObject bar = new GameObject("Bar");
        HealthBar hb = bar.AddComponent<HealthBar>();
        bar.AddComponent<Renderer>();
        hb.value = 1;
        hb.color = Color.red;
        Input.SetAxis("Mouse X", 2);
        Input.SetAxis("Mouse Y", 10);
        Do("wait 1");
        // X=2 gives a yaw of 30, while Y=10 leaves the pitch at -60, which shows that the vertical
        // angle is clamped.
        Assert.Equal(new Vector3(-60, 30, 0), Angles(ml.transform));
        Assert.True(Quaternion.Angle(Camera.main.transform.rotation, lc.transform.rotation) < 0.01f);
        Material m = bar.GetComponent<Renderer>().material;
        // A value of 1 yields a cutoff of 1.05 after rounding to four places, and the color is
        // copied to the material's _Color.
        Assert.Equal((1.05f, Color.red), ((float)Math.Round(m.GetFloat("_Cutoff"), 4), m.GetColor("_Color")));
    }

    static Vector3 Angles(Transform t)
    {
        Vector3 e = t.localEulerAngles;
        // A stored pitch above 180 is mapped back to a negative angle, so 300 becomes -60; both
        // angles are rounded to two places and roll is dropped as zero.
        return new Vector3((float)Math.Round(e.x > 180 ? e.x - 360 : e.x, 2), (float)Math.Round(e.y, 2), 0);
    }

    [Fact]
    public void AnimatorParts_FeetFromHipHeightParametersOnExitStrafeAims()
    {
        GameObject ground = new GameObject("Ground");
        // A one-unit-high box centred at y=-0.5 puts the ground's top surface at y=0.
        ground.transform.position = new Vector3(0, -0.5f, 0);
        ground.AddComponent<BoxCollider>().size = new Vector3(10, 1, 10);
        GameObject body = new GameObject("Body");
        Animator anim = body.AddComponent<Animator>();
        Probe p = body.AddComponent<Probe>();
        body.AddComponent<FootPlacement>().rc_mask = 1;
        Transform hips = new GameObject("Hips").transform;
        hips.SetParent(body.transform, false);
        // Hips at 1 and feet 1.3 below them put the feet at y=-0.3, under the ground, so
        // FootPlacement must lift the IK targets to y=0.
        hips.localPosition = new Vector3(0, 1, 0);
        foreach (var (n, x) in new[] { ("LeftFoot", -0.2f), ("RightFoot", 0.2f) })
        {
            Transform f = new GameObject(n).transform;
            f.SetParent(hips, false);
            f.localPosition = new Vector3(x, -1.3f, 0);
        }
        // Only LFootIK is set, so the left foot gets weight 1 and the right foot keeps weight 0.
        anim.SetFloat("LFootIK", 1);
        var ps = new ParameterSetter { bools = new ParameterSetter.BoolValue[0], floats = new[] { new ParameterSetter.FloatValue { name = "Speed", value = 2 } } };
        anim.SetState(1, ps, new StrafeBehave());
        Do("wait 2");
        // Two waited frames give the probe two calls.
        Assert.Equal(2, p.calls);
        Assert.Equal(new Vector3(-0.2f, 0, 0), anim.GetIKPosition(AvatarIKGoal.LeftFoot));
        Assert.Equal(new Vector3(0.2f, 0, 0), anim.GetIKPosition(AvatarIKGoal.RightFoot));
        Assert.True(Quaternion.Angle(Quaternion.identity, anim.GetIKRotation(AvatarIKGoal.LeftFoot)) < 0.01f); // along the foot, on the ground
        Assert.Equal((1f, 0f), (anim.GetIKPositionWeight(AvatarIKGoal.LeftFoot), anim.GetIKPositionWeight(AvatarIKGoal.RightFoot)));
        // Speed stays 0 while state 1 is active and reads 2 only after leaving it, which shows the
        // ParameterSetter applies its floats on exit.
        Assert.Equal(0, anim.GetFloat("Speed"));
        anim.SetState(2);
        Assert.Equal(2, anim.GetFloat("Speed"));
    }

    static T RoundTrip<T>(MessageBase m, T into) where T : MessageBase
    {
        var w = new NetworkWriter();
        m.Serialize(w);
        // The bytes are read into a separately built instance, so every field compared afterwards
        // has really gone through a write and a read.
        into.Deserialize(new NetworkReader(w));
        return into;
    }

    [Fact]
    public void NetworkMessages_SurviveWriteAndRead()
    {
        var team = new NetServer.Team(2) { humans_num = 1 };
        team.players[1] = new NetworkInstanceId(7);
        team.humans[1] = true;
        // The target starts with a default team, so the size, slots and flags can only have come
        // from the stream.
        var ti = RoundTrip(new NetServer.TeamInfo(1, team), new NetServer.TeamInfo(0, default));
        Assert.Equal((1, 2, 1), (ti.num, ti.team.max_humans, ti.team.humans_num));
        Assert.Equal(team.players, ti.team.players);
        Assert.Equal(team.humans, ti.team.humans);
        Assert.Equal("Depot", RoundTrip(new NetServer.GameInfo("Depot"), new NetServer.GameInfo("")).map_name);
        var sm = RoundTrip(new NetServer.SpawnMessage(2, "Alice", 1, 3), new NetServer.SpawnMessage(0, "", 0, 0));
        Assert.Equal((2, "Alice", 1, 3), (sm.SkinNum, sm.nickname, sm.team, sm.spawnpos));
    }

    [Fact]
    public void PlayerLogics_FullAndDeltaState()
    {
        PlayerLogics a = UnityEngine.Object.Instantiate(Scenes.Player).GetComponent<PlayerLogics>();
        PlayerLogics b = UnityEngine.Object.Instantiate(Scenes.Player).GetComponent<PlayerLogics>();
        a.Networkscore = 3; a.Networkmoney = 700; a.Networkteam = 1; a.Networkskin = 2; a.Networknum_in_team = 1; a.Networkis_bot = true;
        var w = new NetworkWriter();
        // With initialState true, all six synced fields are written and copied across.
        a.OnSerialize(w, true);
        b.OnDeserialize(new NetworkReader(w), true);
        Assert.Equal((3, 700, 1, 2, 1, true), (b.score, b.money, b.team, b.skin, b.num_in_team, b.is_bot));

        a.ClearAllDirtyBits();
        w = new NetworkWriter();
        // With the dirty bits cleared, a delta write reports that nothing changed; after money,
        // team and skin are set, it reports true.
        Assert.False(a.OnSerialize(w, false));
        b.OnDeserialize(new NetworkReader(w), false);
        a.Networkmoney = 900; a.Networkteam = 0; a.Networkskin = 3;
        w = new NetworkWriter();
        Assert.True(a.OnSerialize(w, false));
        b.OnDeserialize(new NetworkReader(w), false);
        // Score and num_in_team keep their earlier values, and the team change recolours the
        // health bar with team 0's color.
        Assert.Equal((3, 900, 0, 1, true), (b.score, b.money, b.team, b.num_in_team, b.is_bot));
        Assert.Equal(PlayerLogics.GetTeamColor(0), b.pctrl.hp_bar.color);
        Assert.Equal(3, b.GetComponent<SkinChanger>().current); // the skin hook shows it but leaves b.skin as it was
    }

    [Fact]
    public void Logger_KeepsTheLastLines()
    {
        // Log returns false while no Logger exists, so the line is dropped.
        Assert.False(Logger.Log("lost"));
        Logger log = new GameObject("Feed").AddComponent<Text>().gameObject.AddComponent<Logger>();
        log.max_line_num = 2;
        Do("wait 1");
        foreach (string l in new[] { "a", "b", "c" }) Assert.True(Logger.Log(l));
        // With max_line_num 2, "a" is pushed out, and the text keeps a leading newline before the
        // remaining lines.
        Assert.Equal("\nb\nc", log.GetComponent<Text>().text);
    }

    [Fact]
    public void GameControll_TimeToStr()
    {
        GameControll gc = new GameObject("GC").AddComponent<GameControll>();
        // Minutes and zero-padded seconds with the fraction dropped: 125.7 gives 2:05 and 9.99
        // gives 0:09.
        Assert.Equal(new[] { "1:00", "2:05", "0:09", "0:10" }, new[] { 60, 125.7f, 9.99f, 10 }.Select(t => { gc.timeToEnd = t; return gc.timeToStr(); }));
    }
}
