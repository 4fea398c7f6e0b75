/*
 * Runs one climbing game: Start sets the shared static run state from ChallengeData or for free
 * play, and Update then advances height and score each frame. Update turns a touch into a jump and
 * then blocks input for a number of frames. It raises the speed every third tap and runs the
 * tutorial pause once. WinGame turns height climbed into distance, calls SaveScore for reward,
 * best score, leaderboard and achievements, then changes screen. Most state is static so other
 * classes can read it, and Reset lets a caller keep one run's height and score through the next
 * Start.
 */
using System;
using UnityEngine;

public class MainLogic : MonoBehaviour
{
	private const float WHEEL_MULT = 1f;
	private const float TOUCH_MULT = 0.02f;
	private const float TOUCH_EPS = 0.0001f;

	private const int STOP_DELAY = 5;
	private const float OVERLAY_DELAY = 2000f;
	private const float STARTING_SPEED = 0.08f;

	public static float CurrentHeight = 0f;
	public static float MaxHeight = 0f;
	public static float Score = 0f;
	// The distance of this run that a game over already added to UserManager.LastDistance.
	public static int CountedDistance = 0;

	/*************** Privates ********************/
	private static int SpareCounterA;
	private static int SpareCounterB;

	/// <summary>
	/// Frames left during which Update returns early. While it counts down, the tap handling and
	/// the height and score update are skipped too.
	/// </summary>
	private static int BlockInputDuration = 0;
	private int m_nTutorialCountdown = 0;

	/*********************** Publics ***********************/

	public static Challenge ChallengeData;
	public static RollingBackground Roller;
	public static bool WaitingForPayment = false;
	public static bool ShowSaveMe = false;

	public static bool TouchInProgress = false;
	public static bool IsFalling = false;
	public static bool TutorialMode = false;

	public static bool FirstElementSet = false;
	public static int FirstElementHeight = 0;
	public static TextMesh FirstElementText = null;
	public static GameObject PoopyObject;
	public static Poopy PoopyScript;

	/// <summary>
	/// Climb per frame at timeScale 1. Start sets it back to STARTING_SPEED, and every third tap
	/// multiplies it by 1.05, e.g. 0.08, then 0.084, then 0.0882.
	/// </summary>
	public static float IncreasingYSpeed = STARTING_SPEED;

    /*************Privates**************/
	private int m_nTouchCounter = 0;
	private int m_nTapCounter = 0;
	private bool m_bTutorialStarted = false;
	private bool m_bWon = false;
	/// <summary>
	/// The first marketing overlay comes after 200 counter units; each later one waits the full
	/// 2000.
	/// </summary>
	private float m_fOverlayCounter = OVERLAY_DELAY / 10f;
	private float[] m_arrPreviousSwipes = new float[] { 0.1f, 0.2f };

    private PurchaseOverlay m_purchaseOverlay = null;

    /*******************Codes*******************/
	public static bool Reset = true;

	// Use this for initialization
	public void Start ()
	{
		// Make sure the user has played the tutorial before...
		if ( PlayerPrefs.GetInt("PLAYED_TUTORIAL") == 0 )
		{
			TutorialMode = true;
		}

		Time.timeScale = 1f;

		PoopyObject = GameObject.Find("Poopy");
		PoopyScript = PoopyObject.GetComponent<Poopy>();

		IsFalling = false;

		Roller = GetComponent<RollingBackground>();

		RollingBackground.ShowMeter = !TutorialMode;

        m_purchaseOverlay = OverlayManager.GetInstance().GetOverlay("PurchaseOverlay")
            .GetComponent<PurchaseOverlay>();

        OverlayManager.GetInstance().SetVisible(false, "ToolOverlay");
        OverlayManager.GetInstance().SetVisible( !TutorialMode , "PurchaseOverlay");

        bool isPauseEnabled = true;

		if ( ChallengeData != null )
		{
			if (Reset)
			{
				CurrentHeight = ChallengeData.StartingPoint;
				Score = 0;
				CountedDistance = 0;
			}

			Reset = true;

            PlayerPrefs.SetInt("LASTCOLOR", ChallengeData.BackgroundColor);
			Camera.main.backgroundColor = ConstantManager.BK_COLORS[ChallengeData.BackgroundColor];

            // The purchase overlay shows for every challenge except index 0. The "alltexts"
            // challenge below shows it anyway and turns the pause button off.
            OverlayManager.GetInstance().SetVisible( !(ChallengeData.Index == 0) , "PurchaseOverlay" );
            m_purchaseOverlay.SetTutorial( !(ChallengeData.Index == 0) );

            if ( ChallengeData.File.Equals("alltexts") )
            {
                isPauseEnabled = false;

                OverlayManager.GetInstance().SetVisible( true, "PurchaseOverlay");
                m_purchaseOverlay.SetTutorial( true );
            }
		}
		else
		{
			Camera.main.backgroundColor = ConstantManager.BK_COLORS[0];
			CurrentHeight = 0;
			CountedDistance = 0;
		}

		IncreasingYSpeed = STARTING_SPEED;

		UserManager.NewGame = true;

		WaitingForPayment = false;

        m_purchaseOverlay.SetPauseButton( isPauseEnabled );
	}

