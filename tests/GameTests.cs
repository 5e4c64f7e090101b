using System;
using System.Globalization;
using UnityEngine;
using Xunit;

public class GameTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so this reset runs before each one. Pressing
    /// button 0 until no popup remains clears any popup a previous test left open. The prefs are
    /// then wiped and only PLAYED_TUTORIAL is set, so runs start in free play unless a test deletes
    /// the prefs again.
    /// </summary>
    public GameTests()
    {
        while (PopupManager.IsShowing())
        {
            PopupManager.Press(0);
        }
        PlayerPrefs.DeleteAll();
        PlayerPrefs.SetInt("PLAYED_TUTORIAL", 1);
        MainLogic.Reset = true;
        MainLogic.ShowSaveMe = false;
        Host.Boot();
    }

    /// <summary>
    /// The object is looked up again on every read, so the reference stays valid after a "go"
    /// command reloads the scene.
    /// </summary>
    private static Poopy Character { get { return GameObject.Find("Poopy").GetComponent<Poopy>(); } }
    private static GameObject Overlay { get { return OverlayManager.GetInstance().GetOverlay("PurchaseOverlay"); } }

    /// <summary>
    /// Steps at most 3000 frames and stops as soon as the condition holds. The final assert checks
    /// the condition once more, so a timeout fails the test instead of passing silently.
    /// </summary>
    private static void Until(Func<bool> done)
    {
        for (int i = 0; i < 3000 && !done(); i++)
        {
            Host.Frame();
        }
        Assert.True(done());
    }

    /// <summary>
    /// Starts a free-play run with no taps and waits for the game-over popup that the other tests
    /// then answer.
    /// </summary>
    private static void Fall()
    {
        Host.Run("go GameScreen");
        Until(PopupManager.IsShowing);
    }

    [Fact]
    public void MenuLogoPulses()
    {
        Host.Run("wait 10");
        float first = GameObject.Find("PoopyLogo").transform.localScale.x;
        Host.Run("wait 10");
        float second = GameObject.Find("PoopyLogo").transform.localScale.x;
        Assert.NotEqual(first, second);
        // The two samples are 10 frames apart, so the scale must change over that gap and stay
        // between 0.75 and 0.85.
        Assert.InRange(second, 0.75f, 0.85f);
    }

    [Fact]
    public void RunStartsInFreePlayTutorialOrChallenge()
    {
        Host.Run("go GameScreen");
        Assert.False(MainLogic.TutorialMode);
        Assert.True(Overlay.activeSelf);
        Assert.Equal(ConstantManager.BK_COLORS[0], Camera.main.backgroundColor);
        // The number after the scene name selects a challenge. Challenge 1 stores 1 as LASTCOLOR
        // and uses background colour index 1.
        Host.Run("go GameScreen 1");
        Assert.Equal(1, PlayerPrefs.GetInt("LASTCOLOR"));
        Assert.Equal(ConstantManager.BK_COLORS[1], Camera.main.backgroundColor);
        Assert.True(Overlay.transform.Find("PauseButton").gameObject.activeSelf);
        Host.Run("go AllTextsScreen 2");
        Assert.False(Overlay.transform.Find("PauseButton").gameObject.activeSelf);
        // With PLAYED_TUTORIAL gone, the next run starts in tutorial mode and the overlay is
        // hidden.
        PlayerPrefs.DeleteAll();
        Host.Run("go GameScreen");
        Assert.True(MainLogic.TutorialMode);
        Assert.False(Overlay.activeSelf);
    }

    [Fact]
    public void FeetOnPlatformStartTheRun()
    {
        Host.Run("go GameScreen");
        Host.Run("wait 10");
        Assert.False(MainLogic.StartMoving);
        Until(() => MainLogic.StartMoving);
        GameObject coin = GameObject.Find("Coin");
        float height = MainLogic.CurrentHeight, y = coin.transform.position.y;
        Host.Run("wait 30");
        // 30 frames add 2.4 to the height, which is 0.08 per frame and matches IncreasingYSpeed
        // checked in the jump test. The coin moves up by the same amount. Both checks use three
        // decimal places.
        Assert.Equal(height + 2.4f, MainLogic.CurrentHeight, 3);
        Assert.Equal(y + 2.4f, coin.transform.position.y, 3);
        Assert.Equal("anim_walk_1", Character.PoopySprite.sprite.name);
        Assert.Equal("scroll", SoundManager.GetInstance().GetComponent<AudioSource>().clip.name);
    }

    [Fact]
    public void TapJumpsTwiceUntilLandingAndTwentyTapsRaiseSpeed()
    {
        Host.Run("go AllTextsScreen 2");
        Until(() => MainLogic.StartMoving);
        Rigidbody2D body = Character.PhysicalPoopy;
        Host.Run("tap");
        // The expected value is 24 - 50/60, about 23.167. Every expected velocity in this test
        // carries the same 50/60 offset.
        Assert.Equal(24 - 50 / 60f, body.velocity.x, 3);
        Host.Run("wait 5");
        Host.Run("tap");
        // The second tap in the air gives the smaller base 16.8.
        Assert.Equal(16.8f - 50 / 60f, body.velocity.x, 3);
        Host.Run("wait 5");
        float falling = body.velocity.x;
        Host.Run("tap");
        // A third tap before landing only loses the offset, so no third jump happens.
        Assert.Equal(falling - 50 / 60f, body.velocity.x, 3);
        Host.Run("wait 60");
        Host.Run("tap");
        // After 60 frames the character has landed, and a tap gives the full 24 again.
        Assert.Equal(24 - 50 / 60f, body.velocity.x, 3);
        Assert.Equal(0.08f, MainLogic.IncreasingYSpeed, 3);
        // These 16 taps plus the 4 above make twenty, and they raise the speed from 0.08 to 0.09.
        for (int i = 0; i < 16; i++)
        {
            Host.Run("tap");
        }
        Assert.Equal(0.09f, MainLogic.IncreasingYSpeed, 3);
    }

    [Fact]
    public void TutorialTextsStopTimeUntilATapAndTheLastEndsIt()
    {
        // Deleting the prefs puts the challenge-0 run back into tutorial mode.
        PlayerPrefs.DeleteAll();
        Host.Run("go GameScreen 0");
        Host.Run("wait 60");
        Host.Run("tap");
        Assert.Equal(0.55f, Character.transform.position.x, 2);
        foreach (LevelElement text in MainLogic.TutorialTexts)
        {
            // Each tutorial text stops time at scale 0 when the height is 6 above the text's
            // Height, compared as truncated integers. A tap sets the scale back to 1 and turns the
            // text into "*".
            Until(() => Time.timeScale == 0);
            Assert.Equal((int)text.Height + 6, (int)MainLogic.CurrentHeight);
            Host.Run("tap");
            Assert.Equal(1, Time.timeScale);
            Assert.Equal("*", text.Text);
        }
        // Passing the last text saves PLAYED_TUTORIAL and leaves tutorial mode. The run then
        // reaches EndGameScreen with a reward of 10.
        Assert.Equal(1, PlayerPrefs.GetInt("PLAYED_TUTORIAL"));
        Assert.False(MainLogic.TutorialMode);
        Until(() => Application.loadedLevelName == "EndGameScreen");
        Assert.Equal(10, UserManager.LastReward);
    }

    [Fact]
    public void CoinAddsTheSkinsValueAndPulsesTheLabel()
    {
        Host.Run("go GameScreen");
        Until(() => MainLogic.Score == 1);
        // The first coin, at score 1, leaves a balance of 2.
        Assert.Equal(2, UserManager.GetCoins());
        Assert.Equal("coin", SoundManager.GetInstance().GetComponent<AudioSource>().clip.name);
        Host.Run("wait 3");
        Assert.Equal("1", GameObject.Find("ScoreText").GetComponent<TextMesh>().text);
        // Three frames after the pickup the label reads "1" and its scale is still above 0.3.
        Assert.True(GameObject.Find("ScoreText").transform.localScale.x > 0.3f);
    }

    [Fact]
    public void FallShowsGameOverWithThePriceAndAsksAnAd()
    {
        int ads = MarketingManager.GetInstance().Requests;
        Host.Run("go GameScreen");
        Until(Character.IsDying);
        Host.Run("wait 10");
        Assert.Equal("anim_die_1", Character.DeadPoopySprite.sprite.name);
        // Ten frames into the death animation the popup has not yet appeared.
        Assert.False(PopupManager.IsShowing());
        Until(PopupManager.IsShowing);
        Assert.StartsWith("Game over / $c|10", PopupManager.GetTexts());
        // Showing the popup makes exactly one ad request.
        Assert.Equal(ads + 1, MarketingManager.GetInstance().Requests);
        Assert.True(Character.IsDying());
    }

    [Fact]
    public void NoEndsTheGame()
    {
        Fall();
        Host.Run("press 0");
        Assert.Equal("EndGameScreen", Application.loadedLevelName);
    }

    [Fact]
    public void ContinueWithEnoughCoinsRevivesOverAPlatform()
    {
        // Adding 12 coins leaves enough for the 10 that the continue costs.
        UserManager.AddCoins(12);
        Fall();
        int coins = UserManager.GetCoins();
        Host.Run("press 1");
        Assert.Equal(coins - 10, UserManager.GetCoins());
        // The revive puts the character at x = 10, and movement then starts again.
        Assert.Equal(10, Character.transform.position.x);
        Assert.False(Character.IsDying());
        Until(() => MainLogic.StartMoving);
    }

    [Fact]
    public void ContinueShortOfCoinsLeadsToTheCoinScreenAndBack()
    {
        // No coins are added here, so pressing 1 finds too few coins.
        Fall();
        float height = MainLogic.CurrentHeight;
        Host.Run("press 1");
        Assert.StartsWith("Not enough coins", PopupManager.GetTexts());
        Host.Run("press 1");
        Assert.Equal("CoinCarousel", Application.loadedLevelName);
        // Coming back to GameScreen restores the game-over popup with the height and score from
        // before the fall.
        Host.Run("go GameScreen");
        Assert.StartsWith("Game over", PopupManager.GetTexts());
        Assert.Equal(height, MainLogic.CurrentHeight);
        Assert.Equal(1, MainLogic.Score);
        Host.Run("press 1");
        Host.Run("press 0");
        Assert.Equal("EndGameScreen", Application.loadedLevelName);
        // After the run has ended at EndGameScreen, a new run starts from height 0 and score 0.
        Host.Run("go GameScreen");
        Assert.Equal(0, MainLogic.CurrentHeight);
        Assert.Equal(0, MainLogic.Score);
    }

    [Fact]
    public void LevelEndWinsAndSavesTheScore()
    {
        // The local user counts as signed in only while the level runs, so the score of 20 reaches
        // the leaderboard entry.
        Social.localUser.authenticated = true;
        Host.Run("go GameScreen 2");
        Until(() => Application.loadedLevelName == "EndGameScreen");
        Social.localUser.authenticated = false;
        Assert.Equal(5, UserManager.LastReward);
        Assert.Equal(20, PlayerPrefs.GetInt("MAX_SCORE"));
        Assert.Equal(20, AchievementManager.GetInstance().Get("SCORE_HIGH"));
        Assert.Equal(20, Social.scores["YOUR_LEADERBOARD_ID"]);
        Assert.Equal(20, MultiplayerManager.GetInstance().PublishedScore);
        // Challenge 2 on AllTextsScreen gives a reward of 2 and does not leave that scene.
        Host.Run("go AllTextsScreen 2");
        Until(() => UserManager.LastReward == 2);
        Assert.Equal("AllTextsScreen", Application.loadedLevelName);
    }

    [Fact]
    public void SkinSetsTheAnimationAndTheArrowShowsAboveTheScreen()
    {
        Host.Run("go AllTextsScreen 2");
        Assert.Equal(Poopy.Animation.Animate, Character.AnimationType);
        Assert.Equal("arrow", Character.OutOfScreenArrow.sprite.name);
        Until(() => MainLogic.StartMoving);
        Host.Run("tap");
        Host.Run("wait 25");
        Host.Run("tap");
        // Two taps 25 frames apart lift the character past x = 7.5, and the off-screen arrow then
        // shows.
        Until(() => Character.OutOfScreenArrow.enabled);
        Assert.True(Character.transform.position.x > 7.5f);
    }

    [Fact]
    public void GodModeKeepsTheCharacterInvincible()
    {
        // With GodMode set to "True", the collider stays off and no score is gained in 200 frames.
        PlayerPrefs.SetString("GodMode", "True");
        Host.Run("go AllTextsScreen 2");
        Host.Run("wait 200");
        Assert.False(Character.GetComponent<BoxCollider2D>().enabled);
        Assert.Equal(0, MainLogic.Score);
    }

    [Fact]
    public void MessageGrowsThenHides()
    {
        Host.Run("go GameScreen");
        Character.ShowMessage("Hi");
        Host.Run("wait 35");
        Assert.Equal("Hi", Character.Message.GetComponent<TextMesh>().text);
        // The scale is checked to one decimal place after 35 frames. After 106 more frames it is
        // down to 0.01, and one frame later the renderer is off.
        Assert.Equal(0.2f, Character.Message.transform.localScale.x, 1);
        Host.Run("wait 36");
        Host.Run("wait 70");
        Assert.Equal(0.01f, Character.Message.transform.localScale.x, 2);
        Host.Run("wait 1");
        Assert.False(Character.Message.GetComponent<MeshRenderer>().enabled);
        // In a challenge-0 run the message is still visible after 100 frames.
        Host.Run("go GameScreen 0");
        Character.ShowMessage("Hi");
        Host.Run("wait 100");
        Assert.True(Character.Message.GetComponent<MeshRenderer>().enabled);
    }

    [Fact]
    public void PopupFreezesTheRunAndTheCharacter()
    {
        Fall();
        float height = MainLogic.CurrentHeight, x = Character.transform.position.x;
        Host.Run("wait 30");
        Assert.Equal(height, MainLogic.CurrentHeight);
        Assert.Equal(x, Character.transform.position.x);
        // While the popup shows, height and x stay the same for 30 frames and the body is
        // kinematic.
        Assert.True(Character.PhysicalPoopy.isKinematic);
    }

    [Fact]
    public void NearestPlatformComesUnderTheLane()
    {
        Host.Run("go GameScreen");
        foreach (LevelElement element in UnityEngine.Object.FindObjectsOfType(typeof(LevelElement)))
        {
            // Moving every element by 8.9 minus the current height places the level as if the
            // height were 8.9.
            element.transform.position += new Vector3(0, 8.9f - MainLogic.CurrentHeight);
        }
        MainLogic.CurrentHeight = 8.9f;
        Level.GetToNearestPlatform();
        // The call brings the height from 8.9 down to 7.5 and places each element at y = 12.5 -
        // Height. For example, an element with Height 5 ends up at y = 7.5.
        Assert.Equal(7.5f, MainLogic.CurrentHeight, 3);
        foreach (LevelElement element in UnityEngine.Object.FindObjectsOfType(typeof(LevelElement)))
        {
            Assert.Equal(5 - element.Height + 7.5f, element.transform.position.y, 3);
        }
    }

    [Fact]
    public void AchievementsOverwriteIncrementOrKeepTheLarger()
    {
        AchievementManager achievements = AchievementManager.GetInstance();
        achievements.Track("A", 5, AchievementManager.TargetType.Overwrite);
        achievements.Track("A", 3, AchievementManager.TargetType.Increment);
        // Overwrite sets 5, and Increment adds 3 to give 8.
        Assert.Equal(8, achievements.Get("A"));
        achievements.Track("A", 6, AchievementManager.TargetType.IfLarger);
        // IfLarger with 6 leaves 8, because 6 is smaller.
        Assert.Equal(8, achievements.Get("A"));
        achievements.Track("A", 9, AchievementManager.TargetType.IfLarger);
        achievements.Track("A", 2, AchievementManager.TargetType.Overwrite);
        // IfLarger with 9 raises the value to 9, and Overwrite with 2 then replaces it even though
        // 2 is smaller.
        Assert.Equal(2, achievements.Get("A"));
    }

    [Fact]
    public void DisabledPopupIgnoresPresses()
    {
        Host.Run("go GameScreen");
        // While WaitingForPayment is true, pressing button 0 on the game-over popup neither closes
        // it nor changes the scene.
        MainLogic.WaitingForPayment = true;
        Until(PopupManager.IsShowing);
        Host.Run("press 0");
        Assert.Equal("GameScreen", Application.loadedLevelName);
        Assert.True(PopupManager.IsShowing());
        MainLogic.WaitingForPayment = false;
        // A one-button popup with a null callback is left showing. The next test's constructor
        // loop presses 0 until no popup remains.
        PopupManager.Show("NO", new object[0], new[] { "NO" }, new PopupManager.PopupCallback[] { null }, 0, PopupManager.PopupType.ThisOrNext);
    }

    [Fact]
    public void ChallengeStartsAtItsStartingPoint()
    {
        Host.Run("go GameScreen 1");
        // Challenge 1 starts at height 20 and then runs without dying.
        Assert.Equal(20, MainLogic.CurrentHeight);
        Until(() => MainLogic.StartMoving);
        Assert.False(Character.IsDying());
    }

    [Fact]
    public void ChallengeZeroRollsBackInsteadOfThePopup()
    {
        Host.Run("go GameScreen 0");
        Until(Character.IsDying);
        Host.Run("wait 100");
        float height = MainLogic.CurrentHeight;
        Host.Run("wait 5");
        // About 100 frames after death the height drops by 1 per frame, and no popup appears.
        Assert.Equal(height - 5, MainLogic.CurrentHeight, 3);
        Assert.False(PopupManager.IsShowing());
    }

    [Fact]
    public void SkinSpeedsReadAlikeUnderACommaCulture()
    {
        string[] frames = new string[2];
        // The empty name gives the invariant culture, and de-DE uses a comma as its decimal
        // separator. Each culture's 60 sprite names are collected so the two runs can be compared.
        foreach (string culture in new[] { "", "de-DE" })
        {
            CultureInfo.CurrentCulture = new CultureInfo(culture);
            Host.Run("go GameScreen");
            for (int i = 0; i < 60; i++)
            {
                Host.Frame();
                frames[culture.Length == 0 ? 0 : 1] += Character.PoopySprite.sprite.name;
            }
        }
        // The invariant culture is set back before the comparison so later tests see it.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Assert.Equal(frames[0], frames[1]);
    }
}
