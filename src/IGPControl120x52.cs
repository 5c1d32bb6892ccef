/*
 * Runs an in-house cross-promotion panel that plays a game video with its name, player count and
 * icon, and opens that game's store page on tap. Awake keeps one persistent instance, loads the
 * 120x52 table from Resources and starts the analytics, Facebook and IronSource SDKs. Two
 * once-a-second timers drive it: CountTime moves to the next game every timeInter seconds, and
 * CountTimeChange swaps this panel with an IronSource banner every timeInterChange seconds.
 * SetConfig or NextConfig must fill the cached row fields before SetVideo and UpdateUI read them.
 */
using UnityEngine;
using UnityEngine.UI;
using IRONSOURCE_PACKER;
using GameAnalyticsSDK;
using Facebook.Unity;
using Firebase.Analytics;

public class IGPControl120x52 : MonoBehaviour
{
    public static IGPControl120x52 instance;
    [SerializeField]
    private ConfigVideo120x52 videoConfig;
    [SerializeField]
    private MediaPlayerCtrl videoManager;

    [Header("Time")]
    [SerializeField]
    private int timeInter;
    [SerializeField]
    private int timeInterChange;
    private int time;
    private int timeChange;

    [Header("UI")]
    [SerializeField]
    private Text gameNameText;
    [SerializeField]
    private Text numPeopleText;
    [SerializeField]
    private Image icon;
    [SerializeField]
    private RectTransform IGPPanel;
    private int number_People;

    [Header("IDManager")]
    [SerializeField]
    private ThisGame120x52ID thisGameID;
    [SerializeField]
    private PromoGame120x52ID promotionID;

    /// <summary>
    /// Static, so the current row id is shared by every instance and carries over between scene
    /// loads.
    /// </summary>
    private static int videoID;
    /// <summary>
    /// True while the in-house panel is the active phase; SetUpNextVideo does nothing while it is
    /// false.
    /// </summary>
    private bool isMyAds;
    string video_URL = string.Empty;
    string text_GName = string.Empty;
    string urlStore = string.Empty;
    string urlIOS = string.Empty;
    string urlImage = string.Empty;
    private void Awake()
    {
        // The first instance survives scene changes; any later copy destroys its own GameObject.
        if (instance == null)
        {
            instance = this;
            videoConfig = Resources.Load("Config/ConfigVideo120x52", typeof(ScriptableObject)) as ConfigVideo120x52;

            isMyAds = true;

            GameAnalytics.Initialize();

            if (!FB.IsInitialized)
            {
                FB.Init(InitCallback);
            }
            else
            {
                FB.ActivateApp();
            }
            Singleton_Template<IronSourceEventHandler>.Instance.InitAds();


            DontDestroyOnLoad(this.gameObject);
        }
        else
        {
            Destroy(this.gameObject);
        }
    }
    private void InitCallback()
    {
        if (FB.IsInitialized)
        {
            FB.ActivateApp();
            FB.LogAppEvent("Star App");
        }
        else { 
            Debug.Log("Failed to Initialize the Facebook SDK");
        }

    }


    void Instance_onRewardAds(IronSourcePlacement obj)
    {
    }

