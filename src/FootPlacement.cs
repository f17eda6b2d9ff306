/*
 * Plants the animated feet on the ground with Animator IK. For each foot it casts straight down
 * from pelvis height onto rc_mask. The foot is placed at the hit point, raised by the avatar's
 * foot bottom height and tilted to the surface normal. The IK weights come from the LFootIK and
 * RFootIK animator parameters.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class FootPlacement : MonoBehaviour {
	public LayerMask rc_mask;
	Transform lfoot;
	Transform rfoot;
	Transform pelvis;
	Animator anim;
	void Start () {
		anim=GetComponent<Animator>();
		lfoot=anim.GetBoneTransform(HumanBodyBones.LeftFoot);
		rfoot=anim.GetBoneTransform(HumanBodyBones.RightFoot);
		pelvis=anim.GetBoneTransform(HumanBodyBones.Hips);
	}
	
	void Update () {
	
	}
	void OnAnimatorIK(){
		// The cast starts at pelvis height above the foot, so it still finds the ground when the
		// animated foot has sunk below it.
		Ray lray=new Ray(new Vector3(lfoot.position.x,pelvis.position.y,lfoot.position.z),Vector3.down);
		Ray rray=new Ray(new Vector3(rfoot.position.x,pelvis.position.y,rfoot.position.z),Vector3.down);
		RaycastHit lrc;
		RaycastHit rrc;
		// With no hit, no IK goal is set for this foot, and the animated pose stays.
		if(Physics.Raycast(lray,out lrc,Mathf.Infinity,rc_mask)){
			// The rotation is built from the foot's right crossed with the surface normal, so it
			// follows the slope under the foot.
			Quaternion rot=Quaternion.LookRotation(Vector3.Cross(lfoot.right,lrc.normal),lrc.normal);
			// The lift keeps the sole, not the ankle, on the surface.
			anim.SetIKPosition(AvatarIKGoal.LeftFoot,lrc.point+lrc.normal*anim.leftFeetBottomHeight);
			anim.SetIKRotation(AvatarIKGoal.LeftFoot,rot);
			// A parameter value of 0 turns IK off for this foot; 1 applies it fully.
			anim.SetIKPositionWeight(AvatarIKGoal.LeftFoot,anim.GetFloat("LFootIK"));
			anim.SetIKRotationWeight(AvatarIKGoal.LeftFoot,anim.GetFloat("LFootIK"));

		}
		if(Physics.Raycast(rray,out rrc,Mathf.Infinity,rc_mask)){
			Quaternion rot=Quaternion.LookRotation(Vector3.Cross(rfoot.right,rrc.normal),rrc.normal);
			anim.SetIKPosition(AvatarIKGoal.RightFoot,rrc.point+rrc.normal*anim.rightFeetBottomHeight);
			anim.SetIKRotation(AvatarIKGoal.RightFoot,rot);
			anim.SetIKPositionWeight(AvatarIKGoal.RightFoot,anim.GetFloat("RFootIK"));
			anim.SetIKRotationWeight(AvatarIKGoal.RightFoot,anim.GetFloat("RFootIK"));
			
		}
	}
}
