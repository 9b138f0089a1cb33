// The host's part: loads the plug-in as BepInEx does, runs about 25 s of frames in the shop, so that
// the scans at 0, 10 and 20 s run, then prints what became of each collider and mesh.
using System;
using ShopOutsideSimple;
using UnityEngine;

new GameObject("BepInEx").AddComponent<Plugin>();
ShopScene.Build();
ShopScene.EnterShop();
for (int i = 0; i < 250; i++) EngineLoop.RunFrame(0.1f);

Console.WriteLine("Colliders:");
foreach (Collider c in UnityEngine.Object.FindObjectsByType<Collider>(FindObjectsSortMode.None))
{
    if (!(c is MeshCollider)) Console.WriteLine("  " + c.name + ": " + (c.enabled ? "on" : "off"));
}
Console.WriteLine("Meshes:");
foreach (MeshFilter m in UnityEngine.Object.FindObjectsByType<MeshFilter>(FindObjectsSortMode.None))
{
    Console.WriteLine("  " + m.name + ": " + (m.GetComponent<MeshCollider>() != null ? "got a MeshCollider" : "no collider"));
}
