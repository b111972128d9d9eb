/*
 * Gives each VR hand a katana blade that the secondary button toggles, built from a copy of the
 * game's own Katana3. After a scene loads, OnSceneWasLoaded finds the player rig, its inputs and
 * both physics hands, and OnUpdate searches for a Katana3 template every two seconds until one is
 * found. ProcessBlade turns a button press into a spawn or a retract. SpawnWeapon copies the
 * template, cuts the handle off the mesh and its colliders, and makes the copy kinematic and
 * ungrabbable. OnFixedUpdate then drives the blade after the hand through the deploy, hold and
 * retract phases, and DestroyBlade removes it and restores its collisions with the player.
 */
using System;
using MelonLoader;
using UnityEngine;
using Il2Cpp;
using Il2CppHurricaneVR.Framework.Core.Grabbers;
using Il2CppHurricaneVR.Framework.Core;
using Il2CppHurricaneVR.Framework.Core.Sockets;
using Il2CppHurricaneVR.Framework.Shared;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;
using Object = UnityEngine.Object;

[assembly: MelonInfo(typeof(MahitoMod.Core), "MahitoMod", "3.12.0", "MahitoMod developers")]

namespace MahitoMod
{
    public class Core : MelonMod
    {
        /// <summary>
        /// Win32 PlaySound flags: SND_ASYNC returns at once while the sound plays, and SND_FILENAME
        /// makes szSound a file path.
        /// </summary>
        private const int SND_ASYNC = 0x0001;
        private const int SND_FILENAME = 0x20000;

        [DllImport("winmm.dll", SetLastError = true)]
        private static extern bool PlaySound(string szSound, IntPtr hMod, int fFlags);

        /// <summary>
        /// Set only when a rig was found in the loaded scene; while it is null OnUpdate does
        /// nothing, so no blade can spawn.
        /// </summary>
        public static HVRHexaBodyInputs? playerInputs;
        
        /// <summary>
        /// Template for every spawned blade, filled by FindKatanaPrefab. It may be a prefab asset
        /// or a live scene object.
        /// </summary>
        private GameObject? katanaPrefab;
        private const float SEARCH_INTERVAL = 2f;

        /// <summary>
        /// Triangles whose three vertices all have a local y below this value count as the handle
        /// and are removed from the mesh.
        /// </summary>
        private const float HANDLE_CUT_THRESHOLD = 0.4f;
        private static readonly Vector3 GRIP_OFFSET = new Vector3(0.0f, -0.05f, -0.6f);
        private static readonly Quaternion GRIP_ROT_RIGHT = Quaternion.Euler(90f, 0f, 0.0f);
        /// <summary>
        /// Same grip as the right hand, turned a further 180 degrees about the local Y axis, so the
        /// left blade mirrors the right.
        /// </summary>
        private static readonly Quaternion GRIP_ROT_LEFT = GRIP_ROT_RIGHT * Quaternion.Euler(0, 180f, 0);
        private const float BLADE_LERP_SPEED = 50f;
        private const float MAX_BLADE_SPEED = 36f;
        private const float MAX_ANGULAR_SPEED = 3600f;
        private const float DEPLOY_DISTANCE = 0.5f;
        private const float DEPLOY_ANIM_DURATION = 0.18f;

        private enum DeployState { Deploying, Deployed, Retracting }

        /// <summary>
        /// Per-hand state. currentPos and currentRot hold the smoothed pose that the rigidbody is
        /// moved to, apart from the transform. deployProgress runs from 0, fully sheathed, to 1,
        /// fully out.
        /// </summary>
        private class BladeState
        {
            public HVRHandGrabber? hand;
            public bool wasSecondary;
            public GameObject? weaponInstance;
            public Rigidbody? weaponRb;
            public List<Collider> weaponColliders = new List<Collider>();
            public bool active;
            public bool isLeftHand;
            public Vector3 currentPos;
            public Quaternion currentRot;
            public DeployState deployState;
            public float deployProgress;
        }

        private BladeState leftBlade = new BladeState();
        private BladeState rightBlade = new BladeState();
        /// <summary>
        /// Counts down in OnUpdate; the search for a template runs each time it reaches zero.
        /// </summary>
        private float searchTimer = 0f;
        private string deploySoundPath = "";
        private string retractSoundPath = "";

