/*
 * Works as an orbiting camera. Update casts forward from the target, or from the camera, to find
 * lookpoint on aim_mask. LateUpdate applies the look deltas, clamps pitch, then sets the camera
 * dist behind the target and pulls it in when mask geometry is in the way. Start makes this the
 * static instance and reads the saved sensitivity; OnGUI draws a centred crosshair.
 */
using UnityEngine;

public class CameraRig : MonoBehaviour {
	public static CameraRig instance;
	public bool dont_destroy_on_load;
	public Transform target;
	public float dist;
	public LayerMask mask;
	public bool enableRotation=true;
	public string RotationButton;
	public float sensitivityX = 15F;
	public float minimumX = -360F;
	public float maximumX = 360F;
	public float minimumY = -60F;
	public float maximumY = 60F;
	private float rotationY;
	private float rotationX;
	public LayerMask aim_mask;
	public Vector3 lookpoint;
	public Texture2D aimcross;
	public float aimcross_size;
	private Ray ray=new Ray();
	private RaycastHit rhit=new RaycastHit();
	Camera cam;
	
	void Update(){
		// The ray starts one unit ahead of the target along the camera's forward, so it does not
		// begin inside the target.
		if(target!=null) ray=new Ray(target.position+transform.forward*1,transform.forward);
		else ray=new Ray(transform.position+transform.forward*1,transform.forward);
		if(Physics.Raycast(ray,out rhit,Mathf.Infinity,aim_mask)){
			lookpoint=rhit.point;
		}else{
			// With no hit, the aim point is 1000 units straight ahead.
			lookpoint=transform.position+transform.forward*1000;
		}
	}
	
	void LateUpdate(){
		if(Application.platform==RuntimePlatform.WindowsEditor){
			rotationX = Input.GetAxis ("Mouse X") * sensitivityX;
			// Both axes are scaled by sensitivityX.
			rotationY = Input.GetAxis ("Mouse Y") * sensitivityX;
		}else{
			rotationX = ETCInput.GetAxis ("Mouse X") * sensitivityX;
			rotationY = ETCInput.GetAxis ("Mouse Y") * sensitivityX;
		}
		if(enableRotation){
			transform.localEulerAngles = transform.localEulerAngles + new Vector3(-rotationY, rotationX, 0);
			Vector3 lae=transform.localEulerAngles;
			// localEulerAngles reports 0 to 360, so a pitch of 350 becomes -10 before it is
			// clamped to minimumY..maximumY.
			if(lae.x>180) lae.x-=360;
			if(lae.x<=-180) lae.x+=360;
			lae.x=Mathf.Clamp (lae.x,minimumY,maximumY);
			lae.z=0;
			transform.localEulerAngles=lae;
		}
		if(target!=null){
			transform.position=target.position-transform.forward*dist;
			ray.origin=target.position;
			ray.direction=-1*transform.forward;
			// The ray is cast from the target back toward the camera; on a hit the camera sits 0.1
			// in front of the obstacle.
			if(Physics.Raycast(ray,out rhit,dist,mask)){
				transform.position=rhit.point+transform.forward*0.1f;
			}
		}
	}
	
	void Start(){
		if(instance==null){
			instance=this;
		}else{
			// The newest rig wins, and the earlier rig's whole GameObject is destroyed.
			Destroy(instance.gameObject);
			instance=this;
		}
		sensitivityX=PlayerPrefs.GetFloat("Sens X",0.3f);
		// Make the rigid body not change rotation
		if (GetComponent<Rigidbody>()) GetComponent<Rigidbody>().freezeRotation=true;
		cam=GetComponent<Camera>();
		if(dont_destroy_on_load) DontDestroyOnLoad(gameObject);
	}
	void OnGUI(){
		if(aimcross!=null){
			Rect rect=new Rect((Screen.width-aimcross_size)/2,(Screen.height-aimcross_size)/2,aimcross_size,aimcross_size);
			GUI.DrawTexture(rect,aimcross);
		}
	}

}
