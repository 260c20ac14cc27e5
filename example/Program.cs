// The host's part of the engine for this game, not the engine: builds the menu and the two levels in
// code from the scripts, takes each typed line as input, runs the frames and prints what the screen
// would show. Materials and textures are blank placeholders.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Drives the game from the console. Start registers the scene builders and loads the menu, Do
/// handles each typed line, and every frame the host runs ends in Frame, which prints what changed
/// on screen.
/// </summary>
public static class Host
{
    // What the screen shows: each drawn object, and each text with what it says.
    static Dictionary<GameObject, (bool drawn, string text)> shown = new Dictionary<GameObject, (bool, string)>();
    /// <summary>
    /// A scene builder sets this when it runs at the end of an engine frame, and Frame clears it.
    /// While it is set, Frame runs a second engine frame and prints no + or - lines, so a newly
    /// built level is not listed object by object.
    /// </summary>
    static bool loaded;

    /// <summary>
    /// Reads lines until input ends or something calls Application.Quit.
    /// </summary>
    public static void Main()
    {
        Start();
        string line;
        while (!Application.quitting && (line = Console.ReadLine()) != null) Do(line);
    }

    public static void Start()
    {
        // Makes the numbers that Show interpolates use a dot as the decimal separator on any
        // machine locale.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Engine.Reset();
        Messenger.Cleanup();
        shown.Clear();
        Scene("MenuScene", Menu);
        Scene("TutorialScene", Tutorial);
        Scene("Stage2Scene", Stage2);
        // Only queues the menu. It is built at the end of the engine frame that Frame runs next,
        // and its scripts start in the extra frame that follows.
        SceneManager.LoadScene("MenuScene");
        Frame();
    }

    /// <summary>
    /// Accepts a verb only with its exact word count. For example, "move 0 1" delivers OnMove with
    /// (0, 1) and runs a frame, while "move 0" prints the not-a-command line.
    /// </summary>
    public static void Do(string line)
    {
        var w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string verb = w.Length > 0 ? w[0] : "", arg = w.Length > 1 ? w[1] : "";
        float x = 0f, y = 0f;
        bool number = float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out x);
        // Null unless the menu's script is on a live object, so click is refused inside a level.
        var menu = UnityEngine.Object.FindObjectOfType<MenuScript>();
        if (verb == "move" && w.Length == 3 && number && float.TryParse(w[2], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
            Deliver("OnMove", new Vector2(x, y));
        else if (verb == "run" && w.Length == 2 && (arg == "on" || arg == "off"))
        {
            // The key stays held across frames until "run off", since only Engine.Reset clears
            // Input.held.
            if (arg == "on") Input.held.Add(KeyCode.LeftShift); else Input.held.Remove(KeyCode.LeftShift);
            Frame();
        }
        else if (verb == "turn" && w.Length == 2 && number)
        {
            // Frame puts the delta back to zero after the engine frame, so each turn command turns
            // for exactly one frame.
            Mouse.current.delta.x.value = x;
            Frame();
        }
        else if ((verb == "toss" || verb == "swing") && w.Length == 1)
            Deliver(verb == "toss" ? "OnToss" : "OnSwing", 1f);
        else if (verb == "wait" && w.Length == 2 && int.TryParse(arg, out int frames) && frames >= 0)
            for (int i = 0; i < frames && !Application.quitting; i++) Frame();
        else if (verb == "click" && w.Length == 2 && menu != null && (arg == "tutorial" || arg == "stage2" || arg == "quit"))
        {
            if (arg == "tutorial") menu.startTutorial(); else if (arg == "stage2") menu.startStage2(); else menu.quitGame();
            // If these calls queue a scene load, this frame builds it.
            Frame();
        }
        else if (verb == "show" && w.Length == 1)
            Show();
        else
            Console.WriteLine("not a command here: " + line);
    }

    // As the Input System's player input does, to the player and its children.
    static void Deliver(string message, object value)
    {
        // Reaches the first live object tagged Player and its active children, such as the paddle
        // and the hand. With no player, as on the menu, the message is dropped but the frame still
        // runs.
        GameObject.FindGameObjectWithTag("Player")?.BroadcastMessage(message, new InputValue(value));
        Frame();
    }

    /// <summary>
    /// After the engine runs, compares the active objects that have a Renderer or a Text with the
    /// previous frame's. It prints + for a newly drawn object, - for a drawn one that went away,
    /// and name: text for a text that is new or changed.
    /// </summary>
    static void Frame()
    {
        Engine.Frame();
        // A scene that has just loaded gets its first frame before the next input, so its scripts have started.
        if (loaded) Engine.Frame();
        Mouse.current.delta.x.value = 0f;
        // A Text whose text is null counts as empty. Objects with neither component are left out,
        // so they never appear in any line.
        var now = Engine.objects.Where(o => o.activeInHierarchy)
            .Select(o => (o, drawn: o.GetComponent<Renderer>() != null, label: o.GetComponent<Text>()))
            .Where(s => s.drawn || s.label != null)
            .ToDictionary(s => s.o, s => (s.drawn, s.label?.text ?? ""));
        foreach (var (o, (drawn, text)) in now)
        {
            bool isNew = !shown.ContainsKey(o);
            if (isNew && drawn && !loaded) Console.WriteLine("+ " + o.name);
            // Texts print even on a load frame, but an empty text never does, so a label cleared
            // to empty prints nothing.
            if (text != "" && (isNew || shown[o].text != text)) Console.WriteLine(o.name + ": " + text);
        }
        // Example: a zombie destroyed this frame is in shown but not in now, so this prints "-
        // Zombie 3".
        foreach (var (o, (drawn, _)) in shown)
            if (drawn && !loaded && !now.ContainsKey(o)) Console.WriteLine("- " + o.name);
        shown = now;
        loaded = false;
    }

    static void Show()
    {
        var player = GameObject.FindGameObjectWithTag("Player");
        var cam = Camera.main;
        if (player != null)
        {
            // Maps the 0 to 360 angle into -180 to 180, so a pitch of 350 prints as -10.
            float pitch = cam.transform.localEulerAngles.x;
            Console.WriteLine($"player at {player.transform.position} facing {player.transform.localEulerAngles.y:0}°, pitch {(int)MathF.Round(pitch > 180f ? pitch - 360f : pitch)}°");
        }
        foreach (var (rect, image) in GUI.labels) Console.WriteLine($"{image.name} at ({rect.x}, {rect.y})");
        foreach (var renderer in Engine.objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<Renderer>()).Where(r => r != null))
        {
            var o = renderer.gameObject;
            var c = renderer.material.color;
            // Only exact channels are named: r 1 with g 0 is red, r 0 with g 1 is green, and
            // anything else gets no tag.
            string color = c.r == 1f && c.g == 0f ? " (red)" : c.r == 0f && c.g == 1f ? " (green)" : "";
            var p = cam != null ? cam.WorldToScreenPoint(o.transform.position) : Vector3.zero;
            Console.WriteLine(o.name + color + (renderer.isVisible ? $" on screen at ({p.x:0}, {p.y:0})" : ""));
        }
    }