    void Start()
    {
        OnHide();
        time = timeInter;
        timeChange = timeInterChange;
        SetUpFirstVideo();
        OnShow();

        // First ticks come one second after Start and then every second, so each countdown runs in
        // whole seconds.
        InvokeRepeating("CountTime", 1, 1);
        InvokeRepeating("CountTimeChange", 1, 1);
        
    }
    private void OnApplicationQuit()
    {
        GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, "Game End");
        FB.LogAppEvent("End Game");
    }

    void CountTime()
    {
        // The reset runs on the tick after time reaches zero, so with timeInter 30 a new game
        // comes about every 31 seconds.
        if (time > 0)
        {
            time--;                 //Second Down  
        }
        else
        {
            videoManager.Stop();    //Stop The Video
            SetUpNextVideo();   //Next Game
            time = timeInter;       //Reset Time
        }
    }

    void CountTimeChange()
    {
        if (timeChange > 0)
        {
            timeChange--;                 //Second Down  
        }
        else
        {
            // Switching to the banner stops and hides the panel; switching back picks a fresh
            // first video, by promotion id or at random, before showing it.
            if (isMyAds) {
                isMyAds = false;
                OnHide();
                Debug.Log("HERE SHOW");
                IronSource.Agent.displayBanner();
            }
            else { 
                isMyAds = true;
                SetUpFirstVideo();
                OnShow();
                Debug.Log("HERE HIDE");
                IronSource.Agent.hideBanner();
            }
            timeChange = timeInterChange;       //Reset Time
        }
            
    }



    public void SetUpFirstVideo()
    {
        // A promotionID of 0 means a random pick; any other value forces that row.
        SetConfig((int)promotionID);                //Set ID Video
        SetVideo();                                 //Set Video File
        UpdateUI();                                 //Update UI
    }

    public void SetUpNextVideo()
    {
        if (isMyAds) {
            NextConfig();                           //Next ID Video
            SetVideo();                             //Set Video File
            UpdateUI();                             //Update UI
        }

    }
    //Set Url
    string URLTrackingBuilder(ConfigVideo120x52Data videoData)
    {
        // Starts with "&", so storeUrl should already carry a query string; %3D and %26 keep the
        // utm pairs inside one referrer value, with utm_medium set to igp_banner.
        string result = "&referrer=";
        result += "utm_source%3D" + WWW.EscapeURL(Application.companyName);
        result += "%26utm_medium%3Digp_banner";
        result += "%26utm_term%3D" + WWW.EscapeURL(Application.productName);
        result += "%26utm_content%3D" + WWW.EscapeURL(videoData.videoUrl);
        result += "%26utm_campaign%3D" + WWW.EscapeURL(Application.productName + " Android");

        return result;
    }


    void SetConfig(int promotion = 0)
    {
        if (promotion != 0)
        {
            videoID = promotion;
        }
        else
        {
            // Random.Range on ints excludes its upper bound, so rows 1 to Count are drawn,
            // retrying while the draw equals this game's id.
            int videoRow = Random.Range(1, videoConfig.records.Count + 1);
            while (videoRow == (int)thisGameID)
            {
                videoRow = Random.Range(1, videoConfig.records.Count + 1);
            }
            videoID = videoRow;
        }
        // The scan has no break, so with duplicate ids the last match wins; with no match the
        // fields keep their previous values.
        foreach (var videoData in videoConfig.records)
        {
            if (videoData.id == videoID)
            {
                video_URL = videoData.videoUrl;
                text_GName = videoData.gnameText;
                number_People = videoData.numberPeople;
                urlStore = videoData.storeUrl + URLTrackingBuilder(videoData);
                urlIOS = videoData.iosUrl;
                urlImage = videoData.imageUrl;
            }
        }
    }

    void NextConfig()
    {
        // Wraps around. With 5 rows: 3 goes to 4, and 5 goes to 1.
        if (videoID >= videoConfig.records.Count)  //Last Video
            videoID = 1;
        else if (videoID < videoConfig.records.Count)   //Next Video
            videoID += 1;

        // With 5 rows and this game at id 5, moving on from 4 gives 5, the skip makes 6, and the
        // bound check below sends it to 1.
        while (videoID == (int)thisGameID)                //Check ID
            videoID += 1;

        if (videoID < 1 || videoID > videoConfig.records.Count)
            videoID = 1;


        foreach (var videoData in videoConfig.records)
        {
            if (videoData.id == videoID)
            {
                video_URL = videoData.videoUrl;
                text_GName = videoData.gnameText;
                number_People = videoData.numberPeople;
                urlStore = videoData.storeUrl + URLTrackingBuilder(videoData);
                urlIOS = videoData.iosUrl;
                urlImage = videoData.imageUrl;
            }
        }
    }

    void SetVideo()
    {
        videoManager.m_strFileName = video_URL;
        videoManager.Play();
    }

    void UpdateUI()
    {
        gameNameText.text = text_GName; 
        // "N0" prints a whole number with the current culture's group separators, such as
        // 1,234,567 for 1234567.
        numPeopleText.text = number_People.ToString("N0"); 
        // urlImage is a Resources path; if no sprite is found there, the cast yields null.
        icon.sprite = Resources.Load(urlImage, typeof(Sprite)) as Sprite;
    }

    public void GotoStore()
    {
        GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, "Open IGP Banner" + text_GName); 
        FB.LogAppEvent("Open IGP Banner "+ text_GName);
        FirebaseAnalytics.LogEvent("open_igp_banner");
        time = timeInter;
        Application.OpenURL(urlStore);
        videoManager.Stop();
        SetUpNextVideo();
    }
    public void OnHide()
    {
        videoManager.Stop();
        videoManager.m_strFileName = null;
        IGPPanel.gameObject.SetActive(false);
    }
    public void OnShow()
    {
        IGPPanel.gameObject.SetActive(true);
    }
    private void OnApplicationPause(bool pause)
    {
    }




}
