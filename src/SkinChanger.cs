/*
 * Shows one skin object at a time: setting current deactivates the previous entry and activates
 * the chosen one, skipping null entries. The value must be a valid index into skins.
 */
using UnityEngine;
using UnityEngine.Networking;

public class SkinChanger : MonoBehaviour
{
  public GameObject[] skins; // массив скинов для концкретной вствилки
  /// <summary>
  /// Starts at 0, so the first assignment hides skins[0].
  /// </summary>
  int _current;
  
  public int current // выбранный
  {
    get
    {
      return _current;
    }

    set
    {
      if(skins[_current]!=null) skins[_current].SetActive(false);
      if(skins[value]!=null) skins[value].SetActive(true);

      _current = value;
    }
  }

}
