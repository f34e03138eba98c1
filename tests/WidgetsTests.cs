/*
 * Drives the Widgets and Town scenes through simulated touches, timed runs and direct field
 * changes, then checks the log lines, transforms and component state each widget leaves behind.
 * Each test loads its scene first, so no state carries over between tests. The helpers turn scene
 * objects into screen points and feed touch phases in the order a real finger would give them:
 * Began, then Moved or Stationary, then Ended.
 */
using System;
using System.Linq;
using UnityEditor.Events;
using UnityEngine;
using Xunit;

/// <summary>
/// The Widgets scene's jobs (W1-W13) and the rules they rest on, driven through the example's scene.
/// </summary>
public class WidgetsTests
{
    /// <summary>
    /// Delta passed with Began, Stationary and Ended touches, where the finger has not moved.
    /// </summary>
    private static readonly Vector2 NoMove = Vector2.zero;

    private static T Get<T>(string name) => Play.Find(name).GetComponent<T>();

    /// <summary>
    /// Screen point of a named object, used as the touch position so the touch lands on it.
    /// </summary>
    private static Vector2 At(string name) => Play.OnScreen(Play.Find(name).transform.position);

    /// <summary>A finger down on the object, moved by each delta in turn, then lifted.</summary>
    private static void Slide(string name, params float[] deltas)
    {
        // Each Moved touch carries both the new position and the same delta, so the position stays
        // equal to the start plus the sum of deltas; the Ended touch is sent at that final point.
        var p = At(name);
        Program.Touch(p, NoMove, TouchPhase.Began);
        foreach (var d in deltas)
        {
            p += new Vector2(d, 0f);
            Program.Touch(p, new Vector2(d, 0f), TouchPhase.Moved);
        }
        Program.Touch(p, NoMove, TouchPhase.Ended);
    }

    [Fact]
    public void W1_TouchDispatch()
    {
        Play.Load("Widgets");
        Play.Tap(Play.Find("Clickable").transform.position);
        // One tap sends Began then Ended, so press down and press up are each logged exactly once.
        Assert.Equal((1, 1), (Play.Logged("Clickable: press down"), Play.Logged("Clickable: press up")));
        Play.Tap(Play.Find("Button2D").transform.position);
        Assert.Equal(1, Play.Logged("Button2D: press up"));

        var clickable = Get<Clickable>("Clickable");
        Program.Touch(At("Clickable"), NoMove, TouchPhase.Began);
        Program.Touch(At("Clickable"), NoMove, TouchPhase.Stationary);
        // A Stationary touch after Began keeps the press going, so the widget is still
        // mid-interaction.
        Assert.True(clickable.Interacting);
        XUIInteracter.main.CanInteract = false;
        Assert.False(clickable.Interacting);
        // Turning interaction off ends the held press and fires its press up, which is the second
        // one logged after the earlier tap.
        Assert.Equal(2, Play.Logged("Clickable: press up"));

        XUIInteracter.main.CanInteract = true;
        var toggle = Get<Toggleable>("Toggle");
        XUIInteracter.main.SetCurrentInteractable(toggle);
        XUIInteracter.main.SetCurrentInteractable(clickable);
        // While the toggle holds the current slot, asking for the clickable leaves the toggle in
        // place rather than switching.
        Assert.True(toggle.Interacting);
        Assert.False(clickable.Interacting);

        var marker = new GameObject("Marker");
        XUIInteracter.main.SetAtMouse(marker, 2f);
        // The second argument sets the depth, which shows up as z = 2 in the placed position; the
        // same holds for z = 1 at the camera centre below.
        Assert.True(new Vector3(-6f, 3f, 2f) == marker.transform.position);
        XUIInteracter.main.SetAtCameraCenter(marker, 1f);
        Assert.True(new Vector3(0f, 0f, 1f) == marker.transform.position);
    }

