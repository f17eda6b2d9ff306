/*
 * Drives the main menu. Start loads the saved nickname, team size and camera settings into the UI
 * and the NetServer singleton. The Update methods, wired to UI controls, write changes back to
 * NetServer and PlayerPrefs. Hosting advertises the game over local discovery and starts a host.
 * Listening runs a coroutine that rebuilds join buttons from received broadcasts until the list is
 * hidden, and a matchmaker list is built the same way from match responses. Loading starts the
 * async scene load for the selected map and stores it on NetServer so OnGUI can show its progress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.Networking;
using UnityEngine.Networking.Types;
using UnityEngine.SceneManagement;
using System.Text;


using UnityEngine.Networking.NetworkSystem;
using UnityEngine.Networking.Match;



public class MainMenu : MonoBehaviour
{
    /// <summary>
    /// Set in Start, so it refers to the last MainMenu that started.
    /// </summary>
    public static MainMenu instance;

    //ui stuff
    #region UI
    public GameObject[] panels;
    public GameObject JoinListContent;
    public GameObject join_btn_pref;
    public GameObject FindMatchContent;
    public Toggle UpdateJoins;
    public InputField nick_field;
    public Slider team_size_field;
    public Slider map_slider;


    public Text loading_txt;
    public Text team_size_text;
    public Text map_text;

    public Image loading_img;
    public Image map_icon;

    public Text message;

    public Slider shootmode;
    public Slider sens_x;

    public MapInfo[] maps;
    public int cur_map;

    /// <summary>
    /// Gap in UI units around and between the buttons in both lists.
    /// </summary>
    float btn_paddding = 10f;
    #endregion

    /// <summary>
    /// Stays false until Start has finished loading saved settings.
    /// </summary>
    bool started = false;

    public void UpdateCamSet()
    {
        // Slider changes are ignored until Start has run, so loading saved values into the sliders
        // neither writes them back nor touches CameraRig.
        if (!started)
            return;
        CameraRig.instance.sensitivityX = sens_x.value;
        // The shooting mode is only stored, as the rounded slider value, while the sensitivity
        // goes both to CameraRig and to prefs.
        PlayerPrefs.SetInt("Shooting mode", Mathf.RoundToInt(shootmode.value));
        PlayerPrefs.SetFloat("Sens X", CameraRig.instance.sensitivityX);

        Debug.Log("UpdateCamSet");
    }

    public void UpdateMap()
    {
        // The slider value is rounded to an index into maps, so the slider's range must stay
        // within the array. The map name is also the scene name that Loading passes to
        // LoadSceneAsync.
        cur_map = Mathf.RoundToInt(map_slider.value);
        map_text.text = "Map: " + maps[cur_map].name;
        map_icon.sprite = maps[cur_map].icon;

        NetServer.instance.map = maps[cur_map].name;
    }

    /// <summary>
    /// Hides every panel and then shows panels[num]; an index outside the array throws after all
    /// panels are already hidden.
    /// </summary>
    public void EnableSinglePanel(int num)
    {
        foreach (GameObject panel in panels)
        {
            panel.SetActive(false);
        }

        panels[num].SetActive(true);
    }

    public void Exit()
    {
        Application.Quit();
    }

    public void Host()
    {
        NetServer.instance.disc.Initialize();
        // The advertised text is the nickname, a space, the team size and " in team", for example
        // "Noob 3 in team"; join buttons on other clients show this text.
        NetServer.instance.disc.broadcastData = NetServer.instance.nickname + " ";
        NetServer.instance.disc.broadcastData += NetServer.instance.team_size.ToString();
        NetServer.instance.disc.broadcastData += " in team";

        // Allows two teams, so a team size of 3 gives 6 connections.
        NetServer.instance.maxConnections = NetServer.instance.team_size * 2;
        
        NetServer.instance.disc.StartAsServer();

        NetServer.instance.StartHost();
    }

    public void StartSingle()
    {
        // A host with a single connection slot, used for solo play.
        NetServer.instance.maxConnections = 1;
        NetServer.instance.StartHost();

    }

    public void StartListening()
    {
        NetServer.instance.disc.Initialize();
        NetServer.instance.disc.StartAsClient();

        // The coroutine keeps running only while JoinListContent is active in the hierarchy.
        StartCoroutine("UpdateJoinList");
    }

    public void StopBroadcasting()
    {
        if (NetServer.instance.disc.running)
        {
            NetServer.instance.disc.StopBroadcast();
        }
    }

    
    public void UpdateTeamSize()
    {
        // Rounds the slider to a whole team size; Host derives maxConnections from this value.
        NetServer.instance.team_size = Mathf.RoundToInt(team_size_field.value );

        team_size_text.text = "Team size: " + NetServer.instance.team_size.ToString();

        PlayerPrefs.SetInt("team size", NetServer.instance.team_size);
    }

    public void UpdateNickName()
    {
        NetServer.instance.nickname = nick_field.text;
        PlayerPrefs.SetString("nickname", NetServer.instance.nickname);
    }



    void Start () {

        instance = this;
        // Defaults when nothing is saved: nickname Noob, team size 3, shooting mode 0 and
        // sensitivity 2.
        NetServer.instance.nickname = PlayerPrefs.GetString("nickname", "Noob");
        NetServer.instance.team_size = PlayerPrefs.GetInt("team size", 3);

        shootmode.value = PlayerPrefs.GetInt("Shooting mode", 0);
        sens_x.value = PlayerPrefs.GetFloat("Sens X", 2f);

        nick_field.text = NetServer.instance.nickname;

        team_size_field.value = NetServer.instance.team_size;
        team_size_text.text = "Team size: " + NetServer.instance.team_size.ToString();

        NetServer.instance.disc.Initialize();

        started = true;

        Time.timeScale = 1;

        // Applies the slider's current map, so NetServer.map is set even if the slider is never
        // moved.
        UpdateMap();

        AdController.singleton.ShowTopBanner();

    }

    public IEnumerator Loading()
    {
        // The operation is kept on NetServer so OnGUI can read its progress every frame.
        NetServer.instance.loading = SceneManager.LoadSceneAsync(NetServer.instance.map);
        yield return NetServer.instance.loading;

    }

    void OnGUI()
    {
        if (NetServer.instance.loading != null)
        {
            // A progress of 0.45 shows "45%" and fills the image to 0.45.
            loading_txt.text = Mathf.RoundToInt(NetServer.instance.loading.progress * 100).ToString() + "%";
            loading_img.fillAmount = NetServer.instance.loading.progress;
        }
    }

    public void StartLoading()
    {
        StartCoroutine("Loading");
    }
    void OnApplicationQuit()
    {
        // Flushes the values set by the Update methods to storage.
        PlayerPrefs.Save();
    }

    #region MatchMaking
    public void UpdateMatchList()
    {
        // Starts the matchmaker on first use, then requests the first page of up to 100 matches
        // with no name filter.
        if (NetServer.instance.matchMaker == null)
        {
            NetServer.instance.StartMatchMaker();
        }
        NetServer.instance.matchMaker.ListMatches(0,100, string.Empty, OnMatchList);
    }

    public void OnMatchList(ListMatchResponse matchList)
    {
        Debug.Log("heard about " + matchList.matches.Count.ToString() + " matches");
        //kill matchcontent childs
        GameObject[] childs = new GameObject[FindMatchContent.transform.childCount];

        for (int i = 0; i < childs.Length; i++)
        {
            childs[i] = FindMatchContent.transform.GetChild(i).gameObject;
        }

        foreach (GameObject child in childs)
        {
            Destroy(child);
        }

        RectTransform container = FindMatchContent.transform as RectTransform;

        float current_pos = btn_paddding;

        foreach (var item in matchList.matches)
        {
            // The per-iteration copy gives each button's listener its own match to join.
            var match = item;

            // Matches with no players are left out of the list.
            if (match.currentSize > 0)
            {
                Button but_main = Instantiate(join_btn_pref).GetComponent<Button>();

                but_main.onClick.AddListener(() =>
                                             {
                                                 NetServer.instance.matchMaker.JoinMatch(match.networkId, string.Empty, NetServer.instance.OnMatchJoined);
                                                 // Switches to panel 8, where message shows the
                                                 // joining status; NetServer.OnMatchJoined receives
                                                 // the result.
                                                 EnableSinglePanel(8);
                                                 message.text = "Joining match...";
                                             }
                                            );

                Text t = but_main.GetComponentInChildren<Text>();
                // The label reads like "Room 2/6": name, current players and maximum size.
                t.text = match.name + " " + match.currentSize.ToString() + "/" + match.maxSize.ToString();

                //set button parent and position

                RectTransform rect = but_main.rectTransform();
                // Passing false keeps the prefab's local layout instead of its world position;
                // these buttons get no explicit position here.
                rect.SetParent(FindMatchContent.transform, false);
                current_pos += btn_paddding + rect.rect.height;
            }
        }
    }
    #endregion

    IEnumerator UpdateJoinList()
    {

        // Loops until the join list is hidden, waiting one broadcast interval between passes;
        // while the toggle is off, the list is left as it is.
        while (JoinListContent.activeInHierarchy)
        {
            if (UpdateJoins.isOn)
            {
                Debug.Log("JoinListUpdate");

                //destroy all childs
                GameObject[] childs = new GameObject[JoinListContent.transform.childCount];

                for (int i = 0; i < childs.Length; i++)
                {
                    childs[i] = JoinListContent.transform.GetChild(i).gameObject;
                }

                foreach (GameObject child in childs)
                {
                    Destroy(child);
                }

                //do list update
                RectTransform container = JoinListContent.transform as RectTransform;

                // Sizes the scroll content to fit every button, so 3 broadcasts with 40-unit
                // buttons and 10 padding give 10 + 3 * 50 = 160.
                container.sizeDelta = new Vector2(container.sizeDelta.x, btn_paddding +
                                   ((join_btn_pref.transform as RectTransform).rect.height + btn_paddding ) * NetServer.instance.disc.broadcastsReceived.Count
                                  );

                float current_pos = btn_paddding;

                foreach (var item in NetServer.instance.disc.broadcastsReceived)
                {
                    Button but_main = Instantiate(join_btn_pref).GetComponent<Button>();

                    // Copied to a local so each listener connects to its own server address.
                    string newAddress = item.Value.serverAddress;

                    but_main.onClick.AddListener(() =>
                                                 {
                                                     NetServer.instance.networkAddress = newAddress;
                                                     NetServer.instance.StartClient();
                                                 }
                                                );

                    Text t = but_main.GetComponentInChildren<Text>();
                    // Decodes the broadcast bytes as UTF-16 text for the label.
                    t.text = Encoding.Unicode.GetString(item.Value.broadcastData);

                    //set button size and position

                    RectTransform rect = but_main.rectTransform();
                    rect.SetParent(JoinListContent.transform, false);

                    // Buttons stack downward from the top at y = -10, -60 and -110 for 40-unit
                    // buttons and 10 padding. Each is inset by the padding on the left and
                    // stretched to the content width minus padding on both sides.
                    rect.anchoredPosition = new Vector2(btn_paddding, -current_pos);
                    rect.sizeDelta = new Vector2((JoinListContent.transform as RectTransform).rect.width - btn_paddding * 2, rect.rect.height);

                    current_pos += btn_paddding + rect.rect.height;
                }
            }
            // broadcastInterval is in milliseconds, so 1000 waits one second.
            yield return new WaitForSeconds((float)NetServer.instance.disc.broadcastInterval / 1000);
        }
    }

    /// <summary>
    /// The name is both the label shown in the menu and the scene loaded for this map.
    /// </summary>
    [Serializable]
    public struct MapInfo
    {
        public Sprite icon;
        public string name;
    }
}
