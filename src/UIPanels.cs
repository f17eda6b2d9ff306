/*
 * Manages UI panels as a stack in which the highest active index counts as the top. Showing a
 * panel fades every listed panel's images to transparent and hides their texts, then makes the
 * chosen panel opaque. Opening and closing change panel activity, and closing falls back to the
 * topmost panel still active. Start binds each layer's enabler and back buttons to EnableLayer and
 * DisableLayer and sets the static instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPanels : MonoBehaviour {
    [System.Serializable]
    public struct Layer
    {
        public GameObject panel;
        public Button enabler;
        public Button back_btn;
        public bool exit_by_tap;
        public bool overlayable;
        public bool showAd;
    }
    public Layer[] layers;
    public static UIPanels instance;

    void SetTransparency (GameObject pnl, float value) {
        // GetComponentsInChildren without arguments skips inactive children, so only the active
        // parts of a panel change.
        Image[] channels = pnl.GetComponentsInChildren<Image>();
        foreach (Image i in channels)
        {
            i.color = new Color(i.color.r, i.color.g, i.color.b, value);
        }
        Text[] txts = pnl.GetComponentsInChildren<Text>();
        foreach (Text txt in txts)
        {
            txt.enabled = (value > 0);
        }
    }

    public void VisibleSinglePanel(int num)
    {
        foreach (Layer l in layers)
        {
            SetTransparency(l.panel, 0);
        }
        SetTransparency(layers[num].panel, 1);

        if (layers[num].showAd)
        {
            AdController.singleton.ShowTopBanner();
        }
    }

    public void VisiblePreviousPanel(int num)
    {
        // Searching from the highest index makes the topmost active panel the one shown. If no
        // panel is active, the view is left as it was.
        for (int i = (layers.Length - 1); i >= 0; i--)
        {
            if (layers[i].panel.activeInHierarchy)
            {
                VisibleSinglePanel(i);
                break;
            }
        }

        // HideBanner runs after the fallback panel's own ShowTopBanner call, so the banner ends
        // hidden when the closed layer had one.
        if (layers[num].showAd)
        {
            AdController.singleton.HideBanner();
        }
    }

    public void EnableLayer(int num)
    {
        // Every active overlayable layer is closed first, from the top down. If num is one of
        // them, it is closed and then reopened.
        for (int i = (layers.Length - 1); i >= 0; i--)
        {
            if (layers[i].overlayable)
            {
                if (layers[i].panel.activeInHierarchy)
                {
                    DisableLayer(i);
                }
            }
        }
        layers[num].panel.SetActive(true);
        VisibleSinglePanel(num);
        
    }

    public void DisableLayer(int num)
    {
        if (layers[num].enabler != null)
            layers[num].enabler.gameObject.SetActive(true);
        layers[num].panel.SetActive(false);
        VisiblePreviousPanel(num);
    }

    public void TapOut()
    {
        for (int i = (layers.Length - 1); i >= 0; i--)
        {
            if (layers[i].exit_by_tap)
            {
                if (layers[i].panel.activeInHierarchy)
                {
                    DisableLayer(i);
                    
                }
            }
        }
    }

	// Use this for initialization
	void Start () {
        instance = this;
        for (int i = 0; i < layers.Length; i++)
        {
            if (layers[i].enabler != null)
            {
                int captured = i;
                layers[i].enabler.onClick.RemoveAllListeners();
                layers[i].enabler.onClick.AddListener(() => { EnableLayer(captured); });
            }
            if (layers[i].back_btn != null)
            {
                int captured = i;
                layers[i].back_btn.onClick.RemoveAllListeners();
                layers[i].back_btn.onClick.AddListener(() => { DisableLayer(captured); });
            }
        }
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
