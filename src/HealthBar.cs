using UnityEngine;

/// <summary>
/// Drives an alpha-cutoff material; value 0..1 maps to cutoff -0.05..1.05, e.g. 0.5 gives 0.5.
/// </summary>
public class HealthBar : MonoBehaviour {
    public float value;
    public Color color;
    Renderer rend;

	// Use this for initialization
	void Start () {
        rend = GetComponentInChildren<Renderer>();
	}
	
	// Update is called once per frame
	void Update () {
        // Accessing material creates a per-renderer instance, so each bar colours independently.
        rend.material.SetColor("_Color", color);
        rend.material.SetFloat("_Cutoff", value*1.1f-0.05f);
	}
}
