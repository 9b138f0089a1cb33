// Stand-in for the game's own classes that the plug-in reads, which no registry serves: the run and
// its levels, the shop, the player and the shop mirror. They hold state and do none of the game's work.
using UnityEngine;

// A level of the run, known by its name.
public class Level : Object
{
}

public static class SemiFunc
{
    // Whether the current level is the run's shop level.
    public static bool RunIsShop()
    {
        RunManager rm = RunManager.instance;
        return rm != null && rm.levelCurrent != null && rm.levelCurrent == rm.levelShop;
    }
}

public class RunManager : MonoBehaviour
{
    public static RunManager instance;
    public Level levelCurrent;
    public Level levelShop;

    private void Awake() { instance = this; }
}

public class ShopManager : MonoBehaviour
{
    public static ShopManager instance;

    private void Awake() { instance = this; }
}

public class PlayerAvatar : MonoBehaviour
{
    public static PlayerAvatar instance;

    private void Awake() { instance = this; }
}

public class PlayerController : MonoBehaviour
{
}

public class ShopMirrorEyeLogic : MonoBehaviour
{
    public Transform mirrorTransform;
}

public class MirrorReflection : MonoBehaviour
{
}
