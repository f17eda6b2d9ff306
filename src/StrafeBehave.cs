/*
 * Every update of this animator state sends AimOrient to the animated object.
 */
using UnityEngine;

public class StrafeBehave : StateMachineBehaviour {
	override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SendMessage("AimOrient");
    }
}
