using System;
using System.IO;
using System.Linq;
using System.Reflection;
using ShopOutsideSimple;
using UnityEngine;
using Xunit;

// The plug-in keeps static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ShopOutsideSimple.Tests
{
    public sealed class PluginTests : IDisposable
    {
        private const string CfgPath = "BepInEx/config/modder.ShopOutsideSimple.cfg";
        private const string On = "[商店外区域]\n允许走出商店 = true\n";
        private readonly TextWriter _console = Console.Out;
        private readonly StringWriter _log = new StringWriter();

        public PluginTests() { Console.SetOut(_log); }

        public void Dispose() { Console.SetOut(_console); }

        // A fresh game start in an empty scene: the plug-in's static state is cleared, its cfg file
        // written (or removed), and BepInEx adds it; then the shop scene is built.
        private static void Start(string cfg, bool inShop = true)
        {
            foreach (Transform t in UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                UnityEngine.Object.Destroy(t.gameObject);
            }
            foreach (FieldInfo f in typeof(Plugin).GetFields(BindingFlags.Static | BindingFlags.NonPublic).Where(f => !f.IsLiteral))
            {
                f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(CfgPath));
            if (cfg == null) File.Delete(CfgPath);
            else File.WriteAllText(CfgPath, cfg);
            new GameObject("BepInEx").AddComponent<Plugin>();
            ShopScene.Build();
            if (inShop) ShopScene.EnterShop();
        }

        private static Collider[] Colliders()
        {
            return UnityEngine.Object.FindObjectsByType<Collider>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        }

        private static Collider Find(string name) => Colliders().First(c => c.name == name);

        private static bool HasMeshCollider(string name) => Colliders().Any(c => c is MeshCollider && c.name == name);

        // Each collider's name and state, the MeshColliders added among them.
        private static string SceneState() => string.Join(" ", Colliders().Select(c => c.name + ":" + c.GetType().Name + ":" + c.enabled));

        [Fact]
        public void LoadingLogsAndWritesTheSevenSettingsWithTheirDefaults()
        {
            Start(null);

            Assert.Contains("[Info   :商店外区域] [商店外区域] v0.1.0 已加载", _log.ToString());
            string cfg = File.ReadAllText(CfgPath);
            string[] defaults = { "允许走出商店 = false", "镜子搜索扩边(米) = 0.6", "移除空气墙 = false", "补外部碰撞 = true", "只检测不修改 = false", "清理门口台阶 = true", "详细日志 = false" };
            Assert.All(defaults, line => Assert.Contains(line + "\n", cfg));
        }

        [Fact]
        public void WithTheMainSwitchOffNothingInTheShopChanges()
        {
            Start("[商店外区域]\n移除空气墙 = true\n");
            string before = SceneState();

            EngineLoop.RunFrame(0.1f);

            Assert.Equal(before, SceneState());
        }

        [Fact]
        public void TheFirstFrameInTheShopSwitchesOffOnlyTheWallBehindTheMirror()
        {
            Start(On);

            EngineLoop.RunFrame(0.1f);

            Assert.False(Find("Back Wall").enabled);
            Assert.True(Find("Side Wall").enabled);
            Assert.True(Find("Player Collision").enabled);
            Assert.Contains("已关闭镜子正后方那面墙：Back Wall", _log.ToString());
        }

        [Fact]
        public void TheLowStepAtTheOpeningIsClearedButNotTheFloorOrAHighShelf()
        {
            Start(On);
            EngineLoop.RunFrame(0.1f);

            Assert.False(Find("Door Step").enabled);
            Assert.True(Find("Floor").enabled);
            Assert.True(Find("High Shelf").enabled);

            Start(On + "清理门口台阶 = false\n");
            EngineLoop.RunFrame(0.1f);

            Assert.False(Find("Back Wall").enabled);
            Assert.True(Find("Door Step").enabled);
        }

        [Fact]
        public void AirWallsGoOnlyWithTheirSetting()
        {
            Start(On);
            EngineLoop.RunFrame(0.1f);

            Assert.True(Find("Air Wall").enabled);

            Start(On + "移除空气墙 = true\n");
            EngineLoop.RunFrame(0.1f);

            Assert.False(Find("Air Wall").enabled);
            Assert.True(Find("Floor").enabled);
        }

        [Fact]
        public void ThinOutsideGroundNearbyGetsAMeshCollider()
        {
            Start(On);
            EngineLoop.RunFrame(0.1f);

            MeshCollider road = (MeshCollider)Find("Road");
            Assert.Same(road.GetComponent<MeshFilter>().sharedMesh, road.sharedMesh);
            Assert.True(HasMeshCollider("Sidewalk"));
            Assert.False(HasMeshCollider("Sign"));
            Assert.False(HasMeshCollider("Roof"));
            Assert.False(HasMeshCollider("Far Pier"));
        }

        [Fact]
        public void OutOfTheShopNothingHappensAndEachVisitIsHandledAgain()
        {
            Start(On, inShop: false);
            string before = SceneState();
            EngineLoop.RunFrame(0.1f);
            Assert.Equal(before, SceneState());

            ShopScene.EnterShop();
            EngineLoop.RunFrame(0.1f);
            Assert.False(Find("Back Wall").enabled);

            // Leaving; the shop is loaded anew for the next visit.
            UnityEngine.Object.Destroy(ShopManager.instance.gameObject);
            UnityEngine.Object.Destroy(RunManager.instance.gameObject);
            EngineLoop.RunFrame(0.1f);
            Find("Back Wall").enabled = true;
            ShopScene.EnterShop();
            EngineLoop.RunFrame(0.1f);

            Assert.False(Find("Back Wall").enabled);
        }

        [Fact]
        public void HiddenGroundIsPickedUpByTheScanTenSecondsLaterOnceShown()
        {
            Start(On);
            GameObject path = ShopScene.Mesh("Garden Path", new Vector3(0f, 0f, 15f), new Vector3(3f, 0.1f, 10f)).gameObject;
            path.SetActive(false);
            EngineLoop.RunFrame(0.1f);
            path.SetActive(true);

            EngineLoop.RunFrame(9.8f);
            Assert.False(HasMeshCollider("Garden Path"));

            EngineLoop.RunFrame(0.2f);
            Assert.True(HasMeshCollider("Garden Path"));
        }

        [Fact]
        public void AWallBehindTheMirrorOutscoresOneBesideItWithAWallName()
        {
            Start(On);
            UnityEngine.Object.Destroy(Find("Back Wall").gameObject);
            ShopScene.Box("Beside Wall", new Vector3(1.2f, 1.5f, 4.9f), new Vector3(0.2f, 3f, 0.4f));
            ShopScene.Box("Back Panel", new Vector3(0f, 1.5f, 5.1f), new Vector3(4f, 3f, 0.2f));

            EngineLoop.RunFrame(0.1f);

            Assert.False(Find("Back Panel").enabled);
            Assert.True(Find("Beside Wall").enabled);
        }

        [Fact]
        public void AWiderSearchReachesAWallThatTheDefaultDoesNot()
        {
            const string farWall = "Back Wall (far)";
            Action<string> startWithOnlyAFarWall = cfg =>
            {
                Start(cfg);
                UnityEngine.Object.Destroy(Find("Back Wall").gameObject);
                UnityEngine.Object.Destroy(Find("Side Wall").gameObject);
                ShopScene.Box(farWall, new Vector3(0f, 1.5f, 5.55f), new Vector3(4f, 3f, 0.2f));
                EngineLoop.RunFrame(0.1f);
            };

            startWithOnlyAFarWall(On);
            Assert.True(Find(farWall).enabled);

            startWithOnlyAFarWall(On + "镜子搜索扩边(米) = 1.2\n");
            Assert.False(Find(farWall).enabled);
        }

        [Theory]
        [InlineData("RunIsShop")]
        [InlineData("ShopManager")]
        [InlineData("level name")]
        public void EachOfTheThreeShopChecksCountsOnItsOwn(string way)
        {
            Start(On, inShop: false);
            if (way == "ShopManager")
            {
                new GameObject("Shop Manager").AddComponent<ShopManager>();
            }
            else
            {
                RunManager run = new GameObject("Run Manager").AddComponent<RunManager>();
                run.levelShop = new Level { name = "Level - Store" };
                run.levelCurrent = way == "RunIsShop" ? run.levelShop : new Level { name = "Level - sHoP Annex" };
            }

            EngineLoop.RunFrame(0.1f);

            Assert.False(Find("Back Wall").enabled);
        }

        [Fact]
        public void ScanDetailsAreLoggedOnlyWithVerboseOn()
        {
            const string dryRun = "[调试]\n只检测不修改 = true\n";
            Start(On + dryRun + "详细日志 = true\n");
            EngineLoop.RunFrame(0.1f);

            Assert.Contains("[Debug  :商店外区域] 候选 Back Wall（BoxCollider", _log.ToString());

            _log.GetStringBuilder().Clear();
            Start(On + dryRun);
            EngineLoop.RunFrame(0.1f);

            Assert.DoesNotContain("[Debug", _log.ToString());
        }

        [Fact]
        public void ADryRunLogsEachWouldBeChangeAndChangesNothing()
        {
            Start(On + "移除空气墙 = true\n[调试]\n只检测不修改 = true\n");
            string before = SceneState();

            EngineLoop.RunFrame(0.1f);

            Assert.Equal(before, SceneState());
            string log = _log.ToString();
            Assert.Contains("会关闭的墙：Back Wall", log);
            Assert.Contains("会清理的台阶：Door Step", log);
            Assert.Contains("会关闭的隐形墙：Air Wall", log);
            Assert.Contains("会补碰撞的地面：Sidewalk", log);
        }
    }
}
