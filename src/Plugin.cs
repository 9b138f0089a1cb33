/*
 * Lets the local player walk out of the shop scene by switching off the one tall collider behind
 * the shop mirror. It can also clear low step colliders at that opening, switch off colliders on
 * the PlayerOnlyCollision layer, and add mesh colliders to thin floor-like meshes near the player.
 * Awake binds the config entries, and Update calls Tick every frame. Tick does nothing unless the
 * master switch is on and the scene counts as a shop with a local player; otherwise it scans at
 * most once per 10 unscaled seconds. Static fields carry progress between scans, and in dry-run
 * mode each pass only logs what it would change.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace ShopOutsideSimple
{
    [BepInPlugin("modder.ShopOutsideSimple", "商店外区域", "0.1.0")]
    public sealed class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Set in Awake; the logging helpers below check it for null, so calls made before Awake
        /// are silently dropped.
        /// </summary>
        internal static ManualLogSource Log;

        /// <summary>
        /// All entries stay null until Awake binds them, which is why Tick tests them for null
        /// before reading most of them.
        /// </summary>
        private static ConfigEntry<bool> _allowOutside;
        private static ConfigEntry<float> _expand;
        private static ConfigEntry<bool> _removePlayerOnlyWalls;
        private static ConfigEntry<bool> _addGround;
        private static ConfigEntry<bool> _dryRun;
        private static ConfigEntry<bool> _verbose;

        private static ConfigEntry<bool> _clearStep;

        /// <summary>
        /// Only gates the one-time "entered shop" log line; it is cleared whenever the master
        /// switch is off or the scene stops counting as a shop.
        /// </summary>
        private static bool _enteredShop;
        /// <summary>
        /// Unscaled time of the next allowed scan; a value of 0 makes the next eligible Tick scan
        /// at once.
        /// </summary>
        private static float _nextScanAt;
        /// <summary>
        /// Because _wallDone blocks further wall passes until the next reset, this count stays at 0
        /// or 1 within one shop visit.
        /// </summary>
        private static int _wallOff;
        private static bool _wallDone;
        /// <summary>
        /// Set before the scan runs, so the layer pass happens once per visit even when it finds
        /// nothing or throws.
        /// </summary>
        private static bool _playerOnlyDone;
        private static int _playerOnlyClosed;
        private static int _groundAdded;
        /// <summary>
        /// Per-visit cap on added ground colliders; each scan's loop stops as soon as the running
        /// total reaches it.
        /// </summary>
        private const int MAX_GROUND_ADD = 400;
        /// <summary>
        /// Measured in metres from the player to each mesh's transform position, not to its bounds.
        /// </summary>
        private const float GROUND_RADIUS = 150f;
        /// <summary>
        /// Never reset, so the "mirror not found yet" verbose line appears at most once while the
        /// process runs.
        /// </summary>
        private static bool _warnedNoMirror;
        // 门口台阶清理所需的几何信息（记录自被关闭的墙）
        private static bool _openReady;
        /// <summary>
        /// Horizontal center of the opening, taken from the mirror's bounds center when a wall is
        /// chosen.
        /// </summary>
        private static Vector3 _openCenter;
        /// <summary>
        /// Half-size of the step search box: the mirror's horizontal extents plus 0.6 on each side,
        /// with a fixed half-height of 1.2. For example, mirror extents (1, 0.5, 0.1) give (1.6,
        /// 1.2, 0.7).
        /// </summary>
        private static Vector3 _openHalf;
        /// <summary>
        /// Running total of cleared steps; unlike the other counters it is not reset when leaving
        /// the shop.
        /// </summary>
        private static int _stepCleared;

        /// <summary>
        /// Messages are dropped until Awake has set Log. Verbose writes only while 详细日志 is on.
        /// </summary>
        internal static void LogInfo(string msg) { if (Log != null) Log.LogInfo(msg); }
        internal static void LogWarn(string msg) { if (Log != null) Log.LogWarning(msg); }
        internal static void Verbose(string msg) { if (Log != null && _verbose != null && _verbose.Value) Log.LogDebug(msg); }

        /// <summary>
        /// Entries are bound in order, so a throw leaves every later entry null. The load message
        /// below is written even after a failed bind.
        /// </summary>
        private void Awake()
        {
            try
            {
                Log = Logger;
                _allowOutside = Config.Bind("商店外区域", "允许走出商店", false, "总开关。仅在商店场景生效。");
                // BepInEx clamps values outside the 0.1–3.0 range given here, so the search
                // expansion never leaves it.
                _expand = Config.Bind("商店外区域", "镜子搜索扩边(米)", 0.6f,
                    new ConfigDescription("以镜子包围盒为基准向外扩多少米。走不出去就调大（1.2 / 2.0）。",
                        new AcceptableValueRange<float>(0.1f, 3.0f)));
                _removePlayerOnlyWalls = Config.Bind("商店外区域", "移除空气墙", false, "关闭 PlayerOnlyCollision 图层的隐形墙（只挡玩家的那层）。");
                _addGround = Config.Bind("商店外区域", "补外部碰撞", true, "给商店外部「玩家脚下的薄地面」加 MeshCollider，防止走出商店后掉虚空。只处理地面，不动墙/天花板。");
                _dryRun = Config.Bind("调试", "只检测不修改", false, "开启后只把命中/候选写进日志，不做任何修改。");
                _clearStep = Config.Bind("商店外区域", "清理门口台阶", true, "开口后把门口那些低矮的台阶/门槛碰撞（高度 <0.8m、贴地）一并关闭，避免需要跳一下。不会动大地面。");
                _verbose = Config.Bind("调试", "详细日志", false, "输出扫描细节（含候选评分）。排查时再开。");
            }
            catch (Exception e)
            {
                if (Logger != null) Logger.LogError("[商店外区域] 初始化失败，模组本次不生效：" + e);
            }
            if (Logger != null) Logger.LogInfo("[商店外区域] v0.1.0 已加载（只拆镜子正后方那面墙 + 补外部地面碰撞）");
        }

        // ------------------ 主循环 ------------------

        private void Update()
        {
            // Any exception from Tick is swallowed; only its message is logged, and only when
            // verbose logging is on.
            try { Tick(); }
            catch (Exception e) { Verbose("Tick 异常：" + e.Message); }
        }

        /// <summary>
        /// Three independent checks, each in its own try so that one failing lookup falls through
        /// to the next. Any positive answer counts as being in the shop.
        /// </summary>
        private static bool IsInShop()
        {
            try { if (SemiFunc.RunIsShop()) return true; }
            catch { }
            try { if (ShopManager.instance != null) return true; }
            catch { }
            try
            {
                RunManager rm = RunManager.instance;
                if (rm != null && rm.levelCurrent != null)
                {
                    string n = rm.levelCurrent.name;
                    // Case-insensitive substring test; for example, a level named "Level - Shop"
                    // matches.
                    if (!string.IsNullOrEmpty(n) && n.IndexOf("Shop", StringComparison.OrdinalIgnoreCase) >= 0) return true;
                }
            }
            catch { }
            return false;
        }

        private static PlayerAvatar LocalPlayer()
        {
            try { return PlayerAvatar.instance; } catch { return null; }
        }

        private static bool CanStart()
        {
            if (!IsInShop()) return false;
            if (LocalPlayer() == null) return false;
            return true;
        }

        private static void Tick()
        {
            // Turning the switch off resets only _enteredShop. The wall, layer and ground flags
            // survive, so turning it back on in the same visit does not repeat finished passes.
            if (_allowOutside == null || !_allowOutside.Value) { _enteredShop = false; return; }

            if (!CanStart())
            {
                // Leaving the shop resets the per-visit progress, so the next visit starts over
                // with a fresh wall search, layer pass and ground cap.
                _wallOff = 0; _wallDone = false; _playerOnlyDone = false; _playerOnlyClosed = 0; _groundAdded = 0;
                _nextScanAt = 0f; _enteredShop = false;
                return;
            }

            if (!_enteredShop)
            {
                _enteredShop = true;
                LogInfo("[商店外区域] 已进入商店，立即开始处理。");
            }

            if (Time.unscaledTime < _nextScanAt) return;
            // The first scan after entering runs immediately because _nextScanAt was reset to 0;
            // after that, at most one scan per 10 seconds.
            _nextScanAt = Time.unscaledTime + 10f;

            try
            {
                // Step clearing runs only in a scan that chooses the wall, because the flag is
                // cleared here and set once the wall is chosen; later scans return early once
                // _wallDone is true. A dry run never sets that, so it logs the steps on each scan.
                _openReady = false;
                DisableMirrorBackWall();
                if (_openReady && _clearStep != null && _clearStep.Value) ClearStepAtOpening();
            }
            catch (Exception e) { Verbose("拆墙失败：" + e.Message); }

            try
            {
                // Each phase has its own try, so a failure in one does not block the others;
                // exceptions from this one are dropped without a log.
                if (_removePlayerOnlyWalls != null && _removePlayerOnlyWalls.Value) RemovePlayerOnlyWalls();
            }
            catch { }

            try
            {
                if (_addGround != null && _addGround.Value) AddOutsideGround();
            }
            catch (Exception e) { Verbose("补碰撞失败：" + e.Message); }
        }

        // ------------------ 只拆镜子正后方的那一面墙 ------------------

        private static void DisableMirrorBackWall()
        {
            // One wall per visit: once a wall has been switched off, later scans return here.
            if (_wallDone) return;

            Transform mirror = FindMirrorTransform();
            if (mirror == null)
            {
                if (!_warnedNoMirror) { _warnedNoMirror = true; Verbose("本场景还没找到商店镜子（可能尚未加载），稍后重试。"); }
                return;
            }

            Bounds mb;
            if (!TryGetBounds(mirror, out mb)) return;
            Vector3 mc = mb.center;

            PlayerAvatar p = LocalPlayer();
            if (p == null) return;
            // Direction from the player to the mirror on the horizontal plane, so "behind the
            // mirror" is judged from where the player stands. If the player is within 0.1 m
            // horizontally, the mirror's own forward axis is used instead.
            Vector3 fwd = mc - p.transform.position; fwd.y = 0f;
            if (fwd.sqrMagnitude < 0.01f) fwd = mirror.forward;
            fwd.Normalize();

            Bounds search = mb;
            // Bounds.Expand grows the size by the amount, so each face moves out by half of it;
            // the default 0.6 pushes each side out 0.3 m.
            search.Expand(_expand.Value);
            Vector3 half = search.extents;
            // Minimum half-sizes keep a flat mirror's box usable; for example, a z extent of 0.05
            // becomes 0.5, giving a 1 m deep search.
            half.y = Mathf.Max(half.y, 0.8f);
            if (half.x < 0.5f) half.x = 0.5f;   // 给极薄的墙一个最小外半分距离
            if (half.z < 0.5f) half.z = 0.5f;

            Collider[] hits;
            // Axis-aligned box over all layers, with trigger colliders excluded from the query.
            try { hits = Physics.OverlapBox(search.center, half, Quaternion.identity, ~0, QueryTriggerInteraction.Ignore); }
            catch (Exception e) { LogWarn("[商店外区域] OverlapBox 失败：" + e.Message); return; }

            if (hits == null || hits.Length == 0)
            {
                LogWarn("[商店外区域] 镜子附近没有找到任何碰撞体（扩边 " + _expand.Value + "m）。");
                return;
            }

            Collider best = null;
            float bestScore = float.MinValue;
            string bestInfo = "";
            int considered = 0;

            for (int i = 0; i < hits.Length; i++)
            {
                Collider c = hits[i];
                if (c == null) continue;
                if (c.isTrigger) continue;          // 交互面板 / 触发器
                if (!c.enabled) continue;
                if (IsPlayerCollider(c)) continue;
                Bounds b = c.bounds;
                if (b.size.y < 1.5f) continue;      // 跳过矮物（地板上的交互面板也属于矮物），只留竖型墙面

                considered++;
                Vector3 toC = b.center - mc; toC.y = 0f;
                // Cosine between the horizontal direction from the mirror to the collider and fwd;
                // it is 0 when the collider is centered on the mirror.
                float align = toC.sqrMagnitude < 1e-4f ? 0f : Vector3.Dot(toC.normalized, fwd);   // +1 = 完全在镜子正后方
                float overlap = HorizontalOverlap(mb, b);                                          // 与镜子包围盒的水平重叠比例
                string nm = c.gameObject.name ?? "";
                bool nameHit = nm.IndexOf("Mirror", StringComparison.OrdinalIgnoreCase) >= 0
                            || nm.IndexOf("Wall", StringComparison.OrdinalIgnoreCase) >= 0
                            || nm.IndexOf("Collision", StringComparison.OrdinalIgnoreCase) >= 0;

                // Example: a collider straight behind the mirror (align 1) covering half its
                // footprint (overlap 0.5) whose name contains "Wall" scores 2 + 1.5 + 1 = 4.5. The
                // same collider in front (align -1) without a name hit scores -0.5. Ties keep the
                // earlier hit because the comparison is strict.
                float score = align * 2f + overlap * 3f + (nameHit ? 1f : 0f);

                if (_dryRun != null && _dryRun.Value)
                {
                    Verbose("候选 " + nm + "（" + c.GetType().Name + "，size " + b.size + "，align=" + align.ToString("F2") + "，overlap=" + overlap.ToString("F2") + "，nameHit=" + nameHit + "，score=" + score.ToString("F2") + "）");
                }

                if (score > bestScore) { bestScore = score; best = c; bestInfo = "align=" + align.ToString("F2") + " overlap=" + overlap.ToString("F2"); }
            }

            if (best == null)
            {
                // The count shown is every hit returned by the query, not only those that passed
                // the filters.
                LogWarn("[商店外区域] 镜子附近没有符合「墙」特征的候选（竖高 >1.5m）。候选总数 " + hits.Length + "，可通过把 镜子搜索扩边(米) 调大重试。镜子=" + mirror.name);
                return;
            }

            // 记下开口几何，供后面清理门口那些低矮台阶用
            _openCenter = mc;
            // Recorded before the dry-run check, so step clearing also runs, and logs, in dry-run
            // mode.
            _openHalf = new Vector3(mb.extents.x + 0.6f, 1.2f, mb.extents.z + 0.6f);
            _openReady = true;

            string name = best.gameObject.name + "（" + best.GetType().Name + "，" + best.bounds.size + "）";
            if (_dryRun != null && _dryRun.Value)
            {
                LogInfo("[商店外区域/只检测] 会关闭的墙：" + name + " ｜ " + bestInfo + " ｜ 候选 " + considered + " 个");
                return;
            }

            // Only this collider component is disabled; its GameObject and renderers stay as they
            // are.
            best.enabled = false;
            _wallOff++;
            _wallDone = true;
            LogInfo("[商店外区域] 已关闭镜子正后方那面墙：" + name + " ｜ " + bestInfo + " ｜ 累计 " + _wallOff + " 次");
        }

        // ------------------ 清理开口处低矮台阶 / 门槛 ------------------

        private static void ClearStepAtOpening()
        {
            if (!_openReady) return;
            PlayerAvatar p = LocalPlayer();
            if (p == null) return;
            // The player's transform height is the foot reference for the height filters below.
            float py = p.transform.position.y;

            Collider[] hits;
            try { hits = Physics.OverlapBox(_openCenter, _openHalf, Quaternion.identity, ~0, QueryTriggerInteraction.Ignore); }
            catch (Exception e) { Verbose("OverlapBox(台阶) 失败：" + e.Message); return; }
            if (hits == null) return;

            int cleared = 0;
            for (int i = 0; i < hits.Length; i++)
            {
                Collider c = hits[i];
                if (c == null) continue;
                if (c.isTrigger) continue;
                if (!c.enabled) continue;
                if (IsPlayerCollider(c)) continue;
                Bounds b = c.bounds;
                // 矮物但又不是大地面（大地面保留！），且视觉上在我们那段墙附近
                if (b.size.y > 1.2f) continue;                 // 太高 = 墙的一部分或柱子，不动
                if (b.max.y < py - 0.5f) continue;             // 远低于脚底（例如池中底部碎片），跳过
                if (b.min.y > py + 0.6f) continue;             // 悬空平台（如高处厨台），不算台阶
                float bigSide = Mathf.Max(b.size.x, b.size.z);
                if (bigSide > 8f) continue;                    // 横向很长 = 大地面，不动
                // Horizontal distance only; heights are ignored here.
                if (Vector3.Distance(new Vector3(b.center.x, 0f, b.center.z), new Vector3(_openCenter.x, 0f, _openCenter.z)) > 2f) continue; // 离开口太远
                if (b.size.y < 0.05f && bigSide > 20f) continue; // 极扁的大块 = 地面，不动

                if (_dryRun != null && _dryRun.Value)
                {
                    cleared++;
                    LogInfo("[商店外区域/只检测] 会清理的台阶：" + c.gameObject.name + "（size " + b.size + "，maxY-" + (b.max.y - py).ToString("F2") + "）");
                }
                else
                {
                    // Nothing re-enables these colliders later in this code.
                    c.enabled = false;
                    cleared++;
                    Verbose("已清理台阶碰撞：" + c.gameObject.name + "（size " + b.size + "）");
                }
            }
            if (cleared > 0)
            {
                _stepCleared += cleared;
                LogInfo("[商店外区域] 已清理门口台阶/门槛碰撞 " + cleared + " 个（累计 " + _stepCleared + "）。");
            }
        }

        /// <summary>
        /// Treats any collider with a PlayerAvatar or PlayerController in its parent chain as the
        /// player's own; a lookup that throws counts as not the player.
        /// </summary>
        private static bool IsPlayerCollider(Collider c)
        {
            try
            {
                if (c.GetComponentInParent<PlayerAvatar>() != null) return true;
                if (c.GetComponentInParent<PlayerController>() != null) return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Returns the XZ intersection area divided by a's XZ area (at least 0.01), clamped to 0–1,
        /// so the result is not symmetric. Example: a is 2 × 0.2 (area 0.4) and b covers all of x
        /// but only 0.1 of z, giving 2 × 0.1 / 0.4 = 0.5.
        /// </summary>
        private static float HorizontalOverlap(Bounds a, Bounds b)
        {
            float ox = Mathf.Max(a.min.x, b.min.x), ox2 = Mathf.Min(a.max.x, b.max.x);
            float oz = Mathf.Max(a.min.z, b.min.z), oz2 = Mathf.Min(a.max.z, b.max.z);
            float w = ox2 - ox; float h = oz2 - oz;
            if (w <= 0f || h <= 0f) return 0f;
            float areaA = Mathf.Max(0.01f, a.size.x * a.size.z);
            return Mathf.Clamp01(w * h / areaA);
        }

        /// <summary>
        /// Inactive objects are included. The first non-null eye-logic component decides the
        /// result, using its mirrorTransform or else its own transform; only then is the first
        /// MirrorReflection tried.
        /// </summary>
        private static Transform FindMirrorTransform()
        {
            // 优先用游戏自己的组件（最可靠）
            try
            {
                ShopMirrorEyeLogic[] all = UnityEngine.Object.FindObjectsByType<ShopMirrorEyeLogic>(FindObjectsInactive.Include, FindObjectsSortMode.None);
                if (all != null)
                    for (int i = 0; i < all.Length; i++)
                    {
                        ShopMirrorEyeLogic m = all[i];
                        if (m == null) continue;
                        if (m.mirrorTransform != null) return m.mirrorTransform;   // 优先：它标注的镜子本体
                        return m.transform;
                    }
            }
            catch (Exception e) { Verbose("查找 ShopMirrorEyeLogic 失败：" + e.Message); }

            try
            {
                MirrorReflection[] reflections = UnityEngine.Object.FindObjectsByType<MirrorReflection>(FindObjectsInactive.Include, FindObjectsSortMode.None);
                if (reflections != null && reflections.Length > 0 && reflections[0] != null) return reflections[0].transform;
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Unions the bounds of all child renderers, inactive ones included; if none exist it uses
        /// child colliders, and failing both a 1 m cube at the transform. It therefore always
        /// returns true.
        /// </summary>
        private static bool TryGetBounds(Transform t, out Bounds bounds)
        {
            bounds = default(Bounds);
            bool got = false;
            try
            {
                Renderer[] rs = t.GetComponentsInChildren<Renderer>(true);
                for (int i = 0; i < rs.Length; i++)
                {
                    if (rs[i] == null) continue;
                    if (!got) { bounds = rs[i].bounds; got = true; }
                    else bounds.Encapsulate(rs[i].bounds);
                }
            }
            catch { }

            if (!got)
            {
                try
                {
                    Collider[] cs = t.GetComponentsInChildren<Collider>(true);
                    for (int i = 0; i < cs.Length; i++)
                    {
                        if (cs[i] == null) continue;
                        if (!got) { bounds = cs[i].bounds; got = true; }
                        else bounds.Encapsulate(cs[i].bounds);
                    }
                }
                catch { }
            }

            if (!got) { bounds = new Bounds(t.position, Vector3.one); got = true; }
            return got;
        }

        // ------------------ 给外部「薄地面」补碰撞 ------------------

        private static void AddOutsideGround()
        {
            if (_groundAdded >= MAX_GROUND_ADD) return;

            PlayerAvatar p = LocalPlayer();
            if (p == null) return;
            Vector3 around = p.transform.position;

            MeshFilter[] all;
            // This overload returns only active objects.
            try { all = UnityEngine.Object.FindObjectsByType<MeshFilter>(FindObjectsSortMode.None); }
            catch { return; }
            if (all == null) return;

            int added = 0;
            for (int i = 0; i < all.Length && (_groundAdded + added) < MAX_GROUND_ADD; i++)
            {
                MeshFilter mf = all[i];
                if (mf == null || mf.sharedMesh == null) continue;
                // Meshes that got a collider on an earlier scan are skipped here, so repeated
                // scans never stack duplicate colliders.
                if (mf.GetComponent<Collider>() != null) continue;   // 已有碰撞的不动
                Renderer r = mf.GetComponent<Renderer>();
                if (r == null || !r.enabled) continue;

                if (Vector3.Distance(mf.transform.position, around) > GROUND_RADIUS) continue;   // 半径之外不动

                Bounds b = r.bounds;
                // Anything taller than 2 m is treated as a vertical blocker and left alone.
                if (b.size.y > 2f) continue;            // 垂直挡板
                if (b.max.y > around.y + 1f) continue;  // 明显高于玩家（天花板/上层平台），跳过

                // 薄地面：某一维很薄(<1m) 且另一维有一定长度(>4m)
                float thin = Mathf.Min(b.size.x, Mathf.Min(b.size.y, b.size.z));
                // Example: bounds 10 × 0.2 × 3 give thin 0.2 and longSide 10, which qualifies; 3 ×
                // 0.5 × 3 has longSide 3 and does not.
                float longSide = Mathf.Max(b.size.x, b.size.z);
                bool thinEnough = thin < 1f && longSide > 4f;

                // 名字匹配只用于日志里区分命中方式
                string nm = mf.gameObject.name ?? "";
                bool nameGround = nm.IndexOf("Catwalk", StringComparison.OrdinalIgnoreCase) >= 0
                               || nm.IndexOf("Shop Outside", StringComparison.OrdinalIgnoreCase) >= 0
                               || nm.IndexOf("Sidewalk", StringComparison.OrdinalIgnoreCase) >= 0
                               || nm.IndexOf("Ground", StringComparison.OrdinalIgnoreCase) >= 0
                               || nm.IndexOf("Floor", StringComparison.OrdinalIgnoreCase) >= 0
                               || nm.IndexOf("Path", StringComparison.OrdinalIgnoreCase) >= 0
                               || nm.IndexOf("Grass", StringComparison.OrdinalIgnoreCase) >= 0
                               || nm.IndexOf("Plane", StringComparison.OrdinalIgnoreCase) >= 0;

                // Dry-run hits still go into _groundAdded, so they use up the 400 cap. Since no
                // collider is attached, the same meshes are logged again on later scans.
                if (_dryRun != null && _dryRun.Value)
                {
                    if (thinEnough)
                    {
                        added++;
                        LogInfo("[商店外区域/只检测] 会补碰撞的地面：" + nm + " ｜ size " + b.size + (nameGround ? " ｜ 名字命中" : " ｜ 形状命中"));
                    }
                    continue;
                }

                if (thinEnough)
                {
                    // A non-convex collider reusing the render mesh, so the collision shape
                    // matches the visible surface.
                    MeshCollider mc = mf.gameObject.AddComponent<MeshCollider>();
                    mc.sharedMesh = mf.sharedMesh;
                    mc.convex = false;
                    added++;
                    Verbose("补地面碰撞：" + nm + " ｜ size " + b.size);
                }
            }

            if (added > 0)
            {
                _groundAdded += added;
                LogInfo("[商店外区域] 本轮为 " + added + " 个地面模型补了碰撞（累计 " + _groundAdded + "/" + MAX_GROUND_ADD + "）。");
            }
        }

        // ------------------ 移除 PlayerOnlyCollision 图层的空气墙 ------------------

        private static void RemovePlayerOnlyWalls()
        {
            if (_playerOnlyDone) return;
            _playerOnlyDone = true;

            Collider[] all;
            try { all = UnityEngine.Object.FindObjectsByType<Collider>(FindObjectsSortMode.None); }
            catch { return; }
            if (all == null) return;

            int closed = 0;
            for (int i = 0; i < all.Length; i++)
            {
                Collider c = all[i];
                if (c == null || !c.enabled) continue;
                string layerName;
                // LayerToName gives an empty string for unnamed layers, which then fails the
                // exact, case-sensitive match below.
                try { layerName = LayerMask.LayerToName(c.gameObject.layer); }
                catch { continue; }
                if (layerName != "PlayerOnlyCollision") continue;

                if (_dryRun != null && _dryRun.Value)
                {
                    closed++;
                    LogInfo("[商店外区域/只检测] 会关闭的隐形墙：" + c.gameObject.name);
                    continue;
                }
                c.enabled = false;
                closed++;
            }

            if (closed > 0)
            {
                _playerOnlyClosed += closed;
                LogInfo("[商店外区域] 又关闭 " + closed + " 个只挡玩家的隐形墙（累计 " + _playerOnlyClosed + "）。");
            }
        }
    }
}
