// The host's part: builds in code what the Unity scene would hold (no scene file exists here).
// Art is blank: a clip is a silent AudioClip named by its subtitle line, textures and materials are empty.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Animations.Rigging;
using UnityEngine.Audio;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

/// <summary>
/// Builds the whole level scene in code for Host to load as scene 0: ground and blocking colliders,
/// a canvas of UI, the candy and puff prefabs, the pony, the camera rig, a post-processing volume,
/// the sound controller, three guards and a practice dummy. Build calls its parts in an order the
/// wiring depends on. Ground's layer textures go to the pony's footsteps. The pony exists before
/// the camera pivot targets it. The guards are made before they are chained to each other and to
/// GameManager. Small helpers each add one object or component and return it, so calls can nest and
/// components get their values through chained Set calls.
/// </summary>
public static class Level
{
    /// <summary>
    /// Height of a standing body's centre above the ground. The pony, the guards and the camera
    /// pivot all start at this y, and with hooves placed 1.6 m below the body a hoof starts at y
    /// 0.13.
    /// </summary>
    public const float RideHeight = 1.73f;
    /// <summary>Where the four legs stand under a body: back right, back left, front left, front right.</summary>
    public static readonly Vector3[] LegOffsets = { new Vector3(0.47f, 0, -0.6f), new Vector3(-0.47f, 0, -0.6f), new Vector3(-0.47f, 0, 0.6f), new Vector3(0.47f, 0, 0.6f) };
    /// <summary>
    /// Child-name suffixes in the same order as LegOffsets, so index i names the leg standing at
    /// LegOffsets[i].
    /// </summary>
    static readonly string[] LegNames = { "BackRight", "BackLeft", "FrontLeft", "FrontRight" };
    /// <summary>
    /// Mask of only these four built-in layers, so objects on any other layer, such as the pony
    /// (Player) and the bush (Bush), fall outside it. It is handed to PlayerControl as its mask.
    /// </summary>
    static readonly int Walkable = LayerMask.GetMask("Default", "TransparentFX", "Water", "UI");

    /// <summary>
    /// With a parent the position is local to it, because SetParent with false keeps local values.
    /// Without a parent it is a world position. Every builder below creates its objects through
    /// this.
    /// </summary>
    public static GameObject New(string name, Transform parent = null, Vector3 position = default)
    {
        var g = new GameObject(name);
        if (parent != null) g.transform.SetParent(parent, false);
        g.transform.localPosition = position;
        return g;
    }

    /// <summary>
    /// Deactivates and returns the same object, so a creation call can be wrapped inline.
    /// </summary>
    static GameObject Inactive(GameObject g) { g.SetActive(false); return g; }

    /// <summary>
    /// center is relative to the object, so a zero center puts the box on the object's own
    /// position.
    /// </summary>
    static BoxCollider Box(GameObject g, Vector3 center, Vector3 size, bool trigger = false)
    {
        var c = g.AddComponent<BoxCollider>();
        c.center = center; c.size = size; c.isTrigger = trigger;
        return c;
    }

    static SphereCollider Sphere(GameObject g, float radius, bool trigger = false)
    {
        var c = g.AddComponent<SphereCollider>();
        c.radius = radius; c.isTrigger = trigger;
        return c;
    }

    /// <summary>
    /// linearDamping is the body's drag: the pony uses 0.25, guards 15, the dummy 3 and the candy
    /// 0.
    /// </summary>
    static Rigidbody Body(GameObject g, float mass, float damping)
    {
        var r = g.AddComponent<Rigidbody>();
        r.mass = mass; r.linearDamping = damping;
        return r;
    }

    /// <summary>
    /// Silent mono clip whose name is the line it stands for. seconds*1000 samples at 1000 Hz gives
    /// that length, e.g. 0.5 s is 500 samples, and the int cast drops fractions of a millisecond.
    /// </summary>
    public static AudioClip Clip(string line, float seconds = 2) => AudioClip.Create(line, (int)(seconds * 1000), 1, 1000, false);
    /// <summary>
    /// One two-second clip per line, in the given order.
    /// </summary>
    static AudioClip[] Clips(params string[] lines) => Array.ConvertAll(lines, l => Clip(l));