    /// <summary>
    /// Wraps the builder so each load prints the scene's name in brackets and marks the frame as a
    /// load frame.
    /// </summary>
    static void Scene(string name, Action build)
    {
        SceneManager.scenes[name] = () =>
        {
            Console.WriteLine($"[{name}]");
            build();
            loaded = true;
        };
    }

    static void Menu()
    {
        var menu = new GameObject("Menu").AddComponent<MenuScript>();
        menu.tutorialScore = Label("Tutorial best");
        menu.stage2Score = Label("Stage 2 best");
        new GameObject("Messenger").AddComponent<PreserveMessenger>();
    }

    /// <summary>
    /// Yaw 270 faces -x, toward the tutorial cube at x -5. The first five zombies stand at z 10 and
    /// x -6, -3, 0, 3 and 6, before the gate at x 8; the last two zombies and the goal lie beyond
    /// it.
    /// </summary>
    static void Tutorial()
    {
        Player(270f);
        var explosion = Explosion();
        var text = Label("Tutorial", null, "Use WASD to move, and the Mouse to look around. (This text will change once you've completed a task)");
        for (int i = 0; i < 5; i++) Enemy("Zombie " + (i + 1), 0, 3f * i - 6f, 10f, explosion);
        var gate = Box("Gate", new Vector3(8f, 2f, 0f), new Vector3(1f, 4f, 40f), "Walls");
        Enemy("Zombie 6", 1, 25f, 0f, explosion);
        Enemy("Zombie 7", 2, 40f, -10f, explosion);
        // Drawn but with no Collider, so neither the controller nor rays ever meet it.
        var cube = new GameObject("Tutorial Cube");
        cube.transform.position = new Vector3(-5f, 2.5f, 0f);
        cube.AddComponent<Renderer>();
        var tutorial = Box("Goal", new Vector3(50f, 1f, 0f), new Vector3(2f, 2f, 2f), null).AddComponent<TutorialScript>();
        tutorial.textUI = text;
        tutorial._gate = gate;
        tutorial._tutorialCube = cube;
        Scoring("tutorial");
    }