    /// <summary>
    /// Turns the pause button off, undoing what Start set on the same overlay.
    /// </summary>
    public void OnDestroy()
    {
        m_purchaseOverlay.SetPauseButton( false );
    }

	public void WinGame()
	{
		SoundManager.GetInstance().PlaySound("applause", false);

		// Distance counts only height climbed in this challenge, e.g. height 57.8 from start 40
		// gives 17, less what a game over of this run already added. Zero or negative distances are
		// not added.
		int nDistance = Mathf.FloorToInt( (ChallengeData == null ? CurrentHeight : (CurrentHeight - ChallengeData.StartingPoint)) ) - CountedDistance;
		if ( nDistance > 0 )
		{
			UserManager.LastDistance = (UserManager.LastDistance + nDistance);
		}

		// True when any distance has built up in LastDistance, not only from this run.
		UserManager.DistanceToAdd = (UserManager.LastDistance > 0);

		string sGoTo = "AllTextsScreen";

		SaveScore();

		if ( ChallengeData != null )
			ChallengeData.Complete( this );

		// Stays on AllTextsScreen if that is the current screen; otherwise goes to EndGameScreen.
		ScreenManager.GetInstance()
                     .Go( (ScreenManager.GetInstance().GetScreenName() == sGoTo ?
                           sGoTo :
                           "EndGameScreen" ) );
    }

	public void SaveScore()
	{
        UserManager.CoinsToAdd = true;
        // WinGame calls this before ChallengeData.Complete, so Completed still shows the state
        // before this win. An already finished challenge pays CompletedReward.
        UserManager.LastReward = (ChallengeData == null) ? (int) Score :
                                     ChallengeData.Completed ? ChallengeData.CompletedReward :
                                 ChallengeData.Reward;
		UserManager.LastScore = (int)CurrentHeight;

		if ( ChallengeData != null && ChallengeData.Index == 0 )
		{
			// The tutorial challenge pays its Reward only until PLAYED_TUTORIAL has been stored.
			UserManager.LastReward = ( PlayerPrefs.GetInt("PLAYED_TUTORIAL") != 0 ) ? 0 : ChallengeData.Reward;
		}

		if ( PlayerPrefs.GetInt("MAX_SCORE", 0) < UserManager.LastScore )
		{
			PlayerPrefs.SetInt("MAX_SCORE", UserManager.LastScore);
	    }

        if ( ChallengeData == null )
        {
            AchievementManager.GetInstance().Track("GAMES_PLAYED", 1, AchievementManager.TargetType.Increment);
        }

        // Submit high score on Google Play
        if (Social.localUser.authenticated)
        {
            Social.ReportScore(UserManager.LastScore, "YOUR_LEADERBOARD_ID", null);
        } // if

        // A zero score leaves before achievement tracking and PublishScore.
        if ( UserManager.LastScore == 0 )
        {
            return;
        }

        AchievementManager.GetInstance().Track("SCORE_CURRENT", UserManager.LastScore, AchievementManager.TargetType.Overwrite);

        // SCORE_HIGH must be read before the update below, or a new best could never be seen as
        // higher.
        if ( AchievementManager.GetInstance().Get("SCORE_HIGH") < UserManager.LastScore )
        {
            AchievementManager.GetInstance().Track("SCORE_CONSECUTIVE_HIGH", 1, AchievementManager.TargetType.Increment);
		}

        AchievementManager.GetInstance().Track("SCORE_HIGH", UserManager.LastScore, AchievementManager.TargetType.IfLarger);

        if ( AchievementManager.GetInstance().Get("PW_BOUGHT_GAME") <= 0 )
        {
            AchievementManager.GetInstance().Track("SCORE_HIGH_NOPOWERUPS", UserManager.LastScore, AchievementManager.TargetType.IfLarger);
        }

        MultiplayerManager.GetInstance().PublishScore();

	}

