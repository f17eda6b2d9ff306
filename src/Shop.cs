using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
/* Магазин*/
public class Shop : MonoBehaviour
{
  public static Shop instance;

  public Text money_text;

  [Serializable]
  public class GenericShop
  {
    public string PlrPrefPrefix;  
    public delegate void PreviewDel(int num); // делегат для предпросмотра
    public delegate void SetButtonDel(Button button, int num); // делегат 

    public PreviewDel OnPreview;
    public SetButtonDel OnButton;
     
    public string[] name; // имена для концкретных объектов(оружия/ионостранка)
    public int[] price; // цены для оружия
    public bool[] bought; /// куплено ли

    public int current; // выбранное
    public int equipped; // в одет

    public Button buy_btn;

    public Text price_text;

    public GameObject btn_pref;
    public GameObject Content;
    
    /// <summary>
    /// The buy button is enabled only when an unowned item is affordable, or an owned item is not
    /// equipped.
    /// </summary>
    public void UpdateBuy(int num) // обновление магазина , при вкл/откл
    {
      if (bought[num])
      {
        // This compares current with equipped, not num; callers always pass current.
        if (current == equipped)
        {
          price_text.text = "Equipped";
          buy_btn.GetComponentInChildren<Text>().text = "Equip";
          buy_btn.interactable = false;
        } 
        else 
        {
          price_text.text = "Bought";
          buy_btn.GetComponentInChildren<Text>().text = "Equip";
          buy_btn.interactable = true;
        }
      } else {
        price_text.text = price[num].ToString() ;
        buy_btn.GetComponentInChildren<Text>().text = "Buy";
        buy_btn.interactable = price[num] <= Shop.instance.money;
      }
    }

    public void Start() // создание для каждого из типов (оружия или ионострранки) в магазине кнопок
    {
      if (name != null)
      for (int i = 0; i < name.Length; i++) 
      {
        Button b = UnityEngine.Object.Instantiate(btn_pref).GetComponent<Button>();//создали под х кнопку
        b.transform.SetParent(Content.transform, false);// задали кнопке родителя из canvas
        b.GetComponentInChildren<Text>().text = name[i];// задали ей имена
        // A copy of the index is needed, or every lambda would capture the final value of i.
        int captured = i;
        b.onClick.AddListener(() =>
        {
          current = captured;
          OnPreview(captured);
          UpdateBuy(captured);
        });
        OnButton(b, captured);
      }

      buy_btn.onClick.AddListener(() =>
      {/* если покупаем, то добавляем его к этим купленным и ставим для себя */
        // One button does both jobs: it equips an owned item and buys an unowned one.
        if (bought[current])
        {
          equipped = current;
          Shop.instance.UpdateCur();
        } 
        else
        {
          bought[current]=true;
          Shop.instance.money -= price[current];
          Shop.instance.UpdateCur();
        }
      });
    }

    public void ResetBought() // однократный возврат(если играем с новым профилем)
    {
      // Item 0 always stays owned and becomes equipped again.
      for (int i = 1; i < bought.Length; i++)
      {
      bought[i]=false;
      }
      bought[0] = true;
      equipped=0;
      Shop.instance.UpdateCur();
    }

    public void Load() // загрузка при старте
    {
      // Keys are PlrPrefPrefix plus "equipped" or "bought" and an index; a missing key reads as 0,
      // which means not bought.
      equipped = PlayerPrefs.GetInt(PlrPrefPrefix+"equipped");
      for (int i = 0; i < bought.Length; i++) bought[i] = PlayerPrefs.GetInt(PlrPrefPrefix+"bought"+i) > 0;
      bought[0] = true;
    }

    public void Save() // на диск
    {
      PlayerPrefs.SetInt(PlrPrefPrefix+"equipped",equipped);
      for (int i = 0; i < bought.Length; i++) PlayerPrefs.SetInt(PlrPrefPrefix+"bought"+i, bought[i] ? 1 : 0);
    }
  }

  public GenericShop Skins;

  [HideInInspector]
  public int money; // накопления, которые мы зарабоатли
  public SkinChanger skiner; // для работы с ионострранками


  public Button addmoney_btn;


  void Start()
  {
    instance = this;

    money = PlayerPrefs.GetInt("Credits", 0);

    Skins.Load();

    Skins.OnButton = (btn, num) =>
    {
    };

    Skins.OnPreview = (num) =>
    {
      skiner.current = Skins.current;
    };

    // OnButton and OnPreview must be set before Skins.Start, because its buttons call them.
    Skins.Start();
    UpdateCur();
  }

  void OnDestroy()
  {
    // Credits and purchases are saved only when the object is destroyed.
    PlayerPrefs.SetInt("Credits",money);

    Skins.Save();
  }

  public void UpdateCur()
  {
    money_text.text = money.ToString()+" credits";
    
    Skins.UpdateBuy(Skins.current);
  }

  public void SetEquipped() // кнопки для эквипируемых объектов(скины)
  {
    Skins.current = Skins.equipped;
    Skins.OnPreview.Invoke(Skins.current);
    UpdateCur(); /// обновили магаз
  }

  void Update ()
  {/* для теста */
    if(Input.GetKeyDown(KeyCode.M))
    {
      money+=400;
      UpdateCur();
    }

    if(Input.GetKeyDown(KeyCode.N))
    {
      money-=400;
      UpdateCur();
    }

    if(Input.GetKeyDown(KeyCode.B))
    {
      Skins.ResetBought();
    }
  }
}
