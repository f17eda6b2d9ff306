using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Draws a point for every ally and for enemies that fired recently, relative to
/// playerStartingPointPoz.
/// </summary>
public class RadarControl : MonoBehaviour // скрипт для радара
{
  public GameObject pointerSource; // Префаб для 1 типа "точки"(указателя)
  public PlayerInput mainPlayer; // Скрипт для активного игрока
  public Vector3 playerStartingPointPoz;
  public float playerStartingPointRot; 
  public float changeAngle;
  public Sprite blueTeamSpr; // для синего командной текстуры
  public Sprite redTeamSpr; // Для красного командной текстуры
  public bool isRadarActive; // Для того, чтобы можно было центр карты изменять и при этом активность радара выключать
  public float ScaleRadar; // для масштаба текстур на радаре
  private GameObject[] pointers;

  public RadarPoint[] pointerObj;

  public bool isUpRad;

  public float timeToActiveRadar = 1f;


 
  void LateUpdate()
  { 
    if (isRadarActive)
    {
      //если радар активирован, то точки обновляют свое положение каждый фрейм 
      UpdatePointers();
    } else {
      // Waits timeToActiveRadar seconds so that player objects exist before pointers are assigned.
      ActivateRadar();
    }
  }


  // Тут происходит вся мелкая обработка "точек"
  private void UpdatePointers()
  {
    // Pointers are matched to players again on every frame, since players may join or leave.
    UpdateRadar();
    foreach (var tempPointer in pointerObj)
    {
      if (mainPlayer != null)
      {
        if (tempPointer.isDeath)
        {
          tempPointer.pointer.GetComponent<Image>().enabled = false;
        } else {
        if (tempPointer.GetComponent<PlayerLogics>().team == mainPlayer.GetComponent<PlayerLogics>().team)
        {
          UpdatePointersPosition(tempPointer);
        }
        else
        {
          // An enemy stays visible until TimeAfterLastShot counts down to zero.
          if (tempPointer.TimeAfterLastShot > 0.0f)
        {
          tempPointer.pointer.GetComponent<Image>().enabled = true;
            tempPointer.TimeAfterLastShot -= Time.deltaTime;
            UpdatePointersPosition(tempPointer);
          }
          else
          {
            UpdatePointersPosition(tempPointer);
            tempPointer.pointer.GetComponent<Image>().enabled = false;
          }
          }
        }  
      }
    }
    InputCanvas.instance.radar.transform.eulerAngles = new Vector3(InputCanvas.instance.radar.transform.eulerAngles.x, InputCanvas.instance.radar.transform.eulerAngles.y, playerStartingPointRot + changeAngle); // обновляет поворот радара в соответствии с поворотом активного игрока
  }

  // обновляет положение точек на радаре, в зависимости от положения точнки относительно начала системы координат
  private void UpdatePointersPosition(RadarPoint tempPointer)
  {
    Transform temp = tempPointer.GetComponent<Transform>();
    // Only points within 47 radar units are drawn; for example, at ScaleRadar 2, a player 20 m
    // away is 40 units out and shown.
    if (Mathf.Sqrt((temp.position.z- playerStartingPointPoz.z)* (temp.position.z- playerStartingPointPoz.z) + 
      (playerStartingPointPoz.x - temp.position.x) * (playerStartingPointPoz.x-temp.position.x)) * ScaleRadar < 47.0f)
    {
      tempPointer.pointer.GetComponent<Image>().enabled = true;
      // World z maps to radar x, and the negated world x maps to radar y.
      tempPointer.pointer.transform.localPosition = new Vector3((temp.position.z - playerStartingPointPoz.z) 
      * ScaleRadar, (playerStartingPointPoz.x - temp.position.x) * ScaleRadar , 0);
    } else {
      tempPointer.pointer.transform.localPosition = new Vector3((temp.position.z - playerStartingPointPoz.z) 
      * ScaleRadar, (playerStartingPointPoz.x - temp.position.x) * ScaleRadar , 0);
      tempPointer.pointer.GetComponent<Image>().enabled = false;
    }
  }

  // Обачотчик задержки, для того, чтобы радар не обновлялся одновременно с созданием плеера. Ошибка может произойти.
  public void ActivateRadar()
  {
    timeToActiveRadar -= Time.deltaTime;
    if (timeToActiveRadar < 0f)
    {
      UpdateRadar();
      isRadarActive = true;
    }
  }

  // находит всех "точек"(объекты с типом RadarPoint) и создает для каждого указатноль(объекты с типом RadarPointer) на радаре
  public void UpdateRadar ()
  {
    try
    {
      
      pointerObj = FindObjectsOfType<RadarPoint>();
      pointers = GameObject.FindGameObjectsWithTag("RadarPointer");
      // Pointers and points are paired by array index; a length mismatch throws and is swallowed
      // by the empty catch.
      for (int i = 0; i < pointers.Length; i++)
      {
        pointerObj[i].pointer = pointers[i].GetComponent<Transform>();
        pointerObj[i].pointer.transform.localScale = new Vector3(1f, 1f, 1f);
        pointerObj[i].pointer.transform.localPosition = new Vector3(0f, 0f, 0f);
        if (mainPlayer != null)
        {
            if (pointerObj[i].GetComponent<PlayerLogics>().team == mainPlayer.GetComponent<PlayerLogics>().team)
            {
              pointerObj[i].pointer.GetComponent<Image>().sprite = blueTeamSpr;
            }
            else
            {
              pointerObj[i].pointer.GetComponent<Image>().sprite = redTeamSpr;
            }
          
        }
      }
    }
    catch 
    {
      
    }
  }

}
