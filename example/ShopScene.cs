// The small shop scene that the example runs the plug-in in and that the tests start from. The shop's
// back wall stands at z = 5 with the mirror in it, and the floor runs on out of it; the player stands
// 3 m in front of the mirror.
using UnityEngine;

public static class ShopScene
{
    public static void Build()
    {
        Box("Floor", new Vector3(0f, -0.05f, 3f), new Vector3(12f, 0.1f, 10f));
        GameObject player = new GameObject("Player");
        player.transform.position = new Vector3(0f, 0f, 2f);
        player.AddComponent<PlayerAvatar>();
        Box("Player Collision", new Vector3(0f, 0.9f, 2f), new Vector3(0.6f, 1.8f, 0.6f)).transform.parent = player.transform;

        ShopMirrorEyeLogic eye = new GameObject("Shop Mirror").AddComponent<ShopMirrorEyeLogic>();
        eye.mirrorTransform = Mesh("Mirror Glass", new Vector3(0f, 1f, 4.9f), new Vector3(2f, 2f, 0.1f)).transform;
        eye.mirrorTransform.parent = eye.transform;
        Box("Back Wall", new Vector3(0f, 1.5f, 5.1f), new Vector3(4f, 3f, 0.2f));
        Box("Side Wall", new Vector3(1.35f, 1.5f, 3f), new Vector3(0.2f, 3f, 4.2f));
        Box("Door Step", new Vector3(0f, 0.1f, 5.35f), new Vector3(2f, 0.2f, 0.3f));
        Box("High Shelf", new Vector3(1f, 1.5f, 5.35f), new Vector3(1f, 0.4f, 0.3f));
        Box("Air Wall", new Vector3(0f, 1.5f, 14f), new Vector3(20f, 3f, 0.1f)).gameObject.layer = LayerMask.NameToLayer("PlayerOnlyCollision");

        Mesh("Sidewalk", new Vector3(0f, 0f, 10f), new Vector3(12f, 0.2f, 4f));
        Mesh("Road", new Vector3(0f, 0f, 40f), new Vector3(10f, 0.1f, 50f));
        Mesh("Sign", new Vector3(4f, 0f, 10f), new Vector3(1f, 4f, 0.2f));
        Mesh("Roof", new Vector3(0f, 3f, 3f), new Vector3(12f, 0.2f, 10f));
        Mesh("Far Pier", new Vector3(0f, 0f, 200f), new Vector3(10f, 0.2f, 4f));
    }

    // The run's current level is its shop level, and the shop's manager is there.
    public static void EnterShop()
    {
        RunManager run = new GameObject("Run Manager").AddComponent<RunManager>();
        run.levelShop = new Level { name = "Level - Shop" };
        run.levelCurrent = run.levelShop;
        new GameObject("Shop Manager").AddComponent<ShopManager>();
    }

    public static BoxCollider Box(string name, Vector3 position, Vector3 size)
    {
        GameObject go = new GameObject(name);
        go.transform.position = position;
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.size = size;
        return box;
    }

    // A mesh with its renderer and no collider.
    public static MeshFilter Mesh(string name, Vector3 position, Vector3 size)
    {
        GameObject go = new GameObject(name);
        go.transform.position = position;
        MeshFilter filter = go.AddComponent<MeshFilter>();
        filter.sharedMesh = new UnityEngine.Mesh { bounds = new Bounds(Vector3.zero, size) };
        go.AddComponent<MeshRenderer>();
        return filter;
    }
}
