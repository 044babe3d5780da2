/*
 * Runs beach NPCs along nine fixed point-to-point paths near the player. On every script tick
 * MainGlobalLoop measures the player's distance to each path's spawn point. Beyond 100 m the
 * path's NPCs are deleted; otherwise a new NPC is spawned once 3 s have passed since the path's
 * last spawn attempt, and UpdateSinglePathNpcLogic advances the existing ones. An NPC runs to the
 * path end, jumps once within 3 m of it and is deleted 5 s later, or is deleted after 20 s if it
 * never arrives. Per-path state lives in PathConfig, and OnAborted empties every path's list on
 * shutdown.
 */
using System;
using System.Collections.Generic;
using GTA;
using GTA.Math;

namespace MultiBeachNpcPath
{
    // 单条路径下，单个NPC的生命周期数据
    public class SingleNpcData
    {
        public Ped NpcObj;
        public DateTime SpawnTime;
        public bool ArrivedEnd;
        /// <summary>
        /// Only meaningful once ArrivedEnd is true; it is left at its default until the NPC reaches
        /// the end.
        /// </summary>
        public DateTime JumpStartTime;
    }

    // 路径配置数据类
    public class PathConfig
    {
        // 出生点
        public Vector3 SpawnStart;
        // 终点 奔跑目标
        public Vector3 RunEnd;
        // 单条路径独立出生冷却计时
        public DateTime LastSpawnCd;
        // 当前存活的本路径NPC缓存列表
        public List<SingleNpcData> NpcList;

        public PathConfig(Vector3 start, Vector3 end)
        {
            SpawnStart = start;
            RunEnd = end;
            // Starting the timer at construction time means a path's first NPC appears no sooner
            // than SpawnGap seconds after the script loads.
            LastSpawnCd = DateTime.Now;
            NpcList = new List<SingleNpcData>();
        }
    }

    /// <summary>
    /// A ScriptHookVDotNet script: the constructor registers the Tick and Aborted handlers, and all
    /// work happens in those two callbacks.
    /// </summary>
    public class MultiPathNpcScript : Script
    {
        // 所有9条路径配置汇总
        private readonly List<PathConfig> _allPathList;

        // 公共配置常量
        private const float ActiveRange = 100.0f;
        private const float SpawnGap = 3.0f;
        private const float JumpWaitDel = 5.0f;
        /// <summary>
        /// Assigned to each ped's MaxSpeed before it is tasked to run.
        /// </summary>
        private const float RunSpeed = 5.2f;
        // An NPC that has not arrived this many seconds after its spawn is stuck and is deleted.
        private const float RunTimeout = 20.0f;
        private readonly Random _rand = new Random();

        // ====================== 路径1 ======================
        private readonly PathConfig _path1 = new PathConfig(
            new Vector3(4.47f, 884.6f, 203.03f),
            new Vector3(33.33f, 855.64f, 197.73f)
        );

        // ====================== 路径2 ======================
        private readonly PathConfig _path2 = new PathConfig(
            new Vector3(-2812.99f, -353.49f, 38.89f),
            new Vector3(-2798.10f, -325.86f, 38.99f)
        );

        // ====================== 路径3 ======================
        private readonly PathConfig _path3 = new PathConfig(
            new Vector3(-2825.59f, -342.19f, 38.89f),
            new Vector3(-2829.59f, -330.97f, 38.99f)
        );

        // ====================== 路径4 ======================
        private readonly PathConfig _path4 = new PathConfig(
            new Vector3(-2782.12f, -336.35f, 108.85f),
            new Vector3(-2778.66f, -314.63f, 108.85f)
        );

        // ====================== 路径5 ======================
        private readonly PathConfig _path5 = new PathConfig(
            new Vector3(-2763.95f, -337.30f, 108.85f),
            new Vector3(-2762.26f, -316.09f, 108.85f)
        );

        // ====================== 路径6 ======================
        private readonly PathConfig _path6 = new PathConfig(
            new Vector3(-2736.28f, -346.44f, 56.61f),
            new Vector3(-2740.68f, -334.54f, 56.62f)
        );

