/*
 * Marks an object for the radar. Each RadarPoint after the first creates a pointer from
 * RadarControl's pointerSource under the radar, and RadarControl pairs points with pointers.
 * OnDeath flags the point, and OnDestroy removes its pointer.
 */
using UnityEngine;
using UnityEngine.UI;

public class RadarPoint : MonoBehaviour
{
  public Transform pointer;
  public float TimeAfterLastShot;
  public bool isDeath;
  public static RadarPoint BAG_OBJ;
  /// <summary>
  /// Shared by all instances, so only the first Start skips creating a pointer.
  /// </summary>
  static bool BAG_SPAWNER = false;

  private void Start()
  {
    if (BAG_SPAWNER)
    {
      GameObject g = Instantiate(InputCanvas.instance.radar.GetComponent<RadarControl>().pointerSource);
      g.transform.SetParent(InputCanvas.instance.radar.transform);
    }
    else
    {
      BAG_SPAWNER = true;
    }
    
  }

  void OnDeath()
  {
    isDeath = true;
  }

  private void OnDestroy()
  {
    try
    {
      Destroy(pointer.gameObject);
      Destroy(this);
    } catch {}
  }
}
