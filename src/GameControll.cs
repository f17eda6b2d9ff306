/*
 * Runs the round timer and the end-of-round sequence. Start copies secForLevel into timeToEnd, and
 * Update counts it down by frame time. Once it reaches zero, timeIsOver latches and endOfSession
 * fills the score table, shows the result panel and disables the player control components. The
 * timer fields are SyncVars, so values the server sets replicate to clients; the static instance
 * is set in Awake for other scripts such as the HUD.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class GameControll : NetworkBehaviour {
    public static GameControll instance;
    [SyncVar]
    public float secForLevel;
    [SyncVar]
    public float timeToEnd;
    [SyncVar]
    public bool timeIsOver = false;

    private Image finalyScore;

	// Use this for initialization
	void Awake () {
        instance = this;
    }

    void Start () {
        timeToEnd = secForLevel;
	}
	
	// Update is called once per frame
	void Update () {
        if (!timeIsOver)
        {
            // The else branch runs on the first frame that timeToEnd is at or below zero, and the
            // outer check limits endOfSession to a single call.
            if (timeToEnd > 0 && !timeIsOver)
            {
                timeToEnd -= Time.deltaTime;
            } else
            {
                timeIsOver = true;
                endOfSession();
            }
        }
	}

    /// <summary>
    /// Formats as minutes:seconds, e.g. 125.7 gives "2:05" and exactly 60 gives "1:00".
    /// </summary>
    public string timeToStr()
    {
        float time = timeToEnd;
        float min = 0;
        while(time>=60){
            min++;
            time -= 60;
        }
        string minutes;
        // Seconds below ten get a leading zero, and the int cast drops the fraction.
        if (time < 10)
            minutes = string.Format("{0}:0{1}", min, (int)(time));
        else
            minutes = string.Format("{0}:{1}", min, (int)(time));
        return minutes;
    }

    public void endOfSession()
    {
        Debug.Log("Stata");
        SetResult();
        ShowResult();
        StopPlayers();
    }

    public void SetResult()
    {
        int teamScore = 0;
        int teamScore1 = 0;
        InputCanvas.instance.result.team1Name.text = string.Empty;
        InputCanvas.instance.result.team1Score.text = string.Empty;
        InputCanvas.instance.result.team2Name.text = string.Empty;
        InputCanvas.instance.result.team2Score.text = string.Empty;
        // The game runs at 3% speed while the results are shown.
        Time.timeScale = 0.03f;
        for (int i = 0; i < 2; i++)
        {
            // Each team's players are looked up by network id in this peer's object table, and
            // each adds one line of name and score. For example, team 0 scores of 3 and 5 give two
            // score lines and a total of 8.
            foreach (NetworkInstanceId id in NetServer.instance.teams[i].players)
            {
                PlayerControl ctrl = ClientScene.FindLocalObject(id).GetComponent<PlayerControl>();
                PlayerLogics logics = ClientScene.FindLocalObject(id).GetComponent<PlayerLogics>();
                if (i == 0)
                {                  
                    InputCanvas.instance.result.team1Name.text += ctrl.name+"\n";
                    InputCanvas.instance.result.team1Score.text += logics.score+"\n";
                    teamScore += logics.score;                       
                } else
                {
                    InputCanvas.instance.result.team2Name.text += ctrl.name + "\n";
                    InputCanvas.instance.result.team2Score.text += logics.score + "\n";
                    teamScore1 += logics.score;
                }
            }
        }
        InputCanvas.instance.result.team1.text = "Team 1:           " + teamScore;
        InputCanvas.instance.result.team2.text = "Team 2:           " + teamScore1;
    }

    public void StopPlayers()
    {
        // Only objects tagged Player are touched, and any component that is absent is skipped.
        GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
        foreach(GameObject player in players)
        {
            PlayerInput input = player.GetComponent<PlayerInput>();
            if (input != null)
                input.enabled = false;
            PlayerAI ai = player.GetComponent<PlayerAI>();
            if (ai != null)
                ai.enabled = false;
            PlayeUI ui = player.GetComponent<PlayeUI>();
            if (ui != null)
                ui.enabled = false;
        }
    }

    public void ShowResult()
    {
        InputCanvas.instance.result_panel.SetActive(true);
        UIPanels.instance.VisibleSinglePanel(0);
    }

    public void HideResult()
    {
        InputCanvas.instance.result_panel.SetActive(false);
    }
}