        // ====================== 路径7 ======================
        private readonly PathConfig _path7 = new PathConfig(
            new Vector3(-2710.25f, -314.38f, 56.66f),
            new Vector3(-2722.61f, -301.40f, 56.76f)
        );

        // ====================== 路径8 ======================
        private readonly PathConfig _path8 = new PathConfig(
            new Vector3(-2844.14f, -340.63f, 64.38f),
            new Vector3(-2833.32f, -353.65f, 64.34f)
        );

        // ====================== 路径9 ======================
        private readonly PathConfig _path9 = new PathConfig(
            new Vector3(-2901.29f, -332.00f, 45.89f),
            new Vector3(-2890.22f, -326.63f, 45.89f)
        );

        // 海滩NPC模型池 随机抽取
        private readonly string[] _beachModelPool = new string[]
        {
            "a_m_y_beach_01", "a_f_y_beach_01", "a_m_y_beach_02",
            "a_f_y_beach_02", "a_m_y_beach_03", "a_f_y_beach_03"
        };

        public MultiPathNpcScript()
        {
            // 初始化路径集合
            _allPathList = new List<PathConfig>
            {
                _path1, _path2, _path3, _path4, _path5,
                _path6, _path7, _path8, _path9
            };

            // 启动全局主循环
            Tick += MainGlobalLoop;
            Aborted += OnAborted;
            Console.WriteLine("9路径NPC脚本加载完成，每条独立100米激活判定");
        }

        private void MainGlobalLoop(object sender, EventArgs e)
        {
            // Read fresh each tick; the range test uses the spawn point, not the end point, so a
            // player standing 120 m from SpawnStart clears the path even when close to RunEnd.
            Ped playerPed = Game.Player.Character;

            for (int i = 0; i < _allPathList.Count; i++)
            {
                PathConfig path = _allPathList[i];

                // 独立计算本条路径出生点与玩家距离
                float distToPath = Vector3.Distance(playerPed.Position, path.SpawnStart);

                // ====================== 超出100米 → 强制清理本路径NPC ======================
                if (distToPath > ActiveRange)
                {
                    // Deletes the NPCs as soon as the player leaves range, and the continue skips
                    // spawning and updating for that path on this tick.
                    ClearSinglePathNpc(path);
                    continue;
                }

                // ====================== 100米以内：出生冷却判定满足 → 出生1个NPC ======================
                double sinceLastSpawn = (DateTime.Now - path.LastSpawnCd).TotalSeconds;
                // With SpawnGap at 3 s, a path spawns at most one NPC every 3 seconds while the
                // player is in range; each NPC is gone within RunTimeout + JumpWaitDel seconds.
                if (sinceLastSpawn >= SpawnGap)
                {
                    SpawnOneNpcForPath(path);
                    // The timer is reset even when SpawnOneNpcForPath returned early on a failed
                    // model load, so a failed attempt still costs a full 3 s gap.
                    path.LastSpawnCd = DateTime.Now;
                }

                // ====================== 统一遍历：管理本路径所有NPC奔跑/跳跃/销毁 ======================
                UpdateSinglePathNpcLogic(path);
            }
        }

        /// <summary>
        /// 给指定独立路径生成1个奔跑NPC
        /// </summary>
        private void SpawnOneNpcForPath(PathConfig path)
        {
            string modelName = _beachModelPool[_rand.Next(_beachModelPool.Length)];
            Model modelObj = new Model(modelName);
            modelObj.Request(800);
            int waitCount = 0;
            // Polls up to 150 times with 5 ms waits, about 750 ms at most, and the rest of this
            // tick is held up while it waits.
            while (!modelObj.IsLoaded && waitCount < 150)
            {
                Script.Wait(5);
                waitCount++;
            }

            // If the model has not loaded, no ped is created and nothing is added to the path's
            // list.
            if (!modelObj.IsLoaded) return;

            // 计算固定朝向
            float dirHeading = (path.RunEnd - path.SpawnStart).ToHeading();

            // 生成NPC
            Ped npc = World.CreatePed(modelObj, path.SpawnStart, dirHeading);
            // The model can be released here because the ped has already been created from it.
            modelObj.MarkAsNoLongerNeeded();
            if (npc == null || !npc.Exists()) return;

            // Persistent peds are not cleaned up by the game, so every NPC must be removed by the
            // 5 s timer, by RunTimeout, by ClearSinglePathNpc or when the script is aborted.
            npc.IsPersistent = true;
            // Blocking permanent events and keeping the task stop ambient reactions from
            // overriding the RunTo order.
            npc.BlockPermanentEvents = true;
            npc.AlwaysKeepTask = true;

            // 设置跑速
            npc.MaxSpeed = RunSpeed;

            // 奔跑到统一终点
            npc.Task.RunTo(path.RunEnd, true, -1);

            // 初始化单NPC数据
            SingleNpcData single = new SingleNpcData();
            single.NpcObj = npc;
            single.SpawnTime = DateTime.Now;
            single.ArrivedEnd = false;

            // 存入当前路径NPC集合
            path.NpcList.Add(single);
        }