    [Fact]
    public void W2_ClickAndToggle()
    {
        Play.Load("Widgets");
        Program.Touch(At("Clickable"), NoMove, TouchPhase.Began);
        Program.Touch(At("Clickable"), NoMove, TouchPhase.Stationary);
        Program.Touch(At("Clickable"), NoMove, TouchPhase.Stationary);
        Program.Touch(At("Clickable"), NoMove, TouchPhase.Ended);
        // "press" is logged three times over Began and two Stationary frames, while down and up
        // are each logged once.
        Assert.Equal((1, 3, 1), (Play.Logged("Clickable: press down"), Play.Logged("Clickable: press"), Play.Logged("Clickable: press up")));

        Program.Touch(At("Toggle"), NoMove, TouchPhase.Began);
        // The toggle flips on release, not on touch-down.
        Assert.Equal(0, Play.Logged("Toggle: on"));
        Program.Touch(At("Toggle"), NoMove, TouchPhase.Ended);
        Assert.Equal(1, Play.Logged("Toggle: on"));
        Play.Tap(Play.Find("Toggle").transform.position);
        Assert.Equal(1, Play.Logged("Toggle: off"));

        // Code listeners go; a listener set in the scene stays.
        var particles = Get<ParticleSystem>("Particles");
        var clickable = Get<Clickable>("Clickable");
        UnityEventTools.AddPersistentListener(clickable.m_onPressDown, particles.Play);
        clickable.ClearInteractableEvents();
        Play.Tap(Play.Find("Clickable").transform.position);
        // Still one press down: the logging listener added from code was removed by the clear, so
        // the new tap adds no log line.
        Assert.Equal(1, Play.Logged("Clickable: press down"));
        // The scene-set listener survived the clear and played the particles once.
        Assert.Equal(1, particles.PlayCount);
    }

    [Fact]
    public void W3_DragStartsPastTenPixelsFollowsAndReturns()
    {
        Play.Load("Widgets");
        var dragable = Play.Find("Dragable").transform;
        var start = At("Dragable");
        Program.Touch(start, NoMove, TouchPhase.Began);
        // The offset (6, 8) has length exactly 10, which is not yet past the drag threshold.
        Program.Touch(start + new Vector2(6f, 8f), new Vector2(6f, 8f), TouchPhase.Moved);
        Assert.Equal(0, Play.Logged("Dragable: drag start"));
        // At (30, 0) the finger is 30 pixels from the start, so the drag begins here.
        Program.Touch(start + new Vector2(30f, 0f), new Vector2(24f, -8f), TouchPhase.Moved);
        Assert.Equal(1, Play.Logged("Dragable: drag start"));
        Program.Touch(start + new Vector2(144f, -72f), new Vector2(114f, -72f), TouchPhase.Moved);
        // The object follows the finger while dragging.
        Assert.True(new Vector3(2f, 2f, 0f) == dragable.position);
        Program.Touch(start + new Vector2(144f, -72f), NoMove, TouchPhase.Ended);
        Assert.Equal((1, 0), (Play.Logged("Dragable: drag end"), Play.Logged("Dragable: premature end")));
        Play.Run(2f);
        // After release the object eases back to its start at (0, 3, 0) within two seconds.
        Assert.True((dragable.position - new Vector3(0f, 3f, 0f)).magnitude < 0.01f);

        Play.Tap(dragable.position);
        // The tap logs a second premature start and its premature end, but no new drag start,
        // because the finger never moved past the threshold.
        Assert.Equal((2, 1, 1), (Play.Logged("Dragable: premature start"), Play.Logged("Dragable: premature end"), Play.Logged("Dragable: drag start")));
    }

