/*
 * Lets the user pick a mood by dragging over an emoji, then logs it once a short countdown after
 * release runs out. A press goes to InputStart, movement to InputIsMoving or InputIsMovingDynamic,
 * and the release to InputFinished, which starts the countdown that Update drives and shows on the
 * radial progress bar. ChangeEmoji is the one place that switches sprite, background colour,
 * loading bar and marker, and it also stops any running countdown. Every place that shows one of
 * the cancel and share buttons hides the other.
 */
using UnityEngine;
using UnityEngine.UI;
using ObneTro.Miverel;
using ObneTro.Lib.Unity.Log;
using ObneTro.Miverel.Application.State;
using ObneTro.Lib.Unity.UI.Progress;
using ObneTro.Lib.Unity.Pattern;
using MiverelApplication.Utility;
using ObneTro.Lib.Unity.Transform.Rotation;

public class Emoji : MonoBehaviour
{
    /// <summary>
    /// Seconds between the release and the mood log; Update also divides by it to get the progress
    /// value.
    /// </summary>
    public float timeDelay = 0.5f;
    /// <summary>
    /// Indexed by mood, and sprites.Length sets how many moods there are; colors and loadingBars
    /// need at least that many entries, because ChangeEmoji indexes them with the same checked
    /// mood.
    /// </summary>
    public Sprite[] sprites = new Sprite[6];
    public Color[] colors = new Color[6];
    public Sprite[] loadingBars = new Sprite[6];
    public GameObject markerLine = null;
    public GameObject cancelButton;
    public GameObject shareButton;

    private Image loadingBar = null;
    private Image emoji = null;
    private Image background = null;
    /// <summary>
    /// A negative value means there is no previous drag position yet, so InputIsMovingDynamic takes
    /// the current y as its starting point.
    /// </summary>
    private float lastPosY = -1f;
    private Vector2 inputStartPosition = new Vector2(0, 0);
    private RadialProgressBar progressBar = null;

    private string clusterCode = null;

    /// <summary>
    /// True while a countdown to the mood log is running; Update does nothing unless it is set.
    /// </summary>
    private bool forceLog = false;
    private float delay;

    private Vector2 firstPressPos;
    private Vector2 secondPressPos;
    private Vector2 currentSwipe;
    private float posYChange = 0.0f;
    private int currentMood = 0;
    private Mood logMood;

    void Start()
    {
        emoji = transform.Find("RadialProgressBar").GetComponent<Image>();
        this.loadingBar = transform.Find("RadialProgressBar").Find("LoadingBar").GetComponent<Image>();
        background = this.transform.parent.GetComponent<Image>();
        this.progressBar = GetComponentInChildren<RadialProgressBar>();
        delay = timeDelay;
        if (emoji != null)
        {
            emoji.sprite = sprites[currentMood];
        }
    }

    void Update()
    {
        // Waits for assigned amount of time before sending a log
        if (forceLog)
        {
            delay -= Time.deltaTime;
            if (this.progressBar != null)
            {
                // Progress rises from 0 to 100 as delay drops. With timeDelay 0.5 and 0.2 left, it
                // is (0.5 - 0.2) / 0.5 * 100 = 60.
                this.progressBar.SetAmout(((timeDelay - delay) / timeDelay) * 100);
            }
            if (delay <= 0f)
            {
                // LogValue clears forceLog, so each countdown sends the log only once.
                this.LogValue(this.currentMood);
            }
        }
    }

    /// <summary>
    /// Interact with emoji depending on user input - dynamic
    /// </summary>
    /// <param name="inputPos">Pos.</param>
    /// <param name="sizeObject">Size object.</param>
    public void InputIsMovingDynamic(Vector2 inputPos, Vector2 sizeObject)
    {
        var heightEmoji = sizeObject.y;
        var y = inputPos.y;
        if (this.lastPosY < 0f)
        {
            this.lastPosY = y;
        }
        this.posYChange += (y - this.lastPosY);
        this.lastPosY = y;

        // This is the vertical distance needed for one step. For a 600-unit-high area and six
        // sprites it is 600 * 0.35 / 6 = 35, so a drag of more than 35 units with rising y moves
        // one mood down the index, and falling y moves one up.
        var conversionRate = heightEmoji * 0.35f / sprites.Length;
        if (this.posYChange > conversionRate)
        {
            // At either end ChangeEmoji ignores the out-of-range index, but the accumulated
            // distance is still reset.
            this.ChangeEmoji(this.currentMood - 1);
            this.posYChange = 0;
        }

        if (this.posYChange < -conversionRate)
        {
            this.ChangeEmoji(this.currentMood + 1);
            this.posYChange = 0;
        }
    }

    /// <summary>
    /// Interact with emoji depending on user input - static
    /// </summary>
    /// <param name="inputPos">Pos.</param>
    /// <param name="sizeObject">Size object.</param>
    public void InputIsMoving(Vector2 inputPos, Vector2 sizeObject)
    {
        int height = (int)sizeObject.y;
        int y = (int)inputPos.y;
        // Integer arithmetic splits the height into equal bands, with the highest y giving mood 0.
        // With height 600 and six sprites a band is 100, so y 50 gives 6 - 1 - 0 = 5 and y 550
        // gives 6 - 1 - 5 = 0. A y at or above the height gives a negative mood, which ChangeEmoji
        // ignores.
        int mood =-1 + this.sprites.Length - y / (height / this.sprites.Length);
        if (mood != this.currentMood)
        {
            this.ChangeEmoji(mood);
        }
    }

