// The host: does Unity's part for the game's scripts. It builds the scenes, runs the frames and the 2D
// bodies and contacts, and reads typed commands (go SCREEN [CHALLENGE], tap, wait N, press N, quit).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Host
{
    /// <summary>
    /// Collider pairs overlapping at the end of the last step, each stored as (box of a moving
    /// body, other box); Frame compares the new set with it to decide which Enter and Exit messages
    /// to send.
    /// </summary>
    private static HashSet<(BoxCollider2D, BoxCollider2D)> s_contacts = new HashSet<(BoxCollider2D, BoxCollider2D)>();

    public static void Main()
    {
        Boot();
        Console.WriteLine(Status());
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            Console.WriteLine(Run(line));
        }
    }

    /// <summary>
    /// Resets the world: removes every object, fixes a 640 by 1136 screen and a 1/60 second step,
    /// and builds the overlay tree that survives scene loads.
    /// </summary>
    public static void Boot()
    {
        foreach (GameObject g in GameObject.all.ToArray())
        {
            Object.Destroy(g);
        }
        Screen.width = 640;
        Screen.height = 1136;
        Time.deltaTime = Time.smoothDeltaTime = 1 / 60f;
        GameObject overlays = new GameObject("Overlays");
        overlays.AddComponent<OverlayManager>();
        GameObject purchase = Child(overlays, "PurchaseOverlay", 0);
        purchase.AddComponent<PurchaseOverlay>();
        Child(purchase, "PauseButton", 0);
        Child(overlays, "ToolOverlay", 0);
        // Awake must run before the first Load, because OverlayManager.Awake marks the overlay
        // tree to survive loads; without that, Load would destroy it as an ordinary root object.
        StartNew();
        Run("go Menu");
    }

    public static string Run(string command)
    {
        string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (words.Length > 0 ? words[0] : string.Empty)
        {
            case "go":
                // A third word picks a challenge by its line in Challenges.txt, as in go
                // GameScreen 2, and without one the challenge is cleared; non-numeric words make
                // int.Parse throw.
                MainLogic.ChallengeData = words.Length > 2 ? new Challenge(int.Parse(words[2])) : null;
                // Only records the request; Load below rebuilds the scene.
                ScreenManager.GetInstance().Go(words[1]);
                break;
            case "tap":
                // The button counts as pressed for exactly one frame, so GetButtonDown is true
                // only during that frame's updates.
                Input.buttonDown = "Fire1";
                Frame();
                Input.buttonDown = null;
                break;
            case "wait":
                for (int i = 0; i < int.Parse(words[1]); i++)
                {
                    Frame();
                }
                break;
            case "press":
                PopupManager.Press(int.Parse(words[1]));
                break;
            default:
                return "commands: go SCREEN [CHALLENGE], tap, wait N, press N, quit";
        }
        Load();
        return Status();
    }

    /// <summary>
    /// One step in a fixed order: start new behaviours, update active ones, advance time, move
    /// bodies, collect overlaps, send contact messages, then apply any requested scene change.
    /// </summary>
    public static void Frame()
    {
        StartNew();
        // Only enabled behaviours on objects that are active up their parent chain get Update. The
        // list is taken before the loop, so behaviours created meanwhile begin at the next step.
        foreach (MonoBehaviour b in Live<MonoBehaviour>().Where(b => b.enabled && b.gameObject.activeInHierarchy))
        {
            b.Message("Update");
        }
        float dt = Time.deltaTime * Time.timeScale;
        Time.time += dt;
        List<BoxCollider2D> boxes = Live<BoxCollider2D>().Where(b => b.enabled && b.gameObject.activeInHierarchy).ToList();
        HashSet<(BoxCollider2D, BoxCollider2D)> contacts = new HashSet<(BoxCollider2D, BoxCollider2D)>();
        foreach (Rigidbody2D body in Live<Rigidbody2D>())
        {
            // A body owns the boxes whose topmost ancestor is its own transform, such as Poopy's
            // box and its two detectors; every other box is an obstacle.
            List<BoxCollider2D> own = boxes.Where(b => Root(b) == body.transform).ToList();
            List<BoxCollider2D> others = boxes.Except(own).ToList();
            if (!body.isKinematic)
            {
                body.velocity += Physics2D.gravity * dt;
                body.transform.position += (Vector3)(body.velocity * dt);
                // The push-out window is 0.01 plus the distance moved left this step, so it is
                // 0.06 at vx -3 and dt 1/60; moving right shrinks it, possibly below zero.
                float reach = 0.01f - body.velocity.x * dt;
                foreach (BoxCollider2D a in own.Where(b => !b.isTrigger))
                {
                    foreach (BoxCollider2D b in others.Where(b => !b.isTrigger && Overlap(a, b)))
                    {
                        // How far the box's left edge lies inside the obstacle's right edge. An
                        // obstacle at x 0, width 1, and a box at x 0.96, width 1, give 0.5 - 0.46
                        // = 0.04, which is within 0.06, so the body moves 0.04 right and its
                        // horizontal speed drops to zero. Overlaps deeper than the window are only
                        // reported.
                        float lift = b.transform.position.x + b.size.x / 2 - a.transform.position.x + a.size.x / 2;
                        if (lift <= reach)
                        {
                            body.transform.position += new Vector3(lift, 0);
                            body.velocity = new Vector2(0, body.velocity.y);
                        }
                    }
                }
            }
            // Every owned box, triggers included, pairs with each other box it overlaps, and this
            // set decides Enter and Exit.
            foreach (BoxCollider2D a in own)
            {
                contacts.UnionWith(others.Where(b => Overlap(a, b)).Select(b => (a, b)));
            }
        }
        foreach ((BoxCollider2D a, BoxCollider2D b) in contacts.Except(s_contacts).ToList())
        {
            Send(a, b, "Enter");
        }
        foreach ((BoxCollider2D a, BoxCollider2D b) in s_contacts.Except(contacts).ToList())
        {
            Send(a, b, "Exit");
        }
        s_contacts = contacts;
        Load();
    }

    /// <summary>
    /// A trigger on either side sends OnTrigger plus the phase plus 2D, with the other collider as
    /// the argument; otherwise it sends OnCollision plus the phase plus 2D, with a Collision2D
    /// naming the other collider. Only behaviours on each collider's own object hear it, so a
    /// detector child's CollisionDetector counts its contacts while the parent does not.
    /// </summary>
    private static void Send(BoxCollider2D a, BoxCollider2D b, string phase)
    {
        bool trigger = a.isTrigger || b.isTrigger;
        string message = (trigger ? "OnTrigger" : "OnCollision") + phase + "2D";
        if (GameObject.all.Contains(a.gameObject) && GameObject.all.Contains(b.gameObject))
        {
            a.gameObject.SendMessage(message, trigger ? (object)b : new Collision2D { collider = b });
            b.gameObject.SendMessage(message, trigger ? (object)a : new Collision2D { collider = a });
        }
    }

    /// <summary>
    /// Uses only centres and sizes, with scale ignored. The 0.001 margin on x counts touching boxes
    /// as overlapping: unit boxes with centres 1.0 apart overlap in x but would not overlap in y.
    /// </summary>
    private static bool Overlap(BoxCollider2D a, BoxCollider2D b)
    {
        Vector3 d = a.transform.position - b.transform.position;
        return Math.Abs(d.x) < (a.size.x + b.size.x) / 2 + 0.001f && Math.Abs(d.y) < (a.size.y + b.size.y) / 2;
    }

    private static Transform Root(Component c)
    {
        Transform t = c.transform;
        while (t.parent != null)
        {
            t = t.parent;
        }
        return t;
    }

    private static List<T> Live<T>()
    {
        return GameObject.all.SelectMany(g => g.components).OfType<T>().ToList();
    }

    /// <summary>
    /// Repeats until no unstarted behaviour remains, since Awake and Start may create objects.
    /// Flags are set first so that each behaviour starts once. Within a round all Awake calls come
    /// before any Start, and enabled or active state is not checked.
    /// </summary>
    private static void StartNew()
    {
        List<MonoBehaviour> fresh;
        while ((fresh = Live<MonoBehaviour>().Where(b => !b.started).ToList()).Count > 0)
        {
            fresh.ForEach(b => b.started = true);
            fresh.ForEach(b => b.Message("Awake"));
            fresh.ForEach(b => b.Message("Start"));
        }
    }

    /// <summary>
    /// Does nothing unless a level was requested. Then it clears the request, removes every root
    /// object not marked to survive (children included), forgets contacts and builds the named
    /// screen; other names build nothing.
    /// </summary>
    private static void Load()
    {
        string screen = Application.levelToLoad;
        if (screen == null)
        {
            return;
        }
        Application.levelToLoad = null;
        foreach (GameObject g in GameObject.all.Where(g => !g.dontDestroy && g.transform.parent == null).ToArray())
        {
            Object.Destroy(g);
        }
        s_contacts.Clear();
        Application.loadedLevelName = screen;
        if (screen == "Menu")
        {
            PoopyLogo logo = new GameObject("PoopyLogo").AddComponent<PoopyLogo>();
            logo.Ball = Child(logo.gameObject, "Ball", 0);
            logo.Shadow = Child(logo.gameObject, "Shadow", 0);
        }
        else if (screen == "GameScreen" || screen == "AllTextsScreen")
        {
            GameObject camera = new GameObject("Main Camera");
            // On the 640 by 1136 screen, orthographic size 8 around (3, 5) shows y from -3 to 13
            // and x from about -1.51 to 7.51.
            camera.transform.position = new Vector3(3, 5, -10);
            camera.AddComponent<Camera>().orthographicSize = 8;
            MainLogic logic = new GameObject("MainLogic").AddComponent<MainLogic>();
            logic.gameObject.AddComponent<RollingBackground>();
            logic.ScoreText = Label(logic.gameObject, "ScoreText");
            logic.ScoreTextShadow = Label(logic.gameObject, "ScoreTextShadow");
            Poopy poopy = new GameObject("Poopy").AddComponent<Poopy>();
            // Poopy starts at the camera's centre with a unit box spanning y 4.5 to 5.5, as
            // Level.GetToNearestPlatform assumes.
            poopy.transform.position = new Vector3(3, 5);
            poopy.gameObject.AddComponent<Rigidbody2D>();
            poopy.gameObject.AddComponent<BoxCollider2D>();
            poopy.PoopySprite = Child(poopy.gameObject, "PoopySprite", 0).AddComponent<SpriteRenderer>();
            poopy.DeadPoopySprite = Child(poopy.gameObject, "DeadPoopySprite", 0).AddComponent<SpriteRenderer>();
            poopy.OutOfScreenArrow = Child(poopy.gameObject, "OutOfScreenArrow", 0).AddComponent<SpriteRenderer>();
            poopy.Message = Label(poopy.gameObject, "Message").gameObject;
            // The detector boxes sit 0.45 left and right of Poopy's centre and are 0.2 wide and
            // 0.6 tall. Being non-trigger boxes of Poopy, they also take part in push-out.
            poopy.FootCollider = Detector(poopy.gameObject, "Feet", -0.45f);
            poopy.HeadCollider = Detector(poopy.gameObject, "Head", 0.45f);
            new GameObject("Level").AddComponent<Level>();
        }
        StartNew();
    }

    private static GameObject Child(GameObject parent, string name, float x)
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent.transform;
        child.transform.position = parent.transform.position + new Vector3(x, 0);
        return child;
    }

    private static TextMesh Label(GameObject parent, string name)
    {
        GameObject label = Child(parent, name, 0);
        label.AddComponent<MeshRenderer>();
        return label.AddComponent<TextMesh>();
    }

    private static CollisionDetector Detector(GameObject parent, string name, float x)
    {
        GameObject part = Child(parent, name, x);
        part.AddComponent<BoxCollider2D>().size = new Vector2(0.2f, 0.6f);
        return part.AddComponent<CollisionDetector>();
    }

    /// <summary>
    /// Builds one line: the screen and coins, the logo's scale when the logo is active, the run's
    /// numbers when Poopy exists, and the text of any open popup.
    /// </summary>
    public static string Status()
    {
        string status = Application.loadedLevelName + " coins " + UserManager.GetCoins();
        GameObject logo = GameObject.Find("PoopyLogo");
        if (logo != null)
        {
            status += string.Format(" logo {0:0.000}x{1:0.000}", logo.transform.localScale.x, logo.transform.localScale.y);
        }
        GameObject poopy = GameObject.Find("Poopy");
        if (poopy != null)
        {
            MainLogic logic = GameObject.Find("MainLogic").GetComponent<MainLogic>();
            // Reports, trimmed, the first tutorial text stored with a leading space.
            LevelElement text = MainLogic.TutorialTexts?.FirstOrDefault(t => t.Text.StartsWith(" "));
            status += string.Format(" height {0:0.00} speed {1:0.00} score {2} x {3:0.00} dying {4} timescale {5} label '{6}' {7:0.00}{8}",
                MainLogic.CurrentHeight, MainLogic.IncreasingYSpeed, MainLogic.Score, poopy.transform.position.x, poopy.GetComponent<Poopy>().IsDying(),
                Time.timeScale, logic.ScoreText.text, logic.ScoreText.transform.localScale.x, text == null ? string.Empty : " text '" + text.Text.Trim() + "'");
        }
        return status + (PopupManager.IsShowing() ? " popup " + PopupManager.GetTexts() : string.Empty);
    }
}
