// Each test goes through the mod as the host joins it (World, the example's host part) and reads
// the world and the log back. The world is one per process, so the tests run one at a time.
using System;
using System.IO;
using Il2Cpp;
using Il2CppHurricaneVR.Framework.Core;
using Il2CppHurricaneVR.Framework.Core.Grabbers;
using Il2CppHurricaneVR.Framework.Core.Sockets;
using Il2CppHurricaneVR.Framework.Shared;
using MelonLoader;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class CoreTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so this writer holds only the output of that
    /// test's construction and run.
    /// </summary>
    private readonly StringWriter log = new StringWriter();
    private readonly MelonMod mod;

    public CoreTests()
    {
        // Console output is redirected before the mod is loaded, so the lines logged while loading
        // are captured too.
        Console.SetOut(log);
        mod = World.LoadMod();
    }

    /// <summary>
    /// GameObject.Find skips objects with no scene name, so this finds only deployed blades and
    /// gives null while the hand has none.
    /// </summary>
    private static GameObject Blade(string side) => GameObject.Find("MahitoBlade_" + side);

    /// <summary>
    /// The grip is 0.05 below and 0.6 behind the hand along its own axes. For example, an unrotated
    /// hand at the origin gives (0, -0.05, -0.6).
    /// </summary>
    private static Vector3 Grip(GameObject hand)
    {
        Transform t = hand.transform;
        return t.position + t.up * -0.05f + t.forward * -0.6f;
    }

    // The prefab keeps its place among the assets, out of the search's sight by its name.
    private static void WithoutPrefab(Action body)
    {
        // The finally block restores the name even when an assertion fails, so later tests still
        // find the prefab.
        World.Katana.name = "Stored";
        try { body(); }
        finally { World.Katana.name = "Katana3"; }
    }

    [Fact]
    public void LoadLogsVersionAndWhetherSoundsAreThere()
    {
        Assert.Contains("MahitoMod v3.12.0", log.ToString());
        Assert.Contains("(DTS.wav): НАЙДЕН", log.ToString());
        Assert.Contains("(TS.wav): НАЙДЕН", log.ToString());

        // The Sounds folder next to the mod assembly is moved aside only for the second load. The
        // finally block puts it back even if that load throws, so the other tests keep their
        // sounds.
        string sounds = Path.Combine(Path.GetDirectoryName(mod.GetType().Assembly.Location)!, "Sounds");
        Directory.Move(sounds, sounds + ".away");
        try { World.LoadMod(); }
        finally { Directory.Move(sounds + ".away", sounds); }
        Assert.Contains("(DTS.wav): НЕ НАЙДЕН", log.ToString());
        Assert.Contains("(TS.wav): НЕ НАЙДЕН", log.ToString());
        Assert.Contains("ожидаемая папка: " + sounds, log.ToString());
    }

    [Fact]
    public void SceneHookUpOnlyInALevelWithTheRig()
    {
        // A press in the menu and a level without the rig must both stay silent: no hands found
        // and no katana taken.
        GameObject rig = World.LoadScene(mod, "MainMenuScene", true)!;
        World.Press(mod, World.HandOf(rig, "R"));
        World.LoadScene(mod, "Level", false);
        World.Frames(mod, 100);
        Assert.DoesNotContain("руки найдены", log.ToString());
        Assert.DoesNotContain("беру", log.ToString());

        rig = World.LoadScene(mod, "Level", true)!;
        World.Press(mod, World.HandOf(rig, "L"));
        World.Press(mod, World.HandOf(rig, "R"));
        Assert.Contains("руки найдены", log.ToString());
        Assert.NotNull(Blade("L"));
        Assert.NotNull(Blade("R"));
    }

    [Fact]
    public void KatanaSearchAfterOneSecondThenEveryTwoUntilFound()
    {
        WithoutPrefab(() =>
        {
            World.LoadScene(mod, "Level", true);
            // With World.Step at 0.02 s, as the comment below uses, the katana appears at 1.2 s.
            // The search at 1 s misses it, nothing is taken by 2.9 s, and the search at 3 s takes
            // it by 3.1 s.
            World.Frames(mod, 60);
            World.MakeKatana();
            World.Frames(mod, 85);
            Assert.DoesNotContain("беру", log.ToString());
            World.Frames(mod, 10);
            Assert.Contains("беру экземпляр Katana3 со сцены", log.ToString());
            World.Frames(mod, 300);
            // After 300 more frames there is still exactly one taking line, so the search stops
            // once it has found a katana.
            Assert.Single(log.ToString().Split('\n'), l => l.Contains("беру"));
        });
    }

    [Fact]
    public void PressDeploysACopyWithoutHandle()
    {
        GameObject rig = World.LoadScene(mod, "Level", true)!;
        World.Press(mod, World.HandOf(rig, "R"));
        GameObject blade = Blade("R");

        Mesh mesh = blade.GetComponent<MeshFilter>().sharedMesh;
        // The blade's mesh keeps only these triangles. World.Triangles still reporting 5 for the
        // katana shows the edits went to a copy of the mesh.
        Assert.Equal(new[] { 2, 3, 4 }, mesh.GetTriangles(0));
        Assert.Equal(new[] { 4, 5, 6, 5, 7, 6 }, mesh.GetTriangles(1));
        Assert.Equal(5, World.Triangles(World.Katana));

        Assert.False(blade.GetComponent<CapsuleCollider>().enabled);
        Assert.False(blade.transform.Find("Grab").GetComponent<Collider>().enabled);
        Assert.False(blade.transform.Find("Guard").GetComponent<Collider>().enabled);
        Collider edge = blade.transform.Find("Blade").GetComponent<Collider>();
        Assert.True(edge.enabled);
        Assert.Null(blade.GetComponent<HVRTagSocketable>());
        Assert.Null(blade.GetComponent<HVRStringSocketable>());
        Assert.False(blade.GetComponent<HVRGrabbable>().enabled);
        Assert.True(blade.GetComponent<Rigidbody>().isKinematic);
        // The edge is ignored against every rig collider, inactive ones included, so the blade
        // never collides with its own player.
        Assert.All(rig.GetComponentsInChildren<Collider>(true), c => Assert.True(Physics.GetIgnoreCollision(edge, c)));
    }

    [Fact]
    public void BladeSlidesOutToTheGripThenFollowsTheHand()
    {
        GameObject hand = World.HandOf(World.LoadScene(mod, "Level", true)!, "R");
        World.Press(mod, hand);
        Transform blade = Blade("R").transform;
        // Two steps of 0.02 s in 0.18 s, eased by smoothstep, from 0.5 m behind the grip.
        float t = 2f * World.Step / 0.18f;
        Assert.Equal(0.5f * (1f - t * t * (3f - 2f * t)), Grip(hand).z - blade.position.z, 4);

        // Ten steps of 0.02 s make 0.2 s, past the 0.18 s slide, so the blade should sit exactly
        // on the grip.
        World.Frames(mod, 8);
        Assert.Equal(0f, Vector3.Distance(Grip(hand), blade.position), 3);

        hand.transform.position = hand.transform.position + new Vector3(0.3f, 0f, 0f);
        hand.transform.rotation = Quaternion.Euler(0f, 45f, 0f);
        World.Frames(mod, 1);
        Assert.Equal(0f, Vector3.Distance(Grip(hand), blade.position), 3);
        // The blade's rotation is the hand's rotation turned a further 90° about X.
        Assert.Equal(0f, Quaternion.Angle(hand.transform.rotation * Quaternion.Euler(90f, 0f, 0f), blade.rotation), 1);
    }

    [Fact]
    public void LargeStepIsCappedInDistanceAndAngle()
    {
        GameObject hand = World.HandOf(World.LoadScene(mod, "Level", true)!, "R");
        World.Press(mod, hand);
        World.Frames(mod, 10);
        Transform blade = Blade("R").transform;
        Vector3 position = blade.position;
        Quaternion rotation = blade.rotation;

        Time.fixedDeltaTime = 0.04f;
        hand.transform.position = hand.transform.position + new Vector3(5f, 0f, 0f);
        hand.transform.rotation = Quaternion.Euler(0f, 170f, 0f);
        World.Frames(mod, 1);
        // The hand jumps 5 m and 170°, but in one 0.04 s step the blade moves only 36 × 0.04 =
        // 1.44 m and turns only 3600 × 0.04 = 144°.
        Assert.Equal(36f * 0.04f, Vector3.Distance(position, blade.position), 3);
        Assert.Equal(3600f * 0.04f, Quaternion.Angle(rotation, blade.rotation), 1);
    }

    [Fact]
    public void SecondPressRetractsThenDestroysAndRestoresCollisions()
    {
        GameObject hand = World.HandOf(World.LoadScene(mod, "Level", true)!, "R");
        World.Press(mod, hand);
        World.Frames(mod, 10);
        GameObject blade = Blade("R");
        Collider edge = blade.transform.Find("Blade").GetComponent<Collider>();

        World.Press(mod, hand);
        // Right after the second press the blade has already started back along z, away from the
        // grip.
        Assert.True(Grip(hand).z - blade.transform.position.z > 0.01f);
        World.Frames(mod, 10);
        // The overloaded == treats a destroyed object as null. Assert.Null compares the plain
        // reference and would fail, so the test uses == here and in the scene test below.
        Assert.True(blade == null);
        // The edge collider can still be passed after destruction. Its ignore pairs with the rig
        // must have been removed.
        Assert.False(Physics.GetIgnoreCollision(edge, hand.GetComponent<Collider>()));
    }

    [Fact]
    public void NewSceneDestroysBothBladesAndClearsTheirState()
    {
        GameObject rig = World.LoadScene(mod, "Level", true)!;
        World.Press(mod, World.HandOf(rig, "L"));
        World.Press(mod, World.HandOf(rig, "R"));
        GameObject left = Blade("L"), right = Blade("R");

        rig = World.LoadScene(mod, "Level 2", true)!;
        // Loading the next scene destroys both blades, and the fresh press afterwards shows the
        // hands' state was cleared.
        Assert.True(left == null && right == null);
        World.Press(mod, World.HandOf(rig, "R"));
        Assert.NotNull(Blade("R"));
    }

    [Fact]
    public void KatanaChoicePrefersThePrefabAndSkipsDisplaysAndFakes()
    {
        GameObject rig = World.LoadScene(mod, "Level", true)!;
        World.MakeKatana();
        World.Press(mod, World.HandOf(rig, "R"));
        // The prefab is chosen even though a scene copy of the katana also exists.
        Assert.Contains("беру ПРЕФАБ Katana3! (Katana3)", log.ToString());

        WithoutPrefab(() =>
        {
            rig = World.LoadScene(mod, "Level", true)!;
            // There are four decoys: one under a shop stand's slot, one with a SpawnableItemInfo
            // name, one without SharpWeaponManager, and one without Rigidbody. None of them may be
            // taken.
            World.MakeKatana().transform.SetParent(World.Child(new GameObject("ShopStand"), "Slot").transform);
            World.MakeKatana().name = "Katana3 SpawnableItemInfo";
            Object.Destroy(World.MakeKatana().GetComponent<SharpWeaponManager>());
            Object.Destroy(World.MakeKatana().GetComponent<Rigidbody>());
            World.Press(mod, World.HandOf(rig, "R"));
            Assert.Contains("Katana3 не найдена!", log.ToString());
            Assert.Null(Blade("R"));
        });
    }

    [Fact]
    public void OnlyAFreshPressOfAnEmptyFreeHandToggles()
    {
        GameObject rig = World.LoadScene(mod, "Level", true)!;
        GameObject left = World.HandOf(rig, "L"), right = World.HandOf(rig, "R");
        HVRController l = left.GetComponent<HVRController>(), r = right.GetComponent<HVRController>();
        r.SecondaryButtonState.Active = true;
        World.Frames(mod, 30);
        r.SecondaryButtonState.Active = false;
        // Holding the button for 30 frames counts as a single press. The later press of the right
        // hand removes this blade rather than adding one.
        Assert.NotNull(Blade("R"));

        // Held while grabbing, with the trigger, or with the grip: used up, not fired on release.
        HVRHandGrabber grabber = left.GetComponent<HVRHandGrabber>();
        // For each blocker, the button goes down while the blocker is held, the blocker is
        // released first, and then the button is released. None of these may deploy a blade.
        foreach (Action<bool> hold in new Action<bool>[] { on => grabber.IsGrabbing = on, on => l.TriggerButtonState.Active = on, on => l.GripButtonState.Active = on })
        {
            hold(true);
            l.SecondaryButtonState.Active = true;
            World.Frames(mod, 1);
            hold(false);
            World.Frames(mod, 1);
            l.SecondaryButtonState.Active = false;
            World.Frames(mod, 1);
            Assert.Null(Blade("L"));
        }

        World.Press(mod, left);
        World.Press(mod, right);
        // After 12 frames the left blade has slid onto its grip. The right hand's second press has
        // retracted its blade and destroyed it within that time.
        World.Frames(mod, 12);
        Assert.Equal(0f, Vector3.Distance(Grip(left), Blade("L").transform.position), 3);
        Assert.Null(Blade("R"));
    }
}
