/*
 * Drives the main menu through UI commands and checks what it shows, what it saves to PlayerPrefs
 * and what comes back after a restart. Output captures console text so that log lines, such as the
 * banner messages, can be asserted. Restart rebuilds the engine over the same prefs file and loads
 * the menu scene again, which stands for a new launch. The tests read the menu UI without loading
 * it first.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest
{
    // What Debug.Log (and so the ad stand-ins) printed while a ran.
    public static string Output(Action a)
    {
        // Console.Out is swapped for a StringWriter while a runs. The finally block restores it
        // even if a throws, so later output goes to the real console again.
        TextWriter o = Console.Out;
        var w = new StringWriter();
        Console.SetOut(w);
        try { a(); } finally { Console.SetOut(o); }
        return w.ToString();
    }

    // A new run on the same PlayerPrefs file; quit first as the engine does at the end of a run.
    string Restart(bool quit = true)
    {
        // quit is false when the test has just called Engine.Reset itself and written prefs by
        // hand.
        if (quit) Engine.Quit();
        Engine.Reset();
        // Points the fresh run at the same file as before, and then the menu is loaded and given
        // two frames.
        PlayerPrefs.FilePath = prefs;
        Scenes.Register();
        return Output(() => Do("scene Menu", "wait 2"));
    }

    /// <summary>
    /// Hidden texts stay in the scene but are disabled, so this checks enabled rather than
    /// existence.
    /// </summary>
    static bool Shown(string name) { return Get<Text>(name).enabled; }
    static Shop.GenericShop Skins => Shop.instance.Skins;

    [Fact]
    public void MenuStart_LoadsDefaultsThenStoredValues()
    {
        Assert.Equal("Noob", Get<InputField>("NickField").text);
        Assert.Equal("Team size: 3", TextOf("TeamSizeText"));
        Assert.Equal("Map: Arena", TextOf("MapText"));
        Assert.Equal("ArenaIcon", Get<Image>("MapIcon").sprite.name);

        // Writes stored values by hand to check that the menu reads them when it starts: nickname,
        // team size 5, shoot mode 1 and X sensitivity 4.5.
        Engine.Reset();
        PlayerPrefs.FilePath = prefs;
        PlayerPrefs.SetString("nickname", "Alice");
        PlayerPrefs.SetInt("team size", 5);
        PlayerPrefs.SetInt("Shooting mode", 1);
        PlayerPrefs.SetFloat("Sens X", 4.5f);
        PlayerPrefs.Save();
        string log = Restart(false);

        Assert.Contains("Banner shown: Top", log);
        Assert.Equal("Alice", Get<InputField>("NickField").text);
        Assert.Equal("Team size: 5", TextOf("TeamSizeText"));
        Assert.Equal(5, Get<Slider>("TeamSizeSlider").value);
        // At start the menu hands the stored values on to NetServer.
        Assert.Equal((5, "Alice"), (NetServer.instance.team_size, NetServer.instance.nickname));
        Assert.Equal((1f, 4.5f), (MainMenu.instance.shootmode.value, MainMenu.instance.sens_x.value));
    }

    [Fact]
    public void Settings_SavedAndBackAfterRestart()
    {
        Do("type NickField Alice", "set TeamSizeSlider 2", "set MapSlider 1",
           "click ControlsButton", "set ShootModeSlider 1", "set CamSensSlider 5", "click Back1",
           "click SettingsButton", "set VolumeSlider 0.5", "set SensSlider 7", "click SettingsBack");
        Assert.Equal("Map: Depot", TextOf("MapText"));
        // Map 1 is Depot, and the settings SensSlider sets the camera's X sensitivity to 7.
        Assert.Equal(("Depot", 7f), (NetServer.instance.map, CameraRig.instance.sensitivityX));

        Restart();
        Assert.Equal("Alice", Get<InputField>("NickField").text);
        Assert.Equal("Team size: 2", TextOf("TeamSizeText"));
        Assert.Equal(1, MainMenu.instance.shootmode.value);
        // 7 is the value set last, on SensSlider, after CamSensSlider's 5, and it is what both the
        // camera and sens_x hold after the restart.
        Assert.Equal((7f, 7f), (CameraRig.instance.sensitivityX, MainMenu.instance.sens_x.value));
        Do("click SettingsButton");
        Assert.Equal((0.5f, 7f), (Get<Slider>("VolumeSlider").value, Get<Slider>("SensSlider").value));
        Assert.Equal(0.5f, AudioListener.volume);
    }

    [Fact]
    public void SkinShop_PreviewBuyEquipPersist()
    {
        Assert.Equal("0 credits", TextOf("MoneyText"));
        Do("click Doctor");
        Assert.Equal(("Doctor", "2000"), (TextOf("Preview"), TextOf("PriceText")));
        // Doctor costs 2000, so with 0 credits it can't be bought.
        Assert.False(Get<Button>("SkinBuyButton").interactable);

        // Each M adds 400 and N takes 400 away, so five Ms and one N leave 1600, still under the
        // price.
        Do("key M", "key M", "key M", "key M", "key M", "key N");
        Assert.Equal("1600 credits", TextOf("MoneyText"));
        Assert.False(Get<Button>("SkinBuyButton").interactable);
        Do("key M"); // the price at the limit
        Assert.True(Get<Button>("SkinBuyButton").interactable);
        Do("click SkinBuyButton");
        Assert.Equal(("0 credits", "Bought"), (TextOf("MoneyText"), TextOf("PriceText")));
        Do("click SkinBuyButton"); // equipping takes nothing
        Assert.Equal(("0 credits", "Equipped"), (TextOf("MoneyText"), TextOf("PriceText")));
        Assert.False(Get<Button>("SkinBuyButton").interactable);
        Do("click Soldier", "key M"); // credits to carry over the restart
        Assert.Equal(("Soldier", "Bought"), (TextOf("Preview"), TextOf("PriceText")));

        Restart();
        // Only the last M press's 400 credits were left, and they survive the restart along with
        // the equipped Doctor.
        Assert.Equal("400 credits", TextOf("MoneyText"));
        Do("click EquippedButton");
        Assert.Equal(("Doctor", "Equipped"), (TextOf("Preview"), TextOf("PriceText")));

        Do("key B");
        // The B key resets the shop: skin 0 is equipped again, Doctor is no longer bought, and its
        // price shows again.
        Assert.Equal((0, false, "2000"), (Skins.equipped, Skins.bought[3], TextOf("PriceText")));
    }

    [Fact]
    public void MenuPanels_SinglePanelLayersBannerExit()
    {
        Do("click ControlsButton");
        // Opening the controls panel removes the main panel entirely.
        Assert.Null(GameObject.Find("MainPanel"));
        Get<Slider>("ShootModeSlider");
        Do("click Back1");
        Assert.Null(GameObject.Find("ControlsPanel"));

        Do("click SettingsButton");
        // Settings opens over the main menu and hides its texts, and the map icon turns
        // transparent instead of being removed.
        Assert.False(Shown("TeamSizeText"));
        Assert.Equal(0, Get<Image>("MapIcon").color.a);
        Do("click SettingsBack");
        Assert.Null(GameObject.Find("SettingsPanel"));
        Assert.True(Shown("TeamSizeText"));
        Assert.Equal(1, Get<Image>("MapIcon").color.a);

        Assert.Contains("Banner shown: Top", Output(() => Do("click BonusButton")));
        Assert.False(Shown("TeamSizeText"));
        // TapOut both hides the banner and removes the bonus panel.
        Assert.Contains("Banner hidden", Output(() => Do("click TapOut")));
        Assert.Null(GameObject.Find("BonusPanel"));
        Assert.True(Shown("TeamSizeText"));

        Do("click ExitButton");
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void UIPanels_LayerOrder()
    {
        Do("click BonusButton", "click SettingsButton");
        // Opening settings from the bonus panel closes the bonus panel.
        Assert.Null(GameObject.Find("BonusPanel"));
        Do("click BonusButton");
        // The bonus panel opened over settings disables settings' back text, and its back button
        // brings it back while settings stays open.
        Assert.False(Get<Button>("SettingsBack").GetComponentInChildren<Text>().enabled);
        Do("click BonusBack");
        Assert.True(Get<Button>("SettingsBack").GetComponentInChildren<Text>().enabled);
        Assert.False(Shown("TeamSizeText"));
        Do("click BonusButton", "click TapOut");
        // TapOut from the bonus panel over settings also closes settings and shows the main menu
        // texts again.
        Assert.Null(GameObject.Find("SettingsPanel"));
        Assert.True(Shown("TeamSizeText"));
    }
}
