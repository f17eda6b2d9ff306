/*
 * Connects the sensitivity and volume sliders to CameraRig and AudioListener. Start loads the
 * volume from PlayerPrefs and fills both sliders. OnDestroy saves both values.
 */
using UnityEngine;
using UnityEngine.UI;

public class Settinger : MonoBehaviour
{
  /*настройки*/
  public Slider sensitivity;
  public Slider volume;

  /// <summary>
  /// Stays false until Start has filled the sliders, so UpdateValues changes nothing when called
  /// earlier.
  /// </summary>
  bool loaded;

  public void UpdateValues() // обновление настроек
  {
    if(!loaded) return;
    CameraRig.instance.sensitivityX = sensitivity.value;
    AudioListener.volume = volume.value;
  }

  void Start()
  {
    AudioListener.volume = PlayerPrefs.GetFloat("Volume", 1);

    sensitivity.value = CameraRig.instance.sensitivityX;
    volume.value = AudioListener.volume;

    loaded=true;
  }


  void OnDestroy()
  {// создание настроек на компе
    PlayerPrefs.SetFloat("Sens X", CameraRig.instance.sensitivityX);

    PlayerPrefs.SetFloat("Volume", AudioListener.volume);
  }

  void Update ()
  {

  }
}
