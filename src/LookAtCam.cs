/*
 * Each LateUpdate copies the MainCamera-tagged object's rotation.
 */
using UnityEngine;

public class LookAtCam : MonoBehaviour {
	GameObject cam;
	void Start () {
		cam=GameObject.FindGameObjectWithTag("MainCamera");
	}
	
	void LateUpdate () {
		transform.rotation=cam.transform.rotation;
	}
}
