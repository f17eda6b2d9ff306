using UnityEngine;
using UnityEngine.Networking;

public class Projectile : MonoBehaviour
{
  [System.Serializable]
  public struct Info /* Информация для пули*/
  {
    public float speed;
    public float damage;
    public float mass;
    
    public LayerMask rc_mask;
  }

  public Info info;

  public GameObject hit_effect; /* Эффект удара*/
  public GameObject blood_effect;

  public float destroy_time;
 
  public PlayerControl from; // от кого летит

  void Start ()
  {
    // Lifetime is 2000 divided by speed, so the bullet travels about 2000 units; at speed 400 that
    // is five seconds.
    GameObject.Destroy(gameObject,2000/info.speed);

  }
 
  Ray ray;
  RaycastHit rhit;

  void Update() // обновляется каждый кадр
  {
    ray.origin = transform.position;/* Позиция снаряда */
    ray.direction = transform.forward;/* Направление */
    
    // The ray covers exactly this frame's step, so a fast bullet cannot pass through a thin
    // collider.
    if(Physics.Raycast(ray, out rhit, info.speed*Time.deltaTime,info.rc_mask))
    { /* Если луч пересекается с чем-то*/
      rhit.collider.gameObject.SendMessage("Damage", info.damage, SendMessageOptions.DontRequireReceiver); // отправляем сообщение, что нужно получить урон тому, на кого попали

      // Layer 9 is treated as players; the hit needs a PlayerControl on the root object.
      if(rhit.collider.gameObject.layer==9) // если попали в игрока
      {
        GameObject.Destroy(GameObject.Instantiate(blood_effect, rhit.point, Quaternion.LookRotation(rhit.normal)),destroy_time);//создаем новый объект типа "кровь" и задаем его позицию и направление

        PlayerControl pc = rhit.transform.root.GetComponent<PlayerControl>(); // достаем контроллер игрока
        // Only the server applies damage, and never to a player who is already dead.
        if(pc.isServer && pc.hp.value>0) 
        {
          pc.CallRpcTakeDamage(info.damage, transform.forward, from.netId); // вызываем у клиента, что нужно получить повреждения по данным сервера о количестве урона
          pc.SendMessage("OnBulletHit",from.netId.Value);
        }
      }else{ 
        Rigidbody rb = rhit.collider.GetComponent<Rigidbody>(); // если не игрок
        if(rb!=null)
        {
          // The impulse is mass times speed along the flight direction.
          rb.AddForceAtPosition(transform.forward*info.mass*info.speed, rhit.point, ForceMode.Impulse); //добавляем силу импульса при контакте пули с объектом (с отскоком)
        }

        GameObject.Destroy(GameObject.Instantiate(hit_effect, rhit.point, Quaternion.LookRotation(rhit.normal)),destroy_time);//создаем новый объект типа "удар" и задаем его позицию и направление чп попала в какую-то стну, или дерево например
      }
      
      Destroy(gameObject);
    }else{
      transform.position += transform.forward*info.speed*Time.deltaTime;//пуля пролетела, ничего не задела и не лопнула
    }
  }

}
