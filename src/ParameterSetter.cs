/*
 * When the animator leaves the state this behaviour is attached to, it writes every listed bool,
 * then every listed float, into the animator's parameters by name.
 */
using UnityEngine;

public class ParameterSetter: StateMachineBehaviour {
	[System.Serializable]
	public struct BoolValue{
		public string name;
		public bool value;
	}
	[System.Serializable]
	public struct FloatValue{
		public string name;
		public float value;
	}
	public BoolValue[] bools;
	public FloatValue[] floats;
	public override void OnStateExit (Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		foreach(BoolValue b in bools){
			animator.SetBool(b.name,b.value);
		}
		foreach(FloatValue f in floats){
			animator.SetFloat(f.name,f.value);
		}
	}
}
