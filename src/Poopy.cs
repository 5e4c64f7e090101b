/*
 * Controls the player character: Awake reads skin variables and sprite sets, Start sets sideways
 * gravity, and Update handles the start of scrolling, the death sequence, the message tween,
 * invincibility timing, jump state and the fall-off check. Gravity points along negative x, so
 * jumps push toward positive x and the character is lost once x drops below -15. MainLogic calls
 * SetJumping on taps and Animate while scrolling, and coin pickups arrive through OnTriggerEnter2D
 * and raise MainLogic.Score. Losing shows a save-me popup whose buttons lead either to the end
 * screen or to CollisionSaved, which pays coins and puts the character back in play.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class Poopy : MonoBehaviour
{
    public enum Animation
    {
        Wobble,
        Animate,
        Auto,
        None
    }

    /// <summary>
    /// Applied to the x axis in Start, not to y.
    /// </summary>
    public const float GRAVITY = -50f;
    public const float JUMP_FORCE = 24f;
    /// <summary>
    /// A second jump uses 24 × 0.7 = 16.8 instead of 24.
    /// </summary>
    public const float SECOND_JUMP_MULTIPLIER = 0.7f;
    /// <summary>
    /// SetJumping refuses jumps while x is at or below this value.
    /// </summary>
    public const float JUMP_BLOCK_THRESHOLD = -2.8f;

    /// <summary>
    /// Message tween length in timer units; the timer grows by about one per frame at 60 fps.
    /// </summary>
    public const float STANDARD_DURATION = 70f;

    /// <summary>
    /// The count is reset in Update when the foot collider touches while not jumping.
    /// </summary>
    public const int JUMPS_LIMIT = 2;

    public GameObject Ball;
    public SpriteRenderer PoopySprite;
    public SpriteRenderer DeadPoopySprite;
    public SpriteRenderer OutOfScreenArrow;
    public GameObject Message;

    public Rigidbody2D PhysicalPoopy;
    public Collider2D BodyCollider2D;

    private static float MESSAGE_SHOW_SCALE = 0.2f;
    private static float MESSAGE_HIDE_SCALE = 0.01f;

    public CollisionDetector FootCollider;
    public CollisionDetector HeadCollider;

    public Animation AnimationType;
    public Sprite[] MoveAnimation;
    public Sprite[] DeadAnimation;
    public Sprite[] JumpAnimation;
    /// <summary>
    /// Skin values that scale the walk and jump frame steps; 1 keeps the base rate.
    /// </summary>
    private float m_fAnimationMultiplier = 1;
    private float m_fJumpAnimationMultiplier = 1;
    
    /// <summary>
    /// Set on any trigger enter and cleared on any trigger exit; Update eases the y position while
    /// it is false.
    /// </summary>
    public bool BodyInCollision;
    private bool m_bInvincible;
    /// <summary>
    /// Counter counts down from 600 frame units and meter from 12 units of scroll; invincibility
    /// ends when either drops below 0.
    /// </summary>
    private float m_fInvincibleCounter;
    private float m_fInvincibleMeter;
    private int m_nTimer;
    private int m_nJumps;
    private int m_nRedFlashDuration;

    /// <summary>
    /// Death-animation length used when the character falls off; the popup waits until it runs out.
    /// </summary>
    private float m_fFallDuration = 50;

    private float m_fMessageTimer;
    private float m_fMessageDuration;
    private bool m_bMessageShow;
    /// <summary>
    /// Set for challenge index 0; it keeps the message shown after its tween ends, until
    /// HideMessage is called.
    /// </summary>
    private bool m_bTutorialMessageShow;
    private MeshRenderer MessageRenderer;

    private float m_fJumpAnimationSpeed = 1;

    private int m_nCoinValue = ConstantManager.COIN_VALUE;

    private float m_fDieAnimationMultiplier = 1;
    private bool m_bDying;
    private float m_fDieTimer;
    private float m_fDieSpriteIndex;

    /// <summary>
    /// The fractional indexes build up each call and their integer part picks the sprite frame.
    /// </summary>
    private int m_nCurrentSpriteIndex;
    private float m_fSpriteIndex;
    private float m_fStepIndex;

    private bool m_bJumping;

    /// <summary>
    /// Right screen edge in world x; stays 0 when the skin has no arrow texture.
    /// </summary>
    private float m_fTopScreenCoordinate;

    // Use this for initialization
    public void Awake()
    {
        if (SkinManager.HasVar("ANIMATION"))
        {
            // Enum.Parse throws if the skin value is not an Animation name.
            AnimationType = (Animation)Enum.Parse(typeof(Animation), SkinManager.GetVar("ANIMATION"));
        }

        if (SkinManager.HasVar("ANIMATION_SPEED"))
        {
            m_fAnimationMultiplier = float.Parse(SkinManager.GetVar("ANIMATION_SPEED"), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        if (SkinManager.HasVar("JUMP_ANIMATION_SPEED"))
        {
            m_fJumpAnimationMultiplier = float.Parse(SkinManager.GetVar("JUMP_ANIMATION_SPEED"), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        if (SkinManager.HasVar("DIE_ANIMATION_SPEED"))
        {
            // Like the speeds above, this value is parsed with the invariant culture, so it always
            // reads a dot as the decimal point whatever the device locale.
            m_fDieAnimationMultiplier = float.Parse(SkinManager.GetVar("DIE_ANIMATION_SPEED"), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        if (SkinManager.HasVar("COIN_VALUE"))
        {
            // Parsed with the current culture and throws on a non-integer value.
            m_nCoinValue = int.Parse(SkinManager.GetVar("COIN_VALUE"));
        }

        if (SkinManager.HasTexture("arrow"))
        {
            Sprite arrow = SkinManager.GetTexture("arrow").ToSprite();
            OutOfScreenArrow.sprite = arrow;
            OutOfScreenArrow.color = Color.white;
            // The top-right corner in world space; its x is kept because the character moves along
            // x, and the arrow is placed 0.3 inside it.
            Vector3 topRightCoordinate = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, Camera.main.nearClipPlane));
            m_fTopScreenCoordinate = topRightCoordinate.x;
            OutOfScreenArrow.transform.position = new Vector3(m_fTopScreenCoordinate - 0.3f, OutOfScreenArrow.transform.position.y, OutOfScreenArrow.transform.position.z); 
        }

        OutOfScreenArrow.enabled = false;

        DeadAnimation = SkinManager.GetAllSprites("anim_die").ToArray();
        MoveAnimation = SkinManager.GetAllSprites("anim_walk").ToArray();
        JumpAnimation = SkinManager.GetAllSprites("anim_jump").ToArray();

        // The walk set must hold at least one sprite, since frame 0 is read here.
        PoopySprite.sprite = MoveAnimation[m_nCurrentSpriteIndex];

        MainLogic.StartMoving = false;
    }

	// Use this for initialization
	public void Start ()
    {
        // Physics2D.gravity is global, so this sideways pull applies to every 2D body in the
        // scene.
        Physics2D.gravity = new Vector2(GRAVITY, 0);
        PhysicalPoopy = GetComponent<Rigidbody2D>();
        BodyCollider2D = GetComponent<Collider2D>();
        MessageRenderer = Message.GetComponent<MeshRenderer>();
        Message.GetComponent<TextMesh>().text = string.Empty;
        MessageRenderer.sortingOrder = 25;
        // Leaves the message tweening from full to hidden size, after which Update disables its
        // renderer.
        HideMessage();
        if (MainLogic.ShowSaveMe)
        {
            // Coming back from the coin screen with ShowSaveMe set, the die timer is still 0, so
            // LoseGame opens the save-me popup at once.
            LoseGame();
            MainLogic.ShowSaveMe = false;
        }
        if (DebugManager.Get<bool>("GodMode") || ConstantManager.GOD_MODE)
        {
            SetInvincible(true);
        }
        SetDead(false);
        m_fDieSpriteIndex = 0;
    }

    public void Animate(float speed)
    {
        if (m_bJumping)
        {
            // Jump frames step by the jump rate alone, not by scroll speed, and hold on the last
            // frame once the set is used up.
            m_fSpriteIndex += m_fJumpAnimationSpeed * m_fJumpAnimationMultiplier;
            if (m_fSpriteIndex < JumpAnimation.Length)
            {
                if ((int)m_fSpriteIndex != m_nCurrentSpriteIndex)
                {
                    m_nCurrentSpriteIndex = (int)m_fSpriteIndex;
                    PoopySprite.sprite = JumpAnimation[m_nCurrentSpriteIndex];
                }
            }
            else
            {
                m_nCurrentSpriteIndex = JumpAnimation.Length - 1;
                PoopySprite.sprite = JumpAnimation[m_nCurrentSpriteIndex];
            }

            return;
        }

        // The scroll sound plays each time the summed speed passes 1.1; at 0.08 per frame that is
        // every 14 frames (14 × 0.08 = 1.12).
        m_fStepIndex += speed;
        if (m_fStepIndex > 1.1f)
        {
            SoundManager.GetInstance().PlaySound("scroll", false);
            m_fStepIndex = 0;
        }

        // With 4 walk frames, speed 0.1 and multiplier 1, the sprite changes every 10 calls and
        // wraps to frame 0 at index 4.
        m_fSpriteIndex += speed * m_fAnimationMultiplier;
        if (m_fSpriteIndex >= MoveAnimation.Length)
        {
            m_fSpriteIndex = 0f;
        }

        if ((int)m_fSpriteIndex != m_nCurrentSpriteIndex)
        {
            m_nCurrentSpriteIndex = (int)m_fSpriteIndex;
            PoopySprite.sprite = MoveAnimation[m_nCurrentSpriteIndex];
        }
    }

    public void Update()
    {
        if (PopupManager.IsShowing())
        {
            // Kinematic while a popup is open, so gravity does not move the character during it.
            PhysicalPoopy.isKinematic = true;
            return;
        }
        else
        {
            PhysicalPoopy.isKinematic = false;
        }

        if (!MainLogic.StartMoving)
        {
            // Scrolling starts only after the first foot contact.
            if (FootCollider.InCollision())
            {
                MainLogic.StartMoving = true;
            }
        }

        if (m_bDying)
        {
            if (m_fDieTimer > 0)
            {
                // The timer and frame index both step by the die multiplier, and the frame holds
                // on the last death sprite.
                m_fDieTimer -= m_fDieAnimationMultiplier;
                DeadPoopySprite.sprite = DeadAnimation[(int)m_fDieSpriteIndex];
                if ((int)m_fDieSpriteIndex < DeadAnimation.Length - 1)
                {
                    m_fDieSpriteIndex += m_fDieAnimationMultiplier;
                }
            }
            else
            {
                // For challenge index 0, each frame after the death animation rolls the level back
                // by one unit: the background, CurrentHeight and every LevelElement move down by
                // 1.
                if (MainLogic.ChallengeData != null && MainLogic.ChallengeData.Index == 0)
                {
                    MainLogic.Roller.RollBack();
                    MainLogic.CurrentHeight--;
                    foreach (LevelElement elem in FindObjectsOfType(typeof(LevelElement)))
                    {
                        elem.transform.position = new Vector3(elem.transform.position.x, elem.transform.position.y - 1, elem.transform.position.z);
                    }
                }
                else
                {
                    ShowSavemePopup();
                }
            }
        }

        if (m_fMessageTimer < m_fMessageDuration)
        {
            // Clamped to 1 so that a slow frame cannot advance the tween by more than one unit.
            m_fMessageTimer += Mathf.Clamp01(Time.smoothDeltaTime * 60f);

            float begin, change;
            AnimationManager.AnimationType animationType;
            if (m_bMessageShow)
            {
                // Showing grows the message from 0.01 to 0.2 with an elastic ease; hiding shrinks
                // it back from 0.2 with a back ease.
                begin = MESSAGE_HIDE_SCALE;
                change = MESSAGE_SHOW_SCALE - MESSAGE_HIDE_SCALE;
                animationType = AnimationManager.AnimationType.ElasticEaseO;
            }
            else
            {
                begin = MESSAGE_SHOW_SCALE;
                change = MESSAGE_HIDE_SCALE - MESSAGE_SHOW_SCALE;
                animationType = AnimationManager.AnimationType.BackEaseI;
            }

            float messageScale = AnimationManager.Tween(m_fMessageTimer, begin, change, m_fMessageDuration, animationType);
            Message.transform.localScale = new Vector3(messageScale, messageScale, 1);
        }
        else if (m_bMessageShow && !m_bTutorialMessageShow)
        {
            // A shown message that is not a tutorial message starts hiding once its tween ends;
            // after the hide tween the renderer is turned off below.
            HideMessage();
        }
        else if (!m_bTutorialMessageShow)
        {
            MessageRenderer.enabled = false;
        }

        
        if (m_bInvincible)
        {
            m_fInvincibleCounter -= Mathf.Clamp01(Time.smoothDeltaTime * 60f);
            // At scroll speed 0.1 the 12-unit meter runs out in 120 frames, well before the
            // 600-unit counter.
            m_fInvincibleMeter -= RollingBackground.Speed.y;
            PoopySprite.color = new Color(PoopySprite.color.r, PoopySprite.color.g, PoopySprite.color.b, Mathf.PingPong(Time.time, 1));
            if (m_fInvincibleCounter < 0 || m_fInvincibleMeter < 0)
            {
                // In god mode this turns invincibility back on and refills both limits.
                SetInvincible(DebugManager.Get<bool>("GodMode") || ConstantManager.GOD_MODE);
            }
        }

        transform.rotation = Quaternion.identity;

        if (m_bJumping || !FootCollider.InCollision() || !BodyInCollision)
        {
            // While airborne, jumping or out of body contact, y eases 5% per frame toward 5; y = 3
            // becomes 3.1.
            transform.position = new Vector3(transform.position.x, Mathf.Lerp(transform.position.y, 5f, 0.05f), transform.position.z);
        }

        if (m_bJumping)
        {
            // The body is a trigger while rising so it passes through platforms; the jump ends on
            // the first frame x falls back, and the body becomes solid again.
            BodyCollider2D.isTrigger = true;
            if (transform.position.x < m_fLastJumpPosition)
            {
                m_bJumping = false;
                BodyCollider2D.isTrigger = false;
            }
            else
            {
                m_fLastJumpPosition = transform.position.x;
            }
        }
        else if (FootCollider.InCollision())
        {
            // Landing restores both jumps.
            m_nJumps = 0;
            BodyCollider2D.isTrigger = false;
        }

        // Shown when the character is past the right screen edge.
        OutOfScreenArrow.enabled = transform.position.x > m_fTopScreenCoordinate;

        if (transform.position.x < -15 && !m_bDying)
        {
            SoundManager.GetInstance().PlaySound("collision", false);
            Handheld.Vibrate();
            PhysicalPoopy.isKinematic = true;
            MainLogic.StartMoving = false;
            // A non-zero die timer makes LoseGame skip the popup; the dying branch opens it after
            // 50 units, which is 50 frames at multiplier 1.
            m_fDieTimer = m_fFallDuration;
            LoseGame();
        }        
    }

	public void OnTriggerExit2D(Collider2D other)
    {
        // Cleared on every exit, even if another trigger still overlaps.
        BodyInCollision = false;
        if (other.transform.parent == null)
            return;

        GameObject colGO = other.transform.parent.gameObject;
        if (colGO != null)
        {
            LevelElement element = colGO.gameObject.GetComponent<LevelElement>();
            if(element != null && element.Type == LevelElement.ElementType.Coin)
            {
            }
        }
    }
	
	public void OnTriggerEnter2D(Collider2D other)
    {
        BodyInCollision = true;
        // While invincible, every contact only plays a sound and returns, so coins are not
        // collected.
        if (m_bInvincible || other.gameObject == null)
        {
            SoundManager.GetInstance().PlaySound("slow", false);
            return;
        }
        
        if (m_bDying)
        {
            return;
        }

        if (other.transform.parent == null)
            return;

        // Only colliders whose parent holds a LevelElement count; a coin is destroyed, pays
        // m_nCoinValue and adds one to MainLogic.Score.
        GameObject colGO = other.transform.parent.gameObject;
        if (colGO != null)
        {
            LevelElement element = colGO.gameObject.GetComponent<LevelElement>();
            if (element != null)
            {
                switch (element.Type)
                {
                    case LevelElement.ElementType.Coin:
                        Destroy(element.gameObject);
                        UserManager.AddCoins(m_nCoinValue);
                        MainLogic.Score++;
                        SoundManager.GetInstance().PlaySound("coin", false);
                        break;

                    default:
                        break;
                }
            }
        }
    }

    private void LoseGame()
    {
        SetDead(true);
        
        Handheld.Vibrate();       

        // Same distance rule as MainLogic.WinGame: height minus the challenge StartingPoint,
        // floored, and only positive values are added.
        int score = Mathf.FloorToInt(MainLogic.ChallengeData == null ? MainLogic.CurrentHeight : MainLogic.CurrentHeight - MainLogic.ChallengeData.StartingPoint);
        if (score > 0)
        {
            UserManager.LastDistance += score;
        }
        UserManager.DistanceToAdd = UserManager.LastDistance > 0;
        AchievementManager.GetInstance().Track("GAMES_PLAYED", 1, AchievementManager.TargetType.Increment);
        UserManager.CoinsToAdd = false;

        // The popup opens here only when no death animation is pending; otherwise Update opens it
        // when the timer reaches 0.
        if (m_fDieTimer <= 0)
        {
            ResetColliders();
            SetColliders(true);

            ShowSavemePopup();
        }

        // The achievement keeps the largest height reached.
        AchievementManager.GetInstance().Track("SCROLLED_DISTANCE", (int)MainLogic.CurrentHeight, AchievementManager.TargetType.IfLarger);
    }

    private void CollisionSaved()
    {
        // Used when the player lacks coins: the next MainLogic.Start keeps height and score, and
        // the next Poopy.Start reopens the save-me popup.
        PopupManager.PopupCallback startGame = delegate
        {
            MainLogic.Reset = false;
            MainLogic.ShowSaveMe = true;
            ScreenManager.GetInstance().Go("CoinCarousel");
        };

        if (UserManager.CheckCanBuyWithPopup(ConstantManager.COINS_SAVEME, CollisionFailed, startGame, true))
        {
            // On a successful purchase the character is revived at (10, 5) and moved to the
            // nearest platform; WaitingForPayment is cleared whatever the outcome.
            UserManager.Buy(ConstantManager.COINS_SAVEME);
            AchievementManager.GetInstance().Track("SAVE_ME", 1, AchievementManager.TargetType.Increment);

            OverlayManager.GetInstance().SetVisible(true, "PurchaseOverlay");
            SetDead(false);
            m_fDieSpriteIndex = 0;
            PhysicalPoopy.isKinematic = true;
            transform.position = new Vector3(10, 5, transform.position.z);
            PhysicalPoopy.isKinematic = false;
            Level.GetToNearestPlatform();
        }

        MainLogic.WaitingForPayment = false;
    }

    private void ShowSavemePopup()
    {
        MarketingManager manager = MarketingManager.GetInstance();
        List<MarketingManager.MarketingAdType> ads = new List<MarketingManager.MarketingAdType>();
        ads.Add(MarketingManager.MarketingAdType.Mobilecore);
        manager.ShowInterstitial(null, ads);

        if (MainLogic.ChallengeData == null)
        {
            // Buttons and callbacks pair by index: "NO" calls CollisionFailed and the price button
            // calls CollisionSaved. The popup is disabled while a payment is pending.
            PopupManager.Show("TXT_TITLE_POPUP_GAME_OVER",
                new object[] { string.Empty, ("$c|" + ConstantManager.COINS_SAVEME).NL(), "TXT_POPUP_CONTINUE" },
                new string[] { "NO", ("$c|" + ConstantManager.COINS_SAVEME).NL() },
                new PopupManager.PopupCallback[] { CollisionFailed, CollisionSaved },
                0,
                MainLogic.WaitingForPayment ? PopupManager.PopupType.Disabled : PopupManager.PopupType.ThisOrNext);
        }
        else
        {
            PopupManager.Show("TXT_TITLE_POPUP_GAME_OVER",
                new object[] { string.Empty, ("$c|" + ConstantManager.COINS_SAVEME).NL(), "TXT_POPUP_CONTINUE" },
                new string[] { "NO", ("$c|" + ConstantManager.COINS_SAVEME).NL() },
                new PopupManager.PopupCallback[] {() =>
                {
                    // In a challenge, "NO" goes straight to the end screen without
                    // CollisionFailed's score and coin settings.
                    ScreenManager.GetInstance().Go("EndGameScreen");
                }, CollisionSaved },
                0,
                MainLogic.WaitingForPayment ? PopupManager.PopupType.Disabled : PopupManager.PopupType.ThisOrNext);
        }
    }
	
	private void CollisionFailed()
	{
		// The coin count Score is used here, not the height that SaveScore stores.
		UserManager.LastScore = MainLogic.Score;
        UserManager.CoinsToAdd = MainLogic.ChallengeData != null;
        MainLogic.WaitingForPayment = false;
        ScreenManager.GetInstance().Go("EndGameScreen");
    }

    private void SetInvincible(bool enabled)
    {
        // Box colliders stay off for as long as invincibility lasts.
        m_bInvincible = enabled;
        if (m_bInvincible)
        {
            m_fInvincibleCounter = 600;
            m_fInvincibleMeter = 12;
        }
        foreach (BoxCollider2D col in GetComponents<BoxCollider2D>())
        {
            col.enabled = !enabled;
        }
    }

    private void ResetColliders()
    {
        foreach (BoxCollider2D col in GetComponents<BoxCollider2D>())
        {
            // Turns each box collider off and on again, so its enabled state ends as it started.
            col.enabled = !col.enabled;
            col.enabled = !col.enabled;
        }
    }

    private void SetColliders(bool enabled)
    {
        foreach (BoxCollider2D col in GetComponents<BoxCollider2D>())
        {
            col.enabled = enabled;
        }
    }

    private void SetDead(bool dead)
    {
        // Swaps the live and dead sprites so only one is drawn.
        m_bDying = dead;
        PoopySprite.enabled = !dead;
        DeadPoopySprite.enabled= dead;
    }

    /// <summary>
    /// The x position on the previous jumping frame; a smaller x ends the jump in Update.
    /// </summary>
    private float m_fLastJumpPosition;

    public void SetJumping(float force)
    {
        if (m_nJumps < JUMPS_LIMIT)
        {
            // Jumps also count toward the limit of two, and only one made while x is above -2.8 is
            // applied.
            if (transform.position.x > JUMP_BLOCK_THRESHOLD)
            {
                m_fLastJumpPosition = transform.position.x;
                m_bJumping = true;
                m_nJumps++;
                m_fSpriteIndex = 0;
                m_nCurrentSpriteIndex = 0;
                PhysicalPoopy.isKinematic = true;
                PhysicalPoopy.isKinematic = false;
                // The first jump pushes with the full force and the second with 0.7 of it.
                PhysicalPoopy.AddForce(new Vector2(force, 0) * (m_nJumps == 1 ? 1 : SECOND_JUMP_MULTIPLIER), ForceMode2D.Impulse);
                SoundManager.GetInstance().PlaySound("jump", false);
            }
        }
    }

    public void ShowMessage(string text)
    {
        ShowMessage(text, 1);
    }

    public void ShowMessage(string text, int multiplier)
    {
        m_bMessageShow = true;
        if (MainLogic.ChallengeData != null && MainLogic.ChallengeData.Index == 0)
        {
            m_bTutorialMessageShow = true;
        }
        // A multiplier of 2 gives a 140-unit tween; the message starts at its smallest scale and
        // grows.
        m_fMessageDuration = STANDARD_DURATION * multiplier;
        m_fMessageTimer = 0f;
        Message.transform.localScale = new Vector3(MESSAGE_HIDE_SCALE, MESSAGE_HIDE_SCALE, 1f);
        Message.GetComponent<TextMesh>().text = text;
        MessageRenderer.enabled = true;
    }

    public void HideMessage()
    {
        m_bMessageShow = false;
        m_bTutorialMessageShow = false;
        // Starts the hide tween from full size over the standard length.
        m_fMessageDuration = STANDARD_DURATION;
        m_fMessageTimer = 0f;
        Message.transform.localScale = new Vector3(MESSAGE_SHOW_SCALE, MESSAGE_SHOW_SCALE, 1f);
    }

    public bool IsDying()
    {
        return m_bDying;
    }
}
