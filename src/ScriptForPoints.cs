/*
 * Holds four inspector arrays of points for destinations and targeting, with a separate pair for
 * campers; Start does nothing.
 */
using UnityEngine;

public class ScriptForPoints : MonoBehaviour
{

  public GameObject[] PointsDestination;
  public GameObject[] PointsTargeting;
  public GameObject[] PointsDestination_For_Camper;
  public GameObject[] PointsTargeting_For_Camper;

  // Use this for initialization
  void Start()
  {

  }

}
