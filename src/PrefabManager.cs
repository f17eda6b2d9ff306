/*
 * Holds the weapon and character prefabs behind a static instance. The first instance to Start
 * registers them with ClientScene so spawned copies can be created on clients. The static getters
 * index weapons directly, so callers keep indices in range, as CmdBuyWeapon does with
 * GetWeaponCount.
 */
using UnityEngine;
using UnityEngine.Networking;

public class PrefabManager : MonoBehaviour // скрипт для префабов
{
  /// <summary>
  /// Assigned only in Start; the static getters throw until then.
  /// </summary>
  public static PrefabManager instance;

  public GameObject[] weapons; // массив оружий
  public int default_weapon;

  public GameObject character_prefab;

  public GameObject ActionUI; 

  public static GameObject GetWeapon(int num)
  {
    return instance.weapons[num];
  }

  public static GameObject GetDefaultWeapon()
  {
    return instance.weapons[instance.default_weapon];
  }

  public static int GetWeaponCount()
  {
    return instance.weapons.Length;
  }

  public static GameObject GetPlayerPrefab()
  {
    return instance.character_prefab;
  }

  void OnLevelWasLoaded(int num)
  {
  }

  void Start()
  {
    // Later instances register nothing and leave instance unchanged.
    if(instance==null)
    {
      instance=this;
      ClientScene.RegisterPrefab(character_prefab);

      foreach(GameObject obj in weapons)
        ClientScene.RegisterPrefab(obj);
    }else
      return;
  }
}
