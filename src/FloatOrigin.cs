/*
 * Keeps one scene object at the world origin by shifting every root object whenever Recalculate
 * runs, adding each shift to offset so GetOffset can map current positions back to the original
 * frame. The first instance to run Start becomes the shared one; later copies remove their own
 * component.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class FloatOrigin : MonoBehaviour {
    static FloatOrigin instance = null;
    public Vector3 offset;

    public static Vector3 GetOffset()
    {
        if (instance == null)
            return Vector3.zero;
        return instance.offset;
    }

    public static void Recalculate()
    {
        instance.Recalc();
    }

	// Use this for initialization
	void Start () {
        if (instance == null)
        {
            instance = this;
            offset = Vector3.zero;
        }
        else
        {
            Debug.Log("Removed float origin script from " + gameObject.name);
            Destroy(this);
        }
	}
	
    void Recalc()
    {
        // Moving every root by the negative of this position puts this object at the origin.
        Vector3 wrldOffset = -1 * transform.position;
        GameObject[] rootObjs = SceneManager.GetActiveScene().GetRootGameObjects();
        foreach (GameObject go in rootObjs)
        {
            go.transform.position += wrldOffset;
        }
        offset -= wrldOffset;

        // Trails are cleared so they do not streak across the shift.
        TrailRenderer[] trails = FindObjectsOfType<TrailRenderer>();
        foreach (TrailRenderer tr in trails)
        {
            tr.Clear();
        }
    }

	// Update is called once per frame
	void Update () {
	
	}
}