    [Fact]
    public void W4_SlidersReportAccumulateAndScrub()
    {
        Play.Load("Widgets");
        // A 0.05 slide is too small to start a slide, yet it still turns the rotator (see the
        // 50.05 below).
        Slide("Rotator", 0.05f);
        Assert.Equal(0, Play.Logged("Rotator: slide start"));
        Slide("Rotator", 20f, 30f);
        Assert.Equal((1, 1), (Play.Logged("Rotator: slide start"), Play.Logged("Rotator: slide stop")));
        // The first delta of a slide starts it and is not reported as a slide value; only the
        // later 30 is.
        Assert.Equal((0, 1), (Play.Logged("Rotator: slide 20.0"), Play.Logged("Rotator: slide 30.0")));
        // All three deltas turn the rotator: 0.05 + 20 + 30 = 50.05 degrees, applied as a negative
        // yaw, so y reads 360 - 50.05.
        Assert.Equal(360f - 50.05f, Play.Find("Rotator").transform.rotation.eulerAngles.y, 2);

        var thresh = Get<AccumeThreshSlider>("ThreshSlider");
        Slide("ThreshSlider", 60f);
        // 60 alone stays under the threshold.
        Assert.Equal(0, Play.Logged("ThreshSlider: past the threshold, positive"));
        Slide("ThreshSlider", 50f);
        // The sum carries across separate slides: 60 + 50 = 110, which passes the threshold once.
        Assert.Equal(110f, Play.Get<float>(thresh, "m_accumulation"));
        Assert.Equal(1, Play.Logged("ThreshSlider: past the threshold, positive"));

        // One way, below zero: only the negative side counts. Decay eases the sum to zero and release resets it.
        StandIn.Set(thresh, "m_bothWay", false);
        StandIn.Set(thresh, "m_threshold", -50f);
        StandIn.Set(thresh, "m_decrease", true);
        Slide("ThreshSlider", -100f);
        Assert.Equal(1, Play.Logged("ThreshSlider: past the threshold, negative"));
        // After the -100 slide is released the accumulation is back at zero.
        Assert.Equal(0f, Play.Get<float>(thresh, "m_accumulation"));
        Slide("ThreshSlider", 300f);
        // With one-way counting on the negative side, +300 fires nothing; the positive count stays
        // at its earlier 1.
        Assert.Equal(1, Play.Logged("ThreshSlider: past the threshold, positive"));

        var director = Get<UnityEngine.Playables.PlayableDirector>("Timeline");
        var start = At("Timeline");
        Program.Touch(start, NoMove, TouchPhase.Began);
        // Only the delta drives scrubbing; the touch position stays at the start point.
        Program.Touch(start, new Vector2(100f, 0f), TouchPhase.Moved);
        Assert.Equal(0.4, director.time, 1);
        Program.Touch(start, new Vector2(450f, 0f), TouchPhase.Moved);
        // A further 450-pixel delta leaves the time near 0.2, below the 0.4 reached after the
        // first 100.
        Assert.Equal(0.2, director.time, 1);
        Program.Touch(start, NoMove, TouchPhase.Ended);
        // Releasing the scrub leaves the timeline paused.
        Assert.False(director.Playing);
    }

    [Fact]
    public void W5_SpriteSliderClampsAndColours()
    {
        Play.Load("Town");
        var bar = Play.Find("CityHealth").GetComponent<SpriteSlider>();
        var fill = bar.transform.GetChild(0);
        City.main.Health = 5;
        Play.Run(0.1f);
        // Health 5 shows as a fill scale of 0.25.
        Assert.Equal(0.25f, fill.localScale.x);
        bar.Value = 2f;
        // Values are clamped to 0..1: 2 gives full scale and -1 reads back as 0.
        Assert.Equal(1f, fill.localScale.x);
        bar.Value = -1f;
        Assert.Equal(0f, bar.Value);
        // At zero the fill colour is pure green (0, 1, 0).
        Assert.Equal(new Color(0f, 1f, 0f), fill.GetComponent<SpriteRenderer>().color);
        bar.Color = Color.blue;
        // Setting the colour directly overrides it.
        Assert.Equal(Color.blue, fill.GetComponent<SpriteRenderer>().color);
    }