    /// <summary>
    /// Each source gets its own child object, named after it, under parent.
    /// </summary>
    static AudioSource Source(string name, Transform parent, AudioClip clip = null, bool loop = false, bool playOnAwake = false)
    {
        var s = New(name, parent).AddComponent<AudioSource>();
        s.clip = clip; s.loop = loop; s.playOnAwake = playOnAwake;
        return s;
    }

    /// <summary>
    /// With enabled false the object stays active but the behaviour is off, which is how the grab
    /// and interrogate hints start hidden.
    /// </summary>
    static T UI<T>(string name, Transform parent, bool enabled = true) where T : Behaviour
    {
        var c = New(name, parent).AddComponent<T>();
        c.enabled = enabled;
        return c;
    }

    /// <summary>A terrain with two layers (grass west of x = -50, dirt east of it) over a box; returns the layers' textures.</summary>
    public static Texture[] Ground(float size = 400)
    {
        // A terrain's origin is its corner, so it is shifted by half its size to centre it on the
        // world origin; for size 400 it spans -200 to 200 on x and z.
        var g = New("Terrain", null, new Vector3(-size / 2, 0, -size / 2));
        // The box centre is relative to that corner, so it lands at world (0, -0.5, 0) and its top
        // face, at y 0, is the ground everything else stands on.
        Box(g, new Vector3(size / 2, -0.5f, size / 2), new Vector3(size, 1, size));
        var data = new TerrainData { size = new Vector3(size, 50, size) };
        data.terrainLayers = new[] { new TerrainLayer { diffuseTexture = new Texture { name = "Grass" } }, new TerrainLayer { diffuseTexture = new Texture { name = "Dirt" } } };
        // Alphamap of 1 row by 8 columns with 2 layers: columns 0-2 are fully grass and 3-7 fully
        // dirt. Across 400 m each column is 50 m, so grass covers x -200 to -50.
        var map = new float[1, 8, 2];
        for (int x = 0; x < 8; x++) map[0, x, x < 3 ? 0 : 1] = 1;
        data.SetAlphamaps(0, 0, map);
        g.AddComponent<Terrain>().terrainData = data;
        // Textures come back in layer order (Grass, Dirt), and Footsteps gives each of them its
        // own pair of clips.
        return Array.ConvertAll(data.terrainLayers, l => l.diffuseTexture);
    }

    static Camera MainCamera(Transform parent, Vector3 position)
    {
        var cam = New("Main Camera", parent, position);
        cam.tag = "MainCamera";
        return cam.AddComponent<Camera>();
    }