        public override void OnInitializeMelon()
        {
            LoggerInstance.Msg("MahitoMod v3.12.0 — скрытый клинок + звуки.");
            InitSounds();
        }

        private void InitSounds()
        {
            try
            {
                // The sounds are looked up in a Sounds folder next to the mod's own assembly.
                string? modsPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                string soundsPath = System.IO.Path.Combine(modsPath, "Sounds");
                deploySoundPath = System.IO.Path.Combine(soundsPath, "DTS.wav");
                retractSoundPath = System.IO.Path.Combine(soundsPath, "TS.wav");

                bool deployExists = System.IO.File.Exists(deploySoundPath);
                bool retractExists = System.IO.File.Exists(retractSoundPath);

                LoggerInstance.Msg($"MahitoMod: звук доставания (DTS.wav): {(deployExists ? "НАЙДЕН" : "НЕ НАЙДЕН")}");
                LoggerInstance.Msg($"MahitoMod: звук убирания (TS.wav): {(retractExists ? "НАЙДЕН" : "НЕ НАЙДЕН")}");

                if (!deployExists || !retractExists)
                    LoggerInstance.Msg($"MahitoMod: ожидаемая папка: {soundsPath}");
            }
            catch (Exception ex)
            {
                LoggerInstance.Msg($"MahitoMod: ошибка инициализации звуков: {ex.Message}");
            }
        }

        private void PlaySoundFile(string path)
        {
            // An empty path means InitSounds failed, so nothing is played.
            if (string.IsNullOrEmpty(path)) return;
            try
            {
                if (!System.IO.File.Exists(path)) return;
                PlaySound(path, IntPtr.Zero, SND_ASYNC | SND_FILENAME);
            }
            catch { }
        }

        public override void OnSceneWasLoaded(int buildIndex, string sceneName)
        {
            // Blades from the old scene are removed and all references cleared before the new rig
            // is looked up. Both blades are cleared even when the new scene turns out to be the
            // menu.
            DestroyBlade(leftBlade);
            DestroyBlade(rightBlade);
            playerInputs = null;
            katanaPrefab = null;
            // The first template search runs one second after load, and then every
            // SEARCH_INTERVAL.
            searchTimer = 1f;
            leftBlade.isLeftHand = true;
            rightBlade.isLeftHand = false;

            if (sceneName == "MainMenuScene") return;

            GameObject playerRig = GameObject.Find("Hexa4Rig26.10.23");
            if (playerRig == null) return;

            playerInputs = playerRig.GetComponentInChildren<HVRHexaBodyInputs>();
            leftBlade.hand = playerRig.transform.Find("Physics LeftHand")?.GetComponent<HVRHandGrabber>();
            rightBlade.hand = playerRig.transform.Find("Physics RightHand")?.GetComponent<HVRHandGrabber>();

            LoggerInstance.Msg("MahitoMod: руки найдены. Ищу внутриигровую катану...");
        }

        public override void OnUpdate()
        {
            if (playerInputs == null) return;

            searchTimer -= Time.deltaTime;
            // The search stops once a template is held. It starts again only after a scene load
            // clears katanaPrefab.
            if (searchTimer <= 0f && katanaPrefab == null)
            {
                searchTimer = SEARCH_INTERVAL;
                FindKatanaPrefab();
            }

            HVRController leftCtrl = playerInputs.LeftController;
            HVRController rightCtrl = playerInputs.RightController;
            if (leftCtrl == null || rightCtrl == null) return;

            ProcessBlade(leftBlade, leftCtrl);
            ProcessBlade(rightBlade, rightCtrl);
        }

        /// <summary>
        /// The blades are moved in the physics step because UpdateWeaponPosition drives a kinematic
        /// rigidbody with MovePosition and MoveRotation.
        /// </summary>
        public override void OnFixedUpdate()
        {
            if (leftBlade.active) UpdateWeaponPosition(leftBlade);
            if (rightBlade.active) UpdateWeaponPosition(rightBlade);
        }

