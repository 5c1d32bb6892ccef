/*
 * Plays a cross-promotion video with its promotion text and game name, and opens that game's store
 * page on tap. Each OnShow picks a row from the ConfigVideo table in Resources, by promotion id or
 * at random, caches its fields, fills the texts and starts the clip; after that the video only
 * advances when the user taps through. Unlike IGPControl120x52 it has no timers, no SDK setup and
 * no persistence across scenes.
 */
using UnityEngine;
using UnityEngine.UI;
using GameAnalyticsSDK;
using Facebook.Unity;
using Firebase.Analytics;

public class IGPController : MonoBehaviour
{
    public static IGPController instance;
    [SerializeField]
    private ConfigVideo videoConfig;
    [SerializeField]
    private MediaPlayerCtrl videoManager;

    [Header("UI")]
    [SerializeField]
    private Text promotionText;
    [SerializeField]
    private Text gameNameText;
    [SerializeField]
    private RectTransform IGPPanel;

    [Header("IDManager")]
    [SerializeField]
    private ThisGameID thisGameID;
    [SerializeField]
    private PromoGameID promotionID;

    /// <summary>
    /// Static, so the current row id is shared by every instance and carries over between scenes.
    /// </summary>
    private static int videoID;
    string video_URL = string.Empty;
    string text_Promotion = string.Empty;
    string text_GName = string.Empty;
    string urlStore = string.Empty;

    private void Awake()
    {
        // Every Awake overwrites instance, so the object that woke last is the one reachable
        // statically.
        instance = this;
        videoConfig = Resources.Load("Config/ConfigVideo", typeof(ScriptableObject)) as ConfigVideo;
    }

    void Start()
    {
        OnHide();
        OnShow();
    }

    public void SetUpRandomVideo()
    {
        // A promotionID of 0 means a random row; any other value forces that row. Texts are set
        // before the clip starts, the reverse of IGPControl120x52.
        SetConfig((int)promotionID);                //Set ID Video
        UpdateUI();                                 //Update UI
        SetVideo();                                 //Set Video File
    }

    public void SetUpNextVideo()
    {
        NextConfig();                               //Next ID Video
        UpdateUI();                                 //Update UI
        SetVideo();                                 //Set Video File
    }
    //Set Url
    string URLTrackingBuilder(ConfigVideoData videoData)
    {
        // Starts with "&" to join storeUrl's existing query; %3D and %26 keep the utm pairs inside
        // the single referrer value, with utm_medium set to igp.
        string result = "&referrer=";
        result += "utm_source%3D" + WWW.EscapeURL(Application.companyName);
        result += "%26utm_medium%3Digp";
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
            // The upper bound of integer Random.Range is exclusive, hence Count + 1 to reach the
            // last row; draws equal to this game's id are retried.
            int videoRow = Random.Range(1, videoConfig.records.Count + 1);
            while (videoRow == (int)thisGameID)
            {
                videoRow = Random.Range(1, videoConfig.records.Count + 1);
            }
            videoID = videoRow;
        }
        // No break: a duplicate id makes the last match win, and a missing id leaves the previous
        // fields in place.
        foreach (var videoData in videoConfig.records)
        {
            if (videoData.id == videoID)
            {
                video_URL = videoData.videoUrl;
                text_Promotion = videoData.promotionText;
                text_GName = videoData.gnameText;
                urlStore = videoData.storeUrl + URLTrackingBuilder(videoData);
            }
        }
    }

    void NextConfig()
    {
        // With 5 rows, 5 wraps to 1.
        if (videoID >= videoConfig.records.Count)  //Last Video
            videoID = 1;
        else if (videoID < videoConfig.records.Count)   //Next Video
            videoID += 1;

        // Skipping this game's id can pass the last row, and the check below then restarts at 1:
        // with 5 rows and this game at 5, row 4 leads to 1.
        while (videoID == (int)thisGameID)                //Check ID
            videoID += 1;

        if (videoID < 1 || videoID > videoConfig.records.Count)
            videoID = 1;


        foreach (var videoData in videoConfig.records)
        {
            if (videoData.id == videoID)
            {
                video_URL = videoData.videoUrl;
                text_Promotion = videoData.promotionText;
                text_GName = videoData.gnameText;
                urlStore = videoData.storeUrl + URLTrackingBuilder(videoData);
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
        promotionText.text = text_Promotion;
        gameNameText.text = text_GName;
    }

    public void GotoStore()
    {
        GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, "Open IGP " + text_GName);
        FB.LogAppEvent("Open IGP " + text_GName);
        FirebaseAnalytics.LogEvent("open_igp");
        // The store opens first, then the clip stops and the next row is loaded and played.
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
        // Each show picks a fresh row, so hiding and reshowing can change the game.
        SetUpRandomVideo();
        IGPPanel.gameObject.SetActive(true);
    }
    private void OnApplicationPause(bool pause)
    {
        // Unity calls this on both pause and resume: the clip stops on pause and is assigned and
        // played again on resume, only while the panel is shown.
        if (pause)
            videoManager.Stop();
        else if (IGPPanel.gameObject.activeSelf)
            SetVideo();
    }
}