	// Update is called once per frame
	public void Update ()
	{
		// While a popup shows, nothing moves: no overlay timer, no input and no climb.
		if (PopupManager.IsShowing())
		{
			return;
		}

		if ( !MarketingManager.GetInstance().IsOverlayShowing() )
		{
			// The clamp lets the counter fall by at most 1 per frame. At 30 fps, 0.033 × 60 ≈ 2 is
			// clamped to 1.
			m_fOverlayCounter -= Mathf.Clamp01( Time.smoothDeltaTime * 60f );

			if ( m_fOverlayCounter < 0 )
			{
				MarketingManager.GetInstance().ShowOverlay();

				m_fOverlayCounter = OVERLAY_DELAY;
			}
		}

		if ( TutorialMode )
		{
			int nDistance = RollingBackground.GetInstance().GetDistance();
			// Starts a 20-frame countdown once the first element's height is reached; at 2 it
			// slows time to 0.05 and waits for a tap, once per game.
			if ( (nDistance == FirstElementHeight) && m_nTutorialCountdown == 0)
			{
				m_nTutorialCountdown = 20;
				
				m_bTutorialStarted = true;
			}

			if ( m_nTutorialCountdown > 2 )
			{
				m_nTutorialCountdown--;
			}
			else if ( m_nTutorialCountdown > 0 )
			{
				// timeScale stays at 0.05 until a touch calls CompleteTutorial, which sets it back
				// to 1.
				FirstElementText.text = "TAP!";
				Time.timeScale = 0.05f;
			}
		}

		if (BlockInputDuration > 0)
		{ 
			BlockInputDuration--;
		
			return;
		}

		// Only the first touch is read, and any phase starts a jump. A held finger jumps again as
		// soon as the block runs out.
		if (Input.touches.Length > 0)
		{
			TouchInProgress = true;

			Touch TheTouch = Input.touches[0];

			if (TheTouch.phase == TouchPhase.Stationary)
			{
				m_nTouchCounter++;
			}

			PoopyScript.SetJumping(true, Poopy.MAX_JUMP_AMPLITUDE);

			// MAX_JUMP_AMPLITUDE is truncated to whole frames of blocked input.
			MainLogic.BlockInput((int) Poopy.MAX_JUMP_AMPLITUDE);

			SoundManager.GetInstance().PlaySound("jump", false);
			
			// A tap before the countdown has started still jumps but does not end the tutorial.
			if ( m_bTutorialStarted && TutorialMode )
			{
				CompleteTutorial();
			}

			TouchInProgress = false;
			m_nTouchCounter = 0;

			m_nTapCounter++;
            
		}

		if (m_nTapCounter >= 3)
		{
			IncreasingYSpeed *= 1.05f;
			m_nTapCounter = 0;
		}

		// The background scrolls at the same rate the height grows.
		RollingBackground.Speed = new Vector3(0, IncreasingYSpeed * Time.timeScale);
		// Height and Score scale with timeScale so the tutorial slowdown also slows the climb.
		CurrentHeight += IncreasingYSpeed * Time.timeScale;
		Score += IncreasingYSpeed * 10f * Time.timeScale;

	}

	/// <summary>
	/// Replaces any block still running; it does not add to it.
	/// </summary>
	public static void BlockInput(int duration)
	{
		BlockInputDuration = duration;
	}
	
	private void CompleteTutorial()
	{
		Time.timeScale = 1f;
		TutorialMode = false;
		
		// TutorialMode was just cleared, so this makes the purchase overlay visible.
		OverlayManager.GetInstance().SetVisible(!TutorialMode, "PurchaseOverlay");

        RollingBackground.ShowMeter = true;
		
		PlayerPrefs.SetInt("PLAYED_TUTORIAL", 1);
	}

}
