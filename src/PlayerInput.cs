/*
 * Turns local joystick, button and touch input into PlayerControl commands while the player is
 * alive, and runs the respawn countdown on the death panel while it is not. Each frame it sends
 * the camera rig's look point as the aim, converts stick input into movement relative to the
 * character's facing, and updates the radar with position and heading. LateUpdate fires while the
 * fire button is held or, in shooting mode 1, while a double tap is held.
 */
using UnityEngine;
using UnityEngine.Networking;

[RequireComponent(typeof(PlayerControl))]
public class PlayerInput : NetworkBehaviour {
    [HideInInspector]
    public PlayerControl ctrl;
    [HideInInspector]
    public PlayerLogics plog;
    CameraRig camrig;
    Transform cam;

	// Use this for initialization
	void Start () {
        ctrl = GetComponent<PlayerControl>();
        plog = GetComponent<PlayerLogics>();
        // Touches then no longer also produce mouse events.
        Input.simulateMouseWithTouches = false;

        camrig = GameObject.FindGameObjectWithTag("Orientator").GetComponent<CameraRig>();
    }

    void OnDeath()
    {
        // Only the object this peer has authority over changes the shared camera and the death
        // panel.
        if (!hasAuthority)
            return;
        camrig.enableRotation = false;
        InputCanvas.instance.die_panel.SetActive(true);
        UIPanels.instance.VisibleSinglePanel(2);
    }

    void OnKilled(NetworkInstanceId from)
    {
    }

    void OnCanRespawn()
    {
    }

	// Update is called once per frame
	void Update () {
        if (ctrl.hp.value > 0)
        {
            ctrl.CallCmdSetAim(camrig.lookpoint);
            ctrl.SetMovement(ETCInput.GetAxis("Vertical"), ETCInput.GetAxis("Horizontal"), Input.GetButton("Sprint"));

            Vector3 moveDir = new Vector3(ETCInput.GetAxis("Horizontal"), 0, ETCInput.GetAxis("Vertical"));
            Vector3 camFwd = Vector3.ProjectOnPlane(CameraRig.instance.transform.forward, Vector3.up).normalized;

            float magnit = moveDir.magnitude;

            // The stick direction is turned into the character's own frame by adding the angle
            // from character forward to flattened camera forward and the stick's angle from
            // straight ahead. With both angles zero, a full push up gives forward 1 and sideways
            // 0.
            float ang = PlayerControl.AngleSigned(transform.forward, camFwd, Vector3.up);
            ang += PlayerControl.AngleSigned(Vector3.forward, moveDir, Vector3.up);

            ctrl.SetMovement(magnit*Mathf.Cos(ang), magnit*Mathf.Sin(ang), false);

            if (ETCInput.GetButtonDown("Reload"))
            {
                ctrl.CallCmdReload();
            }

            RadarControl _radarControl = InputCanvas.instance.radar.GetComponent<RadarControl>();
            _radarControl.playerStartingPointPoz = transform.position;
            _radarControl.playerStartingPointRot = transform.rotation.eulerAngles.y;
            _radarControl.mainPlayer = this;

            // rotate the guns
            if (Input.GetKeyDown(KeyCode.E))
            {
                ctrl.CallCmdSwitchWeapon(1);
            }
        } else
        {
            InputCanvas.instance.resp_btn.interactable = plog.resp_cd.value <= 0;
            if (plog.resp_cd.value > 0)
            {
                // The remaining cooldown shows as whole seconds, so 2.6 appears as 3.
                InputCanvas.instance.resp_text.text = Mathf.RoundToInt(plog.resp_cd.value).ToString();
            }
            else
            {
                InputCanvas.instance.resp_text.text = "Ready";
            }
        }
    }

    void OnPick(ItemObject obj)
    {
        if (obj.tag == "Weapon")
        {
            Weapon wpn = obj.GetComponent<Weapon>();
            ItemObject itm = obj.GetComponent<ItemObject>();
            itm.CallCmdResetSpawner();
            ctrl.CallCmdAddWeapon(wpn.netId);
        }
        if (obj.name == "Ammo")
        {
            ctrl.wpn[ctrl.cur_wpn].CallCmdAddMagazine();
        }
    }

    void LateUpdate()
    {
        //shoot check
        if (InputCanvas.instance.shoot_mode == 1 && InputCanvas.instance.DoubleTapped)
        {
            ctrl.CallCmdShoot();
        }
        if (ETCInput.GetButton("Fire"))
        {
            ctrl.CallCmdShoot();
        }
    }
}