    /// <summary>Scene 0: the level.</summary>
    public static void Build()
    {
        // The layer textures are kept for the pony's footsteps.
        var textures = Ground();
        // Stone pad 8 m square around (0, 10); centre y -0.45 with height 1 puts its top at y
        // 0.05, just above the ground.
        Box(New("StoneSurface", null, new Vector3(0, -0.45f, 10)), Vector3.zero, new Vector3(8, 1, 8));
        Box(New("Fence", null, new Vector3(-5, 1.5f, 0)), Vector3.zero, new Vector3(0.5f, 3, 20));
        var bush = New("Bush", null, new Vector3(-10, 1.5f, 20));
        bush.layer = LayerMask.NameToLayer("Bush");
        Box(bush, Vector3.zero, new Vector3(6, 3, 2));
        // Indoor-tagged trigger 24 x 4 x 24 centred at z 78, so the barn's inside runs from z 66
        // to 90 and x -12 to 12.
        var barn = New("Barn", null, new Vector3(0, 2, 78));
        barn.tag = "Indoor";
        Box(barn, Vector3.zero, new Vector3(24, 4, 24), true);
        // Wooden floor filling the barn, top at y 0.05 like the stone pad.
        Box(New("WoodSurface", null, new Vector3(0, -0.45f, 78)), Vector3.zero, new Vector3(24, 1, 24));
        // Solid walls on the barn's west (x -12), east (x 12) and north (z 90) edges.
        foreach (var (center, size) in new[] { (new Vector3(-12, 2, 78), new Vector3(0.5f, 4, 24)), (new Vector3(12, 2, 78), new Vector3(0.5f, 4, 24)), (new Vector3(0, 2, 90), new Vector3(24, 4, 0.5f)) })
            Box(New("BarnWall", null, center), Vector3.zero, size);
        // The south side at z 66 is a solid door, which Guard2 is later given as its Wall.
        var door = New("BarnDoor", null, new Vector3(0, 2, 66));
        Box(door, Vector3.zero, new Vector3(24, 4, 0.5f));
        // Mango pickup trigger at (49, 170), beside Guard3's spot at (0, 170).
        var mango = New("Mango", null, new Vector3(49, 1, 170));
        mango.tag = "Mango";
        Sphere(mango, 1.5f, true);
        // Trigger slab from y -35 to -25 under the whole map, with a ReturnPoint child 33 m above
        // its centre, at world y 3, and FaliingPrevent on the same object.
        var fall = New("FallTrigger", null, new Vector3(0, -30, 0));
        Box(fall, Vector3.zero, new Vector3(2000, 10, 2000), true);
        New("ReturnPoint", fall.transform, new Vector3(0, 33, 0));
        fall.AddComponent<FaliingPrevent>();

        // Plain object used as the root of all UI elements below.
        var canvas = New("Canvas").transform;
        var boxImg = UI<Image>("BoxImg", canvas);
        // Both hints start with their Image off; GrabHint on the pony is given them.
        var hint = UI<Image>("GrabHint", canvas, false);
        var interrogateHint = UI<Image>("InterrogateHint", canvas, false);
        var subtitle = UI<TMP_Text>("Subtitle", canvas);
        var additional = UI<TMP_Text>("AdditionalSubtitle", canvas);
        // End message with its text and colour set here, left inactive; SoundsCtrl gets the same
        // object as TNX.
        var thanks = UI<TMP_Text>("Thanks", canvas);
        thanks.text = "Thanks for playing!";
        thanks.color = new Color(1, 0.4f, 0.7f);
        Inactive(thanks.gameObject);
        // Fade starts fully opaque black, and FadeOut gets the thanks text under the name tnx.
        var fade = UI<Image>("Fade", canvas);
        fade.color = new Color(0, 0, 0, 1);
        fade.gameObject.AddComponent<FadeOut>().Set("tnx", thanks);
        // Half-scale holder for the photo. GameManager gets its transform as LastPicture, and
        // Status prints its scale and the photo's texture size.
        var lastPicture = New("LastPicture", canvas);
        lastPicture.transform.localScale = Vector3.one * 0.5f;
        var photo = UI<RawImage>("Photo", lastPicture.transform);
        var settings = Inactive(New("Settings", canvas));
        // One direction indicator, inactive and fully transparent, inside an Indicators group;
        // every guard is given this same object.
        var indicator = Inactive(New("DirectionIndicator", New("Indicators", canvas).transform));
        indicator.AddComponent<CanvasGroup>().alpha = 0;
        indicator.AddComponent<DirectionIndicator>();
        UI<Image>("Arrow", indicator.transform);

        // Candy template: a small sphere without gravity or drag, with a trail and a hit sound,
        // registered through Host.Prefab and handed to the pony as Candy.
        var candy = New("Candy");
        candy.tag = "Candy";
        Body(candy, 1, 0).useGravity = false;
        Sphere(candy, 0.15f);
        candy.AddComponent<TrailRenderer>();
        candy.AddComponent<Candy>();
        Source("CandySound", candy.transform, Clip("candy hit", 0.5f));
        Host.Prefab(candy);
        // Puff is an empty object registered the same way and passed to the pony.
        var puff = Host.Prefab(New("Puff"));

        // The pony comes before the camera rig because the pivot targets its transform and
        // PlayerControl is then given the camera.
        var pony = Pony(textures, boxImg, hint, interrogateHint, puff, candy);

        // Pivot starts where the pony starts. The camera, 1 m above and 6 m behind, is the pivot's
        // first child, which Status reads as the offset.
        var pivot = New("CameraPivot", null, new Vector3(0, RideHeight, 0));
        var mainCamera = MainCamera(pivot.transform, new Vector3(0, 1, -6));
        // curve falls from 0.3 at 0 to 0 at 1.
        pivot.AddComponent<CameraPivotCtrl>().Set("Settings", settings).Set("Target", pony.transform).Set("cam", mainCamera.transform)
            .Set("curve", new AnimationCurve(new Keyframe(0, 0.3f), new Keyframe(1, 0)));
        pony.GetComponent<PlayerControl>().Set("cam", mainCamera.transform);
        // The pony's x-ray camera follows the main camera's position and rotation.
        var xray = pony.transform.Find("XRayCamera");
        xray.gameObject.AddComponent<FollowObject>().Set("FollowTo", mainCamera.transform).Set("andRotation", true);

        // Volume with chromatic aberration, bloom and colour adjustments. The same volume goes to
        // every guard and to GameManager, and Status reads these three back through TryGet.
        var volume = New("Volume").AddComponent<Volume>();
        volume.profile = new VolumeProfile();
        volume.profile.Add<ChromaticAberration>();
        volume.profile.Add<Bloom>();
        volume.profile.Add<ColorAdjustments>();

        // Parent of the global sound sources; each Source call below adds a child under it.
        var sounds = New("Sounds").transform;
        // The theme loops and plays on awake, but its object starts inactive. SoundsCtrl gets the
        // object, not the source.
        var battle = Inactive(Source("BattleTheme", sounds, Clip("battle theme", 60), true, true).gameObject);
        sounds.gameObject.AddComponent<SoundsCtrl>()
            .Set("TNX", thanks.gameObject).Set("Subtitle", subtitle).Set("AdditionalSubtitle", additional).Set("masterMixer", new AudioMixer())
            .Set("RapidAlarm", Source("RapidAlarm", sounds, Clip("rapid alarm", 4), true, true))
            .Set("Shooter", Source("Shooter", sounds))
            .Set("ShooterOpen", Clip("shooter open", 0.3f)).Set("ShooterClose", Clip("shooter close", 0.3f)).Set("CandyShot", Clip("candy shot", 0.3f))
            .Set("PacifierGive", Clip("pacifier give", 0.5f)).Set("PacifierTake", Clip("pacifier take", 0.5f))
            .Set("CrashSource", Source("Crash", sounds, Clip("crash", 1))).Set("PullingSource", Source("Pulling", sounds, Clip("pulling", 1)))
            .Set("SusPlayer", Clips("Hm? Who's there?(1)", "Did something move?(2)"))
            .Set("FindPlayer", Clips("There you are!(1)"))
            .Set("TakingShots", Clips("Say cheese!(1)"))
            .Set("SawBuddy", Clips("Buddy? You napping?(1)"))
            .Set("TakeBuddysCandy", Clips("Gimme that candy, bud.(1)"))
            .Set("HuhForNoise", Clips("Huh?(1)"))
            .Set("Lost", Clips("Must have been the wind.(1)"))
            .Set("FutureTwilight", Source("FutureTwilight", sounds))
            .Set("InterrogationTwi", Clips("Twilight: Where is your buddy?(1)"))
            .Set("InterrogationNotKnow", Clips("I don't know anything!"))
            .Set("InterrogationDoKnow", Clips("Okay, okay! I know where my buddy is!"))
            .Set("InterrogationTold", Clips("I told you already!"))
            .Set("BattleTheme", battle)
            .Set("WalkieTalkie", Source("WalkieTalkie", sounds))
            .Set("GameOver", Clips("Twilight: They got your picture. Come back.(1)"))
            .Set("Briefing", Clips("1Twilight: The mango is past the guards.", "2Twilight: Candy them, then ask the way.(take 2)"))
            .Set("BeCarefull", Clips("Twilight: Be careful down there.(1)", "Twilight: Good luck.(2)"))
            .Set("Win", Clips("Twilight: You got the mango!(1)", "Twilight: Come on home.(2)"))
            .Set("Fallen", Clips("Twilight: Whoa, careful! Back up you go.(1)"))
            .Set("OutOfBounds", Clips("Twilight: That's out of bounds.(1)"))
            .Set("Finale", Source("Finale", sounds, Clip("finale", 12)));
        New("CustomInput").AddComponent<CustomInput>();

        // UI and effects shared by every guard.
        var shot = new EnemyParts { Indicator = indicator, Photo = photo, Volume = volume };
        // Guard3, the last guard at z 170, has only an EnemyEnd and an inactive TargetIndicator;
        // Guard2 points to it.
        var end = New("Guard3", null, new Vector3(0, RideHeight, 170));
        Inactive(New("TargetIndicator", end.transform));
        var last = end.AddComponent<EnemyEnd>();
        // Guard2 stands inside the barn at (-4, 70) facing +z, with waypoints at its start and (6,
        // 68). Guard1 stands just outside the door at (0, 62), turned 180° toward the pony's
        // start, with its start as its only waypoint.
        var second = Guard("Guard2", new Vector3(-4, RideHeight, 70), 0, shot, new Vector3(-4, RideHeight, 70), new Vector3(6, RideHeight, 68));
        var first = Guard("Guard1", new Vector3(0, RideHeight, 62), 180, shot, new Vector3(0, RideHeight, 62));
        // Chain of questioning: Guard1 knows Guard2 (intel 1) and Guard2 knows Guard3 (intel 2).
        // Guard2 also gets the barn door as its Wall and WillNotGoOut set.
        first.Set("HeKnows", second).Set("IntelNumber", 1);
        second.Set("HeKnows", last).Set("IntelNumber", 2).Set("Wall", door).Set("WillNotGoOut", true);
        // Only Guard1's indicator starts shown, and that object is GameManager's first
        // InterrogateTarget; Status names whichever guard is its parent.
        first.transform.Find("TargetIndicator").gameObject.SetActive(true);
        New("GameManager").AddComponent<GameManager>().Set("volume", volume).Set("LastPicture", lastPicture.transform)
            .Set("InterrogateTarget", first.transform.Find("TargetIndicator").gameObject);
        // Practice dummy far off at (-100, -60), turned 90°.
        Dummy(new Vector3(-100, RideHeight, -60), 90);
    }