    [Fact]
    public void W6_GridLaysChildrenOut()
    {
        Play.Load("Widgets");
        var grid = Get<GridLayout3D>("Grid");
        Vector3 Cell(int i) => Play.Find($"Cell {i}").transform.position;
        // Neighbouring cells sit 1.2 apart in x and y, e.g. cells 1 and 3 differ by 1.2 in y and
        // cells 1 and 7 by 1.2 in x.
        Assert.True(new Vector3(5.4f, -1.4f, 0f) == Cell(1));
        Assert.True(new Vector3(5.4f, -2.6f, 0f) == Cell(3));
        Assert.True(new Vector3(6.6f, -1.4f, 0f) == Cell(7));

        StandIn.Set(grid, "m_fixRowCount", true);
        StandIn.Set(grid, "m_fixedRowCount", 1);
        StandIn.Step(Program.StepTime);
        // With one fixed row every cell sits on y = -2, and cell 7 moves out to x = 7.8.
        Assert.True(new Vector3(7.8f, -2f, 0f) == Cell(7));

        // Fixed counts with too few cells fall back to the square grid.
        StandIn.Set(grid, "m_fixedRowCount", 2);
        StandIn.Set(grid, "m_fixColumnCount", true);
        StandIn.Set(grid, "m_fixedColumnCount", 2);
        StandIn.Step(Program.StepTime);
        // Two rows by two columns gives 4 cells, fewer than the 7 children, so cell 7 returns to
        // its square-grid spot.
        Assert.True(new Vector3(6.6f, -1.4f, 0f) == Cell(7));

        // Past 100 children only the first 100 are laid out, even when the fixed counts give more cells.
        for (int i = 8; i <= 110; i++)
        {
            // The constructor takes the grid as parent, adding cells 8 to 110 and giving 110
            // children in all.
            new GameObject($"Cell {i}", grid.transform);
        }
        StandIn.Set(grid, "m_fixRowCount", false);
        StandIn.Set(grid, "m_fixedColumnCount", 7);
        StandIn.Step(Program.StepTime);
        // Laying out more than 100 children must not log an exception.
        Assert.DoesNotContain(Debug.Lines, l => l.StartsWith("Exception"));
        Assert.True(new Vector3(7.8f, -3.2f, 0f) == Cell(100));
        // Cell 101 is past the first 100, so the layout does not move it and it stays at (6, -2).
        Assert.True(new Vector3(6f, -2f, 0f) == Cell(101));
    }

    /// <summary>
    /// Left and right edges of each child, taken from its local x plus or minus half its x scale;
    /// this treats scale as the piece's width.
    /// </summary>
    private static (float left, float right)[] Pieces(string roller) => Play.Find(roller).GetComponent<Transform>()
        .Children().Select(t => (t.localPosition.x - t.localScale.x / 2f, t.localPosition.x + t.localScale.x / 2f)).ToArray();

    [Fact]
    public void W7_FastRollerKeepsPiecesAroundTheTarget()
    {
        Play.Load("Widgets");
        var pieces = Pieces("Roller");
        // At load the pieces cover at least -4 to 4 around the player at x = 0.
        Assert.True(pieces.Min(p => p.left) <= -4f && pieces.Max(p => p.right) >= 4f);
        Play.Find("Player").transform.position = new Vector3(30f, -2f, 0f);
        StandIn.Step(Program.StepTime);
        StandIn.Step(Program.StepTime);
        pieces = Pieces("Roller");
        // After the player jumps to x = 30, two steps are enough to cover 26 to 34.
        Assert.True(pieces.Min(p => p.left) <= 26f && pieces.Max(p => p.right) >= 34f);
        // Every piece overlaps the 26 to 34 window, so no piece is left behind near the old
        // position.
        Assert.All(pieces, p => Assert.True(p.right > 26f && p.left < 34f));
    }

