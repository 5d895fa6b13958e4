// The jobs of shared/jobs.md and their rules, through the scenes the example builds, driven by input and frames.
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class JobTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so this resets the static state that Host, Time,
    /// Cursor and the axes carry over between tests. Parallel runs are turned off assembly-wide
    /// because all of that state is shared.
    /// </summary>
    public JobTests()
    {
        Game.Register();
        (Time.timeScale, Cursor.lockState, Host.quit) = (1f, CursorLockMode.None, false);
        Host.axes.Clear();
    }

    static GameObject Player => GameObject.Find("Player");
    static PlayerRaycasts Rays => Player.GetComponent<PlayerRaycasts>();
    static Transform Waves => GameObject.Find("EnemyManager").transform;
    static Transform Door => GameObject.Find("Door").transform;
    static GameObject Prompt => GameObject.Find("f interact").transform.GetChild(0).gameObject;
    static PlayerMovement Move => Player.GetComponent<PlayerMovement>();
    static GameObject Clock => GameObject.Find("TimeManager");
    /// <summary>
    /// One frame runs after loading, so the new scene's scripts have had Start before the test
    /// reads them.
    /// </summary>
    static void Load(int scene) => Frame(() => Host.Load(scene));
    static void Press(KeyCode key) => Frame(() => Host.Press(key));
    static void Click() => Frame(Host.Click);

    /// <summary>
    /// Input is set before the frame, and the frame clears presses and clicks at its end, so each
    /// counts for this frame alone.
    /// </summary>
    static void Frame(System.Action input)
    {
        input();
        Host.Frame();
    }

    static void Look(float x, float y)
    {
        Frame(() => (Host.axes["Mouse X"], Host.axes["Mouse Y"]) = (x, y));
        // This clears every axis, movement included, so the turn applies to one frame only.
        Host.axes.Clear();
    }

    // The night, holding the duck that stands east of the player.
    static GameObject Duck()
    {
        Load(2);
        // With this input the body turns to 90 degrees, as the movement test asserts, so the
        // camera faces the duck at (2, 1, 0).
        Look(45f, 0f);
        Press(KeyCode.F);
        return GameObject.Find("Ducky");
    }

    // One enemy spawned by the EnemyManager, put z units north of the player.
    static RED_BOI Enemy(float z, bool walking = true)
    {
        var waves = Waves.GetComponent<EnemyManager>();
        // StartCoroutine runs SpawnEnemies to its first yield at once, and the newest child of
        // EnemyManager is taken as the spawned enemy. The frame at the end runs its Start after it
        // has been moved.
        waves.StartCoroutine(waves.SpawnEnemies(1, 1));
        var boi = Waves.Cast<Transform>().Last().GetComponent<RED_BOI>();
        boi.transform.position = Player.transform.position + new Vector3(0f, 1f, z);
        boi.path.enabled = walking;
        Host.Frame();
        return boi;
    }

    static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < .05f, actual.ToString());

    [Fact]
    public void MenuFreesTheCursorPlaysAndQuits()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Load(0);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        GameObject.Find("Menu").SendMessage("Quit");
        Assert.True(Host.quit);
        // Play's scene load waits for the end of a frame, so Play is sent inside one.
        Frame(() => GameObject.Find("Menu").SendMessage("Play"));
        Assert.Equal(1, Host.loadedScene);
    }

    [Fact]
    public void IntroLocksTheCursorAndLoadsTheNight30SecondsLater()
    {
        Load(1);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        // Load runs one frame and this wait 1498 more, 29.98 s in all, so the night must not be
        // loaded yet. The two frames after it reach 30.02 s and must load it.
        Host.Wait(29.96f);
        Assert.Equal(1, Host.loadedScene);
        Host.Wait(.04f);
        Assert.Equal(2, Host.loadedScene);
    }

    [Fact]
    public void AxesMoveAlongTheFacingAndTheMouseTurnsBodyAndPitchesTheCameraUpTo90Degrees()
    {
        Load(2);
        var rb = Player.GetComponent<Rigidbody>();
        // Raised above the ground, so the body falls during the frame and its vertical velocity
        // turns negative.
        Player.transform.position = new Vector3(0f, 5f, 0f);
        Look(45f, -10f);
        Host.axes["Vertical"] = 1f;
        Host.Frame();
        // The body now faces 90 degrees, so Vertical 1 at speed 4 moves it along +x.
        Near(new Vector3(4f, rb.velocity.y, 0f), rb.velocity);
        Assert.True(rb.velocity.y < 0f);
        Near(new Vector3(0f, 90f, 0f), Player.transform.localEulerAngles);
        Near(new Vector3(20f, 0f, 0f), Player.transform.GetChild(0).localEulerAngles);
        Look(0f, -100f);
        // Pitch stops at 90 however far the mouse goes. The opposite limit of -90 reads as 270,
        // because eulerAngles lie from 0 to 360.
        Assert.Equal(90f, Player.transform.GetChild(0).localEulerAngles.x, .1f);
        Look(0f, 100f);
        Assert.Equal(270f, Player.transform.GetChild(0).localEulerAngles.x, .1f);
    }

    [Fact]
    public void ClickSwingsAndArmsThePunchFor09SecondsWithNoNewSwingOrPunchMeanwhile()
    {
        Load(2);
        Click();
        Assert.Equal((1, 1f), (Move.swing.plays, Move.anim.GetFloat("isPunch")));
        Enemy(3f, false);
        // Half a second after the first click, a second click neither swings nor punches the enemy
        // 3 units ahead. At 0.9 s, isPunch is back to 0 and a click both swings and punches.
        Host.Wait(.5f);
        Click();
        Assert.Equal((1, 0), (Move.swing.plays, Rays.punch.plays));
        Host.Wait(.4f);
        Assert.Equal(0f, Move.anim.GetFloat("isPunch"));
        Click();
        Assert.Equal((2, 1), (Move.swing.plays, Rays.punch.plays));
    }

    [Fact]
    public void FootstepsPlayEvery04SecondsOnlyWhileMoving()
    {
        Load(2);
        Host.axes["Vertical"] = 1f;
        // 1.2 s is 60 frames, which gives three steps at one every 0.4 s. No step follows once the
        // axes are cleared.
        Host.Wait(1.2f);
        Assert.Equal(3, Move.footstep.plays);
        Host.axes.Clear();
        Host.Wait(1f);
        Assert.Equal(3, Move.footstep.plays);
    }

    [Fact]
    public void PromptShowsForADoorAndFSwapsItsStatesBothWays()
    {
        Load(2);
        // Turning to -90 degrees faces the door at (-3, 1, 0). F then swaps which of its two
        // children is active and plays its sound once.
        Look(-45f, 0f);
        Assert.True(Prompt.activeSelf);
        Press(KeyCode.F);
        Assert.False(Door.GetChild(0).gameObject.activeSelf);
        Assert.True(Door.GetChild(1).gameObject.activeSelf);
        Assert.Equal(1, Door.GetComponent<AudioSource>().plays);
        Press(KeyCode.F);
        Assert.True(Door.GetChild(0).gameObject.activeSelf);
        Assert.False(Door.GetChild(1).gameObject.activeSelf);
        Look(45f, 0f);
        Assert.False(Prompt.activeSelf);
        Look(-45f, 0f);
        Enemy(3f, false);
        Look(45f, 0f);
        // An enemy straight ahead shows no prompt, unlike the door.
        Assert.False(Prompt.activeSelf);
    }

    [Fact]
    public void PunchSnapsToTheKillPointRagdollsTheEnemyAndStopsTime()
    {
        Load(2);
        var boi = Enemy(3f);
        Click();
        Assert.Equal(1, Rays.punch.plays);
        // The click moves the player onto the walking enemy's front kill point.
        Near(boi.snapkill.position, Player.transform.position);
        Host.Wait(.2f);
        Assert.False(boi.maincol.enabled || boi.anim.enabled || boi.path.enabled || boi.rbs[0].isKinematic);
        Assert.Equal((true, "pickupobj"), (boi.cols.All(c => c.enabled), boi.hips.tag));
        // Of the next 20 frames, exactly three end with timeScale 0, and the second frame is the
        // first of them.
        var frozen = Enumerable.Range(0, 20).Select(_ => { Host.Frame(); return Time.timeScale == 0f; }).ToList();
        Assert.Equal((1, 3), (frozen.IndexOf(true), frozen.Count(f => f)));
    }

    [Fact]
    public void ThePunchSnapsToTheNearerKillPoint()
    {
        Load(2);
        var boi = Enemy(3f, false);
        Click();
        // This enemy stands still, and the player must land on snapkill2, 1.2 units on the enemy's
        // local -z side.
        Near(boi.snapkill2.position, Player.transform.position);
    }

    [Fact]
    public void FPicksUpAndEPlaysTheDuck()
    {
        var duck = Duck();
        Assert.True(Prompt.activeSelf);
        Assert.Same(duck, Rays.holding);
        Assert.Same(Rays.holdingPlace, duck.transform.parent);
        // Held means parented to holdingPlace at the object's holdingPosition, kinematic, without
        // a collider and on the arms layer.
        Near(duck.GetComponent<PickupObject>().holdingPosition, duck.transform.localPosition);
        Assert.True(duck.GetComponent<Rigidbody>().isKinematic);
        Assert.False(duck.GetComponent<Collider>().enabled);
        Assert.Equal(LayerMask.NameToLayer("arms"), duck.layer);
        Assert.Equal(1f, Rays.leftarm.GetFloat("isHold"));
        Press(KeyCode.E);
        Assert.Equal(1, duck.GetComponent<AudioSource>().plays);
    }

    [Fact]
    public void SpaceThrowsTheHeldDuckAlongTheCameraAndItBreaksOnTheEnemyItRagdolls()
    {
        var duck = Duck();
        // Turning back to 0 degrees faces north, where the enemy will stand 4 units away, so the
        // throw goes along +z.
        Look(-45f, 0f);
        var boi = Enemy(4f);
        Press(KeyCode.Space);
        Assert.Equal((1f, 0f), (Rays.leftarm.GetFloat("isThrow"), Rays.leftarm.GetFloat("isHold")));
        // Within 0.1 s the duck is released to the physics on layer 0, moving at 20 along +z.
        Host.Wait(.1f);
        Assert.Null(duck.transform.parent);
        Assert.False(duck.GetComponent<Rigidbody>().isKinematic);
        Assert.True(duck.GetComponent<Collider>().enabled && duck.GetComponent<PickupObject>().thrown);
        Assert.Equal(0, duck.layer);
        Near(new Vector3(0f, 0f, 20f), duck.GetComponent<Rigidbody>().velocity);
        // By half a second after the throw, it has ragdolled the enemy, been destroyed and left a
        // copy of the VFX prefab.
        Host.Wait(.4f);
        Assert.False(boi.anim.enabled);
        Assert.Null(GameObject.Find("Ducky"));
        Assert.NotNull(GameObject.Find("VFX(Clone)"));
        Host.Wait(.5f);
        Assert.Equal(0f, Rays.leftarm.GetFloat("isThrow"));
    }

    [Fact]
    public void OneItemIsHeldNoneWhileAThrowRunsAndABodyGoesWithItsModelAndFliesHarder()
    {
        Duck();
        Look(-45f, 0f);
        var boi = Enemy(3f);
        Click();
        Host.Wait(1f);
        Look(0f, -15f); // down at the fallen body's hips
        var model = boi.transform.GetChild(0).gameObject;
        // F with the duck still held keeps the duck, so only one item is held at a time.
        Press(KeyCode.F);
        Assert.Equal("Ducky", Rays.holding.name);
        Press(KeyCode.Space);
        Host.Wait(.2f);
        // While the throw runs, F picks up nothing, even with the body in view.
        Press(KeyCode.F);
        Assert.Null(Rays.holding);
        Host.Wait(1f);
        // Once the throw is over, F takes the body by its hips, turns off the spine collider and
        // puts the enemy's Model on the arms layer too.
        Press(KeyCode.F);
        Assert.Equal("mixamorig:Hips", Rays.holding.name);
        Assert.False(boi.cols[1].enabled);
        Assert.Equal(LayerMask.NameToLayer("arms"), model.layer);
        Look(0f, 15f);
        var next = Enemy(3f);
        Press(KeyCode.Space);
        Host.Wait(.1f);
        // The body leaves at 11 along +z, against the duck's 20, and its Model goes back to layer
        // 0.
        Near(new Vector3(0f, 0f, 11f), boi.rbs[0].velocity);
        Assert.Equal(0, model.layer);
        Host.Wait(.3f);
        Assert.False(next.anim.enabled);
        Assert.DoesNotContain(boi.transform.Cast<Transform>(), t => t.name == "Model");
    }

    [Fact]
    public void OnlyTheFirstNonPlayerHitOfAThrownObjectCounts()
    {
        Load(2);
        var duck = GameObject.Find("Ducky").GetComponent<PickupObject>();
        duck.Thrown();
        // A hit on the Player does not end the throw: 0.2 s later the duck is still thrown.
        duck.gameObject.SendMessage("OnCollisionEnter", new Collision { transform = Player.transform });
        Host.Wait(.2f);
        Assert.True(duck.thrown);
        var (first, second) = (Enemy(6f), Enemy(9f));
        first.gameObject.SendMessage("OnCollisionEnter", new Collision { transform = duck.transform });
        second.gameObject.SendMessage("OnCollisionEnter", new Collision { transform = duck.transform });
        // Only the first enemy struck ragdolls; the same flight does not take down a second.
        Host.Frame();
        Assert.False(first.anim.enabled);
        Assert.True(second.anim.enabled);
        duck.Thrown();
        duck.gameObject.SendMessage("OnCollisionEnter", new Collision { transform = Door });
        // A hit on anything else, here the door, ends the throw within three frames.
        Host.Wait(.06f);
        Assert.False(duck.thrown);
    }

    [Fact]
    public void EnemiesChaseAndKickThePlayer()
    {
        Duck();
        var boi = Enemy(6f);
        Host.Wait(4.4f);
        Assert.Equal(1f, boi.anim.GetFloat("isKick"));
        Assert.True(Move.enabled);
        // The half second after isKick turns 1 is the 25 frames KickClip needs in range. After
        // that the player stops moving and isHold drops to 0.
        Host.Wait(.5f);
        Assert.Equal((false, 0f), (Move.enabled, Rays.leftarm.GetFloat("isHold")));
    }

    [Fact]
    public void DeathStopsThePlayerTheClockAndTheWaves()
    {
        Duck();
        // Facing 270 degrees, the player throws and swings just before dying, so the death must
        // also reset isThrow and isPunch.
        Look(-90f, 0f);
        Press(KeyCode.Space);
        Click();
        var boi = Enemy(10f);
        boi.KillPlayer();
        Host.Frame();
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.False(Move.enabled || Rays.enabled || Prompt.activeSelf);
        Assert.Equal(0f, Rays.leftarm.GetFloat("isThrow"));
        var body = Player.GetComponent<Animator>();
        Assert.Equal((true, 1f, 0f), (body.enabled, body.GetFloat("isDie"), Rays.anim.GetFloat("isPunch")));
        Assert.False(Waves.GetComponent<EnemyManager>().spawningEnemies);
        Assert.Same(GameObject.Find("WinePlace").transform, boi.path.target);
        // 270 s passes with no win after a death.
        Host.Wait(270f);
        Assert.Equal(0f, Clock.GetComponent<Animator>().GetFloat("isWin"));
    }

    [Fact]
    public void WavesSpawnAfter10SecondsAndEachHourByTheSchedule()
    {
        Load(2);
        // Far from the spawn point, so no enemy reaches the player during the long waits.
        Player.transform.position = new Vector3(0f, 0f, -1000f);
        Clock.GetComponent<TimeManager>().hour = 15;
        Host.Wait(10f);
        Assert.Equal(new[] { "Enemy(Clone)", "Small enemy(Clone)" }, Waves.Cast<Transform>().Select(t => t.name));
        Host.Wait(20.48f);
        Assert.Equal(4, Waves.Cast<Transform>().Count());
        // The next spawn lands in one exact frame: 1525 frames after loading there are four
        // enemies, and after 1526 there are five.
        Host.Wait(.02f);
        Assert.Equal(5, Waves.Cast<Transform>().Count());
    }

    [Fact]
    public void NoEnemySpawnsOnceSpawningIsCleared()
    {
        Load(2);
        Waves.GetComponent<EnemyManager>().spawningEnemies = false;
        // 10.1 s passes the time of the first wave, yet no enemy appears.
        Host.Wait(10.1f);
        Assert.Empty(Waves);
    }

    [Fact]
    public void TheClockRunsAnHourEach30SecondsAndWinsAt6AM()
    {
        Load(2);
        Player.transform.position = new Vector3(0f, 0f, -1000f);
        var text = Clock.GetComponent<TMP_Text>();
        Clock.GetComponent<TimeManager>().hour = 19;
        Host.Frame();
        // The text follows the hour field on the next frame.
        Assert.Equal("9 PM", text.text);
        Clock.GetComponent<TimeManager>().hour = 9;
        Host.Wait(30.02f);
        Assert.Equal("10 PM", text.text);
        Assert.Equal(3, Waves.Cast<Transform>().Count());
        // 240 s more takes the display to 6 AM, and then the clock's Animator gets isWin 1.
        Host.Wait(240f);
        Assert.Equal("6 AM", text.text);
        Assert.Equal(1f, Clock.GetComponent<Animator>().GetFloat("isWin"));
    }

    [Fact]
    public void AnimationEventsPlayStepsAndThudsLoadScenesAndFreeTheCursor()
    {
        Load(2);
        var boi = Enemy(6f);
        // These messages are sent by name, as an animation event would send them. Host.Send
        // reaches private methods too.
        boi.gameObject.SendMessage("PlayFootstep");
        Assert.Equal(1, boi.footstep.plays);
        Player.SendMessage("PlayThud");
        Assert.Equal(1, Player.GetComponent<Useless>().thud.plays);
        Player.SendMessage("SetCursorLoose");
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        // The load is applied at the end of a frame, so the message is sent inside one.
        Frame(() => Player.SendMessage("LoadScene", 0));
        Assert.Equal(0, Host.loadedScene);
    }
}
