// The host's part: what the loader, the game and the player do around the mod, through the
// stand-ins in stubs/. It builds the world, calls the mod's four callbacks and reads the world back.
using System;
using System.Linq;
using System.Reflection;
using Il2Cpp;
using Il2CppHurricaneVR.Framework.Core;
using Il2CppHurricaneVR.Framework.Core.Grabbers;
using Il2CppHurricaneVR.Framework.Core.Sockets;
using Il2CppHurricaneVR.Framework.Shared;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using MelonLoader;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class World
{
    public const float Step = 0.02f;
    public static readonly GameObject Katana;

    // Like the game: the katana asset is there before any scene is loaded, so it has no scene.
    static World()
    {
        Katana = MakeKatana();
    }

    // Like the loader: the mod class is the one that MahitoMod.dll names in its MelonInfo.
    public static MelonMod LoadMod()
    {
        Time.deltaTime = Time.fixedDeltaTime = Step;
        MelonInfoAttribute info = Assembly.Load("MahitoMod").GetCustomAttribute<MelonInfoAttribute>()!;
        MelonMod mod = (MelonMod)Activator.CreateInstance(info.SystemType)!;
        mod.OnInitializeMelon();
        return mod;
    }

    // Handle vertices 0-3 lie below local y 0.4, blade vertices 4-7 above it. Submesh 0 holds two
    // handle triangles and one across the line, submesh 1 two blade triangles.
    public static GameObject MakeKatana()
    {
        GameObject katana = new GameObject("Katana3");
        katana.AddComponent<Rigidbody>();
        katana.AddComponent<SharpWeaponManager>();
        katana.AddComponent<HVRGrabbable>();
        katana.AddComponent<HVRTagSocketable>();
        katana.AddComponent<HVRStringSocketable>();
        katana.AddComponent<CapsuleCollider>();
        foreach (string part in new[] { "Grab", "Guard", "Blade" }) Child(katana, part).AddComponent<Collider>();
        Mesh mesh = new Mesh();
        mesh.vertices = new Il2CppStructArray<Vector3>(new[] { 0f, 0.1f, 0.3f, 0.35f, 0.5f, 0.7f, 0.9f, 1f }.Select((y, i) => new Vector3(i % 2 * 0.02f, y, 0f)).ToArray());
        mesh.subMeshCount = 2;
        mesh.SetTriangles(new Il2CppStructArray<int>(new[] { 0, 1, 2, 1, 3, 2, 2, 3, 4 }), 0);
        mesh.SetTriangles(new Il2CppStructArray<int>(new[] { 4, 5, 6, 5, 7, 6 }), 1);
        katana.AddComponent<MeshFilter>().sharedMesh = mesh;
        return katana;
    }

    public static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }

    // Like the game: load a scene, with the player rig when asked, and tell the mod.
    public static GameObject? LoadScene(MelonMod mod, string name, bool withRig)
    {
        SceneManager.LoadScene(name);
        GameObject? rig = null;
        if (withRig)
        {
            rig = new GameObject("Hexa4Rig26.10.23");
            rig.AddComponent<CapsuleCollider>();
            HVRHexaBodyInputs inputs = rig.AddComponent<HVRHexaBodyInputs>();
            inputs.LeftController = MakeHand(rig, "Physics LeftHand", -0.3f);
            inputs.RightController = MakeHand(rig, "Physics RightHand", 0.3f);
        }
        mod.OnSceneWasLoaded(name == "MainMenuScene" ? 0 : 1, name);
        return rig;
    }

    private static HVRController MakeHand(GameObject rig, string name, float x)
    {
        GameObject hand = Child(rig, name);
        hand.transform.position = new Vector3(x, 1.2f, 0.3f);
        hand.AddComponent<HVRHandGrabber>();
        hand.AddComponent<Collider>();
        return hand.AddComponent<HVRController>();
    }

    public static GameObject HandOf(GameObject rig, string side) =>
        rig.transform.Find(side == "L" ? "Physics LeftHand" : "Physics RightHand").gameObject;

    // Like the engine: each frame runs Update, then one physics step.
    public static void Frames(MelonMod mod, int count)
    {
        for (int i = 0; i < count; i++)
        {
            mod.OnUpdate();
            mod.OnFixedUpdate();
        }
    }

    // Like the player: the secondary button is down for one frame, then up for one.
    public static void Press(MelonMod mod, GameObject hand)
    {
        HVRController controller = hand.GetComponent<HVRController>();
        controller.SecondaryButtonState.Active = true;
        Frames(mod, 1);
        controller.SecondaryButtonState.Active = false;
        Frames(mod, 1);
    }

    public static int Triangles(GameObject katana)
    {
        Mesh mesh = katana.GetComponent<MeshFilter>().sharedMesh;
        return Enumerable.Range(0, mesh.subMeshCount).Sum(i => mesh.GetTriangles(i).Length) / 3;
    }
}
