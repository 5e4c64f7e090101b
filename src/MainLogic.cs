/*
 * Runs the in-game loop of a level: Start reads the tutorial flag and challenge setup, and Update
 * scrolls the background and raises the shared CurrentHeight each frame while StartMoving is set.
 * Update also passes taps on to the Poopy component as jumps and ends the run through WinGame once
 * CurrentHeight passes MaxHeight. State is shared through public statics that Poopy also reads and
 * writes, such as CurrentHeight, Score, StartMoving, Reset and ShowSaveMe. WinGame calls SaveScore
 * before completing the challenge and switching screens, so rewards and leaderboard values are set
 * first.
 */
using UnityEngine;

public class MainLogic : MonoBehaviour
{	
	public static float CurrentHeight;
	public static float MaxHeight;
	public static int Score;
	public static Challenge ChallengeData;
	public static RollingBackground Roller;
	/// <summary>
	/// A false value makes the next Start keep CurrentHeight and Score; Start then sets it back to
	/// true, so the keep lasts for one start only.
	/// </summary>
	public static bool Reset = true;
	public static bool WaitingForPayment;
	public static bool TutorialMode = true;
	public static bool ShowSaveMe;
	public static bool TouchInProgress;
	public static bool IsFalling;
	/// <summary>
	/// Poopy sets this when its foot collider first touches ground and clears it on a fall; while
	/// it is false, Update neither scrolls nor raises the height.
	/// </summary>
	public static bool StartMoving;

	/// <summary>
	/// Update walks these in tutorial mode, and the last entry's Height is the height a tap must
	/// pass to end the tutorial.
	/// </summary>
	public static LevelElement[] TutorialTexts;

	public static GameObject PoopyObject;
	public static Poopy PoopyScript;

    /// <summary>
    /// Bounds of the score pulse in UpdateScore: with a 0.02 step the scale goes 0.30, 0.32 … 0.42,
    /// passes 0.4 and turns, then falls until it drops below 0.3 and stops.
    /// </summary>
    private static float SCORE_SCALE_MIN = 0.3f;
    private static float SCORE_SCALE_MAX = 0.4f;
	
	private const float WHEEL_MULT = 1f;
	private const float TOUCH_MULT = 0.02f;
	private const float TOUCH_EPS = 0.0001f;
	private const int STOP_DELAY = 5;
	/// <summary>
	/// Every 20 counted taps raise the scroll speed by one SPEED_INCREMENT.
	/// </summary>
	private const int TAP_COUNTER_LIMIT = 20;

	private static int m_nTutorialCounter;
	private int m_nScoreOnScreen;
	private int m_nTouchCounter;
	private int m_nTapCounter;
	private bool m_bWon;

	public TextMesh ScoreText;
	public TextMesh ScoreTextShadow;

	private PurchaseOverlay m_purchaseOverlay;

    private LevelElement m_objLastTutorialText;

    /// <summary>
    /// Scroll speed per frame starts at 0.08 and rises by 0.01 per 20 taps; the limit is tested
    /// before adding, so the final speed is the first sum that is not below SPEED_LIMIT.
    /// </summary>
    private const float STARTING_SPEED = 0.08f;
    private const float SPEED_LIMIT = 0.2f;
    private const float SPEED_INCREMENT = 0.01f;
    public static float IncreasingYSpeed;

    /// <summary>
    /// Last score written to the text; a different Score rewrites the text and starts a pulse.
    /// </summary>
    private float m_fOldScore;
    private float m_fScoreScale = SCORE_SCALE_MIN;
    private float m_fScoreInc = 0.02f;
    private bool m_bAnimateScore;
	