        private void FindKatanaPrefab()
        {
            try
            {
                // FindObjectsOfTypeAll also returns loaded assets that belong to no scene, which
                // is how a prefab can be found here.
                Il2CppArrayBase<GameObject> allObjects = Resources.FindObjectsOfTypeAll<GameObject>();
                if (allObjects == null) return;

                GameObject? rootPrefab = null;
                GameObject? anySceneObject = null;

                for (int i = 0; i < allObjects.Length; i++)
                {
                    GameObject go = allObjects[i];
                    if (go == null) continue;

                    string name = go.name;
                    // Only objects whose name starts with Katana3 and have both a
                    // SharpWeaponManager and a Rigidbody are used. Spawn-info entries are skipped.
                    if (!name.StartsWith("Katana3")) continue;
                    if (name.Contains("SpawnableItemInfo")) continue;

                    string sceneName = "";
                    try { sceneName = go.scene.name ?? ""; } catch {}

                    SharpWeaponManager swm = go.GetComponent<SharpWeaponManager>();
                    if (swm == null) continue;

                    Rigidbody rb = go.GetComponent<Rigidbody>();
                    if (rb == null) continue;

                    // An object with an empty or unreadable scene name is taken as the prefab
                    // asset. It wins at once and ends the loop. Otherwise the first scene copy
                    // that is not under a shop or wall display is kept as a fallback.
                    if (string.IsNullOrEmpty(sceneName))
                    {
                        rootPrefab = go;
                        break;
                    }
                    if (anySceneObject == null && !IsChildOfShopStand(go.transform))
                        anySceneObject = go;
                }

                if (rootPrefab != null)
                {
                    katanaPrefab = rootPrefab;
                    LoggerInstance.Msg($"MahitoMod: беру ПРЕФАБ Katana3! ({rootPrefab.name})");
                }
                else if (anySceneObject != null)
                {
                    katanaPrefab = anySceneObject;
                    LoggerInstance.Msg($"MahitoMod: беру экземпляр Katana3 со сцены ({anySceneObject.name})");
                }
            }
            catch (Exception ex)
            {
                LoggerInstance.Msg($"MahitoMod: ошибка поиска: {ex.Message}");
            }
        }

        /// <summary>
        /// Checks the transform and up to 19 of its ancestors, 20 names in all, for display-related
        /// name fragments.
        /// </summary>
        private bool IsChildOfShopStand(Transform t)
        {
            Transform? current = t;
            int depth = 0;
            while (current != null && depth < 20)
            {
                string n = current.name;
                if (n.Contains("ShopStand") || n.Contains("WallSocket") || n.Contains("WeaponWall")
                    || n.Contains("MeleeWall") || n.Contains("itemTab") || n.Contains("modItemTab")
                    || n.Contains("Katana Variant"))
                {
                    return true;
                }
                current = current.parent;
                depth++;
            }
            return false;
        }

        private void ProcessBlade(BladeState bs, HVRController ctrl)
        {
            if (bs.hand == null) return;

            bool triggerPressed = ctrl.TriggerButtonState.Active;
            bool gripPressed = ctrl.GripButtonState.Active;
            bool secondaryPressed = ctrl.SecondaryButtonState.Active;

            // Rising edge only. Holding the button toggles once, and wasSecondary is updated
            // before the early return so the edge is still tracked while input is blocked.
            bool secondaryJustPressed = secondaryPressed && !bs.wasSecondary;
            bs.wasSecondary = secondaryPressed;

            // A press is ignored while the hand holds something or while trigger or grip is down.
            if (!secondaryJustPressed || bs.hand.IsGrabbing || triggerPressed || gripPressed) return;

            // This works as a toggle. With no blade, one is spawned and the deploy sound plays. A
            // blade that is deploying or out starts retracting from its current progress. A press
            // during retracting changes nothing.
            if (!bs.active)
            {
                SpawnWeapon(bs);
                PlaySoundFile(deploySoundPath);
            }
            else if (bs.deployState == DeployState.Deployed || bs.deployState == DeployState.Deploying)
            {
                bs.deployState = DeployState.Retracting;
                PlaySoundFile(retractSoundPath);
            }
        }