    /// <summary>A hoof's AudioSource and ClopSound, with two clips for each terrain layer, wood and stone.</summary>
    public static ClopSound Footsteps(GameObject hoof, Texture[] textures)
    {
        // TextureSound is a non-public nested type of ClopSound, so it is looked up and created
        // through reflection; the true argument allows its non-public constructor.
        Type soundType = typeof(ClopSound).GetNestedType("TextureSound", System.Reflection.BindingFlags.NonPublic);
        // One entry: an albedo texture to match and two short step clips named after the surface,
        // e.g. "grass step 1" and "grass step 2".
        object Surface(Texture albedo, string name)
        {
            object s = Activator.CreateInstance(soundType, true);
            s.Set("Albedo", albedo).Set("Clip", new[] { Clip(name + " step 1", 0.2f), Clip(name + " step 2", 0.2f) });
            return s;
        }
        // Array.CreateInstance makes the array's element type TextureSound rather than object,
        // with one entry per terrain layer in the same order.
        var layers = Array.CreateInstance(soundType, textures.Length);
        // Clip names use the lower-cased texture name, so Grass and Dirt give grass and dirt.
        for (int i = 0; i < textures.Length; i++) layers.SetValue(Surface(textures[i], textures[i].name.ToLower()), i);
        // The hoof's own source, not playing on awake, at half volume.
        var source = hoof.AddComponent<AudioSource>();
        source.playOnAwake = false;
        source.volume = 0.5f;
        // The wood and stone entries have no albedo texture.
        return hoof.AddComponent<ClopSound>().Set("TextureSounds", layers).Set("WoodTextureSound", Surface(null, "wood"))
            .Set("StoneTextureSound", Surface(null, "stone")).Set("height", 0.3f);
    }

