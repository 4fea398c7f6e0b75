/*
 * Drives the player ball of a scrolling game. Unity calls Awake first, which loads skin settings
 * and sprites, then Start, which prepares the message text and the starting state. Each Update
 * then runs the walk, death and jump animations, the message tween, the red flash, floating,
 * falling into a ditch and invincibility. The trigger callbacks sort each touched LevelElement
 * into a jump, a coin pickup, a landing, a fall or a crash. A crash ends in LoseGame and the
 * game-over popup, whose buttons lead to CollisionFailed or CollisionSaved. Game-wide state lives
 * in static MainLogic, RollingBackground.Speed and UserManager fields.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using SmartLocalization;
using System.Linq;

public class Poopy : MonoBehaviour
{
    /// <summary>
    /// Update reads only Auto, which plays one walk cycle at random moments.
    /// </summary>
    public enum Animation
    {
        Wobble,
        Animate,
        Auto,
        None
    }
    private const float START_SCALE = 1.0f;
    /// <summary>
    /// 1500; together with JUMP_ANGLE it gives s_fJumpAngle, which turns scroll speed into jump
    /// height.
    /// </summary>
    private const float JUMP_UNIT = 30f * 50f;
    private const float JUMP_ANGLE = 40f;
    private const float ALPHA_OFFSET = 0.4f;
    /// <summary>
    /// Frame count shared by the die timer, input blocks, the red flash and the message tweens.
    /// </summary>
    private const int STANDARD_DURATION = 70;
    /// <summary>
    /// Scales how far the shadow drifts from the ball at the top of a jump.
    /// </summary>
    private const float SHADOW_DISTANCE = 0.3f;

    public GameObject Ball;
    public GameObject Shadow;

    public SpriteRenderer PoopySprite;
    public SpriteRenderer DeadPoopySprite;

    public SpriteRenderer PoopySpriteShadow;
    public SpriteRenderer DeadPoopySpriteShadow;

    public Color PoopyColor;

    public GameObject Message;

    public Animation AnimationType;

    public Sprite[] MoveAnimation;
    public Sprite[] DeadAnimation;
    public Sprite[] JumpAnimation;

    /// <summary>
    /// Captured in Start and restored after the ditch fall has shrunk the transform.
    /// </summary>
    private static Vector3 s_InitialScale;

    #region Jump
    private bool m_bFloating = false;
    /// <summary>
    /// Counts down from m_fAmplitude to zero in 60 fps frame units; the float ends below zero.
    /// </summary>
    private float m_fFloatCounter = 0f;
    private float m_fAmplitude = 0f;
    #endregion

    #region Invincibility
    /// <summary>
    /// Invincibility ends when either the 600-frame counter or the 12-unit scroll meter runs out.
    /// </summary>
    private bool m_bInvincible = false;
    private float m_fInvincibleCounter = 0f;
    private float m_fInvincibleMeter = 0f;
    #endregion

    #region Fall
    /// <summary>
    /// Resting y taken in Start; Update snaps the object back to x = 0 at this height unless it is
    /// dying.
    /// </summary>
    private float m_fHeight = 0f;

    private bool m_bFalling = false;
    /// <summary>
    /// Frames of shrinking at 0.95 per frame; 0.95^50 leaves about 0.077 of the scale.
    /// </summary>
    private float m_fFallDuration = 50f;
    /// <summary>
    /// Set when a fall finishes so LoseGame skips the "Ouch!" jump and goes straight to the popup.
    /// </summary>
    private bool m_bFell = false;

    private bool m_bLanding = false;

    private int m_nTimer = 0;
    #endregion

    #region Message
    /// <summary>
    /// Frames left of the red flash; while above zero, Update returns early after tinting.
    /// </summary>
    private int m_nRedFlashDuration = 0;
    private float m_fMessageTimer = 0f;
    private float m_fMessageDuration = 0f;

    private static float MESSAGE_SHOW_SCALE = 0.2f;
    private static float MESSAGE_HIDE_SCALE = 0.01f;

    private bool m_bMessageShow = false;
    /// <summary>
    /// Set by ShowMessage only in the first challenge; it keeps the show tween's message from being
    /// hidden automatically.
    /// </summary>
    private bool m_bTutorialMessageShow = false;

    private MeshRenderer MessageRenderer = null;
    #endregion

    #region Dying
    private bool m_bDying = false;
    private float m_fDieTimer = 0f;

    /// <summary>
    /// Float so that fractional DIE_ANIMATION_SPEED values step through frames over several
    /// updates.
    /// </summary>
    private float m_fDieSpriteIndex = 0;
    #endregion

    #region Animation vars
    private int m_nCurrentSpriteIndex = 0;
    private float m_fSpriteIndex = 0;
    /// <summary>
    /// Adds up walk speed to time the step sound apart from the sprite frames.
    /// </summary>
    private float m_fStepIndex = 0;

    private float m_fAnimationMultiplier = 1f;
    private float m_fJumpAnimationMultiplier = 1f;

    /// <summary>
    /// The first speed passed to Animate is kept as the jump animation speed for the object's life.
    /// </summary>
    private bool m_bJumpAnimationSpeedSet = false;
    private float m_fJumpAnimationSpeed = 1f;
    #endregion

    #region Coins
    /// <summary>
    /// Coin under the ball; DrawFloatingBall collects it, so coins are picked up only while
    /// floating.
    /// </summary>
    private LevelElement m_CoinObject = null;
    private int m_nCoinValue = ConstantManager.COIN_VALUE;
    #endregion

    /// <summary>
    /// A kicker already in this list does not start another float.
    /// </summary>
    private List<LevelElement> m_arrKickers;

    private float m_fDieAnimationMultiplier = 1f;

    private bool m_bAnimate = false;

    public static float MAX_JUMP_AMPLITUDE = 35f;
    private static Vector3 SHADOW_POSITION = new Vector3(0.1f, -0.07f, 0f);
    /// <summary>
    /// 1500 × sin 40° ≈ 964.2.
    /// </summary>
    private static float s_fJumpAngle = JUMP_UNIT * Mathf.Sin(JUMP_ANGLE * Mathf.PI / 180f);

    /// <summary>
    /// Skin variables override inspector values; Enum.Parse and the parse calls throw on text they
    /// cannot read.
    /// </summary>
    public void Awake()
    {
        if (SkinManager.HasVar("ANIMATION"))
        {
            AnimationType = (Animation)Enum.Parse(typeof(Animation), SkinManager.GetVar("ANIMATION"));
        }
        if (SkinManager.HasVar("ANIMATION_SPEED"))
        {
            // ANIMATION_SPEED drives both the walk and the jump multipliers.
            m_fAnimationMultiplier = m_fJumpAnimationMultiplier =
                 float.Parse(SkinManager.GetVar("ANIMATION_SPEED"), NumberStyles.Float, CultureInfo.InvariantCulture);
        }
        if (SkinManager.HasVar("DIE_ANIMATION_SPEED"))
        {
            m_fDieAnimationMultiplier = float.Parse(SkinManager.GetVar("DIE_ANIMATION_SPEED"), NumberStyles.Float, CultureInfo.InvariantCulture);
        }
        if (SkinManager.HasVar("COIN_VALUE"))
        {
            m_nCoinValue = Int32.Parse(SkinManager.GetVar("COIN_VALUE"));
        }

        DeadAnimation = SkinManager.GetAllSprites("anim_die").ToArray();
        MoveAnimation = SkinManager.GetAllSprites("anim_walk").ToArray();
        JumpAnimation = SkinManager.GetAllSprites("anim_jump").ToArray();

        // Needs at least one walk sprite, since index 0 is read.
        PoopySprite.sprite = PoopySpriteShadow.sprite = MoveAnimation[m_nCurrentSpriteIndex];

    }

    public void Start()
    {
        MessageRenderer = Message.GetComponent<MeshRenderer>();
        Message.GetComponent<TextMesh>().text = string.Empty;
        // Puts the message text above other sprites.
        MessageRenderer.sortingOrder = 805;
        HideMessage();

        m_fHeight = transform.position.y;

        // Set when the player went to the coin shop from the game-over popup. m_fDieTimer is still
        // 0 here, so LoseGame goes straight to the popup; SetDead(false) below then clears the
        // dead state LoseGame set.
        if (MainLogic.ShowSaveMe)
        {
            LoseGame();
            MainLogic.ShowSaveMe = false;
        }

        PoopyColor = PoopySprite.color = Color.white;

        m_arrKickers = new List<LevelElement>();

        if (DebugManager.Get<bool>("GodMode") || ConstantManager.GOD_MODE) {
            SetInvincible(true);
        }

        s_InitialScale = transform.localScale;

        SetDead(false);

        m_fDieTimer = STANDARD_DURATION;
        m_fDieSpriteIndex = 0f;
    }

    /// <summary>
    /// While floating, it steps through the jump sprites and holds the last one. Otherwise it steps
    /// through the walk sprites, wraps to frame 0 and clears m_bAnimate, ending an Auto cycle.
    /// </summary>
    public void Animate(float speed)
    {
        if (!m_bJumpAnimationSpeedSet)
        {
            m_fJumpAnimationSpeed = speed;
            m_bJumpAnimationSpeedSet = true;
        }

        if (m_bFloating)
        {
            m_fSpriteIndex += m_fJumpAnimationSpeed*m_fJumpAnimationMultiplier;
            if (m_fSpriteIndex < JumpAnimation.Length && (int) m_fSpriteIndex != m_nCurrentSpriteIndex)
            {
                m_nCurrentSpriteIndex = (int) m_fSpriteIndex;
                PoopySpriteShadow.sprite = PoopySprite.sprite = JumpAnimation[m_nCurrentSpriteIndex];
            }

            return;
        }

        m_fStepIndex += speed;

        // At 0.05 per call the step sound plays about every 23 calls.
        if (m_fStepIndex > 1.1f)
        {
            SoundManager.GetInstance().PlaySound("scroll");
            m_fStepIndex = 0f;
        }

        m_fSpriteIndex += speed * m_fAnimationMultiplier;

        if (m_fSpriteIndex >= MoveAnimation.Length)
        {
            m_fSpriteIndex = 0f;
            m_bAnimate = false;
        }
        if ((int)m_fSpriteIndex != m_nCurrentSpriteIndex)
        {
            m_nCurrentSpriteIndex = (int)m_fSpriteIndex;
            PoopySpriteShadow.sprite = PoopySprite.sprite = MoveAnimation[m_nCurrentSpriteIndex];
        }
    }

    public void Update()
    {
        // Freezes all per-frame logic while a popup is open; this also stops the game-over popup
        // from being shown again every frame.
        if (PopupManager.IsShowing()) {
            return;
        }

        if (AnimationType == Animation.Auto)
        {
            if (m_bAnimate)
            {
                Animate(0.05f);
            }
            else
            {
                // About a 1% chance per frame to start a walk cycle.
                if (UnityEngine.Random.Range(0, 100) < 1)
                {
                    m_bAnimate = true;
                }
            }
        }

        if (m_bDying)
        {
            if (m_fDieTimer > 0)
            {
                // With a multiplier of 1 the death animation lasts 70 frames, and the sprite index
                // stops at the last frame.
                m_fDieTimer -= m_fDieAnimationMultiplier;

                DeadPoopySpriteShadow.sprite = 
                    DeadPoopySprite.sprite = DeadAnimation[(int)m_fDieSpriteIndex];

                if ((int)m_fDieSpriteIndex < DeadAnimation.Length - 1)
                {
                    m_fDieSpriteIndex += m_fDieAnimationMultiplier;
                }
            }
            else if (MainLogic.ChallengeData != null && MainLogic.ChallengeData.Index == 0)
            {
                SetDead(false);
                SetJumping(false, 0f);
                SetInvincible(true);

                ShowMessage("Try again!", 5);
                // Once the red flash is over, "Try again!" keeps its 350 frames instead of being
                // hidden below in this same frame.
                m_bTutorialMessageShow = m_nRedFlashDuration > 0;
                Message.GetComponent<TextMesh>().color = Color.white;

                m_bDying = false;
                m_fDieTimer = STANDARD_DURATION;
                m_fDieSpriteIndex = 0f;

                MainLogic.Roller.RollBack();
                MainLogic.CurrentHeight--;

                foreach (LevelElement elem in FindObjectsOfType(typeof(LevelElement))) {
                    elem.transform.position = new Vector3(elem.transform.position.x, elem.transform.position.y - 1, elem.transform.position.z);
                }
            }
            else
            {
                ShowSavemePopup();
            }
        }

        if (m_fMessageTimer < m_fMessageDuration)
        {
            // Advances by frames at 60 fps, at most 1 per update.
            m_fMessageTimer += Mathf.Clamp01(Time.smoothDeltaTime*60f);

            float from, to;
            AnimationManager.AnimationType type;

            if (m_bMessageShow)
            {
                from = MESSAGE_HIDE_SCALE;
                // The second value is the change from the start, so the show tween ends at 0.01 +
                // 0.19 = 0.2 and the hide tween at 0.2 − 0.19 = 0.01.
                to = MESSAGE_SHOW_SCALE - MESSAGE_HIDE_SCALE;
                type = AnimationManager.AnimationType.ElasticEaseO;
            }
            else
            {
                from = MESSAGE_SHOW_SCALE;
                to = MESSAGE_HIDE_SCALE - MESSAGE_SHOW_SCALE;
                type = AnimationManager.AnimationType.BackEaseI;
            }

            float scale = AnimationManager.Tween(m_fMessageTimer, from, to, m_fMessageDuration, type);
            Message.transform.localScale = new Vector3(scale, scale, 1f);
        }
        else if (m_bMessageShow && !m_bTutorialMessageShow)
        {
            HideMessage();

        }
        else
        {
            MessageRenderer.enabled = false;
        }

        if (m_nRedFlashDuration > 0)
        {
            // Red stays at 1 while green and blue swing with sin(0.2·n), so the ball and text
            // flash red.
            float d = (Mathf.Sin(0.2f*m_nRedFlashDuration));
            Color color = new Color(1f, d, d, 1f);

            TextMesh textMesh = Message.GetComponent<TextMesh>();
            PoopySprite.color = textMesh.color = color;

            m_nRedFlashDuration--;

            // Skips floating, falling, invincibility and position snapping until the flash ends.
            return;
        }

        if (m_bTutorialMessageShow) {
            Message.GetComponent<TextMesh>().color = Color.white;
            HideMessage();
        }

        if (m_bFloating)
        {
            // Dying also runs through here, because SetJumping(true, …) sets m_bFloating.
            DrawFloatingBall();
        }
        else if (!m_bDying)
        {
            m_bLanding = false;
            Ball.transform.localScale = Vector3.one*START_SCALE;
        }

        if (m_bFalling)
        {
            if (m_nTimer < m_fFallDuration)
            {
                m_nTimer++;
                transform.localScale = new Vector3(transform.localScale.x*0.95f, transform.localScale.y*0.95f, transform.localScale.z);
            }
            else
            {
                // m_bFalling must be cleared first, or LoseGame would return at once.
                MainLogic.IsFalling = m_bFalling = false;
                m_nTimer = 0;
                m_bFell = true;

                LoseGame();
            }
        }

        if (m_bInvincible)
        {
            m_fInvincibleCounter -= Mathf.Clamp01(Time.smoothDeltaTime*60f);
            // The scroll speed wears down the meter, so fast scrolling ends invincibility sooner.
            m_fInvincibleMeter -= RollingBackground.Speed.y;

            PoopySprite.color = new Color(PoopyColor.r, PoopyColor.g, PoopyColor.b, Mathf.PingPong(Time.time, 1f));

            if (m_fInvincibleCounter < 0 || m_fInvincibleMeter < 0)
            {
                // In god mode this re-arms invincibility instead of ending it.
                SetInvincible(DebugManager.Get<bool>("GodMode") || ConstantManager.GOD_MODE);
            }
        }
        else
        {
            PoopySprite.color = PoopyColor;
        }

        if (!m_bDying)
        {
            transform.position = new Vector3(0f, m_fHeight, transform.position.z);
            transform.rotation = Quaternion.identity;
        }
    }

    /// <summary>
    /// counter is the time since the jump began. value = c·(k/4)·(1 − c/A) is a parabola peaking at
    /// c = A/2. For A = 35, k = 0.2075 and the peak is 0.454, so the ball reaches 1.454 times its
    /// size.
    /// </summary>
    private void DrawFloatingBall()
    {
        m_fFloatCounter -= Mathf.Clamp01(Time.smoothDeltaTime*60f);

        float normalizedAmplitude = Mathf.Lerp(0.05f, 0.5f, m_fAmplitude/100f);
        float counter = m_fAmplitude - m_fFloatCounter;

        float value = counter*(normalizedAmplitude/4f)*(1f - counter/m_fAmplitude);
        Ball.transform.localScale = Vector3.one * (1f + value * START_SCALE);

        if (m_fFloatCounter < 0)
        {
            SetFloating(false);
            SetJumping(false, 0f);
            // Toggling the colliders makes Unity detect triggers the ball already overlaps once it
            // is back on the ground.
            ResetColliders();

            if (!m_bDying) {
                // A dying ball keeps the long input block set by SetDead.
                MainLogic.BlockInput(0);
            }
        }

        if (m_bLanding)
        {
            // After a slow-down, each frame cuts speed by 30% and the remaining float by 15%, so
            // the jump ends early.
            RollingBackground.Speed.y *= 0.7f;
            m_fFloatCounter -= m_fFloatCounter*0.15f;
        }

        // Rises from 0 to 1 at mid-jump and back to 0; for A = 35 the shadow's x moves out to 0.1
        // × 35 × 0.3 = 1.05.
        float mult = 1f - Mathf.Abs(2f * counter/m_fAmplitude - 1f);

        Shadow.transform.position = transform.position + new Vector3(
                                            Mathf.Lerp(SHADOW_POSITION.x,
                                                      SHADOW_POSITION.x * m_fAmplitude * SHADOW_DISTANCE, mult),
                                            Mathf.Lerp(SHADOW_POSITION.y,
                                                      SHADOW_POSITION.y * m_fAmplitude * SHADOW_DISTANCE, mult),
                                            SHADOW_POSITION.z);

        if (m_CoinObject != null)
        {
            Destroy(m_CoinObject.gameObject);
            UserManager.AddCoins(m_nCoinValue);
            SoundManager.GetInstance().PlaySound("coin");
        }
    }

    public void OnTriggerExit2D(Collider2D other) {
        // Elements are found through the parent of the collider that was hit.
        GameObject go = other.transform.parent.gameObject;

        if (go != null)
        {
            LevelElement elem = go.gameObject.GetComponent<LevelElement>();

            if (elem != null && elem.Type == LevelElement.ElementType.Coin)
            {
                m_CoinObject = null;
            }
        }
    }

    /// <summary>
    /// Invincibility ignores every trigger, coins and kickers included. Otherwise the order is:
    /// kicker, coin, a float that ignores all but slow-downs, a grounded slow-down, then a ditch.
    /// Everything left counts as a crash.
    /// </summary>
    public void OnTriggerEnter2D(Collider2D other)
    {
        if (m_bInvincible || other.gameObject == null) {
            SoundManager.GetInstance().PlaySound("slow");
            return;
        }

        GameObject go = other.transform.parent.gameObject;

        if (go != null)
        {
            LevelElement elem = go.gameObject.GetComponent<LevelElement>();
            if (elem != null && elem.Type == LevelElement.ElementType.StaticKicker)
            {
                if (!m_arrKickers.Contains(elem)) {
                    m_arrKickers.Add(elem);
                    SetFloating(true);
                    MainLogic.BlockInput(STANDARD_DURATION);
                }

                SoundManager.GetInstance().PlaySound("jump");
                ShowMessage("Wheeeeee!");

                return;
            }
            else if (elem != null && elem.Type == LevelElement.ElementType.Coin)
            {
                m_CoinObject = elem;

                return;
            }

            if (m_bFloating)
            {
                if (elem != null && elem.Type == LevelElement.ElementType.SlowDown) {
                    SoundManager.GetInstance().PlaySound("slow");
                    m_bLanding = true;
                }

                return;
            }

            if (elem != null && elem.Type == LevelElement.ElementType.SlowDown)
            {
                return;
            } 

            // A ditch also reaches the crash code below. Outside the first challenge, LoseGame
            // returns at once while m_bFalling is set, so the game over waits for the shrink to
            // finish.
            if (elem != null && elem.Type == LevelElement.ElementType.Ditch)
            {
                MainLogic.IsFalling = m_bFalling = true;
                MainLogic.BlockInput(50);
                SetColliders(false);
            }
        }

        if (m_bDying) {
            return;
        }

        SoundManager.GetInstance().PlaySound("collision");
        RollingBackground.Speed.y *= 0.1f;

        // The first challenge stops the scroll and flashes instead of ending the game.
        if (MainLogic.ChallengeData != null && MainLogic.ChallengeData.Index == 0) {
            RollingBackground.Speed.y = 0f;

            Handheld.Vibrate();

            SetWrongAction();
        } else {
            LoseGame();
        }
    }

    /// <summary>
    /// Both a crash and the end of a fall lead here.
    /// </summary>
    private void LoseGame() {
        if (m_bFalling) {
            return;
        }

        if (!m_bFell)
        {
            ShowMessage("Ouch!");

            SetDead(true);
            SetJumping(true, MAX_JUMP_AMPLITUDE*0.5f);

            Handheld.Vibrate();

            transform.localScale = s_InitialScale;
        }

        // In a challenge, only the distance past the challenge's starting point counts, and only
        // what an earlier game over of this run (before a continue or the coin shop) did not add.
        int distance = Mathf.FloorToInt(MainLogic.ChallengeData == null ?
                                        MainLogic.CurrentHeight :
                                        MainLogic.CurrentHeight - MainLogic.ChallengeData.StartingPoint) - MainLogic.CountedDistance;

        // Example: no challenge, CurrentHeight 120.7 and CountedDistance 100 add 20. A second call
        // at the same height adds nothing.
        if (distance > 0) {
            UserManager.LastDistance += distance;
            MainLogic.CountedDistance += distance;
        }

        UserManager.DistanceToAdd = UserManager.LastDistance > 0;
        UserManager.CoinsToAdd = false;

        // A crash normally waits for the death animation, and Update opens the popup when the
        // timer runs out. The die timer is already at 0 only in the call from Start, when
        // returning from the coin shop.
        if (m_fDieTimer <= 0f || m_bFell)
        {
            m_bFell = false;

            ResetColliders();
            SetColliders(true);

            ShowSavemePopup();
        }

        AchievementManager.GetInstance().Track("SCROLLED_DISTANCE",
                                               (int) MainLogic.CurrentHeight,
                                               AchievementManager.TargetType.IfLarger);
    }

    private void CollisionSaved()
    {
        // If the player cannot afford the continue, cancel ends the game and fn sends them to the
        // coin shop. ShowSaveMe then reopens the game over there when the scene starts.
        PopupManager.PopupCallback cancel = CollisionFailed;

        PopupManager.PopupCallback fn = delegate()
        {
            MainLogic.Reset = false;
            MainLogic.ShowSaveMe = true;
            ScreenManager.GetInstance().Go("CoinCarousel");
        };

        // On purchase the ball revives in place, invincible, with the die timer and both scales
        // reset.
        if (UserManager.CheckCanBuyWithPopup(ConstantManager.COINS_SAVEME, cancel, fn, true)) {
            UserManager.Buy(ConstantManager.COINS_SAVEME);

            AchievementManager.GetInstance().Track("SAVE_ME", 1, AchievementManager.TargetType.Increment);

            OverlayManager.GetInstance().SetVisible(true, "PurchaseOverlay");

            SetInvincible(true);
            SetDead(false);

            m_fDieTimer = STANDARD_DURATION;
            m_fDieSpriteIndex = 0f;

            Ball.transform.localScale = Vector3.one*START_SCALE;
            transform.localScale = s_InitialScale;
        }

        // Cleared whatever the purchase outcome.
        MainLogic.WaitingForPayment = false;
    }

    private void ShowSavemePopup()
    {
        MarketingManager manager = MarketingManager.GetInstance();
        List<MarketingManager.MarketingAdType> adTypes = new List<MarketingManager.MarketingAdType>();

        // An interstitial ad is requested before the popup opens.
        adTypes.Add(MarketingManager.MarketingAdType.Mobilecore);

        manager.ShowInterstitial(null, adTypes);

        if (MainLogic.ChallengeData == null)
        {
            PopupManager.Show("TXT_TITLE_POPUP_GAME_OVER",
                              new object[] {string.Empty,
                                            LocalizationExtension.NL("$c|" + ConstantManager.COINS_SAVEME),
                                            "TXT_POPUP_CONTINUE"},
                              new string[] {"NO",
                                            LocalizationExtension.NL("$c|" + ConstantManager.COINS_SAVEME)},
                              new PopupManager.PopupCallback[] {CollisionFailed, CollisionSaved}, 0,
                              MainLogic.WaitingForPayment ? PopupManager.PopupType.ChoicesAndMessage :
                                                            PopupManager.PopupType.SideButtonsAndMessage);
        }
        else
        {
            // In a challenge, "NO" skips CollisionFailed, so LastScore is not set and CoinsToAdd
            // stays false as LoseGame left it.
            PopupManager.PopupCallback cancel = () => {
                ScreenManager.GetInstance().Go("EndGameScreen");
            };

            PopupManager.Show("TXT_TITLE_POPUP_GAME_OVER",
                              new object[] {string.Empty,
                                            LocalizationExtension.NL("$c|" + ConstantManager.COINS_SAVEME),
                                            "TXT_POPUP_CONTINUE"},
                              new string[] {"NO",
                                            LocalizationExtension.NL("$c|" + ConstantManager.COINS_SAVEME)},
                              new PopupManager.PopupCallback[] {cancel, CollisionSaved}, 0,
                              MainLogic.WaitingForPayment ? PopupManager.PopupType.ChoicesAndMessage :
                                                            PopupManager.PopupType.SideButtonsAndMessage);
        }
    }

    private void CollisionFailed()
    {
        UserManager.LastScore = MainLogic.Roller.GetDistance();
        // Only challenge runs add coins on the end screen.
        UserManager.CoinsToAdd = MainLogic.ChallengeData != null;

        MainLogic.WaitingForPayment = false;

        ScreenManager.GetInstance().Go("EndGameScreen");
    }

    private void SetInvincible(bool enabled)
    {
        m_bInvincible = enabled;

        if (m_bInvincible)
        {
            // 600 frames, about 10 s at 60 fps, or 12 units of scroll, whichever runs out first.
            m_fInvincibleCounter = 600;
            m_fInvincibleMeter = 12f;
        }
        else
        {
            PoopySprite.color = PoopyColor;
        }

        // This object's box colliders are off while invincible.
        foreach (BoxCollider2D collider in GetComponents<BoxCollider2D>())
        {
            collider.enabled = !enabled;
        }
    }

    private void SetWrongAction()
    {
        MainLogic.BlockInput(STANDARD_DURATION);
        ShowMessage("Ouch!");

        m_bDying = true;
        // Update's red flash and the death animation run together, and Update revives the ball
        // once the timer ends.
        m_nRedFlashDuration = STANDARD_DURATION;

        SetDead(true);
        SetJumping(true, MAX_JUMP_AMPLITUDE*0.5f);

        Handheld.Vibrate();

        transform.localScale = s_InitialScale;
    }

    private void ResetColliders()
    {
        foreach (BoxCollider2D collider in GetComponents<BoxCollider2D>())
        {
            // Off then on in the same frame, so Unity detects current overlaps again.
            collider.enabled = !collider.enabled;
            collider.enabled = !collider.enabled;
        }
    }

    private void SetColliders(bool enabled)
    {
        foreach (BoxCollider2D collider in GetComponents<BoxCollider2D>())
        {
            collider.enabled = enabled;
        }
    }

    private void SetDead(bool dead)
    {
        if (dead) {
            // SetDead(false) passes 0 to lift this block.
            MainLogic.BlockInput(7000000);
        } else {
            MainLogic.BlockInput(0);
        }

        m_bDying = dead;
        PoopySprite.enabled = PoopySpriteShadow.enabled = !dead;
        DeadPoopySprite.enabled = DeadPoopySpriteShadow.enabled = dead;
    }

    public void SetFloating(bool enabled)
    {
        m_bFloating = enabled;

        if (m_bFloating)
        {
            // Example: speed 0.15 gives 0.0225 × 964.2 ≈ 21.7. Speed 0.2 gives 38.6, clamped to
            // 35.
            float amplitude = RollingBackground.Speed.y*RollingBackground.Speed.y*s_fJumpAngle;
            m_fAmplitude = Mathf.Clamp(amplitude, 1f, MAX_JUMP_AMPLITUDE);
            m_fFloatCounter = m_fAmplitude;
        }
    }

    public void SetJumping(bool enabled, float amplitude)
    {
        // The sprite index is reset so the jump animation starts at its first frame. Crashes use
        // half of MAX_JUMP_AMPLITUDE, 17.5.
        m_bFloating = enabled;
        m_fSpriteIndex = 0;
        m_nCurrentSpriteIndex = 0;
        m_fAmplitude = amplitude;
        m_fFloatCounter = m_fAmplitude;
    }

    public void ShowMessage(string text)
    {
        ShowMessage(text, 1);
    }

    public void ShowMessage(string text, int multiplier)
    {
        m_bMessageShow = true;

        if (MainLogic.ChallengeData != null && MainLogic.ChallengeData.Index == 0) {
            m_bTutorialMessageShow = true;
        }

        // The multiplier stretches the show tween; 5 gives 350 frames.
        m_fMessageDuration = STANDARD_DURATION*multiplier;
        m_fMessageTimer = 0f;
        // Starts small so the elastic show tween can grow it.
        Message.transform.localScale = new Vector3(MESSAGE_HIDE_SCALE, MESSAGE_HIDE_SCALE, 1f);
        Message.GetComponent<TextMesh>().text = text;
        MessageRenderer.enabled = true;
    }

    public void HideMessage()
    {
        m_bMessageShow = false;
        m_bTutorialMessageShow = false;
        m_fMessageDuration = STANDARD_DURATION;
        m_fMessageTimer = 0f;
        // Starts the 70-frame hide tween at full size. The renderer stays on until Update sees the
        // tween finish.
        Message.transform.localScale = new Vector3(MESSAGE_SHOW_SCALE, MESSAGE_SHOW_SCALE, 1f);
    }

    public bool IsFloating()
    {
        return m_bFloating;
    }

    public bool IsFalling()
    {
        return m_bFalling;
    }

    public bool IsDying() {
        return m_bDying;
    }
}