        private void SpawnWeapon(BladeState bs)
        {
            // A template is searched for at once when none is held yet, so the blade can spawn
            // before the periodic search runs.
            if (katanaPrefab == null)
            {
                FindKatanaPrefab();
                if (katanaPrefab == null)
                {
                    LoggerInstance.Warning("MahitoMod: Katana3 не найдена!");
                    return;
                }
            }

            GameObject katanaInstance = Object.Instantiate(katanaPrefab);
            katanaInstance.name = "MahitoBlade_" + (bs.isLeftHand ? "L" : "R");
            katanaInstance.transform.SetParent(null);
            katanaInstance.transform.localScale = new Vector3(1f, 1f, 1f);

            // Both socketable components are removed from the copy so it cannot be put into
            // sockets.
            var tagSocket = katanaInstance.GetComponent<HVRTagSocketable>();
            if (tagSocket != null) Object.Destroy(tagSocket);

            var stringSocket = katanaInstance.GetComponent<HVRStringSocketable>();
            if (stringSocket != null) Object.Destroy(stringSocket);

            // The handle colliders must be disabled before weaponColliders is filled below. Only
            // enabled colliders are collected, so the handle ones are left out of the list.
            CutHandleOffMesh(katanaInstance);
            DisableHandleColliders(katanaInstance);

            Rigidbody rb = katanaInstance.GetComponent<Rigidbody>();
            if (rb == null) rb = katanaInstance.AddComponent<Rigidbody>();
            // The body is kinematic and moved only by UpdateWeaponPosition. Continuous dynamic
            // detection and interpolation keep the fast, hand-driven blade from passing through
            // thin colliders and from jittering between physics steps.
            rb.isKinematic = true;
            rb.useGravity = false;
            rb.detectCollisions = true;
            rb.interpolation = RigidbodyInterpolation.Interpolate;
            rb.mass = 1.5f;
            rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            bs.weaponRb = rb;

            bs.weaponColliders.Clear();
            {
                Il2CppArrayBase<Collider> comps = katanaInstance.GetComponentsInChildren<Collider>(true);
                if (comps != null)
                {
                    for (int i = 0; i < comps.Length; i++)
                    {
                        Collider c = comps[i];
                        if (c == null) continue;
                        if (c.enabled) bs.weaponColliders.Add(c);
                    }
                }
            }

            SharpWeaponManager swm = katanaInstance.GetComponent<SharpWeaponManager>();
            if (swm != null) swm.enabled = true;

            var grabbable = katanaInstance.GetComponent<HVRGrabbable>();
            // With the grabbable disabled, the player's hands cannot grab the blade.
            if (grabbable != null) grabbable.enabled = false;

            // Must run after weaponColliders is filled, or there is nothing to ignore.
            DisableCollisionWithPlayer(bs);

            bs.deployState = DeployState.Deploying;
            bs.deployProgress = 0f;

            Transform handTransform = bs.hand.transform;
            Quaternion gripRotation = bs.isLeftHand ? GRIP_ROT_LEFT : GRIP_ROT_RIGHT;
            // At progress 0 the full DEPLOY_DISTANCE is applied, so the blade starts 0.5 units
            // behind its grip pose along the hand's back direction. This pose is written straight
            // to the transform and to currentPos and currentRot, so the first physics step does
            // not blend from the origin.
            Vector3 offset = -handTransform.forward * DEPLOY_DISTANCE;

            Vector3 targetPos = handTransform.position
                + handTransform.right * GRIP_OFFSET.x
                + handTransform.up * GRIP_OFFSET.y
                + handTransform.forward * GRIP_OFFSET.z + offset;
            Quaternion targetRot = handTransform.rotation * gripRotation;

            katanaInstance.transform.position = targetPos;
            katanaInstance.transform.rotation = targetRot;
            bs.currentPos = targetPos;
            bs.currentRot = targetRot;

            katanaInstance.SetActive(true);
            bs.weaponInstance = katanaInstance;
            bs.active = true;
        }

