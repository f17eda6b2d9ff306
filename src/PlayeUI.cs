/*
 * Feeds the local player's state into the InputCanvas HUD and draws the aiming crosshair. On each
 * GUI event, OnGUI copies health, money and kills, the round timer and the current weapon's data,
 * and sizes the crosshair by how far the aim point falls from screen centre. Once health reaches
 * zero OnGUI stops writing, so OnDeath sets the health readouts to zero itself.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(PlayerControl))]
public class PlayeUI : MonoBehaviour {
    PlayerControl ctrl;
    PlayerLogics lgcs;
    Animator anim;

    public Color aimcross_color;

    Camera cam;

    float size;

    void Awake()
    {
        cam = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
        ctrl = GetComponent<PlayerControl>();
        lgcs = GetComponent<PlayerLogics>();
        anim = GetComponent<Animator>();
    }

	// Use this for initialization
	void Start () {
        // The crosshair starts at the canvas's base size before any widening.
        size = InputCanvas.instance.aimpoint_size;
    }
	
	void Update()
    {
        
    }

	void OnDeath () {
        InputCanvas.instance.hp.text = "0";
        InputCanvas.instance.hp_bar.fillAmount = 0;
    }

    void OnGUI()
    {
        if (InputCanvas.instance == null)
            return;
        if (ctrl == null)
            return;
        if (ctrl.hp.value <= 0)
            return;

        InputCanvas.instance.hp.text = ctrl.hp.value.ToString();
        InputCanvas.instance.hp_bar.fillAmount = ctrl.hp.value/ctrl.hp.maxvalue;
        InputCanvas.instance.score.text = lgcs.money + "$ kills: " + lgcs.score;
        InputCanvas.instance.timer.text = GameControll.instance.timeToStr();

        if (ctrl.wpn != null)
        {
            // WEAPON NAME
            InputCanvas.instance.wpn_name.text = ctrl.wpn[ctrl.cur_wpn].name;
            InputCanvas.instance.wpn_ammo.text = ctrl.wpn[ctrl.cur_wpn].GetCurAmmo().ToString() + "/" + ctrl.wpn[ctrl.cur_wpn].ammos.ToString();
            InputCanvas.instance.magazine_num.text = ctrl.wpn[ctrl.cur_wpn].magazines.ToString() + "/" + ctrl.wpn[ctrl.cur_wpn].def_magazines.ToString();
            InputCanvas.instance.wpn_icon.sprite = ctrl.wpn[ctrl.cur_wpn].icon;

            // AIMPOINT
            Vector3 cp = cam.WorldToScreenPoint(ctrl.wpn[ctrl.cur_wpn].aim.point);
            // The ring widens toward the aim point's screen distance from centre at 40 pixels per
            // second, capped at 32; once a frame, in its repaint.
            if (Event.current.type == EventType.Repaint)
                size = Mathf.MoveTowards(size, Vector2.Distance(new Vector2(cp.x, cp.y), new Vector2(Screen.width / 2f, Screen.height / 2f)), Time.deltaTime * 40);
            size = Mathf.Clamp(size, 0, 32);
            // A negative z means the aim point is behind the camera, so no crosshair is drawn.
            if (cp.z >= 0)
            {
                // The rectangle is a square centred on screen with side size plus aimpoint_size.
                // On 1920 by 1080, with aimpoint_size 16 and size 32, the side is 48 and the
                // corner sits at 936, 516.
                Rect aim_rect = new Rect((Screen.width - size - InputCanvas.instance.aimpoint_size) / 2f,
            (Screen.height - size - InputCanvas.instance.aimpoint_size) / 2f,
            (size + InputCanvas.instance.aimpoint_size),
            (size + InputCanvas.instance.aimpoint_size));
                // Opacity is the product of the two animator parameters. GUI.color is reset
                // afterwards so later GUI drawing is not tinted.
                GUI.color = new Color(aimcross_color.r, aimcross_color.g, aimcross_color.b, anim.GetFloat("WeaponIK") * anim.GetFloat("WeaponLayerWeight"));
                GUI.DrawTexture(aim_rect, InputCanvas.instance.aimpoint);
                GUI.color = Color.white;
            }
        }
    }
}