    static GameObject Pony(Texture[] textures, Image boxImg, Image hint, Image interrogateHint, GameObject puff, GameObject candy)
    {
        // Player-tagged body on the Player layer, which lies outside the Walkable mask.
        var pony = New("Pony", null, new Vector3(0, RideHeight, 0));
        pony.tag = "Player";
        pony.layer = LayerMask.NameToLayer("Player");
        Sphere(pony, 0.6f);
        Body(pony, 20, 0.25f);
        pony.AddComponent<Animator>();
        // Hooves come first, each given footsteps; the IK legs below are separate objects.
        var hooves = Legs(pony, true, hoof => Footsteps(hoof, textures));
        for (int i = 0; i < 4; i++)
        {
            // Each IK leg starts 0.3 m above its leg offset, with a knee 0.8 m lower. The two
            // TwoBoneIK constraints on the same object become the Shoulder and Ankle of its
            // KneeBendControl.
            var leg = New("Leg" + LegNames[i], pony.transform, LegOffsets[i] + Vector3.up * 0.3f);
            var knee = New("Knee", leg.transform, Vector3.down * 0.8f);
            var shoulder = leg.AddComponent<TwoBoneIKConstraint>();
            var ankle = leg.AddComponent<TwoBoneIKConstraint>();
            leg.AddComponent<KneeBendControl>().Set("Shoulder", shoulder).Set("Ankle", ankle).KneeBone = knee.transform;
        }
        pony.AddComponent<HoovesManager>().Hooves = hooves;

        // The box, the fist collider and the x-ray camera all start disabled, and PlayerControl is
        // handed each one.
        var box = Inactive(New("Box", pony.transform));
        var hair = New("Hair", pony.transform);
        var tail = New("Tail", pony.transform);
        // ShootPoint sits 0.3 m right, 0.2 m up and 1 m ahead of the pony's centre.
        var shootPoint = New("ShootPoint", pony.transform, new Vector3(0.3f, 0.2f, 1));
        var fist = Sphere(New("Fist", pony.transform, new Vector3(0, 0, 0.8f)), 0.35f);
        fist.enabled = false;
        var xray = New("XRayCamera", pony.transform).AddComponent<Camera>();
        xray.enabled = false;
        // Four shooter animators, one child each, passed to PlayerControl as one array.
        var shooters = new Animator[4];
        for (int i = 0; i < 4; i++) shooters[i] = New("CandyShooter" + i, pony.transform).AddComponent<Animator>();
        // The Rump child's DampedTransform uses the pony's own transform as its source.
        var rump = New("Rump", pony.transform);
        var damp = rump.AddComponent<DampedTransform>();
        damp.data.constrainedObject = rump.transform;
        damp.data.sourceObject = pony.transform;
        var rig = New("HoovesRig", pony.transform).AddComponent<Rig>();
        // Trigger sphere of 1.5 m radius centred 1.5 m ahead, so it reaches from the pony's centre
        // to 3 m in front. GrabHint gets both hint images.
        var grab = New("GrabHint", pony.transform, new Vector3(0, 0, 1.5f));
        Sphere(grab, 1.5f, true);
        grab.AddComponent<GrabHint>().Set("hint", hint).Set("InterrogateHint", interrogateHint);

        pony.AddComponent<PlayerControl>().Set("BoxImg", boxImg).Set("Puff", puff).Set("Box", box).Set("Hair", hair).Set("Tail", tail)
            .Set("mask", Walkable).Set("Candy", candy).Set("XRayCamera", xray).Set("CandyShooterAnims", shooters).Set("FistCollider", fist)
            .Set("RumpDamp", damp).Set("ShootPoint", shootPoint.transform).Set("HoovesRig", rig).Set("CandyMat", new Material());
        return pony;
    }

