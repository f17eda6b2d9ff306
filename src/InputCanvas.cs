/*
 * Holds the shared HUD references that player scripts write into, and turns touch events into a
 * double-tap flag. OnTouchUp opens a window of dbl_tap_time seconds that Update counts down; an
 * OnTouch inside that window sets DoubleTapped until the next release. Blood restarts the fade of
 * the blood overlay, BuildWeaponList fills the buy menu from the PrefabManager weapons, and ToMenu
 * tears down the network session before loading the menu scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Events;
using UnityEngine.Networking.Match;

public class InputCanvas : MonoBehaviour {
    [System.Serializable]
    public struct Result
    {
        public Text team1;
        public Text team1Name;
        public Text team1Score;
        public Text team2;
        public Text team2Name;
        public Text team2Score;
    }
    public static InputCanvas instance;
    public Text wpn_name;
    public Text wpn_ammo;
    public Image wpn_icon;
    public Button switch_wpn;
    public Text magazine_num;
    public Text[] team_num;
    public Button[] team_join;
    public Text score;
    public Text timer;
    public Texture2D aimpoint;
    public int aimpoint_size;
    public Text hp;
    public Image hp_bar;
    public Image blood;
    public GameObject die_panel;
    public GameObject buywpn_panel;
    public GameObject buywpn_cont;
    public GameObject buywpn_pref;
    public Text resp_text;
    public Button resp_btn;
    public GameObject shoot_btn;
    public bool DoubleTapped = false;
    public int shoot_mode = 0; //0 - double tap, 1 - single tap
    public float dbl_tap_time;
    float last_tap = 0;
    public float blood_time;
    float c_bl_time = 0;
    public GameObject result_panel;
    public Result result;
    public Image radar;

    /// <summary>
    /// Resetting c_bl_time to blood_time makes the overlay jump to full alpha and fade from there.
    /// </summary>
    public static void Blood()
    {
        instance.c_bl_time = instance.blood_time;
    }

    public void OnTouch()
    {
        
        // With dbl_tap_time 0.3, a release at 0 s and a press at 0.2 s leave last_tap at about
        // 0.1, so the press counts as a double tap.
        if (last_tap > 0)
        {
            DoubleTapped = true;
        }
        
    }

    public void OnTouchUp()
    {
        DoubleTapped = false;
        last_tap = dbl_tap_time;
    }

    // Use this for initialization
    void Awake () {
        instance = this;
	}

    public void BuildWeaponList(PlayerLogics plog)
    {
        //Clear weapon buy list
        GameObject[] buttons = new GameObject[buywpn_cont.transform.childCount];
        // The children are gathered before any are destroyed. Destroy is deferred to the end of
        // the frame, so the old buttons still sit in the container while the new ones are added.
        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i] = buywpn_cont.transform.GetChild(i).gameObject;
        }
        foreach (GameObject g in buttons)
        {
            Destroy(g);
        }
        /* Sample cycle for weapon spawn*/ 
        for (int i = 0; i < PrefabManager.instance.weapons.Length; i++)
        { 
            Button buywpn_btn = Instantiate(buywpn_pref).GetComponent<Button>();
            buywpn_btn.transform.SetParent(buywpn_cont.transform, false);
            // In the button prefab, child 0 holds the icon image and child 1 the label text.
            buywpn_btn.transform.GetChild(0).GetComponent<Image>().sprite = PrefabManager.instance.weapons[i].GetComponent<Weapon>().icon;
            // The per-iteration copy makes each button's listener buy its own weapon index rather
            // than the loop's final value.
            int captured = i;
            buywpn_btn.onClick.RemoveAllListeners();
            buywpn_btn.onClick.AddListener(() => { plog.CallCmdBuyWeapon(captured); });

            bool isbought = false;
            // A weapon counts as owned when any non-null slot has the same name as the prefab's
            // Weapon. Owned entries show "bought" and cannot be clicked; the others show the price
            // with a dollar sign.
            for (int j = 0; j < plog.pctrl.wpn.Length; j++)
            {
                if (plog.pctrl.wpn[j]!=null && plog.pctrl.wpn[j].name == PrefabManager.instance.weapons[i].GetComponent<Weapon>().name)
                {
                    isbought = true;
                }
            }
            if (isbought)
            {
                buywpn_btn.transform.GetChild(1).GetComponent<Text>().text = "bought";
                buywpn_btn.interactable = false;
            }
            else
            {
                buywpn_btn.transform.GetChild(1).GetComponent<Text>().text = PrefabManager.instance.weapons[i].GetComponent<Weapon>().price.ToString() + "$";
            }
        }

        Debug.Log("Builded list");
    }

	// Use this for initialization
	void Start () {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        die_panel.SetActive(false);

        for (int i = 0; i < NetServer.instance.teams.Length; i++)
            UpdateTeamInfos(i);

        // Mode 1 hides the on-screen fire button, and PlayerInput then fires while DoubleTapped is
        // set.
        shoot_mode = PlayerPrefs.GetInt("Shooting mode", 0);
        if (shoot_mode == 1)
            shoot_btn.SetActive(false);
    }

    public void ToMenu()
    {
        if (NetworkClient.active)
        {
            NetServer.instance.StopClient();
        }
        // The client is stopped before the server, and a hosted match is destroyed while this peer
        // still serves, before the server stops.
        if (NetServer.instance.matchMaker != null)
        {
            if (NetworkServer.active && NetServer.instance.matchInfo != null)
                NetServer.instance.matchMaker.DestroyMatch(NetServer.instance.matchInfo.networkId, null);
            NetServer.instance.StopMatchMaker();
        }
        if (NetworkServer.active)
        {
            NetServer.instance.StopServer();
        }
        if (NetServer.instance.disc.running)
        {
            NetServer.instance.disc.StopBroadcast();
        }
        Application.LoadLevel("Menu");
        NetworkManager.Shutdown();
    }
    
    public void JoinTeam(int num)
    {
        NetServer.instance.SpawnPlayer(num);
    }

    public void UpdateTeamInfos(int team)
    {
        team_num[team].text = NetServer.instance.teams[team].humans_num.ToString() + "/" + NetServer.instance.teams[team].max_humans.ToString();
        // Joining is allowed only below the cap: 2/4 keeps the button active, and 4/4 disables it.
        team_join[team].interactable = NetServer.instance.teams[team].humans_num < NetServer.instance.teams[team].max_humans;
    }

    // Update is called once per frame
    void Update () {
        if (last_tap >= 0)
            last_tap -= Time.deltaTime;

        if (c_bl_time > 0)
            c_bl_time -= Time.deltaTime;
        else
            c_bl_time = 0;

        // Alpha falls linearly from 1 to 0 over blood_time. With blood_time 0.5, it is 0.5 a
        // quarter second after Blood.
        instance.blood.color = new Color(1, 1, 1, c_bl_time / blood_time);
    }
}
