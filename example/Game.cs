// The host's part: the build list with the scenes built in code from the scripts, then one typed command a
// line fed to the frames, with a status line after each.
using System;
using System.Globalization;
using System.Linq;
using Pathfinding;
using TMPro;
using UnityEngine;

public static class Game
{
    /// <summary>
    /// Clears the list before adding, so calling this again, as each test's constructor does,
    /// leaves the same three builders at indexes 0 (menu), 1 (intro) and 2 (the night). Naming
    /// layer 6 "arms" makes LayerMask.NameToLayer("arms") give 6, since Array.IndexOf finds the
    /// first match.
    /// </summary>
    public static void Register()
    {
        Host.buildList.Clear();
        Host.buildList.AddRange(new Action[] { () => Make("Menu").AddComponent<MainMenu>(), () => Make("Intro").AddComponent<ChangeScenes>(), Night });
        Host.layers[6] = "arms";
    }

    static GameObject Make(string name, GameObject parent = null, float x = 0f, float y = 0f, float z = 0f)
    {
        var o = new GameObject(name);
        o.transform.SetParent(parent?.transform);
        // The offsets are set after parenting, so they are relative to the parent. SetParent keeps
        // the world pose of a new object at the origin, and this line then replaces it.
        o.transform.localPosition = new Vector3(x, y, z);
        return o;
    }

    static Collider Ball(GameObject o, float radius, string tag = "Untagged")
    {
        o.tag = tag;
        var c = o.AddComponent<Collider>();
        c.radius = radius;
        return c;
    }

    static AudioSource Sound(string name, GameObject parent) => Make(name, parent).AddComponent<AudioSource>();

    static void Night()
    {
        var prefabs = Make("Prefabs");
        // While Prefabs is inactive, the enemy templates and the effect under it get no Start or
        // Update, and GameObject.Find and the physics skip them. The tests show them copied by
        // name with "(Clone)" added. A copied root comes out active because its own activeSelf is
        // true.
        prefabs.SetActive(false);
        var vfx = Make("VFX", prefabs);

        var player = Make("Player");
        Ball(player, .4f, "Player");
        // The death test expects this Animator enabled, with isDie 1, once the player dies.
        player.AddComponent<Animator>().enabled = false;
        var cam = Make("Camera", player, 0f, 1f);
        var move = player.AddComponent<PlayerMovement>();
        (move.camera, move.rb, move.speed, move.sens) = (cam.transform, player.AddComponent<Rigidbody>(), 4f, 2f);
        (move.anim, move.footstep, move.swing) = (cam.AddComponent<Animator>(), Sound("footstep", player), Sound("swing", player));
        var rays = player.AddComponent<PlayerRaycasts>();
        (rays.cam, rays.anim, rays.leftarm) = (cam.AddComponent<Camera>(), move.anim, Make("Left arm", cam).AddComponent<Animator>());
        (rays.holdingPlace, rays.punch) = (Make("holdingPlace", cam, .3f, -.3f, .6f).transform, Sound("punch", player));
        player.AddComponent<Useless>().thud = Sound("thud", player);
        // The prompt is child 0 of "f interact". Status and the tests read it by that index, so
        // the parent must stay active for GameObject.Find to reach it.
        Make("prompt", Make("f interact")).SetActive(false);

        var clock = Make("TimeManager").AddComponent<TimeManager>();
        (clock.text, clock.anim) = (clock.gameObject.AddComponent<TMP_Text>(), clock.gameObject.AddComponent<Animator>());
        // Spawned enemies become children of this object, and Status and the tests count them
        // there.
        var waves = Make("EnemyManager", null, 0f, 1f, 15f).AddComponent<EnemyManager>();
        (waves.times, waves.enemies, waves.smolenemies) = (new[] { 10, 12, 14, 16 }, new[] { 1, 0, 1, 2 }, new[] { 0, 1, 1, 1 });
        (clock.manager, waves.manager) = (waves, clock);
        waves.enemy = Enemy("Enemy", prefabs, vfx, 1f);
        waves.smolenemy = Enemy("Small enemy", prefabs, vfx, 1.5f);
        // An empty marker 40 units north. After the player dies, the death test expects an enemy's
        // AIPath to target it.
        Make("WinePlace", null, 0f, 0f, 40f);

        // Child order matters: child 0 is Closed and child 1 is Open, and Status and the door test
        // read them by index. Only Closed starts active.
        var door = Make("Door", null, -3f, 1f);
        door.AddComponent<AudioSource>();
        Ball(Make("Closed", door), .5f, "door");
        Ball(Make("Open", door, 0f, 0f, .3f), .5f, "door").gameObject.SetActive(false);
        var duck = Make("Ducky", null, 2f, 1f);
        // It sits at the camera's height of 1, so a player turned to face +x looks straight at it.
        Ball(duck, .2f, "pickupobj");
        duck.AddComponent<Rigidbody>().isKinematic = true;
        duck.AddComponent<PickupObject>().VFX = vfx;
        duck.AddComponent<AudioSource>();
    }