        private void CutHandleOffMesh(GameObject katanaInstance)
        {
            try
            {
                MeshFilter mf = katanaInstance.GetComponent<MeshFilter>();
                if (mf == null) mf = katanaInstance.GetComponentInChildren<MeshFilter>();
                if (mf == null) return;

                // Reading mf.mesh gives this copy its own mesh instance, so the cut does not
                // change the template's shared mesh.
                Mesh mesh = mf.mesh;
                if (mesh == null) return;

                Il2CppStructArray<Vector3> verts = mesh.vertices;
                // The vertices are copied once into a managed array so the triangle loop can index
                // them cheaply. Vertices are never removed, only triangles.
                Vector3[] bladeVerts = new Vector3[verts.Length];
                for (int i = 0; i < verts.Length; i++)
                    bladeVerts[i] = verts[i];

                int subMeshCount = mesh.subMeshCount;
                for (int sm = 0; sm < subMeshCount; sm++)
                {
                    Il2CppStructArray<int> tris = mesh.GetTriangles(sm);
                    List<int> sourceTris = new List<int>();
                    for (int i = 0; i < tris.Length; i++) sourceTris.Add(tris[i]);

                    List<int> cleanTris = new List<int>();
                    int i2 = 0;
                    while (i2 < sourceTris.Count)
                    {
                        int idx0 = sourceTris[i2];
                        int idx1 = sourceTris[i2 + 1];
                        int idx2 = sourceTris[i2 + 2];
                        float y0 = bladeVerts[idx0].y;
                        float y1 = bladeVerts[idx1].y;
                        float y2 = bladeVerts[idx2].y;

                        // Example: vertices with y values of 0.1, 0.2 and 0.3 are all below 0.4,
                        // so the triangle is dropped. Values of 0.1, 0.3 and 0.5 keep the
                        // triangle, so faces that cross the cut line stay whole.
                        if (y0 < HANDLE_CUT_THRESHOLD && y1 < HANDLE_CUT_THRESHOLD && y2 < HANDLE_CUT_THRESHOLD)
                        {
                            i2 += 3;
                            continue;
                        }

                        cleanTris.Add(idx0);
                        cleanTris.Add(idx1);
                        cleanTris.Add(idx2);
                        i2 += 3;
                    }

                    Il2CppStructArray<int> finalTris = new Il2CppStructArray<int>(cleanTris.Count);
                    for (int i = 0; i < cleanTris.Count; i++)
                        finalTris[i] = cleanTris[i];

                    mesh.SetTriangles(finalTris, sm);
                }

                mesh.RecalculateNormals();
                mesh.RecalculateBounds();
            }
            catch (Exception ex)
            {
                LoggerInstance.Msg($"MahitoMod: ошибка выреза меша: {ex.Message}");
            }
        }

        private void DisableHandleColliders(GameObject katanaInstance)
        {
            Il2CppArrayBase<Collider> comps = katanaInstance.GetComponentsInChildren<Collider>(true);
            if (comps == null) return;

            for (int i = 0; i < comps.Length; i++)
            {
                Collider c = comps[i];
                if (c == null) continue;

                string colName = c.gameObject.name;
                bool isHandle = false;

                // A collider counts as handle when its object is named Grab or Guard, or when it
                // is a capsule on the root object.
                if (colName == "Grab" || colName == "Guard") isHandle = true;
                // A capsule on the root object is treated as the handle collider. The wrapper is
                // typed as Collider, so only TryCast sees the capsule.
                if (c.gameObject == katanaInstance && c.TryCast<CapsuleCollider>() != null) isHandle = true;

                if (isHandle) c.enabled = false;
            }
        }

        private void DisableCollisionWithPlayer(BladeState bs)
        {
            if (bs.weaponColliders.Count == 0) return;

            GameObject playerRig = GameObject.Find("Hexa4Rig26.10.23");
            if (playerRig == null) return;

            // Every collider on the player is paired with every blade collider. DestroyBlade
            // undoes the same pairs.
            Il2CppArrayBase<Collider> playerColliders = playerRig.GetComponentsInChildren<Collider>(true);
            if (playerColliders == null) return;

            foreach (Collider weaponCol in bs.weaponColliders)
            {
                if (weaponCol == null) continue;
                for (int i = 0; i < playerColliders.Length; i++)
                {
                    Collider playerCol = playerColliders[i];
                    if (playerCol == null) continue;
                    try
                    {
                        Physics.IgnoreCollision(weaponCol, playerCol, true);
                    }
                    catch { }
                }
            }
        }