	// Use this for initialization
	public void Start ()
	{
        // PlayerPrefs.GetInt returns 0 for a missing key, so a first run plays the tutorial.
        if (PlayerPrefs.GetInt("PLAYED_TUTORIAL") == 0)
            TutorialMode = true;
        else
            TutorialMode = false;

        // The tutorial sets timeScale to 0 to freeze on each tip, so it is set back to 1 here.
        Time.timeScale = 1;
		
		PoopyObject = GameObject.Find("Poopy");
		PoopyScript = PoopyObject.GetComponent<Poopy>();
		IsFalling = false;
		
		Roller = GetComponent<RollingBackground>();
		RollingBackground.InMainMenu = false;
		
		m_purchaseOverlay = OverlayManager.GetInstance().GetOverlay("PurchaseOverlay").GetComponent<PurchaseOverlay>();
		OverlayManager.GetInstance().SetVisible(false, "ToolOverlay");		
		// The challenge branch below can override this visibility.
		OverlayManager.GetInstance().SetVisible(!TutorialMode, "PurchaseOverlay");
		
        // Passed to SetPauseButton at the end of Start; only the "alltexts" challenge turns it
        // off.
        bool showLeft = true;
        if (Reset)
        {
            // A challenge starts at its StartingPoint, so WinGame and LoseGame subtract that point
            // to get the distance climbed.
            CurrentHeight = ChallengeData == null ? 0 : ChallengeData.StartingPoint;
            m_nScoreOnScreen = Score = 0;
        }

        Reset = true;
        if (ChallengeData != null)
        {
            PlayerPrefs.SetInt("LASTCOLOR", ChallengeData.BackgroundColor);
            Camera.main.backgroundColor = ConstantManager.BK_COLORS[ChallengeData.BackgroundColor];
            // Challenge index 0 hides the purchase overlay, and the "alltexts" file then forces it
            // visible again.
            OverlayManager.GetInstance().SetVisible(ChallengeData.Index != 0, "PurchaseOverlay");
            if (ChallengeData.File.Equals("alltexts"))
            {
                showLeft = false;
                OverlayManager.GetInstance().SetVisible(true, "PurchaseOverlay");
            }
        }
        else
        {
            Camera.main.backgroundColor = ConstantManager.BK_COLORS[0];
        }

        IncreasingYSpeed = STARTING_SPEED;

        ScoreText.text = ScoreTextShadow.text = string.Empty;
        UserManager.NewGame = true;
        WaitingForPayment = false;
        ScoreText.renderer.sortingOrder = 210;
        // One below the score text, so the shadow draws behind it.
        ScoreTextShadow.renderer.sortingOrder = ScoreText.renderer.sortingOrder - 1;

        m_purchaseOverlay.SetPauseButton(showLeft);
    }

    public void OnDestroy()
    {
        m_purchaseOverlay.SetPauseButton(false);
    }
	
	public void WinGame()
	{
		// Set first so that the height check in Update does not call WinGame again on later
		// frames.
		m_bWon = true;
        SoundManager.GetInstance().PlaySound("applause", false);
		
        // Distance climbed, for example StartingPoint 100 and CurrentHeight 250.7 give
        // floor(150.7) = 150; zero or negative values add nothing.
        int score = Mathf.FloorToInt(ChallengeData == null ? CurrentHeight : CurrentHeight - ChallengeData.StartingPoint);
		if (score > 0)
		{
			UserManager.LastDistance += score;
		}
		UserManager.DistanceToAdd = UserManager.LastDistance > 0;
		const string ALL_TEXT_SCREEN = "AllTextsScreen";

        SaveScore();
        
		if (ChallengeData != null)
		{
			ChallengeData.Complete(this);
		}

        // Stays on the all-texts screen if that screen is current; otherwise goes to the end
        // screen.
        ScreenManager.GetInstance().Go(ScreenManager.GetInstance().GetScreenName() == ALL_TEXT_SCREEN ? ALL_TEXT_SCREEN : "EndGameScreen");
    }

    public void SaveScore()
    {
        UserManager.CoinsToAdd = true;
		// Without a challenge the reward is the coins taken this run; with one it is
		// CompletedReward once the challenge is completed, otherwise Reward.
		UserManager.LastReward = ChallengeData == null ? Score : (ChallengeData.Completed ? ChallengeData.CompletedReward : ChallengeData.Reward);
        // LastScore is the truncated height, not the coin Score.
        UserManager.LastScore = (int)CurrentHeight;
        if (ChallengeData != null && ChallengeData.Index == 0)
        {
            // Challenge index 0 pays its reward only once: once the challenge is completed the
            // reward is zero.
            UserManager.LastReward = ChallengeData.Completed ? 0 : ChallengeData.Reward;
        }

        int maxScore = PlayerPrefs.GetInt("MAX_SCORE", 0);
        if (maxScore < UserManager.LastScore)
        {
            PlayerPrefs.SetInt("MAX_SCORE", UserManager.LastScore);
        }

        if (Social.localUser.authenticated)
        {
            Social.ReportScore(UserManager.LastScore, "YOUR_LEADERBOARD_ID", null);
        }

        // A zero height still updates MAX_SCORE and the leaderboard above but skips achievements
        // and the multiplayer publish.
        if (UserManager.LastScore == 0) 
        {
            return;
        }

        AchievementManager.GetInstance().Track("SCORE_CURRENT", UserManager.LastScore, AchievementManager.TargetType.Overwrite);
        // Compared before SCORE_HIGH is updated below, so the consecutive counter grows only when
        // this run beats the stored best.
        if (AchievementManager.GetInstance().Get("SCORE_HIGH") < UserManager.LastScore)
        {
            AchievementManager.GetInstance().Track("SCORE_CONSECUTIVE_HIGH", 1, AchievementManager.TargetType.Increment);            
        }
        AchievementManager.GetInstance().Track("SCORE_HIGH", UserManager.LastScore, AchievementManager.TargetType.IfLarger);
        if (AchievementManager.GetInstance().Get("PW_BOUGHT_GAME") <= 0)
        {
            AchievementManager.GetInstance().Track("SCORE_HIGH_NOPOWERUPS", UserManager.LastScore, AchievementManager.TargetType.IfLarger);
        }

        MultiplayerManager.GetInstance().PublishScore();
    }
	