    /// <summary>Four HoofControl legs, each 2.1 m below its shoulder, with an anim point beside it.</summary>
    static HoofControl[] Legs(GameObject body, bool player, Action<GameObject> extra = null)
    {
        var hooves = new HoofControl[4];
        for (int i = 0; i < 4; i++)
        {
            // AnimPoint is 1.56 m down and 0.2 m ahead of the leg offset, beside the hoof 1.6 m
            // down. Both are children of the body, so they move with it.
            var animPoint = New("AnimPoint" + LegNames[i], body.transform, LegOffsets[i] + new Vector3(0, -1.56f, 0.2f));
            var hoof = New("Hoof" + LegNames[i], body.transform, LegOffsets[i] + Vector3.down * 1.6f);
            // Player tells each hoof whether it belongs to the pony (true) or to a guard or the
            // dummy (false).
            hooves[i] = hoof.AddComponent<HoofControl>().Set("AnimPoint", animPoint.transform).Set("Player", player);
            // extra runs once per hoof, after its HoofControl is added; the pony uses it to add
            // footsteps.
            extra?.Invoke(hoof);
        }
        return hooves;
    }

    /// <summary>
    /// One indicator, photo and volume shared by all guards.
    /// </summary>
    class EnemyParts { public GameObject Indicator; public RawImage Photo; public Volume Volume; }

