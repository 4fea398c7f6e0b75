/*
 * Scrolls a column of background tiles upward, spawning a new tile below the lowest one and
 * destroying tiles that rise above the screen, with a height ruler riding on each tile. Start lays
 * out twelve tiles 3.5 units apart. Each Update then spawns a tile if needed and moves every tile
 * by the shared static Speed. Once the Poopy component is found on MainLogic.PoopyObject, that
 * same speed also drives its wobble or animation. Every spawn advances a counter by two, which
 * numbers the rulers and feeds GetDistance.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class RollingBackground : MonoBehaviour {

	/// <summary>
	/// Static, so it outlives this component; the y part is added to every tile each frame and also
	/// sets the Poopy wobble size and animation rate.
	/// </summary>
	public static Vector3 Speed = new Vector3(0, 0.01f, 0);
	public static Vector3 RollBackPosition = new Vector3(0, -1, 0);
	public static bool ShowMeter = false;

    public GameObject TemplateBackground;//Hintergrund mit schwarzem Hintergrund an sich
    public RullerElement Ruller;
    public Sprite[] Backgrounds;
	List<GameObject> m_arrBackgrounds; //Alle Hintergrundelemente
	List<RullerElement> m_arrRullers; //Alle Meterelemente

	private float m_fRullerWidth = 0.15f; //Breite der Meterelemente

	private static Vector3 ORIGINAL_POSITION = new Vector3(0, -8, 0);
	private static Vector3 ORIGINAL_POSITION_FIRST = new Vector3(0, -1, 0);

    private const float MAX_Y = 12f;
    private const float MIN_Y = -8f;
    private const float OBJECT_DISTANCE = 3.5f;
    private const float POOPY_NORMAL_SCALE = .22f;
    private const float POOPY_WOBBLE_FREQUENCY = 10f;
    private const int LAST_LEVEL_OFFSET = 7;
    private const int NEXT_LEVEL_OFFSET = 10;

    /// <summary>
    /// Counts spawns since Start; spawns numbered below LAST_LEVEL_OFFSET pick the previous
    /// challenge colour.
    /// </summary>
    private int m_nSpawnCount;
	/// <summary>
	/// Rises by two per spawned tile; a tile's ruler reads this value minus 12, and GetDistance
	/// subtracts 16.
	/// </summary>
	private int m_nRullerCounter;
	private float m_fRightScreenEdge; //Rechtes Ende des Bildschirms

    private Poopy m_PoopyScript;
    private bool m_bScriptInitialized;
    /// <summary>
    /// Added to Speed.y for Animate; it is 0.1 when the skin sets CONSTANT_ANIMATION, so the
    /// animation keeps running even when Speed.y is zero.
    /// </summary>
    private float m_fSpeedOffset = 0;

	private static RollingBackground instance;

	public void Awake() {
		// In a challenge the counter starts at its StartingPoint, or at the current height when
		// MainLogic.Reset is false, so ruler numbers continue from there.
		if (MainLogic.ChallengeData != null) {
            m_nRullerCounter = MainLogic.ChallengeData.StartingPoint;
            if (!MainLogic.Reset)
            {
                m_nRullerCounter = (int) MainLogic.CurrentHeight;
            }
		}

        if (SkinManager.IsLoaded()) {
            // bool.Parse throws unless the skin value reads true or false.
            if (bool.Parse(SkinManager.GetVar("CONSTANT_ANIMATION")))
            {
                m_fSpeedOffset = 0.1f;
            }

            Backgrounds = SkinManager.GetAllSprites("background").ToArray();
        }

		instance = this;
    }

	//Liste initialisieren, rechten Rand bekommen und ersten 12 Bildobjekte an die Liste anfügen
	public void Start() {
		m_arrBackgrounds = new List<GameObject>();
		m_arrRullers = new List<RullerElement>();
		m_fRightScreenEdge = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, 0, 0)).x;
		// i runs from 6 down to -5, giving twelve tiles at y = -1 + 3.5*i, from 20 down to -18.5,
		// so the list is ordered top to bottom and its last entry is the lowest tile.
		for(int i = 6; i > -6; i--) {
			Vector3 objPos = new Vector3(ORIGINAL_POSITION_FIRST.x, ORIGINAL_POSITION_FIRST.y + OBJECT_DISTANCE*i, ORIGINAL_POSITION_FIRST.z);
			SpawnBackground(objPos);
		}
	}

	public void OnDestroy() {
		// Speed is static, so it is zeroed here and does not carry into the next scene.
		Speed = Vector3.zero;
	}

	public void Update() {

        // While a popup shows, tiles neither spawn nor move.
        if (PopupManager.IsShowing())
        {
            return;
        }

		//Neuen Hintergrund spawnen, wenn der letzte Hintergrund am Anfang eines Übergangs ist
		float distance = m_arrBackgrounds[m_arrBackgrounds.Count-1].transform.position.y - MIN_Y - OBJECT_DISTANCE;
		// distance is the lowest tile's y plus 4.5, so once that tile climbs above -4.5 a new one
		// is placed at -8 + distance, exactly 3.5 below it; for example, a lowest tile at -4.4
		// gives distance 0.1 and a new tile at -7.9.
		if(m_arrBackgrounds.Count == 0 || distance > 0) {
			Vector3 objPos = new Vector3(ORIGINAL_POSITION.x, ORIGINAL_POSITION.y + distance, ORIGINAL_POSITION.z);
			SpawnBackground(objPos);
		}

		MoveBackground();

        if (MainLogic.PoopyObject == null)
        {
            return;
        }

        // The Poopy component is looked up each frame until found and then cached; MoveBackground
        // only scales or animates once it is set.
        if (!m_bScriptInitialized && MainLogic.PoopyObject.GetComponent<Poopy>() != null)
        {
            m_PoopyScript = MainLogic.PoopyObject.GetComponent<Poopy>();
            m_bScriptInitialized = true;
        }
	}

	//Geht auf jeden Hintergrund in der Liste zu und bewegt ihn
	public void RollBack() {
		foreach(GameObject obj in m_arrBackgrounds) {
			obj.transform.position += RollBackPosition;
		}
	}

	//Spawnt einen neuen Hintergrund
	private void SpawnBackground(Vector3 position) {
		m_nSpawnCount += 1;
		m_nRullerCounter += 2;
		GameObject bkgInst = (GameObject) Instantiate(TemplateBackground, position, Quaternion.identity);
        SpriteRenderer backgroundRenderer = bkgInst.GetComponent<SpriteRenderer>();
		m_arrBackgrounds.Add (bkgInst);

        if (Backgrounds != null && Backgrounds.Length > 0)
        {
            // A random skin sprite is picked per tile; with no sprites the template's own sprite
            // stays.
            backgroundRenderer.sprite = Backgrounds[Random.Range(0, Backgrounds.Length)];
            backgroundRenderer.sortingOrder = -10;
        }


		// The ruler sits one ruler width inside the right screen edge and is parented to its tile,
		// so it moves and is destroyed with it.
		Vector3 rullerPos = new Vector3(m_fRightScreenEdge - m_fRullerWidth, position.y, position.z - 0.2f);

        if (Ruller != null)
        {
            RullerElement newRuller = (RullerElement) Instantiate(Ruller, rullerPos, Quaternion.identity);
            // For example, the first spawn without a challenge raises the counter to 2, so this
            // ruler shows -10 as "-".
            newRuller.SetMeter(m_nRullerCounter - 12);
            newRuller.transform.parent = bkgInst.transform;
            m_arrRullers.Add(newRuller);

            if (newRuller.Meter1.text != null && !newRuller.Meter1.text.Equals(string.Empty) && !newRuller.Meter1.text.Equals("-"))
            {
                int height = int.Parse(newRuller.Meter1.text);
                // The label within one metre of MainLogic.FirstElementHeight is handed to
                // MainLogic; if several match, the latest spawn wins.
                if (height >= MainLogic.FirstElementHeight - 1 && height <= MainLogic.FirstElementHeight + 1)
                {
                    MainLogic.FirstElementText = newRuller.Meter1;
                }
				
                if (height % 100 == 0)
                {
                    // Every hundredth metre shows a level instead: 0 reads Level 1 and 200 reads
                    // Level 3.
                    newRuller.Meter1.text = "Level " + ((height / 100) + 1);
                }
            }
        }

		ResetHeights();

        if (MainLogic.ChallengeData != null)
        {
            // The previous colour is picked for early spawns and the next colour when the current
            // height is within ten of EndPoint.
            Color newColor = ConstantManager.BK_COLORS[MainLogic.ChallengeData.BackgroundColor];

            if (m_nSpawnCount < LAST_LEVEL_OFFSET)
            {
                newColor = ConstantManager.BK_COLORS[MainLogic.ChallengeData.PrevColor];
            }

            if (MainLogic.CurrentHeight > (MainLogic.ChallengeData.EndPoint - NEXT_LEVEL_OFFSET))
            {
                newColor = ConstantManager.BK_COLORS[MainLogic.ChallengeData.NextColor];
            }

            newColor = Color.white;

            backgroundRenderer.color = newColor;
        }
        else
        {
            backgroundRenderer.color = Color.white;
        }
	}

	private void ResetHeights() {
		// Tiles get z 0, -0.1, -0.2 and so on in list order, so each newer, lower tile has a
		// smaller z than older ones.
		float z = 0;
		foreach(GameObject bkg in m_arrBackgrounds) {
			bkg.transform.position = new Vector3(bkg.transform.position.x, bkg.transform.position.y, z);
			z -= 0.1f;
		}
	}

	//Schiebt alle Hintergründe um Speed nach oben, wenn ein Hintergrund oberhalb des Bildschirms ist -> Zerstöre ihn
	private void MoveBackground() {
		// Tiles past MAX_Y are collected first and removed after the loop, because the list cannot
		// change while it is enumerated.
		List<GameObject> arrRemove = new List<GameObject>();
		foreach(GameObject bkgrd in m_arrBackgrounds) {
			if(bkgrd.transform.position.y > MAX_Y) {
				arrRemove.Add(bkgrd);
			}
			// Movement is per frame and scaled by Time.timeScale rather than frame time, so a
			// timeScale of 0 freezes it.
			bkgrd.transform.position += Speed * Time.timeScale;
		}
		foreach(GameObject rm in arrRemove) {
			m_arrBackgrounds.Remove(rm);
			Destroy(rm);
		}

        if (m_PoopyScript == null || m_PoopyScript.IsFalling())
        {
            return;
        }

        if (m_PoopyScript.AnimationType == Poopy.Animation.Wobble)
        {
            bool wiggle = !m_PoopyScript.IsFloating() && !m_PoopyScript.IsDying();
            // The amplitude is 0.02 during a touch, otherwise Speed.y clamped to 0..0.05; while
            // MainLogic.IsFalling the base is the current scale, otherwise 0.22.
            float animationScale = MainLogic.TouchInProgress ? .02f : Mathf.Clamp(Speed.y, 0, .05f);
            float normalXScale = MainLogic.IsFalling ? MainLogic.PoopyObject.transform.localScale.x : POOPY_NORMAL_SCALE;
            float normalYScale = MainLogic.IsFalling ? MainLogic.PoopyObject.transform.localScale.y : POOPY_NORMAL_SCALE;
            // x follows the cosine and y the sine of the same angle, a quarter turn apart; for
            // example, Speed.y 0.01 without a touch swings both axes between 0.21 and 0.23 about
            // every 0.63 seconds.
            float xScale = normalXScale + (wiggle ? animationScale * Mathf.Cos(POOPY_WOBBLE_FREQUENCY * Time.time + 5 * Speed.y) : (animationScale * Mathf.Cos(POOPY_WOBBLE_FREQUENCY * Time.time + Speed.y)));
            float yScale = normalYScale + (wiggle ? animationScale * Mathf.Sin(POOPY_WOBBLE_FREQUENCY * Time.time + 5 * Speed.y) : (animationScale * Mathf.Sin(POOPY_WOBBLE_FREQUENCY * Time.time + Speed.y)));

            m_PoopyScript.transform.localScale = new Vector3(xScale, yScale, 1f) ;
        }
        else if (m_PoopyScript.AnimationType == Poopy.Animation.Animate)
        {
            m_PoopyScript.Animate(m_fSpeedOffset + Speed.y);
        }
	}

	//Gibt den echten Meter im Spiel zurück
	public int GetDistance() {
		// This is four below the newest ruler's Meter1 value; right after Start without a
		// challenge it is 8.
		return m_nRullerCounter - 16;
	}

    public void RefreshVars()
    {
        m_fSpeedOffset = 0;
        // Only tiles spawned after this call use the newly read sprites.
        if (bool.Parse(SkinManager.GetVar("CONSTANT_ANIMATION")))
        {
            m_fSpeedOffset = 0.1f;
        }

        Backgrounds = SkinManager.GetAllSprites("background").ToArray();
    }

	/// <summary>
	/// Returns the component that ran Awake most recently, or null before any has.
	/// </summary>
	public static RollingBackground GetInstance() {
		return instance;
	}
}