    static void Stage2()
    {
        // Yaw 0 faces +z, toward the keys, the gate at z 20 and the goal behind it at z 26.
        // Zombies 3 and 4 stand behind the wall at z -6.
        Player(0f);
        var explosion = Explosion();
        Box("Key 1", new Vector3(-5f, 1f, 5f), new Vector3(1f, 1f, 1f), null).AddComponent<KeyScript>();
        Box("Key 2", new Vector3(5f, 1f, 5f), new Vector3(1f, 1f, 1f), null).AddComponent<KeyScript>();
        var youDied = new GameObject("You died");
        youDied.AddComponent<Text>().text = "you died";
        var stage = Box("Goal", new Vector3(0f, 1f, 26f), new Vector3(2f, 2f, 2f), null).AddComponent<Stage2Script>();
        stage.gate = Box("Gate", new Vector3(0f, 2f, 20f), new Vector3(40f, 4f, 1f), "Walls");
        stage.youDied = youDied;
        stage.returnMenuText = Label("Return", youDied);
        // Hidden only after the Return label is parented to it, so the label is hidden along with
        // it.
        youDied.SetActive(false);
        Enemy("Zombie 1", 1, -10f, 36f, explosion);
        Enemy("Zombie 2", 2, 6f, 32f, explosion);
        Box("Wall", new Vector3(0f, 2f, -6f), new Vector3(10f, 4f, 1f), "Walls");
        Enemy("Zombie 3", 3, 0f, -20f, explosion);
        Enemy("Zombie 4", 2, 4f, -22f, explosion);
        Scoring("stage2");
    }

    // The player standing on the ground, with the head camera, the paddle and the toss hand.
    static void Player(float yaw)
    {
        var red = new Material { name = "red", color = Color.red };
        var player = new GameObject("Player") { tag = "Player" };
        // 1.08 is the lowest height CharacterController.Move allows, so the player starts standing
        // on the ground.
        player.transform.position = new Vector3(0f, 1.08f, 0f);
        player.transform.localEulerAngles = new Vector3(0f, yaw, 0f);
        player.AddComponent<CharacterController>();
        var body = player.AddComponent<PlayerScript>();
        body.reticule = new Texture { name = "reticule" };
        body._head = Child(player, "Head", 0f, 0.6f, 0f);
        // Camera.main looks up this tag, which is how Show and the renderers find the head camera.
        body._head.tag = "MainCamera";
        var cam = body._head.AddComponent<Camera>();
        body._head.AddComponent<CameraScript>()._player = player;
        var paddle = Child(player, "Paddle", 0.6f, 0f, 0f).AddComponent<PaddleScript>();
        paddle._cam = cam;
        paddle._player = player;
        paddle._red = red;
        // Prefabs are kept out of Engine.objects, so this ball never runs, draws or collides; only
        // clones made from it by Instantiate do.
        var ball = Engine.Prefab("Ball");
        ball.tag = "Ball";
        ball.AddComponent<Rigidbody>();
        ball.AddComponent<Renderer>();
        ball.AddComponent<BallScript>()._red = red;
        Child(player, "Hand", 0f, 0.6f, 0.5f).AddComponent<TossScript>()._ballPrefab = ball;
    }

    static GameObject Explosion()
    {
        var explosion = Engine.Prefab("Explosion");
        explosion.AddComponent<Renderer>();
        return explosion;
    }

    static void Enemy(string name, int type, float x, float z, GameObject explosion)
    {
        // A 1 by 2 by 1 box standing on the ground, put on the Enemy layer so layer-masked rays
        // can pick it out.
        var enemy = Box(name, new Vector3(x, 1f, z), new Vector3(1f, 2f, 1f), "Enemy");
        enemy.tag = "Enemy";
        var script = enemy.AddComponent<EnemyScript>();
        script.enemyType = type;
        script._explosionPrefab = explosion;
    }

    static void Scoring(string stage)
    {
        var panel = new GameObject("End panel");
        var scoring = new GameObject("Scoring").AddComponent<ScoringScript>();
        scoring.stage = stage;
        scoring.gameEndUI = panel;
        scoring.responseText = Label("Score", panel);
        scoring.returnMenuText = Label("Return", panel);
        // Hidden after both labels are parented to it, so the whole panel stays hidden until a
        // script activates it.
        panel.SetActive(false);
    }

    static GameObject Box(string name, Vector3 at, Vector3 size, string layer)
    {
        var box = new GameObject(name);
        box.transform.position = at;
        box.transform.localScale = size;
        if (layer != null) box.layer = LayerMask.NameToLayer(layer);
        box.AddComponent<Renderer>();
        // The collider's box is the object's scale around its position, so size is also the hit
        // box.
        box.AddComponent<Collider>();
        return box;
    }

    static GameObject Child(GameObject parent, string name, float x, float y, float z)
    {
        var child = new GameObject(name);
        child.transform.parent = parent.transform;
        // Set after the parent is assigned, so the offset is relative to the parent.
        child.transform.localPosition = new Vector3(x, y, z);
        return child;
    }

    static Text Label(string name, GameObject parent = null, string text = "")
    {
        var label = new GameObject(name);
        if (parent != null) label.transform.parent = parent.transform;
        var ui = label.AddComponent<Text>();
        // Frame never prints an empty text, so a label built without text shows only once a script
        // fills it.
        ui.text = text;
        return ui;
    }
}
