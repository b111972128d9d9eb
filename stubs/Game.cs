// Stand-in for the game's generated assemblies Il2CppAssembly-CSharp and
// Il2CppHurricaneVR.Framework, which this machine lacks: plain components that hold only what
// the mod reads or sets and the host's part sets.
using Il2CppHurricaneVR.Framework.Shared;
using UnityEngine;

namespace Il2Cpp
{
    public class SharpWeaponManager : Behaviour { }

    public class HVRHexaBodyInputs : Behaviour
    {
        public HVRController LeftController;
        public HVRController RightController;
    }
}

namespace Il2CppHurricaneVR.Framework.Core
{
    public class HVRGrabbable : Behaviour { }
}

namespace Il2CppHurricaneVR.Framework.Core.Grabbers
{
    public class HVRHandGrabber : Behaviour
    {
        public bool IsGrabbing { get; set; }
    }
}

namespace Il2CppHurricaneVR.Framework.Core.Sockets
{
    public class HVRTagSocketable : Behaviour { }
    public class HVRStringSocketable : Behaviour { }
}

namespace Il2CppHurricaneVR.Framework.Shared
{
    public struct HVRButtonState
    {
        public bool Active;
    }

    public class HVRController : Behaviour
    {
        public HVRButtonState TriggerButtonState;
        public HVRButtonState GripButtonState;
        public HVRButtonState SecondaryButtonState;
    }
}
