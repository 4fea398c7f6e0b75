// The host: does Unity's part for the game's scripts and no more. It builds the game scene in code as
// Unity would load it, runs frames, hands on touches, contacts and popup presses, and, in the place of the
// game's other screens and level script, sets the challenge, the first element's height and the skin. It
// reads one command a line and prints after each what a player would see and hear.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Host
{
    /// <summary>
    /// Screens whose load builds the game scene; Build leaves any other screen empty, and Show then
    /// prints the end-of-game values instead.
    /// </summary>
    public static readonly string[] GAME_SCREENS = { "GameScreen", "AllTextsScreen" };

    /// <summary>
    /// The word after "hit" picks the element type; "rock" maps to null, so Hit makes an object
    /// without a LevelElement, and a word not listed here makes the command unknown.
    /// </summary>
    private static readonly Dictionary<string, LevelElement.ElementType?> ELEMENTS = new Dictionary<string, LevelElement.ElementType?>
    {
        { "kicker", LevelElement.ElementType.StaticKicker },
        { "coin", LevelElement.ElementType.Coin },
        { "slowdown", LevelElement.ElementType.SlowDown },
        { "ditch", LevelElement.ElementType.Ditch },
        { "rock", null }
    };

    /// <summary>
    /// Set again on each build of the game scene, so they always point at the current scene's
    /// objects.
    /// </summary>
    public MainLogic Logic;
    public Poopy Poopy;
    public PurchaseOverlay Overlay;
    public GameObject Logo;
    /// <summary>
    /// The collider of the element last hit, which "leave" reports the end of contact with; it
    /// stays null until the first "hit".
    /// </summary>
    public Collider2D Contact;

    public static void Main()
    {
        Host host = new Host();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Console.WriteLine(host.Do(line));
            // Cleared after each print, so every output line lists only the sounds of its own
            // command.
            AudioSource.Played.Clear();
        }
    }

    public Host()
    {
        // Must be set before the first Go, since LoadLevel calls the builder at once; the host
        // then starts on the game screen with its scene built.
        Application.LevelBuilder = Build;
        ScreenManager.GetInstance().Go("GameScreen");
    }

    // The game scene, as a game screen holds it
    private void Build(string screen)
    {
        // LoadLevel has already destroyed every root object, so another screen is left with an
        // empty scene.
        if (!GAME_SCREENS.Contains(screen))
        {
            return;
        }

        new GameObject("Main Camera").AddComponent<Camera>();

        GameObject poopy = new GameObject("Poopy");
        poopy.transform.localScale = new Vector3(0.22f, 0.22f, 1f);
        Poopy = poopy.AddComponent<Poopy>();
        // Two colliders: Hit reports a contact while either one is enabled.
        poopy.AddComponent<BoxCollider2D>();
        poopy.AddComponent<BoxCollider2D>();
        Poopy.Ball = Child(poopy, "Ball", 0f);
        Poopy.Shadow = Child(poopy, "Shadow", 0f);
        Poopy.PoopySprite = Child(Poopy.Ball, "Sprite", 0f).AddComponent<SpriteRenderer>();
        Poopy.DeadPoopySprite = Child(Poopy.Ball, "DeadSprite", 0f).AddComponent<SpriteRenderer>();
        Poopy.PoopySpriteShadow = Child(Poopy.Shadow, "Sprite", 0f).AddComponent<SpriteRenderer>();
        Poopy.DeadPoopySpriteShadow = Child(Poopy.Shadow, "DeadSprite", 0f).AddComponent<SpriteRenderer>();
        Poopy.Message = Text(poopy, "Message", 1f).gameObject;

        GameObject game = new GameObject("Game");
        Logic = game.AddComponent<MainLogic>();
        RollingBackground roller = game.AddComponent<RollingBackground>();
        // Templates are held by an inactive object, as prefabs are kept out of play
        GameObject templates = new GameObject("Templates");
        templates.SetActive(false);
        roller.TemplateBackground = Child(templates, "Background", 0f);
        roller.TemplateBackground.AddComponent<SpriteRenderer>();
        GameObject ruller = Child(templates, "Ruller", 0f);
        ruller.AddComponent<SpriteRenderer>();
        roller.Ruller = ruller.AddComponent<RullerElement>();
        // Meter1 sits 0.875 above the ruler and Meter2 0.875 below it.
        roller.Ruller.Meter1 = Text(ruller, "Meter1", 0.875f);
        roller.Ruller.Meter2 = Text(ruller, "Meter2", -0.875f);
        roller.Ruller.Parent = Child(ruller, "Parent", 0f);
        roller.Ruller.Parent.AddComponent<SpriteRenderer>();

        GameObject overlay = new GameObject("PurchaseOverlay");
        Overlay = overlay.AddComponent<PurchaseOverlay>();
        Overlay.PauseButton = Child(overlay, "PauseButton", 0f);
        Overlay.ShopButtons = Child(overlay, "ShopButtons", 0f);
        // Holds nothing; it exists so that a lookup of this name finds an object.
        new GameObject("ToolOverlay");

        Logo = new GameObject("PoopyLogo");
        PoopyLogo logo = Logo.AddComponent<PoopyLogo>();
        logo.Ball = Child(Logo, "Ball", 0f);
        logo.Shadow = Child(Logo, "Shadow", 0f);
    }

    /// <summary>
    /// The parent is set first: the parent setter keeps the child's world position, so the local
    /// position given afterwards is what places it, at y relative to the parent.
    /// </summary>
    private static GameObject Child(GameObject parent, string name, float y)
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent.transform;
        child.transform.localPosition = new Vector3(0f, y, 0f);
        return child;
    }

    private static TextMesh Text(GameObject parent, string name, float y)
    {
        GameObject text = Child(parent, name, y);
        text.AddComponent<MeshRenderer>();
        return text.AddComponent<TextMesh>();
    }

    public string Do(string line)
    {
        // Splits on runs of spaces; an empty line has no first word and falls to the
        // unknown-command case. Commands that need a number throw when it is missing or not an
        // integer.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (words.FirstOrDefault())
        {
            case "run":
                // "run 3" runs three frames; zero or a negative count runs none but still prints
                // the state.
                for (int i = int.Parse(words[1]); i > 0; i--)
                {
                    PlayerLoop.Frame();
                }
                break;
            case "tap":
                // One touch in the Began phase for exactly one frame, then none, so the tap is not
                // seen again on later frames.
                Input.touches = new Touch[] { new Touch { phase = TouchPhase.Began } };
                PlayerLoop.Frame();
                Input.touches = new Touch[0];
                break;
            case "hit" when words.Length > 1 && ELEMENTS.ContainsKey(words[1]):
                Hit(ELEMENTS[words[1]]);
                break;
            case "leave":
                Poopy.OnTriggerExit2D(Contact);
                break;
            // Without a popup showing, "press" falls to the unknown-command case; the number is
            // the button's index, from 0.
            case "press" when PopupManager.IsShowing():
                PopupManager.OnButtonPressed(int.Parse(words[1]));
                break;
            case "win":
                Logic.WinGame();
                break;
            case "load":
                ScreenManager.GetInstance().Go(words[1]);
                break;
            case "challenge":
                // After the index and file come start, end, background, previous and next colour,
                // reward and completed reward: "challenge 2 two 0 500 1 0 2 10 5" gives
                // StartingPoint 0 and CompletedReward 5; fewer than seven numbers throw.
                int[] values = words.Skip(3).Select(int.Parse).ToArray();
                MainLogic.ChallengeData = new Challenge
                {
                    Index = int.Parse(words[1]), File = words[2], StartingPoint = values[0], EndPoint = values[1],
                    BackgroundColor = values[2], PrevColor = values[3], NextColor = values[4], Reward = values[5], CompletedReward = values[6]
                };
                // Reloads the game screen, so the scene is built again after the challenge is set.
                ScreenManager.GetInstance().Go("GameScreen");
                break;
            case "first":
                MainLogic.FirstElementHeight = int.Parse(words[1]);
                break;
            case "skin":
                PlayerPrefs.SetString("SKIN", words[1]);
                // The roller rereads its skin vars at once; SkinManager loads the new skin's files
                // on its next use.
                MainLogic.Roller.RefreshVars();
                break;
            default:
                return "unknown command: " + line;
        }
        return Show();
    }

    // The character touches a new element, as Unity's physics reports it: not while its colliders are off
    private void Hit(LevelElement.ElementType? type)
    {
        // Named after the type, or "Rock" when there is none, and placed at the character's world
        // position.
        GameObject element = new GameObject(type?.ToString() ?? "Rock");
        element.transform.position = Poopy.transform.position;
        if (type != null)
        {
            element.AddComponent<LevelElement>().Type = type.Value;
        }
        // The collider sits on a child named Collider, not on the element object itself; Contact
        // is replaced even when no contact is reported below.
        Contact = Child(element, "Collider", 0f).AddComponent<BoxCollider2D>();
        if (Poopy.GetComponents<BoxCollider2D>().Any(collider => collider.enabled))
        {
            Poopy.OnTriggerEnter2D(Contact);
        }
    }

    public string Show()
    {
        // Parts are joined by " | "; the first is always the loaded screen's name.
        List<string> parts = new List<string> { Application.loadedLevelName };
        if (!GAME_SCREENS.Contains(Application.loadedLevelName))
        {
            parts.Add(string.Format("last score {0} reward {1} distance {2}", UserManager.LastScore, UserManager.LastReward, UserManager.LastDistance));
        }
        // Once the scene has run its first frame
        else if (RollingBackground.GetInstance() != null)
        {
            Color colour = Camera.main.backgroundColor;
            // The live sprite while it is enabled, else the dead one.
            SpriteRenderer sprite = Poopy.PoopySprite.enabled ? Poopy.PoopySprite : Poopy.DeadPoopySprite;
            Vector3 scale = Poopy.transform.localScale;
            TextMesh message = Poopy.Message.GetComponent<TextMesh>();
            // Rulers whose Meter1 lies within 5 units of the centre, the height the camera shows
            // above and below it, listed top first; the inactive template is skipped, since
            // FindObjectsOfType looks only at active objects.
            IEnumerable<string> marks = UnityEngine.Object.FindObjectsOfType(typeof(RullerElement)).Cast<RullerElement>()
                .Where(mark => Math.Abs(mark.Meter1.transform.position.y) < 5f).OrderByDescending(mark => mark.Meter1.transform.position.y)
                .Select(mark => string.Format("[{0} {1} at y {2:0.00}]", mark.Meter1.text, mark.Meter2.text, mark.transform.position.y));
            parts.Add(string.Format("height {0:0.00} score {1:0} metres {2} speed {3:0.000} coins {4} time {5:0.00}",
                MainLogic.CurrentHeight, MainLogic.Score, RollingBackground.GetInstance().GetDistance(), RollingBackground.Speed.y,
                PlayerPrefs.GetInt("COINS"), Time.timeScale));
            parts.Add(string.Format("poopy {0} {1:0.000}x{2:0.000} ball {3:0.00}{4}", sprite.sprite?.name, scale.x, scale.y,
                Poopy.Ball.transform.localScale.x, Poopy.IsFloating() ? " jumping" : ""));
            parts.Add("marks " + string.Join(" ", marks));
            parts.Add(string.Format("colour {0:0.00},{1:0.00},{2:0.00} overlay {3} pause {4} logo {5:0.00}",
                colour.r, colour.g, colour.b, Overlay.gameObject.activeSelf ? "on" : "off", Overlay.PauseButton.activeSelf ? "on" : "off",
                Logo.transform.localScale.x));
            if (Poopy.Message.GetComponent<MeshRenderer>().enabled && message.text != string.Empty)
            {
                parts.Add(string.Format("message {0} {1:0.00}", message.text, Poopy.Message.transform.localScale.x));
            }
        }
        if (PopupManager.IsShowing())
        {
            // Button labels are bracketed in order, so their positions match the indexes that
            // "press" takes.
            parts.Add(string.Format("popup {0}: {1} [{2}]", PopupManager.Title, string.Join(" ", PopupManager.Texts), string.Join("] [", PopupManager.Buttons)));
        }
        if (AudioSource.Played.Count > 0)
        {
            parts.Add("sounds " + string.Join(" ", AudioSource.Played));
        }
        return string.Join(" | ", parts);
    }
}
