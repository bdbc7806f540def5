// The host's part for the prototype rigs: a flat ground and each prototype's body, built in code.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Animations.Rigging;
using static Level;

/// <summary>
/// Builds the prototype rigs that Program can run instead of the level, one builder per name in
/// All. Each builder calls Body, which lays down Level's ground and adds one rigid body at a given
/// height. The builder then hangs its own legs, targets and test component on that body. Positions
/// reuse Level's LegOffsets and RideHeight, so a rig's legs stand where the pony's do.
/// </summary>
public static class Rigs
{
    /// <summary>
    /// Keys are the command-line rig names, each the class name of a component its builder adds,
    /// which Status looks up by that name. MovingTest goes through a lambda because Moving has an
    /// optional parameter and returns its body, which does not fit Action.
    /// </summary>
    public static readonly Dictionary<string, Action> All = new Dictionary<string, Action>
    {
        ["LegManagerTest"] = LegManager,
        ["MovingTest"] = () => Moving(),
        ["NewLegManager"] = NewLegs,
        ["NewestHoovesManager"] = Newest,
        ["AngleTest"] = Angle,
    };

    /// <summary>
    /// Every rig gets the 400 m ground from Level.Ground, then one body centred at the given
    /// height.
    /// </summary>
    static GameObject Body(float height, float mass, float damping, float radius = 0.5f)
    {
        Ground();
        var body = New("Body", null, new Vector3(0, height, 0));
        body.layer = LayerMask.NameToLayer("Ignore Raycast"); // the legs' ground rays pass through their own body
        body.AddComponent<SphereCollider>().radius = radius;
        var r = body.AddComponent<Rigidbody>();
        r.mass = mass; r.linearDamping = damping;
        return body;
    }

    static Camera MainCam(Vector3 position)
    {
        var cam = New("Main Camera", null, position);
        cam.tag = "MainCamera";
        return cam.AddComponent<Camera>();
    }

    /// <summary>
    /// Rump child with a DampedTransform that follows the body, set up like the pony's.
    /// </summary>
    static DampedTransform Damp(GameObject body)
    {
        var rump = New("Rump", body.transform);
        var damp = rump.AddComponent<DampedTransform>();
        damp.data.constrainedObject = rump.transform;
        damp.data.sourceObject = body.transform;
        return damp;
    }

    static void LegManager()
    {
        MainCam(new Vector3(0, 3, -8));
        // Body at 1.9 m. Each leg's Point is 0.9 m below its leg offset with a Goal child, and the
        // LegTest itself is unparented, starting at the point's world position.
        var body = Body(1.9f, 20, 0.12f);
        var legs = new List<LegTest>();
        for (int i = 0; i < 4; i++)
        {
            var point = New("Point" + i, body.transform, LegOffsets[i] + Vector3.down * 0.9f);
            var goal = New("Goal" + i, point.transform);
            legs.Add(New("Leg" + i, null, point.transform.position).AddComponent<LegTest>().Set("goal", goal.transform).Set("point", point.transform));
        }
        // Target and Follower both start 1 m ahead of the body and go to the manager as its go
        // list in that order.
        var target = New("Target", body.transform, Vector3.forward);
        var follower = New("Follower", body.transform, Vector3.forward);
        body.AddComponent<LegManagerTest>().Set("FrontPoint", New("FrontPoint", body.transform, Vector3.forward * 0.8f).transform)
            .Set("BackPoint", New("BackPoint", body.transform, Vector3.back * 0.8f).transform)
            .Set("ForwardPoint", New("ForwardPoint", body.transform).transform)
            .Set("go", new List<Transform> { target.transform, follower.transform }).Set("damp", Damp(body)).Set("Hooves", legs)
            .Set("force", 374).Set("velocityRIG", 550).Set("height", 2.45f);
    }

    /// <summary>
    /// Returns the body so NewLegs can build on it.
    /// </summary>
    static GameObject Moving(float height = 1.9f)
    {
        MainCam(new Vector3(0, 3, -8));
        var body = Body(height, 20, 0.25f);
        body.AddComponent<MovingTest>().Set("FrontPoint", New("FrontPoint", body.transform, Vector3.forward * 0.8f).transform)
            .Set("BackPoint", New("BackPoint", body.transform, Vector3.back * 0.8f).transform).Set("damp", Damp(body));
        return body;
    }

    static void NewLegs()
    {
        // Starts from the MovingTest rig and adds an Animator and NewLegManager. Points 1.73 m
        // below a body at 1.9 m sit at world y 0.17.
        var body = Moving();
        body.AddComponent<Animator>();
        var legs = new List<NewLegTest>();
        for (int i = 0; i < 4; i++)
        {
            var point = New("Point" + i, body.transform, LegOffsets[i] + Vector3.down * 1.73f);
            var goal = New("Goal" + i, point.transform);
            // AnimTarget is 1.5 m down and 0.3 m ahead of each leg offset, on the body.
            var anim = New("AnimTarget" + i, body.transform, LegOffsets[i] + new Vector3(0, -1.5f, 0.3f));
            legs.Add(New("Leg" + i, null, point.transform.position).AddComponent<NewLegTest>().Set("goal", goal.transform).Set("AnimTarget", anim.transform));
        }
        body.AddComponent<NewLegManager>().Set("Hooves", legs);
    }

    static void Newest()
    {
        var cam = MainCam(new Vector3(0, 3, -8));
        var body = Body(RideHeight, 20, 0.25f, 0.6f);
        // Same four layers as Level's private Walkable mask; the body, on Ignore Raycast, is
        // outside it.
        int walkable = LayerMask.GetMask("Default", "TransparentFX", "Water", "UI");
        var hooves = new NewestHoofControl[4];
        for (int i = 0; i < 4; i++)
        {
            // Shoulder, 0.5 m above the leg offset, is the IK root. The tip is a separate HoofBone
            // at the hoof's starting spot, 1.6 m below.
            var shoulder = New("Shoulder" + i, body.transform, LegOffsets[i] + Vector3.up * 0.5f);
            var hoof = New("Hoof" + i, body.transform, LegOffsets[i] + Vector3.down * 1.6f);
            var ik = shoulder.AddComponent<TwoBoneIKConstraint>();
            ik.data.root = shoulder.transform;
            ik.data.tip = New("HoofBone" + i, body.transform, LegOffsets[i] + Vector3.down * 1.6f).transform;
            hooves[i] = hoof.AddComponent<NewestHoofControl>().Set("IKConstraint", ik).Set("Player", true).Set("mask", walkable);
        }
        body.AddComponent<NewestHoovesManager>().Hooves = hooves;
        // JustHover gets the same mask and the camera.
        body.AddComponent<JustHover>().Set("mask", walkable).Set("cam", cam.transform);
    }

    static void Angle()
    {
        var cam = MainCam(new Vector3(0, 0.5f, -5));
        // Body places it at height 2.04 m, and the next line moves it 5 m to the left.
        var body = Body(2.04f, 30, 1);
        body.transform.position = new Vector3(-5, 2.04f, 0);
        body.layer = 0; // a click finds this body too; its hover rays start beside it
        // One Pose child at each leg offset.
        var poses = Array.ConvertAll(LegOffsets, o => New("Pose", body.transform, o).transform);
        body.AddComponent<AngleTest>().Set("cam", cam).Set("poses", poses);
        // A loose cube with the default 1 m collider, resting on the ground (centre 0.5 m up) 5 m
        // ahead, with drag 1.
        var box = New("Box", null, new Vector3(0, 0.5f, 5));
        box.AddComponent<BoxCollider>();
        box.AddComponent<Rigidbody>().linearDamping = 1;
    }
}
