/*
 * Builds the objects of the Town and Widgets scenes, which Program registers with StandIn under
 * those names. Small helpers make a named object under a parent at a local position and add
 * components whose fields are set by name through StandIn.Set. They also wire button clicks as
 * persistent listeners. Town lays out a camera, ground, a three-level city, a building, trees, a
 * bear spawner, a dragger and a canvas of buttons and counters. Its worker, bear and item
 * templates are built through StandIn.Prefab. Widgets places the interaction controls, with
 * listeners that log their events, beside a set of standalone scripts.
 */
using System.Collections.Generic;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Playables;
using UnityEngine.UI;

/// <summary>
/// Builds what the game's two scenes hold, as Unity would load them: objects, components, the
/// Inspector's field values and wiring, and blank placeholder art.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Layer numbers shared by both scenes: Ground and the worker template use 8 and 9, and
    /// Widgets' controls and Player use 10.
    /// </summary>
    public const int GroundLayer = 8;
    public const int NPCLayer = 9;
    public const int InteractionLayer = 10;

    // ---- Helpers ----

    private static GameObject Make(string name, Transform parent, float x = 0f, float y = 0f, float z = 0f)
    {
        // The object is made straight under its parent and its local position is set afterwards.
        // So x, y and z are relative to the parent, or world coordinates when the parent is null.
        var go = new GameObject(name, parent);
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    /// <summary>Adds a component and sets its fields by name, as the Inspector does.</summary>
    private static T Add<T>(GameObject go, params (string field, object value)[] fields) where T : Component
    {
        // Fields are named by strings and may be private, so a mistyped name or a wrong value type
        // is not caught when this file compiles.
        var c = go.AddComponent<T>();
        foreach (var (field, value) in fields)
        {
            StandIn.Set(c, field, value);
        }
        return c;
    }

    /// <summary>A bar: the slider scales its Fill child's length.</summary>
    private static SpriteSlider Bar(string name, Transform parent, float y, Color color)
    {
        // The bar sits y units above its parent with a Fill child. It starts full at value 1, and
        // the Fill's transform and its own SpriteRenderer are handed to the slider.
        var bar = Make(name, parent, 0f, y);
        var fill = Make("Fill", bar.transform);
        return Add<SpriteSlider>(bar, ("m_value", 1f), ("m_color", color), ("m_lengthTr", fill.transform),
            ("m_sr", fill.AddComponent<SpriteRenderer>()));
    }

    private static SphereCollider Sphere(GameObject go, float radius, bool trigger = false)
    {
        var c = go.AddComponent<SphereCollider>();
        c.radius = radius;
        // Only the power-up's PickUpTrigger passes true; every other sphere made here is solid.
        c.isTrigger = trigger;
        return c;
    }

    private static Price Price(int woods, int meats) => new Price { Woods = woods, Meats = meats };

    private static TMP_Text Text(string name, Transform parent, string text = "")
    {
        var t = Make(name, parent).AddComponent<TMP_Text>();
        t.text = text;
        return t;
    }

    private static Button Button(string name, Transform parent, UnityEngine.Events.UnityAction onClick, out TMP_Text label)
    {
        // The click handler is added as a persistent listener, as Inspector wiring would be. The
        // label is a child named Label with empty text until someone sets it.
        var button = Make(name, parent).AddComponent<Button>();
        UnityEventTools.AddPersistentListener(button.onClick, onClick);
        label = Text("Label", button.transform);
        return button;
    }

    // ---- Town ----

    public static void Town()
    {
        // Clips are shared: chop serves workers and trees, die serves workers and bears, and
        // collect serves every item.
        var chop = new AudioClip("Chop", 0.3f);
        var collect = new AudioClip("Collect", 0.2f);
        var die = new AudioClip("Die", 1f);
        var bite = new AudioClip("Bite", 0.4f);

        // At (0, 14, -14), looking along (0, -1, 1), the view line drops 14 units while moving 14
        // forward, so it meets the ground plane at the origin. Size 7 equals level 0's CameraSize.
        var camera = Make("Main Camera", null, 0f, 14f, -14f);
        camera.tag = "MainCamera";
        camera.transform.rotation = Quaternion.LookRotation(new Vector3(0f, -1f, 1f));
        camera.AddComponent<Camera>().orthographicSize = 7f;

        var ground = Make("Ground", null);
        ground.layer = GroundLayer;
        var groundBox = ground.AddComponent<BoxCollider>();
        // A 100 by 1 by 100 box centred 0.5 below the object puts its top face at y = 0 and spans
        // -50 to 50 on x and z.
        groundBox.size = new Vector3(100f, 1f, 100f);
        groundBox.center = new Vector3(0f, -0.5f, 0f);

        // SFX gets a SoundPlayer template that carries only an AudioSource.
        Add<SFX>(Make("SFX", null), ("Player", Prefab("SoundPlayer", p => p.AddComponent<AudioSource>())));

        // The wood and meat templates each hold one unit of their resource inside a 0.2 sphere.
        var wood = Prefab("Wood", p =>
        {
            Sphere(p, 0.2f);
            Add<Item>(p, ("Woods", 1), ("m_collectSound", collect));
        });
        var meat = Prefab("Meat", p =>
        {
            Sphere(p, 0.2f);
            Add<Item>(p, ("Meats", 1), ("m_collectSound", collect));
        });

        var worker = Prefab("Worker", p =>
        {
            // Workers go on layer 9 so that the dragger's NPC mask, set below, includes them.
            p.layer = NPCLayer;
            Sphere(p, 0.5f);
            p.AddComponent<Rigidbody>().isKinematic = true;
            var agent = p.AddComponent<NavMeshAgent>();
            p.AddComponent<Animator>();
            var axe = Make("Axe", p.transform);
            var axeModel = Make("AxeModel", axe.transform);
            // The axe model starts hidden under Axe; the Weapon on Axe refers to it as DisplayGO.
            axeModel.SetActive(false);
            // The carried pieces are separate flattened templates, 0.3 by 0.2 by 0.3, each used by
            // a WoodStacker capped at five.
            var woodPiece = Prefab("WoodPiece", w => w.transform.localScale = new Vector3(0.3f, 0.2f, 0.3f));
            var meatPiece = Prefab("MeatPiece", m => m.transform.localScale = new Vector3(0.3f, 0.2f, 0.3f));
            var dragable = p.AddComponent<Dragable>();
            // Workers start at full health, 10 of 10, with attack 2. Their health and drag bars
            // sit 1.8 and 2.1 up, and the two stacks sit at local x 0.3 and -0.3, one unit up.
            var npc = Add<NPC>(p, ("m_teamType", TeamTypes.Player), ("m_health", 10), ("m_maxHealth", 10), ("m_attack", 2),
                ("m_chopSound", chop), ("m_dieSound", die), ("chopRange", 1.5f), ("chopInterval", 0.5f),
                ("m_woodStacker", Add<WoodStacker>(Make("WoodStack", p.transform, 0.3f, 1f), ("woodPrefab", woodPiece), ("maxStackSize", 5))),
                ("m_meatStacker", Add<WoodStacker>(Make("MeatStack", p.transform, -0.3f, 1f), ("woodPrefab", meatPiece), ("maxStackSize", 5))),
                ("m_navMeshAgent", agent), ("m_collectRadius", 3f), ("m_canChop", true), ("m_canCollect", true),
                ("m_startWeapon", Add<Weapon>(axe, ("ChopBoost", 1f), ("DisplayGO", axeModel))),
                ("m_weaponParent", Make("Hand", p.transform, 0.5f, 0.5f).transform),
                ("m_healthSlider", Bar("HealthBar", p.transform, 1.8f, new Color(0f, 1f, 0f))),
                ("m_dragSlider", Bar("DragBar", p.transform, 2.1f, new Color(0f, 0.5f, 1f))),
                ("m_dragable", dragable), ("m_dragCD", 4f));
            // The NPC must exist before these lines, because its StartDrag and EndDrag are bound
            // as persistent listeners to the Dragable's start and end events.
            UnityEventTools.AddPersistentListener(dragable.m_onDragStart, npc.StartDrag);
            UnityEventTools.AddPersistentListener(dragable.m_onDragEnd, npc.EndDrag);
        });

        var bear = Prefab("Bear", p =>
        {
            Sphere(p, 0.6f);
            p.AddComponent<Rigidbody>().isKinematic = true;
            var agent = p.AddComponent<NavMeshAgent>();
            agent.speed = 2f;
            p.AddComponent<Animator>();
            var claw = Make("Claw", p.transform, 0.5f, 0.5f);
            Sphere(claw, 0.2f);
            var clawModel = Make("ClawModel", claw.transform);
            clawModel.SetActive(false);
            // The bear's weapon has ChopBoost 3, against the axe's 1, and lives on a ClawWeapon
            // child. An Item on the Claw itself holds that weapon with Holding set, and it becomes
            // the Bear's m_dropWeaponItem.
            var clawWeapon = Add<Weapon>(Make("ClawWeapon", claw.transform), ("ChopBoost", 3f), ("DisplayGO", clawModel));
            Add<Bear>(p, ("m_teamType", TeamTypes.Enemy), ("m_health", 6), ("m_maxHealth", 6), ("m_attack", 2),
                ("m_chopSound", bite), ("m_dieSound", die), ("chopRange", 1.2f), ("chopInterval", 1f),
                ("m_navMeshAgent", agent), ("m_canChop", true), ("m_canMove", true),
                ("m_healthSlider", Bar("HealthBar", p.transform, 1.8f, new Color(1f, 0f, 0f))),
                ("m_searchRadius", 5f), ("m_dropWoods", 2), ("m_dropMeats", 2), ("m_dropInterval", 0.2f),
                ("m_dropWeaponItem", Add<Item>(claw, ("Weapon", clawWeapon), ("Holding", true), ("m_collectSound", collect))),
                ("m_woodItemPrefab", wood), ("m_meatItemPrefab", meat));
        });

        var cityGo = Make("City", null);
        // Three levels: the radius grows 3, 4.5, 6 and the camera size 7, 8.5, 10. The last level
        // is marked IsWinLevel and gets no UpgradePrice.
        var levels = new List<LevelConfig>
        {
            new LevelConfig { Radius = 3f, CameraSize = 7f, MaxNPCCount = 4, MaxHealth = 20, GiveNPCCount = 2, MaxEnemyCount = 1, UpgradePrice = Price(6, 2) },
            new LevelConfig { Radius = 4.5f, CameraSize = 8.5f, MaxNPCCount = 6, MaxHealth = 30, GiveNPCCount = 1, MaxEnemyCount = 2, UpgradePrice = Price(12, 4) },
            new LevelConfig { Radius = 6f, CameraSize = 10f, MaxNPCCount = 8, MaxHealth = 40, GiveNPCCount = 1, MaxEnemyCount = 3, IsWinLevel = true },
        };
        // The city's sphere of radius 1, its NavMeshObstacle and a Bounds child are created inline
        // as field values. A worker costs 3 wood and 1 meat, and a fix costs 2 wood.
        var city = Add<City>(cityGo, ("m_sphereCollider", Sphere(cityGo, 1f)), ("m_obstacle", cityGo.AddComponent<NavMeshObstacle>()),
            ("m_boundsTransform", Make("Bounds", cityGo.transform).transform), ("m_radiusGrowSpeed", 0.5f),
            ("m_healthSlider", Bar("CityHealth", cityGo.transform, 2.5f, new Color(0f, 1f, 0f))),
            ("NPCPrefab", worker), ("NPCPrice", Price(3, 1)), ("FixPrice", Price(2, 0)), ("FixHealthRatio", 0.25f),
            ("LevelConfigs", levels));

        // Three blank house templates, House L0 to House L2, one per building level.
        var houses = new BuildLevelConfig[3];
        for (int i = 0; i < houses.Length; i++)
        {
            houses[i] = new BuildLevelConfig { Prefab = Prefab($"House L{i}", null) };
        }
        Add<UpgradableBuilding>(Make("Building", null), ("Configs", houses));

        // Two trees in level 0's clearing, three in level 1's, the rest farther out.
        float[,] trees =
        {
            { 2.5f, 1f }, { -1.5f, -2.5f }, { 4.5f, 1.5f }, { -4f, 2.5f }, { 0f, -5f }, { 6.5f, -1f }, { -6f, -3f },
            { 1f, 6.5f }, { 8f, 3f }, { -8f, 1f }, { -2f, -8f }, { 3f, -7.8f }, { -3f, 7.8f }, { 6f, 6f },
        };
        // Each row is an x, z pair on the ground plane, so Tree 1 stands at (2.5, 0, 1). The loop
        // makes one tree per row, 14 in all, each with health 3.
        for (int i = 0; i < trees.GetLength(0); i++)
        {
            var tree = Make($"Tree {i + 1}", null, trees[i, 0], 0f, trees[i, 1]);
            Sphere(tree, 0.4f);
            Add<Tree>(tree, ("health", 3), ("WoodPrefab", wood), ("OnChopSound", chop));
        }

        // The bear template is the only entry in the spawner's enemy list, and the spawner is
        // given the city.
        Add<EnemySpawner>(Make("EnemySpawner", null), ("City", city), ("enemyPrefabs", new[] { bear }),
            ("spawnRate", 12f), ("m_spawnRadiusMutl", 3f));
        // Layer numbers turned into masks: 1 << 9 is 512 for NPCs and 1 << 8 is 256 for ground.
        Add<NPCDragger>(Make("NPCDragger", null), ("NPCLayer", (LayerMask)(1 << NPCLayer)), ("GroundLayer", (LayerMask)(1 << GroundLayer)));

        var canvas = Make("Canvas", null);
        var ui = canvas.AddComponent<UIManager>();
        // The three buttons call the city's PurchaseNPC, FixCity and LevelUp, so the city must be
        // built before the canvas.
        var npcButton = Button("NPC", canvas.transform, city.PurchaseNPC, out var npcLabel);
        var fixButton = Button("Fix", canvas.transform, city.FixCity, out var fixLabel);
        var upgradeButton = Button("Upgrade", canvas.transform, city.LevelUp, out var upgradeLabel);
        var endPanel = Make("EndPanel", canvas.transform);
        // Continue and Reset sit under EndPanel and call the UIManager's own methods.
        var continueButton = Button("Continue", endPanel.transform, ui.ContinueGame, out var continueLabel);
        continueLabel.text = "Continue";
        Button("Reset", endPanel.transform, ui.ResetGame, out var resetLabel);
        resetLabel.text = "Play again";
        // UIManager's fields are set here rather than through Add, because ui had to exist first
        // to be the target of the Continue and Reset listeners.
        StandIn.Set(ui, "m_headCountText", Text("HeadCount", canvas.transform));
        StandIn.Set(ui, "m_woodCountText", Text("Woods", canvas.transform));
        StandIn.Set(ui, "m_meatCountText", Text("Meats", canvas.transform));
        StandIn.Set(ui, "m_npcButton", npcButton);
        StandIn.Set(ui, "m_npcButtonText", npcLabel);
        StandIn.Set(ui, "m_npcPurchaseText", "Worker: {0} wood, {1} meat");
        StandIn.Set(ui, "m_fixButton", fixButton);
        StandIn.Set(ui, "m_fixButtonText", fixLabel);
        StandIn.Set(ui, "m_fixText", "Fix: {0} wood, {1} meat");
        StandIn.Set(ui, "m_upgradeButton", upgradeButton);
        StandIn.Set(ui, "m_upgradeButtonText", upgradeLabel);
        StandIn.Set(ui, "m_upgradeText", "Upgrade: {0} wood, {1} meat");
        StandIn.Set(ui, "m_continueGameButton", continueButton);
        StandIn.Set(ui, "m_endPanel", endPanel);
        StandIn.Set(ui, "m_levelName", "Town");
        StandIn.Set(ui, "m_finishText", Text("FinishText", endPanel.transform));
        StandIn.Set(ui, "m_lostText", "The bears have taken the town.");
        StandIn.Set(ui, "m_winText", "The town has grown. You win!");
        StandIn.Set(ui, "m_maxLevelText", "Max level");
        // Deactivated last, after its children are made. EndPanel, its two buttons and FinishText
        // then start inactive in the hierarchy, so PrintHud leaves them out.
        endPanel.SetActive(false);
    }

    private static GameObject Prefab(string name, System.Action<GameObject> build)
    {
        // A null build gives a template with no components beyond its transform, as for the houses
        // and Spark.
        var prefab = StandIn.Prefab(name);
        build?.Invoke(prefab);
        return prefab;
    }

    // ---- Widgets ----

    public static void Widgets()
    {
        var camera = Make("Main Camera", null, 0f, 0f, -10f);
        camera.tag = "MainCamera";
        var mainCamera = camera.AddComponent<Camera>();

        var interacter = Make("Interacter", null);
        // The dispatcher gets the main camera and the mask 1 << 10 = 1024, the layer that each
        // Control object and Player are placed on.
        Add<XUIInteracter>(interacter, ("m_mainCamera", mainCamera), ("m_interactionLayer", (LayerMask)(1 << InteractionLayer)),
            ("m_interactionMode", XUIInteracter.InteractionMods.Mixed));

        // The controls stand in two rows: y = 3 from x = -6 to 6 in steps of 3, and y = 0 for the
        // timeline and Button2D.
        var clickable = Control<Clickable>("Clickable", interacter.transform, -6f, 3f);
        var toggle = Control<Toggleable>("Toggle", interacter.transform, -3f, 3f);
        // The toggle's own event is not covered by Report, so its log listener is added here.
        toggle.m_onToggle.AddListener(on => Debug.Log($"Toggle: {(on ? "on" : "off")}"));
        var dragable = Control<Dragable>("Dragable", interacter.transform, 0f, 3f);
        dragable.ReturnAfterRelease = true;
        dragable.ReturnSpeed = 10f;
        Control<SlideRotator>("Rotator", interacter.transform, 3f, 3f);
        var thresh = Control<AccumeThreshSlider>("ThreshSlider", interacter.transform, 6f, 3f);
        StandIn.Set(thresh, "m_sensitivity", 1f);
        StandIn.Set(thresh, "m_threshold", 100f);
        StandIn.Set(thresh, "m_bothWay", true);
        // The listener's bool picks the word positive or negative in the log line.
        thresh.m_onExceedThresh.AddListener(positive => Debug.Log($"ThreshSlider: past the threshold, {(positive ? "positive" : "negative")}"));
        var timeline = Control<SlideTimeline>("Timeline", interacter.transform, -6f, 0f);
        // The director is added to the timeline's own object, and the 2-second Spin asset is set
        // to loop.
        StandIn.Set(timeline, "m_director", timeline.gameObject.AddComponent<PlayableDirector>());
        StandIn.Set(timeline, "m_animation", new PlayableAsset { name = "Spin", duration = 2.0 });
        StandIn.Set(timeline, "m_loop", true);
        StandIn.Set(timeline, "m_slideSpeed", 0.002f);
        // Made without Control, so Button2D keeps layer 0 and has a 2D box of 1.5 by 1 instead of
        // a 3D box.
        var button2D = Make("Button2D", interacter.transform, -3f, 0f);
        button2D.AddComponent<BoxCollider2D>().size = new Vector2(1.5f, 1f);
        Report(button2D.AddComponent<Clickable>(), "Button2D");

        // Player is tagged Player, sits on the interaction layer with a default box collider, and
        // logs its drag events.
        var player = Make("Player", null, 0f, -2f);
        player.tag = "Player";
        player.layer = InteractionLayer;
        player.AddComponent<BoxCollider>();
        Report(player.AddComponent<Dragable>(), "Player");

        var powerUp = Make("PowerUp", null, 4f, -2f);
        // The power-up's data and rotation script sit on its root, while the 0.5 trigger sphere
        // and TakeablePowerUp sit on its PickUpTrigger child.
        Add<CustomizablePowerUp>(powerUp, ("pickUpSound", new AudioClip("PowerUp", 0.5f)));
        powerUp.AddComponent<PowerUpRotation>();
        var trigger = Make("PickUpTrigger", powerUp.transform);
        Sphere(trigger, 0.5f, true);
        trigger.AddComponent<TakeablePowerUp>();

        // Both rollers follow Player and draw from the same two templates, a hill 2 wide and a
        // rock 3 wide on x. The memory roller also gets the seed string widgets and a render
        // length of 6.
        var hill = Prefab("Hill", p => p.transform.localScale = new Vector3(2f, 1f, 1f));
        var rock = Prefab("Rock", p => p.transform.localScale = new Vector3(3f, 1f, 1f));
        Add<BackGroundRollerFast>(Make("Roller", null, 0f, -4f), ("m_rollerTarget", player.transform), ("m_renderLength", 8f),
            ("m_backGroundPool", new[] { new BackGroundRollerFast.BackGroundObject { GameObject = hill }, new BackGroundRollerFast.BackGroundObject { GameObject = rock } }));
        Add<BackGroundRollerWithMemory>(Make("MemoryRoller", null, -8f, -2f), ("m_rollerTarget", player.transform), ("m_renderLength", 6f),
            ("m_randomSeed", "widgets"),
            ("m_backGroundPool", new[] { new BackGroundRollerWithMemory.BackGroundObject { GameObject = hill }, new BackGroundRollerWithMemory.BackGroundObject { GameObject = rock } }));

        // This camera is not tagged MainCamera, so Camera.main stays the one made first.
        var followCamera = Make("Follow Camera", null, 0f, 8f, -12f);
        followCamera.AddComponent<Camera>();
        Add<CameraFollow>(followCamera, ("player", player.transform));

        var label = Make("Label", null, -4f, -1f);
        label.AddComponent<TextMesh>().text = "Widgets";
        label.AddComponent<FlyingText>();

        // DelaySpawn gets a blank Spark template and a delay of 2.
        Add<DelaySpawn>(Make("DelaySpawn", null, 6f, 0f), ("Prefab", Prefab("Spark", null)), ("Delay", 2f));

        var particles = Make("Particles", null, -6f, -3f);
        particles.transform.localScale = new Vector3(2f, 2f, 2f);
        particles.AddComponent<ParticleSystem>();
        particles.AddComponent<ScaleParticles>();

        var grid = Make("Grid", null, 6f, -2f);
        Add<GridLayout3D>(grid, ("m_interval", new Vector2(0.6f, 0.6f)));
        // Seven children, Cell 1 to Cell 7, all made at the grid's origin; nothing here spaces
        // them.
        for (int i = 1; i <= 7; i++)
        {
            Make($"Cell {i}", grid.transform);
        }
    }

    /// <summary>A control on the interaction layer with a box to be hit by the dispatcher's ray; its events print.</summary>
    private static T Control<T>(string name, Transform parent, float x, float y) where T : Interactable
    {
        // Each control goes on the interaction layer with a default BoxCollider, and then its
        // events are wired to log lines.
        var go = Make(name, parent, x, y);
        go.layer = InteractionLayer;
        go.AddComponent<BoxCollider>();
        return Report(go.AddComponent<T>(), name);
    }

    private static T Report<T>(T control, string name) where T : Interactable
    {
        // The type tests are not exclusive, so a control that matches several classes gets every
        // matching set of log listeners. Slide deltas are printed to one decimal.
        if (control is Clickable clickable)
        {
            clickable.m_onPressDown.AddListener(() => Debug.Log($"{name}: press down"));
            clickable.m_onPress.AddListener(() => Debug.Log($"{name}: press"));
            clickable.m_onPressUp.AddListener(() => Debug.Log($"{name}: press up"));
        }
        if (control is Dragable dragable)
        {
            dragable.m_onPrematureStart.AddListener(() => Debug.Log($"{name}: premature start"));
            dragable.m_onPrematureEnd.AddListener(() => Debug.Log($"{name}: premature end"));
            dragable.m_onDragStart.AddListener(() => Debug.Log($"{name}: drag start"));
            dragable.m_onDrag.AddListener(() => Debug.Log($"{name}: drag"));
            dragable.m_onDragEnd.AddListener(() => Debug.Log($"{name}: drag end"));
        }
        if (control is Slidable slidable)
        {
            slidable.m_onPrematureStart.AddListener(() => Debug.Log($"{name}: premature start"));
            slidable.m_onPrematureEnd.AddListener(() => Debug.Log($"{name}: premature end"));
            slidable.m_onSlideStart.AddListener(() => Debug.Log($"{name}: slide start"));
            slidable.m_onSlide.AddListener(delta => Debug.Log($"{name}: slide {delta:0.0}"));
            slidable.m_onSlideStop.AddListener(() => Debug.Log($"{name}: slide stop"));
        }
        return control;
    }
}