    /// <summary>
    /// Call when user input is pressed down
    /// </summary>
    /// <param name="inputPos">Pos.</param>
    /// <param name="sizeObject">Size object.</param>
    public void InputStart(Vector2 inputPos, Vector2 sizeObject)
    {
        // InputFinished compares against the start position to tell a tap from a drag. Resetting
        // the accumulator and seeding lastPosY keeps a new drag from inheriting the previous
        // drag's movement.
        this.inputStartPosition = inputPos;
        this.posYChange = 0;
        this.lastPosY = inputPos.y;
    }

    /// <summary>
    /// Call when user input is released
    /// </summary>
    /// <param name="inputPos">Pos.</param>
    /// <param name="sizeObject">Size object.</param>
    public void InputFinished(Vector2 inputPos, Vector2 sizeObject)
    {
        this.lastPosY = inputPos.y;
        // A release at exactly the press position counts as a tap and starts no countdown.
        if(inputPos == this.inputStartPosition){
            return;
        }
        this.forceLog = true;
        this.delay = timeDelay;
        // Restores the no-previous-position marker, so the next dynamic drag starts from its own
        // first point.
        this.lastPosY = -1;

        if(this.shareButton != null){
            this.shareButton.SetActive(false);
        }

        if (this.cancelButton != null)
        {
            this.cancelButton.SetActive(true);
        }

    }

    /// <summary>
    /// Property for the current mood value
    /// If mood is changed without user input, progress is reset, if log was sent
    /// via user input, should be fine
    /// </summary>
    /// <value>The mood.</value>
    public int CurrentMood
    {
        get { return this.currentMood; }

        set
        {
            this.currentMood = value;
            // ChangeEmoji stops any running countdown and clears the progress bar, so setting this
            // property cancels a pending log.
            this.ChangeEmoji(this.currentMood);
            if (this.markerLine != null)
                this.markerLine.GetComponent<EmojiMarker>().MarkEmoji(value);
        }
    }

    public void ChangeEmojiExternal(int mood)
    {
        this.ChangeEmoji(mood);
        // This must come after ChangeEmoji, because ChangeEmoji clears forceLog; in the reverse
        // order no countdown would start.
        this.forceLog = true;
        this.delay = timeDelay;
        if (this.cancelButton != null)
        {
            this.cancelButton.SetActive(true);
        }

        if (this.shareButton != null)
        {
            this.shareButton.SetActive(false);
        }
    }

    /// <summary>
    /// Changes the emoji.
    /// </summary>
    /// <param name="mood">Mood.</param>
    private void ChangeEmoji(int mood)
    {
        if (this.emoji == null || this.loadingBar == null || this.background == null)
        {
            return;
        }
        // Out-of-range moods leave everything unchanged, so callers can step past either end
        // without checking first.
        if (mood < 0 || mood >= sprites.Length)
        {
            return;
        }
    
        this.emoji.sprite = this.sprites[mood];
        this.background.color = this.colors[mood];
        this.loadingBar.sprite = this.loadingBars[mood];
        this.currentMood = mood;
        // Any mood change restarts the wait: a pending log is stopped and the full delay is
        // restored.
        this.forceLog = false;
        this.delay = timeDelay;

        if (this.markerLine != null)
            this.markerLine.GetComponent<EmojiMarker>().MarkEmoji(this.currentMood);
        if (this.progressBar != null)
        {
            this.progressBar.SetAmout(0);
        }
    }

    void OnDisable()
    {
        // Update stops while the object is disabled, so without this a pending countdown would
        // resume when it is enabled again.
        this.CancelLog();
    }

    /// <summary>
    /// Sends the mood log
    /// </summary>
    /// <param name="value">Value.</param>
    private void LogValue(int value)
    {
        Logging.Log("Emoji: Log mood value " + value);
        this.forceLog = false;
        if (this.cancelButton != null)
        {
            this.cancelButton.SetActive(false);
        }
        if (this.shareButton != null)
        {
            this.shareButton.SetActive(true);
        }
        if (this.progressBar != null)
        {
            this.progressBar.SetAmout(0);
        }

        // Buttons and progress are reset even without a cluster code; the mood is posted only
        // after ClusterCode has been set, together with the theme looked up for that code.
        if (this.clusterCode == null)
        {
            return;
        }

        // StartRotation needs a RotateAroundX component on this same object. The posted value is
        // currentMood cast to MoodValue; the parameter appears only in the log text.
        GetComponent<RotateAroundX>().StartRotation();
        MonoBehaviorSingleton<ApplicationUtility>.Instance.Moods.PostMood((MoodValue)this.currentMood, MonoBehaviorSingleton<ApplicationUtility>.Instance.Themes.GetTheme(this.clusterCode));
    }

    public void CancelLog()
    {
        this.forceLog = false;
        if (this.progressBar != null)
        {
            this.progressBar.SetAmout(0);
        }
        if (this.cancelButton != null)
        {
            this.cancelButton.SetActive(false);
        }

        if (this.shareButton != null)
        {
            this.shareButton.SetActive(true);
        }
    }

    public void Share()
    {
        // Uses the first ApplicationController found in the scene and passes it the current mood
        // and the cluster code, which may be null.
        FindObjectOfType<ApplicationController>().Share(currentMood, clusterCode);
    }

    /// <summary>
    /// Property for the idCode (value used by the backend to identify clusters)
    /// </summary>
    /// <value>The identifier code or null</value>
    public string ClusterCode
    {
        get { return this.clusterCode; }

        set { this.clusterCode = value; }
    }
}