    [Fact]
    public void W8_MemoryRollerGivesTheSameLayoutWhenTheTargetReturns()
    {
        Play.Load("Widgets");
        var roller = Get<BackGroundRollerWithMemory>("MemoryRoller");
        var player = Play.Find("Player").transform;
        // The layout is sorted name@x pairs, so child order does not affect the comparison.
        string Layout() => string.Join(",", Play.Find("MemoryRoller").transform.Children().Select(t => $"{t.name}@{t.localPosition.x}").OrderBy(x => x));
        var before = Layout();
        player.position = new Vector3(20f, -2f, 0f);
        StandIn.Step(Program.StepTime);
        Assert.NotEqual(before, Layout());
        player.position = new Vector3(0f, -2f, 0f);
        StandIn.Step(Program.StepTime);
        // Returning the target rebuilds exactly the first layout, names and positions alike.
        Assert.Equal(before, Layout());

        var at = roller.GetCountPositionWithRelativeX(8f);
        // The player's position maps to the same count as relative x 8.
        Assert.Equal(at, roller.GetCountPositionWithTransform(player));
        // Past the pieces made so far, the search makes more first.
        Assert.InRange(roller.GetCountPositionWithRelativeX(500f), 166, 249);
        var id = roller.GetObjectIDAtCountPos(at);
        var piece = Play.Find("MemoryRoller").transform.Children().Single(t => t.localPosition.x - t.localScale.x / 2f < 8f && t.localPosition.x + t.localScale.x / 2f >= 8f);
        // The piece spanning x = 8 is a clone of the pool entry at that count.
        Assert.Equal(roller.BackGroundPool[id].GameObject.name + "(Clone)", piece.name);
        roller.SetBackGroundPool(new[] { roller.BackGroundPool[1].GameObject });
        // Replacing the pool with one object gives a single entry of length 3.
        Assert.Equal(3f, roller.BackGroundPool.Single().Length);

        // A sequence pool takes each piece and its length from the callbacks.
        BackGroundRollerWithMemory sequence = null;
        StandIn.Load(() =>
        {
            sequence = new GameObject("Sequence").AddComponent<BackGroundRollerWithMemory>();
            sequence.transform.position = new Vector3(-3f, -2f, 0f);
            StandIn.Set(sequence, "m_rollerTarget", player);
            StandIn.Set(sequence, "m_renderLength", 2f);
            sequence.RollType = BackGroundRollerWithMemory.RollTypes.SequencePool;
            sequence.Func_GetObjectLengthAtCountPos = i => 1f;
            sequence.Func_GetSpawnObjectInstanceAtCountPos = i => new GameObject($"Piece {i}");
        });
        // With unit lengths, piece i spans i to i + 1; the player at x 0, three units right of the
        // roller at -3, with render length 2 yields pieces 1 to 3.
        StandIn.Step(Program.StepTime);
        Assert.Equal(new[] { "Piece 1", "Piece 2", "Piece 3" }, sequence.transform.Children().Select(t => t.name).OrderBy(x => x));
        // Piece 2 spans 2 to 3, so its centre is 2.5.
        Assert.Equal(2.5f, Play.Find("Piece 2").transform.localPosition.x);
    }

    [Fact]
    public void W9_GizmosDrawClosedOutlines()
    {
        Gizmos.Lines.Clear();
        MoreGizmos.DrawMultiLine(Vector3.zero, Vector3.right, Vector3.up);
        // Three points give three lines, the last one closing back to the first point.
        Assert.Equal(3, Gizmos.Lines.Count);
        Assert.True(Gizmos.Lines[2].to == Vector3.zero);
        MoreGizmos.DrawMultiLine(Vector3.one);
        // A single point draws no line, so the count stays at 3.
        Assert.Equal(3, Gizmos.Lines.Count);

        Play.Load("Widgets");
        foreach (var roller in new[] { "Roller", "MemoryRoller" })
        {
            var lines = Gizmos.DrawSelected(Play.Find(roller));
            Assert.Equal(4, lines.Count);
            // Each roller's selected outline is four lines closing into a loop, the last ending
            // where the first begins.
            Assert.True(lines[3].to == lines[0].from);
        }
        Assert.True(new Vector3(-4f, 0.5f, 0f) == Gizmos.DrawSelected(Play.Find("Roller"))[0].from);
    }