        /// <summary>
        /// 管理单条路径内所有NPC的完整流程
        /// </summary>
        private void UpdateSinglePathNpcLogic(PathConfig path)
        {
            // Iterates backwards so RemoveAt(i) shifts only entries that have already been
            // visited; forward iteration would skip the element after each removal.
            for (int i = path.NpcList.Count - 1; i >= 0; i--)
            {
                SingleNpcData item = path.NpcList[i];
                Ped npc = item.NpcObj;

                // Drops entries whose ped no longer exists, for example one removed by the game or
                // by another script, before any property of it is read.
                if (!npc.Exists())
                {
                    path.NpcList.RemoveAt(i);
                    continue;
                }

                // Computed for every NPC but used only in the not-yet-arrived branch.
                float distToEnd = Vector3.Distance(npc.Position, path.RunEnd);

                // ====================== 已奔跑到达终点 → 停止奔跑 + 原地一次性跳跃 ======================
                if (!item.ArrivedEnd)
                {
                    // The 3 m radius counts as arrival, so the ped is close to RunEnd but usually
                    // not on it.
                    if (distToEnd < 3.0f)
                    {
                        item.ArrivedEnd = true;

                        npc.Task.ClearAll();
                        // Heading is recomputed from the ped's current spot toward RunEnd, because
                        // after stopping it can be facing off the path.
                        npc.Heading = (path.RunEnd - npc.Position).ToHeading();
                        npc.Task.Jump();

                        // Deletion comes JumpWaitDel (5 s) after the jump starts.
                        item.JumpStartTime = DateTime.Now;
                    }
                    else if ((DateTime.Now - item.SpawnTime).TotalSeconds >= RunTimeout)
                    {
                        // Reached after RunTimeout: for example, a ped spawned at 0 s that is
                        // still more than 3 m from the end at 20 s is removed here.
                        npc.Task.ClearAll();
                        npc.Delete();
                        path.NpcList.RemoveAt(i);
                    }
                }
                else
                {
                    double jumpAlreadySec = (DateTime.Now - item.JumpStartTime).TotalSeconds;
                    // With JumpWaitDel at 5, a ped that jumped at 12 s is deleted on the first
                    // tick at or after 17 s.
                    if (jumpAlreadySec >= JumpWaitDel)
                    {
                        npc.Task.ClearAll();
                        npc.Delete();
                        // 从当前路径列表移除
                        path.NpcList.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// 强制立即删除【单条指定路径】下所有NPC
        /// </summary>
        private void ClearSinglePathNpc(PathConfig path)
        {
            for (int i = path.NpcList.Count - 1; i >= 0; i--)
            {
                Ped npc = path.NpcList[i].NpcObj;
                // Peds that no longer exist are skipped, but their entries are still discarded by
                // the Clear below.
                if (npc != null && npc.Exists())
                {
                    npc.Task.ClearAll();
                    npc.Delete();
                }
            }
            // Clearing after the loop empties the list in one step, so the spawn timer alone
            // decides when the path repopulates once the player returns.
            path.NpcList.Clear();
        }

        // Deletes every path's NPCs when the script is aborted or reloaded, as they are persistent.
        private void OnAborted(object sender, EventArgs e)
        {
            // Reuses the per-path clear for all nine paths.
            for (int i = 0; i < _allPathList.Count; i++)
            {
                ClearSinglePathNpc(_allPathList[i]);
            }
        }
    }
}