        private void UpdateWeaponPosition(BladeState bs)
        {
            // A missing object, rigidbody or hand ends the blade through DestroyBlade, which also
            // resets its state.
            if (bs.weaponInstance == null || bs.weaponRb == null || bs.hand == null)
            {
                DestroyBlade(bs);
                return;
            }

            float dt = Time.fixedDeltaTime;

            if (bs.deployState == DeployState.Deploying)
            {
                // Example: with a 0.02 s fixed step, each step adds 0.02 / 0.18, about 0.111, so
                // deploying or retracting takes about 9 steps.
                bs.deployProgress += dt / DEPLOY_ANIM_DURATION;
                if (bs.deployProgress >= 1f)
                {
                    bs.deployProgress = 1f;
                    bs.deployState = DeployState.Deployed;
                }
            }
            else if (bs.deployState == DeployState.Retracting)
            {
                bs.deployProgress -= dt / DEPLOY_ANIM_DURATION;
                if (bs.deployProgress <= 0f)
                {
                    bs.deployProgress = 0f;
                    // Retracting ends by destroying the blade once progress reaches 0.
                    DestroyBlade(bs);
                    return;
                }
            }

            float t = bs.deployProgress;
            // Smoothstep eases the progress in and out. At t = 0.5 it gives 0.5, so the offset is
            // 0.25 units, and at 0 and 1 it gives 0 and 1.
            float smoothProgress = t * t * (3f - 2f * t);

            Transform handTransform = bs.hand.transform;
            Quaternion gripRotation = bs.isLeftHand ? GRIP_ROT_LEFT : GRIP_ROT_RIGHT;
            Vector3 offset = -handTransform.forward * (DEPLOY_DISTANCE * (1f - smoothProgress));

            Vector3 targetPos = handTransform.position
                + handTransform.right * GRIP_OFFSET.x
                + handTransform.up * GRIP_OFFSET.y
                + handTransform.forward * GRIP_OFFSET.z + offset;
            Quaternion targetRot = handTransform.rotation * gripRotation;

            // With a 0.02 s step the lerp factor is 50 × 0.02 = 1, so the target is reached in one
            // step. The speed caps then decide: at most 36 × 0.02 = 0.72 units of movement and
            // 3600 × 0.02 = 72 degrees of turn per step.
            Vector3 newPos = Vector3.Lerp(bs.currentPos, targetPos, BLADE_LERP_SPEED * dt);
            float posDelta = Vector3.Distance(bs.currentPos, newPos);
            float maxPosDelta = MAX_BLADE_SPEED * dt;
            // The step is cut back along the same direction to the largest allowed length.
            if (posDelta > maxPosDelta) newPos = bs.currentPos + (newPos - bs.currentPos).normalized * maxPosDelta;
            bs.currentPos = newPos;

            Quaternion newRot = Quaternion.Slerp(bs.currentRot, targetRot, BLADE_LERP_SPEED * dt);
            float rotDelta = Quaternion.Angle(bs.currentRot, newRot);
            float maxRotDelta = MAX_ANGULAR_SPEED * dt;
            if (rotDelta > maxRotDelta) newRot = Quaternion.RotateTowards(bs.currentRot, newRot, maxRotDelta);
            bs.currentRot = newRot;

            bs.weaponRb.MovePosition(bs.currentPos);
            bs.weaponRb.MoveRotation(bs.currentRot);
        }

        private void DestroyBlade(BladeState bs)
        {
            // Collisions with the player are turned back on before the colliders are destroyed. If
            // the rig is gone, as after a scene change, this is skipped.
            if (bs.weaponColliders.Count > 0)
            {
                GameObject playerRig = GameObject.Find("Hexa4Rig26.10.23");
                if (playerRig != null)
                {
                    Il2CppArrayBase<Collider> playerColliders = playerRig.GetComponentsInChildren<Collider>(true);
                    if (playerColliders != null)
                    {
                        foreach (Collider weaponCol in bs.weaponColliders)
                        {
                            if (weaponCol == null) continue;
                            for (int i = 0; i < playerColliders.Length; i++)
                            {
                                Collider playerCol = playerColliders[i];
                                if (playerCol == null) continue;
                                try
                                {
                                    Physics.IgnoreCollision(weaponCol, playerCol, false);
                                }
                                catch { }
                            }
                        }
                    }
                }
            }

            if (bs.weaponInstance != null)
            {
                // The mesh instance made by CutHandleOffMesh is not destroyed with the object.
                MeshFilter mf = bs.weaponInstance.GetComponentInChildren<MeshFilter>();
                if (mf != null) Object.Destroy(mf.mesh);
                Object.Destroy(bs.weaponInstance);
            }
            // These fields are reset even when no object existed. deployState is left at Deployed,
            // and SpawnWeapon sets it to Deploying again.
            bs.weaponInstance = null;
            bs.weaponRb = null;
            bs.weaponColliders.Clear();
            bs.active = false;
            bs.deployProgress = 0f;
            bs.deployState = DeployState.Deployed;
        }
    }
}