    [Fact]
    public void W10_CameraFollowsAndTextFacesTheCamera()
    {
        Play.Load("Widgets");
        var camera = Play.Find("Follow Camera").transform;
        var player = Play.Find("Player").transform;
        var z = camera.position.z;
        StandIn.Step(Program.StepTime);
        // One step moves the camera an eighth of the way from its z toward -10.
        Assert.Equal(z + (-10f - z) * 0.125f, camera.position.z, 4);
        // The camera is turned to face the player.
        Assert.True((camera.forward - (player.position - camera.position).normalized).magnitude < 0.001f);
        // The label faces along -z.
        Assert.True(Play.Find("Label").transform.forward == new Vector3(0f, 0f, -1f));
    }

    [Fact]
    public void W11_DelaySpawnAndScaleParticles()
    {
        Play.Load("Widgets");
        Play.Run(1.8f);
        Assert.Null(Play.Find("Spark(Clone)"));
        Play.Run(0.3f);
        // The spark spawns after about 2 seconds: absent at 1.8, present by 2.1.
        Assert.NotNull(Play.Find("Spark(Clone)"));
        Play.Run(3f);
        // Three seconds later only one spark exists.
        Assert.Single(StandIn.Objects, o => o.name == "Spark(Clone)");
        Assert.Equal(Mathf.Sqrt(12f), Get<ParticleSystem>("Particles").startSize, 4);
    }

    [Fact]
    public void W12_PowerUpSpinsAndIsPickedUpByThePlayer()
    {
        Play.Load("Widgets");
        var powerUp = Play.Find("PowerUp").transform;
        var start = powerUp.rotation.eulerAngles.z;
        Play.Run(0.5f);
        // 49.5 degrees in half a second is 99 degrees per second.
        Assert.Equal(start + 49.5f, powerUp.rotation.eulerAngles.z, 1);
        powerUp.GetComponent<PowerUpRotation>().SetReverse(true);
        Play.Run(0.5f);
        // Reversed, the same half second turns it back to the start angle.
        Assert.Equal(start, powerUp.rotation.eulerAngles.z, 1);

        Play.Drag(Play.Find("Player").transform.position, powerUp.position);
        // Dragging the player onto the power-up picks it up once, plays its sound once and removes
        // it from the scene.
        Assert.Single(Singleton<PowerUpManager>.Instance.PowerUps);
        Assert.Equal(1, Play.Logged("Sound: PowerUp"));
        Assert.Null(Play.Find("PowerUp"));
        Play.Run(0.6f);
        // The one-shot audio object is gone within 0.6 seconds.
        Assert.Null(Play.Find("One shot audio"));
    }

    [Fact]
    public void W13_TextAndPrices()
    {
        Assert.Equal("3 wood, 1 meat", StringUtils.ReplacePlaceholders("{0} wood, {1} meat", 3, 1));
        Assert.Throws<ArgumentNullException>(() => StringUtils.ReplacePlaceholders("", 1));
        var price = new Price { Woods = 3, Meats = 1 };
        // Each count comes before its unit, woods first, with one space between the two.
        Assert.Equal("3木 1肉", price.GetReadableString());
        Assert.True(price.Affordable(3, 1));
        // Affordable needs both counts to be at least the price: 3, 1 is exactly enough, 2 lacks
        // wood and 0 lacks meat.
        Assert.False(price.Affordable(2, 5));
        Assert.False(price.Affordable(5, 0));
    }
}
