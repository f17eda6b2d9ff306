using UnityEngine;
using System;

public class Spawns : MonoBehaviour // скрипт для спавна
{
  public static Spawns instance;
 
  // Каждый "спаун"(т.е. точки для респауна игрока) относится к своей команде
  [Serializable]
  public struct TeamSpawns
  {
    public Transform[] positions;
  }

  public TeamSpawns[] spawns; // массив команд

  
  /// <summary>
  /// Picks a random spawn point of the given team; the team must index spawns, and its positions
  /// must not be empty.
  /// </summary>
  public static Vector3 GetTeamSpawnPos(int team) // получаем позицию конкретной невидимой ячейки, куда спавниться игрок
  {
    return instance.spawns[team].positions[UnityEngine.Random.Range(0,instance.spawns[team].positions.Length)].position;
  }

  /// <summary>
  /// Set in Awake, so Start methods elsewhere can already use instance.
  /// </summary>
  void Awake() // вызываетс при запуске скрипта; должен! вызываться первым
  {
    instance = this;
  }

  void Update()
  {
  
  }
}