    static GameObject Enemy(string name, GameObject prefabs, GameObject vfx, float speed)
    {
        var e = Make(name, prefabs);
        var boi = e.AddComponent<RED_BOI>();
        (boi.maincol, boi.anim, boi.path) = (Ball(e, .6f, "redboi"), e.AddComponent<Animator>(), e.AddComponent<AIPath>());
        boi.path.maxSpeed = speed;
        Make("Model", e);
        var hips = Make("mixamorig:Hips", e);
        // Both start disabled, so neither blocks rays nor overlaps while the main collider is in
        // use. The punch test expects both enabled once the enemy ragdolls.
        var bone = Ball(hips, .3f);
        var spine = Ball(Make("mixamorig:Spine", hips), .2f);
        (bone.enabled, spine.enabled) = (false, false);
        var body = hips.AddComponent<Rigidbody>();
        (body.isKinematic, body.mass) = (true, 20f);
        // The hips carry their own PickupObject, so a fallen body can be lifted by
        // "mixamorig:Hips", as a test does. boi.cols is this same array.
        var pick = hips.AddComponent<PickupObject>();
        (pick.VFX, pick.cols) = (vfx, new[] { bone, spine });
        (boi.rbs, boi.cols, boi.hips) = (new[] { body }, pick.cols, hips.transform);
        boi.snapkill = Make("Kill front", e, 0f, -1f, 1.2f).transform;
        // Turned 180 degrees about y, so this front point, 1.2 units ahead of the enemy and 1
        // below it, faces back toward the enemy.
        boi.snapkill.localRotation = Quaternion.Euler(0f, 180f, 0f);
        boi.snapkill2 = Make("Kill back", e, 0f, -1f, -1.2f).transform;
        boi.footstep = Sound("footstep", e);
        e.AddComponent<KickClip>().boi = boi;
        return e;
    }

    public static void Main()
    {
        // With the invariant culture, float.Parse accepts a dot and the status line prints one,
        // whatever the machine's locale.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Register();
        Host.Load(0);
        for (var line = ""; !Host.quit && (line = Console.ReadLine()) != null;) {
            try {
                Do(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
                Console.WriteLine(Status());
            }
            catch (Exception e) {
                // A message called through reflection arrives wrapped in an outer exception, so
                // the inner message is shown. The loop then goes on with the next line.
                Console.WriteLine($"bad line '{line}': {(e.InnerException ?? e).Message}");
            }
        }
    }

    static void Do(string[] w)
    {
        // A blank line splits to an empty array, gives null here and falls through to the
        // FormatException.
        switch (w.FirstOrDefault()) {
            case "wait":
                Host.Wait(float.Parse(w[1]));
                return;
            // Move axes stay set until the next move, so later waits keep walking.
            case "move":
                (Host.axes["Horizontal"], Host.axes["Vertical"]) = (float.Parse(w[1]), float.Parse(w[2]));
                break;
            // The mouse axes are set for exactly one frame and then zeroed, so each look turns
            // once, not on every later frame too.
            case "look":
                (Host.axes["Mouse X"], Host.axes["Mouse Y"]) = (float.Parse(w[1]), float.Parse(w[2]));
                Host.Frame();
                (Host.axes["Mouse X"], Host.axes["Mouse Y"]) = (0f, 0f);
                return;
            case "press":
                // Presses and clicks count only for the next frame, because Host.Frame clears
                // Host.downs at its end.
                Host.Press(Enum.Parse<KeyCode>(w[1]));
                break;
            case "click":
                Host.Click();
                break;
            case "call":
                var target = GameObject.Find(w[1]) ?? throw new ArgumentException("no active object " + w[1]);
                target.SendMessage(w[2], w.Length > 3 ? int.Parse(w[3]) : null);
                break;
            default:
                throw new FormatException("no such command; see the README");
        }
        Host.Frame();
    }

    static string Status()
    {
        var s = $"scene {Host.loadedScene} | cursor {Cursor.lockState}";
        var player = GameObject.Find("Player");
        if (player == null) {
            return s;
        }
        // Only enemies with their AIPath enabled count, so ragdolled ones drop out. The nearest
        // distance is added only when any remain.
        var foes = GameObject.Find("EnemyManager").transform.Cast<Transform>().Where(e => e.GetComponent<RED_BOI>().path.enabled).ToList();
        var clock = GameObject.Find("TimeManager");
        return s + $" | {clock.GetComponent<TMP_Text>().text} | player {player.transform.position} facing {player.transform.localEulerAngles.y:0}"
            + $" | prompt {(GameObject.Find("f interact").transform.GetChild(0).gameObject.activeSelf ? "on" : "off")} | holding {player.GetComponent<PlayerRaycasts>().holding?.name ?? "nothing"}"
            + $" | door {(GameObject.Find("Door").transform.GetChild(0).gameObject.activeSelf ? "closed" : "open")} | enemies {foes.Count}"
            + (foes.Count == 0 ? "" : $", nearest {foes.Min(e => Vector3.Distance(e.position, player.transform.position)):0.0}")
            + (player.GetComponent<Animator>().GetFloat("isDie") == 1f ? " | dead" : clock.GetComponent<Animator>().GetFloat("isWin") == 1f ? " | won" : "");
    }
}

// The hit of an enemy's kick clip: isKick 1 for half a second with the Player within 2 units.
public class KickClip : MonoBehaviour
{
    public RED_BOI boi;
    Transform player;
    /// <summary>
    /// Seconds the current kick has lasted in range. Any frame that breaks the condition sets it
    /// back to 0.
    /// </summary>
    float kicking;

    void Start()
    {
        player = GameObject.Find("Player").transform;
    }

    void Update()
    {
        var near = Vector3.Distance(transform.position, player.position) <= 2f;
        kicking = boi.anim.enabled && boi.anim.GetFloat("isKick") == 1f && near ? kicking + Time.deltaTime : 0f;
        // The small margin lets 25 frames of 0.02 s reach the threshold even when their float sum
        // falls just short of 0.5. With timeScale 0, deltaTime is 0 and the kick never lands.
        if (kicking >= .5f - 1e-4f) {
            // Reset first, so staying in range needs another full half second before the next
            // call.
            kicking = 0f;
            boi.KillPlayer();
        }
    }
}
