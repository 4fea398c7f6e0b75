/*
 * Plays the game through a scripted host that takes text commands (run frames, tap, hit contacts,
 * press popup buttons, load scenes, pick challenges or skins) and checks the resulting static game
 * state. Every scenario calls Start first, which clears PlayerPrefs and the MainLogic, UserManager
 * and AudioSource statics, because that state is shared by all tests. Test parallelization is
 * disabled at assembly level for the same reason, and the skin test also writes files that must
 * not leak into other tests. Frame counts in the commands are exact, so many asserts turn on which
 * frame an event lands on.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test plays through the scene that the example host builds, as its commands do
public class GameTests
{
    /// <summary>
    /// Challenge command shared by several tests; its fields are left as they stand, and the
    /// asserts below rely on them, e.g. a first win paying 50 and a repeat win paying 10.
    /// </summary>
    private const string LEVEL2 = "challenge 2 level2 40 200 2 1 3 50 10";
    private const string TUTORIAL = "challenge 0 tutorial 0 50 0 0 0 30 5";

    // A new run of the game, for a player who has played the tutorial or not
    private static Host Start(bool playedTutorial, params string[] commands)
    {
        // Wiping PlayerPrefs and the statics below keeps scores, coins, achievements and sounds
        // from one test out of the next; the host is built only after this reset.
        PlayerPrefs.DeleteAll();
        PlayerPrefs.SetInt("PLAYED_TUTORIAL", playedTutorial ? 1 : 0);
        MainLogic.TutorialMode = false;
        MainLogic.ChallengeData = null;
        MainLogic.Reset = true;
        MainLogic.Score = 0f;
        MainLogic.FirstElementHeight = 0;
        UserManager.LastDistance = 0;
        AudioSource.Played.Clear();
        Host host = new Host();
        Do(host, commands);
        return host;
    }

    private static void Do(Host host, params string[] commands)
    {
        foreach (string command in commands)
        {
            // The host replies with text, and any reply containing "unknown" fails the test, so a
            // mistyped command cannot pass silently.
            Assert.DoesNotContain("unknown", host.Do(command));
        }
    }

    // The tiles' marks, from the top down
    private static RullerElement[] Marks()
    {
        // FindObjectsOfType returns a plain Object array, so Cast is needed before sorting by y,
        // highest first.
        return UnityEngine.Object.FindObjectsOfType(typeof(RullerElement)).Cast<RullerElement>().OrderByDescending(mark => mark.transform.position.y).ToArray();
    }

    private static string Message(Host host)
    {
        return host.Poopy.Message.GetComponent<TextMesh>().text;
    }

    [Fact]
    public void ClimbScrollsTheTilesAndJumpsOnATap()
    {
        Host host = Start(true, "run 1");
        // The overlay count is taken now so the later asserts can check that 199 frames of
        // climbing ask for none and the first tap asks for exactly one.
        int overlays = MarketingManager.GetInstance().OverlaysAsked;
        // the three tiles above y 12 are gone
        Assert.Equal(9, Marks().Length);
        // In endless mode the background uses the first colour of the table.
        Assert.Equal(ConstantManager.BK_COLORS[0], Camera.main.backgroundColor);
        Assert.True(host.Overlay.PauseButton.activeSelf);

        // After 200 frames in all, the asserts expect a height of 16 and a score of 160, ten times
        // the height, with the lowest mark reading "14".
        Do(host, "run 199");
        Assert.Equal(16f, MainLogic.CurrentHeight, 2);
        Assert.Equal(160f, MainLogic.Score, 1);
        Assert.Equal("14", Marks().Last().Meter1.text);
        Assert.Equal(overlays, MarketingManager.GetInstance().OverlaysAsked);

        AudioSource.Played.Clear();
        Do(host, "tap");
        Assert.Equal(overlays + 1, MarketingManager.GetInstance().OverlaysAsked);
        Assert.True(host.Poopy.IsFloating());
        Assert.Contains("jump", AudioSource.Played);
        Do(host, "run 17");
        // Seventeen frames into the jump the ball's x scale is expected above 1.4.
        Assert.True(host.Poopy.Ball.transform.localScale.x > 1.4f);
        float height = MainLogic.CurrentHeight;
        Do(host, "tap");
        // A second tap during the jump leaves the height as it was.
        Assert.Equal(height, MainLogic.CurrentHeight);

        Do(host, "run 20", "tap", "run 40");
        // The climb speed reads 0.08 here, and the next tap raises it by 5%, to 0.08 × 1.05 =
        // 0.084.
        Assert.Equal(0.08f, MainLogic.IncreasingYSpeed, 4);
        float time = Time.time;
        Do(host, "tap");
        Assert.Equal(0.084f, MainLogic.IncreasingYSpeed, 4);
        // The logo scale follows 0.8 + 0.05·cos(10·t), using the time read just before the tap.
        Assert.Equal(0.8f + 0.05f * Mathf.Cos(10f * time), host.Logo.transform.localScale.x, 4);
    }

    [Fact]
    public void MarksShowDashBelowZeroAndALevelAtAHundredth()
    {
        Start(true, "run 1");
        // The flattened list gives Meter1 then Meter2 for each of the four highest marks, so the
        // first mark shows "-" on both lines and the third shows "Level 1" above "1".
        Assert.Equal(new[] { "-", "-", "-", "-", "Level 1", "1", "2", "3" }, Marks().Take(4).SelectMany(mark => new[] { mark.Meter1.text, mark.Meter2.text }));
        Assert.Equal(new[] { -1, 2 }, new[] { Marks()[0].GetMeter(), Marks()[3].GetMeter() });
    }

    [Fact]
    public void TutorialWaitsForATapAtTheFirstElementInEachGame()
    {
        // The player has not played the tutorial, so each game should stop at the first element.
        Host host = Start(false, "first 12");
        for (int game = 0; game < 2; game++)
        {
            // The flag is cleared again before every game, so the second game must wait for the
            // tap just as the first does.
            PlayerPrefs.SetInt("PLAYED_TUTORIAL", 0);
            Do(host, "load GameScreen", "run 1");
            Assert.Equal(1f, Time.timeScale);
            // Until the tutorial tap, the meters and the overlay stay hidden.
            Assert.False(RollingBackground.ShowMeter);
            Assert.False(host.Overlay.gameObject.activeSelf);

            Do(host, "run 260");
            // At the first element time slows to 0.05 and "TAP!" is shown, but the score still
            // rises 0.4 over the next 10 frames.
            Assert.Equal(0.05f, Time.timeScale);
            Assert.Equal("TAP!", MainLogic.FirstElementText.text);
            float score = MainLogic.Score;
            Do(host, "run 10");
            Assert.Equal(score + 0.4f, MainLogic.Score, 3);

            Do(host, "tap");
            // The tap restores normal time, shows the meters and the overlay, and stores the
            // tutorial as played.
            Assert.Equal(1f, Time.timeScale);
            Assert.True(RollingBackground.ShowMeter);
            Assert.True(host.Overlay.gameObject.activeSelf);
            Assert.Equal(1, PlayerPrefs.GetInt("PLAYED_TUTORIAL"));
        }
    }

    [Fact]
    public void MessageEasingsStartAndEndOnTheirValues()
    {
        // Tween takes (time, start, change, duration, type): at time 0 it gives the start and at
        // the full duration start + change. Halfway through, the elastic ease overshoots to
        // 1.015625 of the change.
        Assert.Equal(0.01f, AnimationManager.Tween(0f, 0.01f, 0.19f, 70f, AnimationManager.AnimationType.ElasticEaseO), 3);
        Assert.Equal(0.01f + 0.19f * 1.015625f, AnimationManager.Tween(35f, 0.01f, 0.19f, 70f, AnimationManager.AnimationType.ElasticEaseO), 3);
        Assert.Equal(0.2f, AnimationManager.Tween(70f, 0.01f, 0.19f, 70f, AnimationManager.AnimationType.ElasticEaseO), 3);

        Assert.Equal(0.2f, AnimationManager.Tween(0f, 0.2f, -0.19f, 70f, AnimationManager.AnimationType.BackEaseI), 3);
        // With a change of -0.19, the back ease first moves away from the target, so at halfway
        // the value is 0.19 × 0.0877 above the start.
        Assert.Equal(0.2f + 0.19f * 0.0877f, AnimationManager.Tween(35f, 0.2f, -0.19f, 70f, AnimationManager.AnimationType.BackEaseI), 3);
        Assert.Equal(0.01f, AnimationManager.Tween(70f, 0.2f, -0.19f, 70f, AnimationManager.AnimationType.BackEaseI), 3);
    }

    [Fact]
    public void ChallengeStartsAtItsPointAndAWinPaysItsReward()
    {
        // The challenge uses the third background colour, and after 101 frames the asserts expect
        // a height and a distance of 48.
        Host host = Start(true, LEVEL2, "run 100");
        Assert.Equal(ConstantManager.BK_COLORS[2], Camera.main.backgroundColor);
        Assert.Equal(48f, MainLogic.CurrentHeight, 2);
        Assert.Equal(48, RollingBackground.GetInstance().GetDistance());
        Assert.Equal("52", Marks().Last().Meter1.text);

        float height = MainLogic.CurrentHeight;
        Do(host, "win");
        Assert.Equal("EndGameScreen", Application.loadedLevelName);
        Assert.Contains("applause", AudioSource.Played);
        // A challenge win records the distance above 40, floored, as its distance and the whole
        // height as its score.
        Assert.Equal(Mathf.FloorToInt(height - 40f), UserManager.LastDistance);
        Assert.Equal((int)height, UserManager.LastScore);
        Assert.Equal(50, UserManager.LastReward);
        Assert.True(MainLogic.ChallengeData.Completed);
    }

    [Fact]
    public void EndlessWinTracksTheScoresAndPublishesThem()
    {
        Host host = Start(true, "run 100");
        AchievementManager achievements = AchievementManager.GetInstance();
        int published = MultiplayerManager.GetInstance().PublishedScores.Count;
        float score = MainLogic.Score;
        Do(host, "win");
        int best = UserManager.LastScore;
        // An endless win pays the score, truncated, as its reward and sets MAX_SCORE, the
        // high-score achievements and the published score.
        Assert.Equal((int)score, UserManager.LastReward);
        Assert.Equal(best, PlayerPrefs.GetInt("MAX_SCORE"));
        Assert.Equal(1, achievements.Get("GAMES_PLAYED"));
        Assert.Equal(1, achievements.Get("SCORE_CONSECUTIVE_HIGH"));
        Assert.Equal(best, achievements.Get("SCORE_HIGH_NOPOWERUPS"));
        Assert.Equal(best, MultiplayerManager.GetInstance().PublishedScores.Last());

        // a lower score is no new high
        Do(host, "load GameScreen", "run 50", "win");
        // The lower second score updates SCORE_CURRENT but resets nothing: the consecutive-high
        // count stays 1 and the best score holds.
        Assert.Equal(UserManager.LastScore, achievements.Get("SCORE_CURRENT"));
        Assert.Equal(1, achievements.Get("SCORE_CONSECUTIVE_HIGH"));
        Assert.Equal(best, achievements.Get("SCORE_HIGH"));
        Assert.Equal(best, PlayerPrefs.GetInt("MAX_SCORE"));

        // a run of height 0 is counted, and no more
        Do(host, "load GameScreen", "run 1", "win");
        // The height-0 run counts as a game played, but only the first two wins are published and
        // SCORE_CURRENT keeps its nonzero value.
        Assert.Equal(3, achievements.Get("GAMES_PLAYED"));
        Assert.Equal(published + 2, MultiplayerManager.GetInstance().PublishedScores.Count);
        Assert.NotEqual(0, achievements.Get("SCORE_CURRENT"));
    }

    [Fact]
    public void TutorialAndAllTextsChallengesSetTheOverlayAndAResumedOneKeepsItsHeight()
    {
        Host host = Start(true, TUTORIAL, "run 2");
        Assert.False(host.Overlay.gameObject.activeSelf);
        // In the tutorial challenge every mark's first meter is blank and the overlay is hidden.
        Assert.All(Marks(), mark => Assert.Equal(string.Empty, mark.Meter1.text));

        // This challenge shows the overlay without a pause button and uses the fifth background
        // colour.
        Do(host, "challenge 5 alltexts 10 100 4 0 0 30 5", "load AllTextsScreen", "run 50");
        Assert.True(host.Overlay.gameObject.activeSelf);
        Assert.False(host.Overlay.PauseButton.activeSelf);
        Assert.Equal(ConstantManager.BK_COLORS[4], Camera.main.backgroundColor);

        // back from the coin shop, the run goes on from its height
        float height = MainLogic.CurrentHeight;
        // The rock, 71 frames of dying, Yes (too few coins) and Yes again lead to the coin shop;
        // reloading the screen must resume at the stored height, with the distance 8 above it.
        Do(host, "hit rock", "run 71", "press 1", "press 1", "load AllTextsScreen", "run 1");
        Assert.Equal(height, MainLogic.CurrentHeight);
        Assert.Equal((int)height + 8, RollingBackground.GetInstance().GetDistance());

        // No ends the run, and a win in this challenge returns to AllTextsScreen rather than the
        // end screen.
        Do(host, "press 0", "load AllTextsScreen", "run 10", "win");
        Assert.Equal("AllTextsScreen", Application.loadedLevelName);
    }

    [Fact]
    public void RepeatWinsPayTheCompletedRewardAndTheTutorialPaysOnlyBeforeItWasPlayed()
    {
        // The second win of the same challenge pays only its completed reward.
        Host host = Start(true, LEVEL2, "run 10", "win", LEVEL2, "run 10", "win");
        Assert.Equal(10, UserManager.LastReward);

        Do(host, TUTORIAL, "run 10", "win");
        // The tutorial pays nothing once played, and 30 after the played flag is cleared.
        Assert.Equal(0, UserManager.LastReward);

        PlayerPrefs.SetInt("PLAYED_TUTORIAL", 0);
        Do(host, TUTORIAL, "run 10", "win");
        Assert.Equal(30, UserManager.LastReward);
    }

    [Fact]
    public void AchievementsIncrementOverwriteOrKeepTheLarger()
    {
        PlayerPrefs.DeleteAll();
        AchievementManager achievements = AchievementManager.GetInstance();
        // Increment adds (3 + 4 = 7), Overwrite keeps the last value (2), and IfLarger keeps the
        // maximum (5).
        achievements.Track("A", 3, AchievementManager.TargetType.Increment);
        achievements.Track("A", 4, AchievementManager.TargetType.Increment);
        achievements.Track("B", 9, AchievementManager.TargetType.Overwrite);
        achievements.Track("B", 2, AchievementManager.TargetType.Overwrite);
        achievements.Track("C", 5, AchievementManager.TargetType.IfLarger);
        achievements.Track("C", 2, AchievementManager.TargetType.IfLarger);
        Assert.Equal(7, achievements.Get("A"));
        Assert.Equal(2, achievements.Get("B"));
        Assert.Equal(5, achievements.Get("C"));
    }

    [Fact]
    public void ContactsLaunchSlowFallAndCrash()
    {
        // a kicker launches once, for longer the faster the climb
        Host host = Start(true, "run 100", "hit kicker", "run 6");
        // Six frames after the kicker the character is still floating; one frame later it lands.
        Assert.Equal("Wheeeeee!", Message(host));
        Assert.True(host.Poopy.IsFloating());
        Do(host, "run 1");
        Assert.False(host.Poopy.IsFloating());
        // Feeding the same contact in again does not relaunch, so a kicker works only once.
        host.Poopy.OnTriggerEnter2D(host.Contact);
        Assert.False(host.Poopy.IsFloating());

        // a slow-down zone in the air cuts the speed and the jump
        Do(host, "run 70", "tap", "run 3", "hit slowdown", "run 2");
        // Two frames after the slow-down zone, the speed is below 70% of 0.08.
        Assert.True(RollingBackground.Speed.y < 0.08f * 0.7f);
        Do(host, "run 15");
        Assert.False(host.Poopy.IsFloating());

        // a ditch: the character shrinks for 50 frames, then the game is over
        Do(host, "run 70", "hit ditch", "run 50");
        // After 50 frames in the ditch the scale is below 0.08 of 0.22, and the popup appears on
        // frame 51.
        Assert.True(host.Poopy.transform.localScale.x < 0.22f * 0.08f);
        Assert.False(PopupManager.IsShowing());
        Do(host, "run 1");
        Assert.True(PopupManager.IsShowing());

        // a rock: "Ouch!" and the death frames, then the game is over
        Do(host, "press 0", "load GameScreen", "run 100", "hit rock", "run 10");
        // A rock shows "Ouch!" and the death frames; the popup waits 70 frames and shows on the
        // 71st.
        Assert.Equal("Ouch!", Message(host));
        Assert.True(host.Poopy.IsDying());
        Assert.StartsWith("anim_die", host.Poopy.DeadPoopySprite.sprite.name);
        Do(host, "run 60");
        Assert.False(PopupManager.IsShowing());
        Do(host, "run 1");
        Assert.True(PopupManager.IsShowing());
        Do(host, "press 0");
    }

    [Fact]
    public void ACoinIsCollectedOnceInTheAirAndNotWhenLeftOnTheGround()
    {
        Host host = Start(true, "run 100", "hit coin", "leave", "tap", "run 5");
        // A coin touched on the ground and then left pays nothing, even after a tap.
        Assert.Equal(0, PlayerPrefs.GetInt("COINS"));

        Do(host, "run 40", "tap", "hit coin", "run 1");
        // Touched in the air it pays COIN_VALUE, plays the coin sound and destroys its parent, so
        // the next 5 frames add nothing more.
        Assert.Equal(ConstantManager.COIN_VALUE, PlayerPrefs.GetInt("COINS"));
        Assert.Contains("coin", AudioSource.Played);
        Assert.True(host.Contact.transform.parent.gameObject == null);
        Do(host, "run 5");
        Assert.Equal(ConstantManager.COIN_VALUE, PlayerPrefs.GetInt("COINS"));
    }

    [Fact]
    public void GameOverPopupEndsContinuesForCoinsOrSendsToTheShop()
    {
        Host host = Start(true, "run 100", "hit rock", "run 71");
        Assert.Equal("Game over", PopupManager.Title);
        // The popup offers No and a paid continue; No ends the game with a score of 8 after 101
        // frames.
        Assert.Equal(new[] { "No", "$c|20" }, PopupManager.Buttons);
        Do(host, "press 0");
        Assert.Equal("EndGameScreen", Application.loadedLevelName);
        Assert.Equal(8, UserManager.LastScore);

        // enough coins: the character comes back, invincible
        PlayerPrefs.SetInt("COINS", ConstantManager.COINS_SAVEME + 5);
        Do(host, "load GameScreen", "run 100", "hit rock", "run 71", "press 1");
        Assert.Equal(5, PlayerPrefs.GetInt("COINS"));
        Assert.Equal(1, AchievementManager.GetInstance().Get("SAVE_ME"));
        Assert.True(host.Overlay.gameObject.activeSelf);
        Assert.False(host.Poopy.IsDying());
        Assert.All(host.Poopy.GetComponents<BoxCollider2D>(), collider => Assert.False(collider.enabled));

        // too few coins: the shop, and the offer again at once when the game is back; each game over
        // adds only the distance climbed since the last
        int distance = UserManager.LastDistance - Mathf.FloorToInt(MainLogic.CurrentHeight);
        Do(host, "run 151");
        // After 151 frames the colliders are back on, so the rock kills again.
        Assert.All(host.Poopy.GetComponents<BoxCollider2D>(), collider => Assert.True(collider.enabled));
        Do(host, "hit rock", "run 71", "press 1");
        distance += Mathf.FloorToInt(MainLogic.CurrentHeight);
        Assert.Equal(distance, UserManager.LastDistance);
        Assert.Equal("Not enough coins", PopupManager.Title);
        Do(host, "press 1");
        Assert.Equal("CoinCarousel", Application.loadedLevelName);
        Do(host, "load GameScreen", "run 1");
        // Returning from the shop reopens the game-over offer at once, without adding distance
        // again.
        Assert.Equal("Game over", PopupManager.Title);
        Assert.Equal(distance, UserManager.LastDistance);

        // in a challenge, No goes to the end screen
        Do(host, "press 0", LEVEL2, "run 100", "hit rock", "run 71", "press 0");
        Assert.Equal("EndGameScreen", Application.loadedLevelName);
    }

    [Fact]
    public void TutorialChallengeCrashStepsBackAndTheRunGoesOn()
    {
        Host host = Start(true, TUTORIAL, "run 100", "hit coin", "leave", "hit rock");
        // Single asserts that exactly one level element, the coin, is left.
        LevelElement coin = (LevelElement)UnityEngine.Object.FindObjectsOfType(typeof(LevelElement)).Single();
        Assert.Equal("Ouch!", Message(host));
        // A tutorial crash stops the climb, and the sprite fades during the next 35 frames.
        Assert.Equal(0f, RollingBackground.Speed.y);
        Do(host, "run 35");
        Assert.True(host.Poopy.PoopySprite.color.g < 1f);

        float height = MainLogic.CurrentHeight;
        Do(host, "run 36");
        Assert.Equal("Try again!", Message(host));
        // After 71 frames "Try again!" shows; the run stepped back 1 in height, less one frame's
        // climb, and the coin sits at y -1, with no death and no popup.
        Assert.Equal(height - 1f + MainLogic.IncreasingYSpeed, MainLogic.CurrentHeight, 3);
        Assert.Equal(-1f, coin.transform.position.y);
        Assert.False(host.Poopy.IsDying());
        Assert.False(PopupManager.IsShowing());
        Assert.All(host.Poopy.GetComponents<BoxCollider2D>(), collider => Assert.False(collider.enabled));
    }

    [Fact]
    public void SkinsSetTheAnimationCoinsMarksAndTiles()
    {
        Host host = Start(true, "run 1");
        Assert.Equal(Poopy.Animation.Animate, host.Poopy.AnimationType);
        // The default skin walks through four frames, and after 31 frames the third is shown.
        Assert.Equal(new[] { "anim_walk_0", "anim_walk_1", "anim_walk_2", "anim_walk_3" }, host.Poopy.MoveAnimation.Select(sprite => sprite.name));
        Do(host, "run 30");
        Assert.Equal("anim_walk_2", host.Poopy.PoopySprite.sprite.name);

        // A "white" skin is written to disk, with a settings file and empty sprite files; the
        // finally block deletes it so that later tests see the default skin.
        string skins = Path.Combine(AppContext.BaseDirectory, "Resources", "Skins");
        Directory.CreateDirectory(Path.Combine(skins, "white"));
        File.WriteAllText(Path.Combine(skins, "white.txt"),
                          "ANIMATION=Wobble\nDIE_ANIMATION_SPEED=0.5\nCOIN_VALUE=5\nCONSTANT_ANIMATION=true\nWHITE_LEVEL_ELEMENTS=true\n");
        foreach (string sprite in new[] { "anim_walk_0", "anim_jump_0", "anim_die_0", "background_white" })
        {
            File.WriteAllBytes(Path.Combine(skins, "white", sprite + ".png"), new byte[0]);
        }
        try
        {
            // chosen during a game: the tiles that come next, and a constant walk
            AudioSource.Played.Clear();
            Do(host, "skin white", "run 70");
            // Picked during a game, the skin swaps the background for the tiles still to come, and
            // at least 9 of those scrolls play a sound.
            Assert.Equal("background_white", host.Logic.GetComponent<RollingBackground>().Backgrounds.Single().name);
            Assert.True(AudioSource.Played.Count(sound => sound == "scroll") >= 9);

            Do(host, "load GameScreen", "run 2");
            // In a new game the skin's settings hold: wobble animation, a changed scale, hidden
            // tile sprites and coins worth 5.
            Assert.Equal(Poopy.Animation.Wobble, host.Poopy.AnimationType);
            Assert.NotEqual(0.22f, host.Poopy.transform.localScale.x);
            Assert.All(Marks(), mark => Assert.False(mark.Parent.GetComponent<SpriteRenderer>().enabled));
            Do(host, "run 100", "tap", "hit coin", "run 1");
            Assert.Equal(5, PlayerPrefs.GetInt("COINS"));
            // With a death animation at half speed, the popup waits 140 frames instead of 70 and
            // shows on the 141st.
            Do(host, "run 40", "hit rock", "run 140");
            Assert.False(PopupManager.IsShowing());
            Do(host, "run 1");
            Assert.True(PopupManager.IsShowing());
            Do(host, "press 0");
        }
        finally
        {
            File.Delete(Path.Combine(skins, "white.txt"));
            Directory.Delete(Path.Combine(skins, "white"), true);
        }
    }
}
