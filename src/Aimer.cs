/*
 * Slowly turns the shared CameraRig toward this object when it lies within MaxAngle of the
 * camera's forward and nothing on aim_mask blocks the line, unless its group equals the static
 * camgroup.
 */
using UnityEngine;

public class Aimer : MonoBehaviour {
	public static int camgroup;
	public int group;
	public float MaxAngle=20;
	public float Speed=10;
	void Start () {
	
	}
	
	void Update () {
		if(group==camgroup) return;
		float angle=Vector3.Angle(CameraRig.instance.transform.forward,transform.position-CameraRig.instance.transform.position);
		if(angle<=MaxAngle){
			RaycastHit rhit;
			bool hit=Physics.Linecast(CameraRig.instance.transform.position,transform.position,out rhit,CameraRig.instance.aim_mask);
			// A hit on this object's own hierarchy does not count as blocking.
			if(hit && rhit.transform.root==transform.root) hit=false;
			if(!hit){
				// Closer aim turns faster: angle 5, MaxAngle 20, Speed 10 gives 7.5 degrees per
				// second.
				float a=(1-angle/MaxAngle)*Speed*Time.deltaTime;
				CameraRig.instance.transform.rotation=Quaternion.RotateTowards(CameraRig.instance.transform.rotation,Quaternion.LookRotation(transform.position-CameraRig.instance.transform.position),a);
			}
		}
	}
}
