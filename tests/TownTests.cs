/*
 * Drives the Town scene frame by frame through the Play helpers and checks the game's rules: the
 * level-zero setup, buying workers, repairs, upgrades up to the win, dragging, chopping, fighting,
 * unloading and healing, bear attacks and drops, the end panel, sounds and the wood consumer. Each
 * test starts with Play.Load, then sets resources or positions directly, runs whole frames with
 * Play.Run or StandIn.Step, and reads public members, UI texts and private fields through
 * Play.Get. Since Play.Run counts 60 frames a second, Run(1.1f) is 66 frames.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The Town scene's jobs (T1-T11) and the rules they rest on, driven through the example's scene.
/// </summary>
public class TownTests
{
    private static City City => City.main;

    private static NPC Worker(int index = 0) => (NPC)City.NPCs.ElementAt(index);

    private static string Text(string name) => Play.Find(name).GetComponent<TMP_Text>().text;

    private static Button Button(string name) => Play.Find(name).GetComponent<Button>();

    private static int Count(string name) => StandIn.Objects.Count(o => o.name == name);

    /// <summary>
    /// Copies the first enemy prefab of the first spawner found, so the bear is set up like a
    /// spawned one.
    /// </summary>
    private static Bear SpawnBear(Vector3 position) =>
        Object.Instantiate(Play.All<EnemySpawner>()[0].enemyPrefabs[0], position, Quaternion.identity).GetComponent<Bear>();

    [Fact]
    public void T1_StartAppliesLevelZero()
    {
        Play.Load("Town");
        Assert.Equal(3f, City.CityRadius);
        Assert.Equal(3f, Play.Get<SphereCollider>(City, "m_sphereCollider").radius);
        Assert.Equal(3f, Play.Get<UnityEngine.AI.NavMeshObstacle>(City, "m_obstacle").radius);
        Assert.Equal(new Vector3(3f, 1f, 3f), Play.Find("Bounds").transform.localScale);
        Assert.Equal(7f, Camera.main.orthographicSize);
        Assert.NotNull(Play.Find("House L0(Clone)"));
        Assert.Equal(2, City.NPCs.Count);
        Assert.Equal(20, City.Health);
        Assert.True(Play.Find("Tree 1").transform.localScale.x < 1f);
        // After 66 frames the shrinking Trees 1 and 2 are gone while Tree 3 stays; T4 shows Tree 3
        // going only once the town grows.
        Play.Run(1.1f);
        Assert.Null(Play.Find("Tree 1"));
        Assert.Null(Play.Find("Tree 2"));
        Assert.NotNull(Play.Find("Tree 3"));
        Assert.Equal(1, Count("House L0(Clone)"));
        Assert.Equal("2 / 4", Text("HeadCount"));
        Assert.Equal("0", Text("Woods"));
        Assert.Equal("Worker: 3 wood, 1 meat", Play.Find("NPC").transform.GetChild(0).GetComponent<TMP_Text>().text);
        Assert.Equal("Upgrade: 6 wood, 2 meat", Play.Find("Upgrade").transform.GetChild(0).GetComponent<TMP_Text>().text);
        Assert.False(Button("NPC").interactable);
        // 3 wood and 1 meat exactly meet the worker price on its label, so one frame later the NPC
        // button is on, Fix is on, and Upgrade, at 6 and 2, stays off.
        City.Woods = 3;
        City.Meats = 1;
        Play.Run(0.1f);
        Assert.True(Button("NPC").interactable);
        Assert.True(Button("Fix").interactable);
        Assert.False(Button("Upgrade").interactable);
    }

    [Fact]
    public void T2_BuyAWorker()
    {
        Play.Load("Town");
        // 4 wood and 1 meat less the worker's 3 and 1 leaves 1 and 0, and the new worker is placed
        // inside the town.
        City.Woods = 4;
        City.Meats = 1;
        Play.Run(0.1f);
        Assert.True(Button("NPC").Click());
        Assert.Equal(3, City.NPCs.Count);
        Assert.Equal(1, City.Woods);
        Assert.Equal(0, City.Meats);
        Assert.True(City.IsInsideCity(City.NPCs.Last().transform.position));
    }

    [Fact]
    public void PurchaseIsRefusedWhenShortAndAtTheCap()
    {
        Play.Load("Town");
        City.Woods = 3;
        // 3 wood with no meat buys nothing; then with 10 of each, a cap of 2 already met by the
        // two starting workers refuses the purchase and charges nothing.
        City.PurchaseNPC();
        Assert.Equal(2, City.NPCs.Count);
        Assert.Equal(3, City.Woods);
        City.Meats = 10;
        City.Woods = 10;
        City.MaxNPCCount = 2;
        City.PurchaseNPC();
        Assert.Equal(2, City.NPCs.Count);
        Assert.Equal(10, City.Woods);
    }

    [Fact]
    public void T3_RepairTheTown()
    {
        Play.Load("Town");
        City.Health = 5;
        City.Woods = 2;
        Play.Run(0.1f);
        Assert.True(Button("Fix").Click());
        Assert.Equal(10, City.Health);
        Assert.Equal(0, City.Woods);
    }

    [Fact]
    public void FixChargesNothingAtFullHealthAndRoundsUpWithinTheMaximum()
    {
        Play.Load("Town");
        // At full health (20) FixCity spends nothing; from 19 it stops at the maximum 20; from 0
        // with the ratio at 0.33, 0.33 × 20 = 6.6 is rounded up to 7.
        City.Woods = 10;
        City.FixCity();
        Assert.Equal(10, City.Woods);
        City.Health = 19;
        City.FixCity();
        Assert.Equal(20, City.Health);
        City.Health = 0;
        City.FixHealthRatio = 0.33f;
        City.FixCity();
        Assert.Equal(7, City.Health);
    }

    [Fact]
    public void T4_UpgradeTheTownToTheWinLevel()
    {
        Play.Load("Town");
        Play.Run(1.1f);
        City.Woods = 6;
        City.Meats = 2;
        Play.Run(0.1f);
        Assert.True(Button("Upgrade").Click());
        Assert.Equal(1, City.Level);
        Assert.Equal(0, City.Woods);
        // One second into the growth the radius and camera size sit between their old and new
        // values (3 to 4.5, 7 to 8.5) and the house is already the level-one one; 1.5 s later both
        // have reached 4.5 and 8.5.
        Play.Run(1f);
        Assert.InRange(City.CityRadius, 3.1f, 4.4f);
        Assert.InRange(Camera.main.orthographicSize, 7.1f, 8.4f);
        Assert.Null(Play.Find("Tree 3"));
        Assert.Null(Play.Find("Tree 5"));
        Assert.NotNull(Play.Find("Tree 6"));
        Assert.Null(Play.Find("House L0(Clone)"));
        Assert.NotNull(Play.Find("House L1(Clone)"));
        Play.Run(1.5f);
        Assert.Equal(4.5f, City.CityRadius);
        Assert.Equal(8.5f, Camera.main.orthographicSize);
        Assert.Equal(6, City.MaxNPCCount);
        Assert.Equal(30, City.Health);
        Assert.Equal(3, City.NPCs.Count);
        Assert.False(City.GameFinished);

        // Level two, reached by calling LevelUp with 12 wood and 4 meat, wins; from then the
        // button reads Max level and stays off even with 100 of each, and LevelUp changes neither
        // level nor wood.
        City.Woods = 12;
        City.Meats = 4;
        City.LevelUp();
        Play.Run(3f);
        Assert.Equal(2, City.Level);
        Assert.True(City.GameFinished);
        Assert.Equal("The town has grown. You win!", Text("FinishText"));
        Assert.Equal("Max level", Play.Find("Upgrade").transform.GetChild(0).GetComponent<TMP_Text>().text);
        City.Woods = 100;
        City.Meats = 100;
        Play.Run(0.1f);
        Assert.False(Button("Upgrade").interactable);
        City.LevelUp();
        Assert.Equal(2, City.Level);
        Assert.Equal(100, City.Woods);

        // A level with no house takes the old one down, and a later upgrade still builds.
        var building = Play.All<UpgradableBuilding>().Single();
        building.UpdateBuilding(3);
        Play.Run(1.1f);
        Assert.Null(Play.Find("House L2(Clone)"));
        // Checked without running a frame, so UpdateBuilding puts the level-one house up within
        // the call itself.
        building.UpdateBuilding(1);
        Assert.NotNull(Play.Find("House L1(Clone)"));
    }

    [Fact]
    public void T5_DragAWorker()
    {
        Play.Load("Town");
        var worker = Worker();
        var dragable = worker.GetComponent<Dragable>();
        var target = new Vector3(5f, 0f, -3f);
        // A drag ending outside the town leaves the worker on the target with dragging over,
        // dragging locked and the cooldown slider starting near zero.
        Play.Drag(worker.transform.position, target);
        Assert.True((worker.transform.position - target).magnitude < 0.01f);
        Assert.False(worker.Dragging);
        Assert.False(dragable.CanDrag);
        Assert.True(Play.Get<SpriteSlider>(worker, "m_dragSlider").Value < 0.1f);

        // A finger on bare ground picks nothing, and a worker cooling down can't be picked.
        var other = Worker(1);
        var otherStart = other.transform.position;
        Play.Drag(new Vector3(-5f, 0f, -5f), new Vector3(-6f, 0f, -6f));
        Play.Drag(target, new Vector3(6f, 0f, -3f));
        Assert.True(otherStart == other.transform.position);
        Assert.True(target == worker.transform.position);
        // 4.1 s later the cooldown has run out and the worker can be picked again.
        Play.Run(4.1f);
        Assert.True(dragable.CanDrag);

        // Without a touch screen the mouse drags; a drag kept inside the town has no cooldown.
        Input.touchSupported = false;
        var inside = new Vector3(1f, 0f, 1f);
        // Three frames of mouse input: press on the other worker where it started, hold over a
        // point inside the town, release there.
        foreach (var (at, held) in new[] { (otherStart, true), (inside, true), (inside, false) })
        {
            Input.SetMouse(Play.OnScreen(at), held);
            StandIn.Step(Program.StepTime);
        }
        Assert.True((other.transform.position - inside).magnitude < 0.01f);
        Assert.True(other.GetComponent<Dragable>().CanDrag);
    }

    [Fact]
    public void T6_WorkersChopFightAndTakeBetterWeapons()
    {
        Play.Load("Town");
        var worker = Worker();
        var tree = Play.Find("Tree 9").GetComponent<Tree>();
        // Placed beside Tree 9, the worker chops it to 2 health within 6 frames and fells it
        // within 2 s more, holding 3 wood.
        worker.transform.position = new Vector3(8f, 0f, 4.2f);
        Play.Run(0.1f);
        Assert.Equal(2, tree.health);
        Play.Run(2f);
        Assert.True(tree == null);
        Assert.Equal(3, worker.m_woodStacker.Count);

        // A bear one unit further out is struck down to 4 health within 6 frames.
        var bear = SpawnBear(new Vector3(9f, 0f, 4.2f));
        Play.Run(0.1f);
        Assert.Equal(4, bear.Health);
        // The dead bear lingers in range, but it is no longer a target.
        Play.Run(1f);
        Assert.True(bear.IsDead);
        Assert.Null(Play.Get<GameObject>(worker, "m_currentAttackTarget"));
        // Once the bear is gone the worker carries the claw it dropped, its starting weapon
        // compares equal to null as a destroyed object, and the bear's drops are collected: 3 + 2
        // = 5 wood and 2 meat.
        Play.Run(2f);
        Assert.True(bear == null);
        Assert.Equal("ClawWeapon", Play.Get<Weapon>(worker, "m_currentWeapon").name);
        Assert.True(Play.Get<Weapon>(worker, "m_startWeapon") == null);
        Assert.Equal(5, worker.m_woodStacker.Count);
        Assert.Equal(2, worker.m_meatStacker.Count);
    }

    [Fact]
    public void AFullStackTakesNoMore()
    {
        Play.Load("Town");
        var worker = Worker();
        var tree = Play.Find("Tree 9").GetComponent<Tree>();
        // At 10 health the tree outlasts a full stack: after 5 s the worker holds 5 wood and the
        // tree has taken exactly 5 chops, so chopping stops at a full stack, and AddWood at 5 adds
        // nothing.
        tree.health = 10;
        worker.transform.position = new Vector3(8f, 0f, 4.2f);
        Play.Run(5f);
        Assert.Equal(5, worker.m_woodStacker.Count);
        Assert.Equal(5, tree.health);
        worker.m_woodStacker.AddWood();
        Assert.Equal(5, worker.m_woodStacker.Count);
    }

    [Fact]
    public void AStrikeAtAnUnknownKindOfTargetThrows()
    {
        Play.Load("Town");
        var worker = Worker();
        // The rock has a collider but none of the components the strike code knows, and goes
        // straight into the private target field; StandIn.Send catches the thrown exception and
        // writes it to Debug.Lines, so the test looks for the logged line, not for a throw.
        worker.transform.position = new Vector3(-5f, 0f, -6f);
        var rock = new GameObject("Rock");
        rock.transform.position = new Vector3(-5f, 0f, -7f);
        rock.AddComponent<SphereCollider>();
        StandIn.Set(worker, "m_currentAttackTarget", rock);
        StandIn.Step(Program.StepTime);
        Assert.Contains(Debug.Lines, l => l.StartsWith("Exception: Exception: Chop target unkown"));
    }

    [Fact]
    public void T7_WorkersUnloadAndHealInTheTown()
    {
        Play.Load("Town");
        var worker = Worker();
        worker.m_woodStacker.AddWood();
        worker.m_woodStacker.AddWood();
        worker.m_meatStacker.AddWood();
        worker.Health = 5;
        // In the town the worker's 2 wood and 1 meat move into the town's stock within 6 frames;
        // its health then rises by 1 over the next second and stops at 10 however long it waits.
        Play.Run(0.1f);
        Assert.Equal(2, City.Woods);
        Assert.Equal(1, City.Meats);
        Assert.Equal(0, worker.m_woodStacker.Count);
        Assert.Equal(0, worker.m_meatStacker.Count);
        Play.Run(1f);
        Assert.Equal(6, worker.Health);
        Play.Run(10f);
        Assert.Equal(10, worker.Health);
    }

    [Fact]
    public void T8_BearsSpawnTargetStrikeAndDrop()
    {
        Play.Load("Town");
        // After 726 frames exactly one bear has spawned, 8.5 to 9 units from the town, aiming at
        // the town itself.
        Play.Run(12.1f);
        var bear = Play.All<Bear>().Single();
        Assert.InRange(Vector3.Distance(bear.transform.position, City.transform.position), 8.5f, 9f);
        Assert.Equal(City.gameObject, Play.Get<GameObject>(bear, "m_currentAttackTarget"));

        // The nearest worker outside the town is taken first, unless it is being dragged.
        var worker = Worker();
        worker.transform.position = bear.transform.position + new Vector3(3f, 0f, 0f);
        Play.Run(0.1f);
        Assert.Equal(worker.gameObject, Play.Get<GameObject>(bear, "m_currentAttackTarget"));
        // Once the worker is dragged into the town at (0, 0, 1), the bear wounds the town over the
        // next 8 s, and no second bear spawns in that time.
        worker.StartDrag();
        worker.transform.position = new Vector3(0f, 0f, 1f);
        worker.EndDrag();
        Play.Run(8f);
        Assert.True(City.Health < 20);
        Assert.Single(Play.All<Bear>());

        // Health 1 falls to 0 within 66 frames; the loss text shows and Continue stays off.
        City.Health = 1;
        Play.Run(1.1f);
        Assert.True(City.IsDead);
        Assert.Equal("The bears have taken the town.", Text("FinishText"));
        Assert.False(Button("Continue").interactable);

        // A worker kills the bear; it drops its weapon, then its woods, then its meats.
        worker.transform.position = bear.transform.position + new Vector3(1f, 0f, 0f);
        worker.CanCollect = false;
        worker.CanChop = true;
        bear.Health = 2;
        // Clearing IsDead lets the game run on; with the bear at 2 health and the worker beside it
        // and able to chop, 3 frames kill it.
        City.IsDead = false;
        Play.Run(0.05f);
        Assert.True(bear.IsDead);
        var claw = Play.Find("Claw").GetComponent<Item>();
        Assert.False(claw.Holding);
        Assert.Null(claw.transform.parent);
        Assert.Equal(1, Count("Wood(Clone)"));
        // The drops come out over time: the claw and the first wood at once, the second wood by
        // 0.3 s, both meats by 0.7 s, and the body is gone 1.5 s later.
        Play.Run(0.3f);
        Assert.Equal((2, 0), (Count("Wood(Clone)"), Count("Meat(Clone)")));
        Play.Run(0.4f);
        Assert.Equal(2, Count("Meat(Clone)"));
        Play.Run(1.5f);
        Assert.True(bear == null);
    }

    [Fact]
    public void T9_EndOfGame()
    {
        Play.Load("Town");
        // The private flag forces a win without reaching level two.
        StandIn.Set(City, "m_gameFinished", true);
        Play.Run(0.1f);
        Assert.Equal("The town has grown. You win!", Text("FinishText"));
        Assert.True(Button("Continue").Click());
        Play.Run(0.1f);
        Assert.Null(Play.Find("EndPanel"));

        Play.Load("Town");
        // After a loss Continue refuses the click, while Reset puts a new City in place: woods
        // back to 0 though 5 were set, two workers, no end panel.
        City.Die();
        City.Woods = 5;
        Play.Run(0.1f);
        Assert.Equal("The bears have taken the town.", Text("FinishText"));
        Assert.False(Button("Continue").Click());
        var old = City;
        Assert.True(Button("Reset").Click());
        Assert.NotSame(old, City);
        Assert.Equal(0, City.Woods);
        Play.Run(0.1f);
        Assert.Equal(2, City.NPCs.Count);
        Assert.Null(Play.Find("EndPanel"));
    }

    [Fact]
    public void T10_SoundsPlayFromTheirOwnObject()
    {
        Play.Load("Town");
        // A half-second clip logs once and spawns one SoundPlayer, which is gone within 36 frames;
        // a null clip logs and spawns nothing.
        SFX.instance.PlaySound(new AudioClip("Ding", 0.5f));
        SFX.instance.PlaySound(null);
        Assert.Equal(1, Play.Logged("Sound: Ding"));
        Assert.Equal(1, Count("SoundPlayer(Clone)"));
        Play.Run(0.6f);
        Assert.Equal(0, Count("SoundPlayer(Clone)"));
    }

    [Fact]
    public void T11_WoodConsumerCountsWoodsOneByOne()
    {
        Play.Load("Town");
        WoodConsumer consumer = null;
        // Built inside StandIn.Load so the consumer's Awake and OnValidate run after every field
        // is set; that is how the display already has the scale (2, 1, 3) from width and height
        // before any frame.
        StandIn.Load(() =>
        {
            var go = new GameObject("Consumer");
            consumer = go.AddComponent<WoodConsumer>();
            consumer.FinishCreate = StandIn.Prefab("Finish");
            consumer.NPC = City.NPCPrefab;
            consumer.NPC_SpawnPoint = go.transform;
            consumer.woodText = new GameObject("Count", go.transform).AddComponent<TextMesh>();
            consumer.displayerTR = new GameObject("Display", go.transform).transform;
            consumer.PowerUpParticle = go.AddComponent<ParticleSystem>();
            consumer.PowerUpSound = new AudioClip("PowerUp", 1f);
            consumer.width = 2f;
            consumer.height = 3f;
        });
        Assert.Equal(new Vector3(2f, 1f, 3f), consumer.displayerTR.localScale);
        StandIn.Step(Program.StepTime);
        Assert.Equal("0", consumer.woodText.text);
        // Zero wood is refused; batches of 12 and then 8 are taken, each playing the power-up
        // particle and sound once, the Finish object is made only once, one more worker appears
        // between the two, and the text shows the total 20.
        Assert.False(consumer.ConsumeWood(0));
        Assert.True(consumer.ConsumeWood(12));
        Assert.Equal((1, 3, 1), (Count("Finish(Clone)"), Count("Worker(Clone)"), consumer.PowerUpParticle.PlayCount));
        Assert.True(consumer.ConsumeWood(8));
        Assert.Equal((1, 4, 2), (Count("Finish(Clone)"), Count("Worker(Clone)"), consumer.PowerUpParticle.PlayCount));
        Assert.Equal("20", consumer.woodText.text);
        Assert.Equal(2, Play.Logged("Sound: PowerUp"));
    }
}