	public void Update()
	{
		// An open popup stops the whole frame: no tips, no taps and no scrolling.
		if (PopupManager.IsShowing()) 
		{
			return;
		}

        if (Score != m_nScoreOnScreen)
        {
            m_nScoreOnScreen = Score;
        }

        if (TutorialMode)
        {
            foreach (LevelElement elem in TutorialTexts)
            {
                // A tip fires once when the integer part of its Height plus 6 equals the integer
                // height; Height 10.4 fires while CurrentHeight is in [16, 17). The leading space
                // marks it as shown and freezes time until a tap.
                if (elem.Text.Length > 0 && elem.Text[0] != ' ' && elem.Text[0] != '*' && (int)elem.Height + 6 == (int)CurrentHeight)
                {
                    elem.UpdateText(" " + elem.Text);
                    elem.UpdateScale(elem.Scale[0] * 1.8f);

                    m_objLastTutorialText = elem;
                    Time.timeScale = 0f;
                }
            }
        }
        else
        {
            UpdateScore();
        }

        if (Input.GetButtonDown("Fire1"))
        {
            // Before the first tip has appeared, taps in tutorial mode are ignored.
            if (TutorialMode && m_objLastTutorialText == null)
            {
                return;
            }

            PoopyScript.SetJumping(Poopy.JUMP_FORCE);
            m_nTapCounter++;

            if (TutorialMode)
            {
                Time.timeScale = 1;
                if (m_objLastTutorialText != null)
                {
                    // The "*" prefix keeps the tip from firing again.
                    m_objLastTutorialText.UpdateText("*");
                }

                // The tutorial ends only on a tap made after the last tip's height is passed.
                if (TutorialTexts[TutorialTexts.Length - 1].Height < CurrentHeight)
                {
                    CompleteTutorial();
                }
            }
        }

        if (m_nTapCounter >= TAP_COUNTER_LIMIT)
        {
            IncreasingYSpeed += IncreasingYSpeed < SPEED_LIMIT ? SPEED_INCREMENT : 0;
            m_nTapCounter = 0;
        }

        if (StartMoving)
        {
            // Scaled by timeScale, so a frozen tutorial tip also stops the height and the
            // background.
            RollingBackground.Speed = new Vector3(0, IncreasingYSpeed * Time.timeScale);
            CurrentHeight += IncreasingYSpeed * Time.timeScale;
            if (PoopyScript.AnimationType == Poopy.Animation.Animate)
                PoopyScript.Animate(RollingBackground.Speed.y);
            if (!m_bWon && CurrentHeight > MaxHeight)
                WinGame();
        }
    }

    private void UpdateScore()
    {
        if (Score != m_fOldScore)
        {
            ScoreText.text = ScoreTextShadow.text = string.Empty + Score;
            m_fOldScore = Score;
            m_bAnimateScore = true;
        }

        if (m_bAnimateScore)
        {
            m_fScoreScale += m_fScoreInc;
            if (m_fScoreScale > SCORE_SCALE_MAX)
            {
                m_fScoreInc = -m_fScoreInc;
            }

            if (m_fScoreScale < SCORE_SCALE_MIN)
            {
                m_fScoreInc = -m_fScoreInc;
                m_bAnimateScore = false;
            }
        }

        ScoreText.transform.localScale = Vector2.one * m_fScoreScale;
    }

    private void CompleteTutorial()
    {
        Time.timeScale = 1;        
        TutorialMode = false;
        OverlayManager.GetInstance().SetVisible(!TutorialMode, "PurchaseOverlay");

        // Saved so the next start skips the tutorial.
        PlayerPrefs.SetInt("PLAYED_TUTORIAL", 1);
        AchievementManager.GetInstance().Track("TUTORIAL", 1, AchievementManager.TargetType.Overwrite);
    }
}