    /// <summary>What a guard and the dummy share: a body with a mouth, an agent, legs and a ragdoll.</summary>
    static GameObject EnemyBody(string name, Vector3 position, float yaw, float damping)
    {
        var g = New(name, null, position);
        // Rotation about y only, so the body stays upright.
        g.transform.rotation = Quaternion.Euler(0, yaw, 0);
        Sphere(g, 0.6f);
        Body(g, 20, damping);
        g.AddComponent<Animator>();
        // Trigger of 0.4 m radius, 0.2 m up and 0.9 m ahead of the centre.
        Sphere(New("Mouth", g.transform, new Vector3(0, 0.2f, 0.9f)), 0.4f, true).gameObject.AddComponent<EnemyMouth>();
        // The NavMeshAgent is on an Agent child, not the body, which is why Guard fetches it with
        // GetComponentInChildren.
        New("Agent", g.transform).AddComponent<NavMeshAgent>();
        // Enemy legs are built with player false and no footsteps.
        g.AddComponent<HoovesManager>().Hooves = Legs(g, false);
        g.AddComponent<RagdollSystem>();
        return g;
    }

    static Enemy Guard(string name, Vector3 position, float yaw, EnemyParts parts, params Vector3[] waypoints)
    {
        // Guards get a damping of 15, the dummy 3.
        var g = EnemyBody(name, position, yaw, 15);
        g.tag = "Enemy";
        var agent = g.GetComponentInChildren<NavMeshAgent>();
        agent.speed = 2;
        // baseOffset is the start's height above the first collider straight below it, so Guard1
        // at y 1.73 over the ground at y 0 gets 1.73. With no hit the point is the zero vector and
        // the offset equals position.y.
        Physics.Raycast(position, Vector3.down, out RaycastHit ground);
        agent.baseOffset = position.y - ground.point.y;
        // EatingFill starts with its Image off; Status finds it as the guard's only child Image.
        UI<Image>("EatingFill", g.transform, false);
        // Eyes sit 0.3 m up and 0.5 m ahead, with a view distance of 60.
        New("Eyes", g.transform, new Vector3(0, 0.3f, 0.5f)).AddComponent<FieldOfVision>().Set("ViewDistance", 60);
        Inactive(New("TargetIndicator", g.transform));
        Source(name + "Voice", New("Sounds", g.transform).transform);
        // Photo rig to the right, above and ahead of the centre. It holds a look-at that is off, a
        // shutter clip, a red flash sprite, a Cam-tagged trigger camera left disabled and a flash
        // light that is off.
        var photoRig = New("PhotoRig", g.transform, new Vector3(0.4f, 0.7f, 0.3f));
        photoRig.AddComponent<LookAtIt>().enabled = false;
        photoRig.AddComponent<AudioSource>().clip = Clip("shutter", 0.3f);
        photoRig.GetComponent<AudioSource>().playOnAwake = false;
        var flash = New("RedFlash", photoRig.transform).AddComponent<SpriteRenderer>();
        var camera = New("Camera", photoRig.transform);
        camera.tag = "Cam";
        camera.AddComponent<Camera>().enabled = false;
        Sphere(camera, 0.2f, true);
        var light = New("Flash", photoRig.transform).AddComponent<Light>();
        light.enabled = false;
        g.AddComponent<FaceCtrl>().Set("FaceMat", new Material()).Set("MouthMat", new Material());
        // Waypoints are unparented, so they stay put while the guard moves; all of one guard's
        // waypoints share one name.
        var points = Array.ConvertAll(waypoints, p => New(name + "Waypoint", null, p).transform);
        // Each guard gets its own 256x256 render texture with a 24-bit depth buffer.
        return g.AddComponent<Enemy>().Set("Waypoints", points).Set("Indicator", parts.Indicator).Set("flash", light).Set("rt", new RenderTexture(256, 256, 24))
            .Set("image", parts.Photo).Set("volume", parts.Volume).Set("RedFlashSprite", flash);
    }

    /// <summary>The practice dummy: a body that sits when a candy enters its mouth; its Enemy, off, only gives its HoovesManager the gait speeds.</summary>
    static void Dummy(Vector3 position, float yaw)
    {
        var d = EnemyBody("Dummy", position, yaw, 3);
        // Enemy is added but disabled, so Status leaves the dummy out of the enemy list and
        // reports it separately through its test component.
        d.AddComponent<Enemy>().enabled = false;
        d.AddComponent<test>();
    }
}
