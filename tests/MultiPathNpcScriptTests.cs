/*
 * Checks the script only through the world, the clock and its load output, reading the private
 * path list by reflection to get each path's spawn and end points. The constructor records the
 * load time and captures the console while the script is built, so the timing tests measure from
 * that moment. The helpers work together: put the player at a path's spawn point, run frames about
 * 20 ms apart until a condition or a deadline, and find a path's NPC by its being within 1 m of
 * that spawn point.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GTA;
using GTA.Math;
using Xunit;

namespace MultiBeachNpcPath.Tests
{
    // Drives the script as the host does; timings are real, since the script reads DateTime.Now.
    // The stand-in's world is shared, so each test starts from an empty one.
    public class MultiPathNpcScriptTests
    {
        private static readonly string[] BeachModels =
        {
            "a_m_y_beach_01", "a_f_y_beach_01", "a_m_y_beach_02",
            "a_f_y_beach_02", "a_m_y_beach_03", "a_f_y_beach_03"
        };

        private readonly MultiPathNpcScript _script;
        private readonly List<PathConfig> _paths;
        private readonly DateTime _loaded;
        private readonly string _loadOutput;

        public MultiPathNpcScriptTests()
        {
            // Deleting removes each ped from the world's list; the loop walks the array copy
            // GetAllPeds returns, so the removals do not disturb it.
            foreach (Ped ped in World.GetAllPeds())
            {
                ped.Delete();
            }
            StringWriter console = new StringWriter();
            TextWriter stdout = Console.Out;
            // Output is redirected only while the script is built and restored before it is read,
            // so _loadOutput holds just what loading wrote.
            Console.SetOut(console);
            _loaded = DateTime.Now;
            _script = new MultiPathNpcScript();
            Console.SetOut(stdout);
            _loadOutput = console.ToString();
            // If the field is renamed, GetField returns null and every test fails here with a
            // NullReferenceException.
            _paths = (List<PathConfig>)typeof(MultiPathNpcScript)
                .GetField("_allPathList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_script);
        }

        private void PlacePlayerAt(int path)
        {
            Game.Player.Character.Position = _paths[path - 1].SpawnStart;
        }

        // Runs frames about 20 ms apart until the condition holds or the time is up.
        private void RunFramesUntil(Func<bool> done, DateTime until)
        {
            while (!done() && DateTime.Now < until)
            {
                World.RunFrame(_script);
                System.Threading.Thread.Sleep(20);
            }
        }

        private void RunFramesUntil(DateTime until)
        {
            RunFramesUntil(() => false, until);
        }

        private Ped FirstPedOf(int path)
        {
            Vector3 spawn = _paths[path - 1].SpawnStart;
            // This works only while an NPC is still within 1 m of its spawn point; running at 5.2
            // m/s it leaves that metre within about 0.2 s.
            return World.GetAllPeds().FirstOrDefault(p => Vector3.Distance(p.Position, spawn) < 1f);
        }

        [Fact]
        public void LoadsAndSpawnsTheFirstNpcAfter3SecondsOnEachPathInRange()
        {
            Assert.Contains("9路径NPC脚本加载完成，每条独立100米激活判定", _loadOutput);
            PlacePlayerAt(3);
            RunFramesUntil(() => World.GetAllPeds().Length > 0, _loaded.AddSeconds(4));
            // The first NPC must not come sooner than 3 s after load; the 4 s deadline above
            // bounds how late it may be.
            Assert.True(DateTime.Now >= _loaded.AddSeconds(3));

            // In range of path 3's spawn point: paths 2, 3, 4, 5, 6, 8 and 9 (path 5 at 93 m, path 7 at 120 m).
            int[] inRange = { 2, 3, 4, 5, 6, 8, 9 };
            Assert.Equal(inRange.Length, World.GetAllPeds().Length);
            for (int path = 1; path <= 9; path++)
            {
                Ped npc = FirstPedOf(path);
                Assert.Equal(inRange.Contains(path), npc != null);
                if (npc == null) continue;
                PathConfig config = _paths[path - 1];
                // The NPC must face from its spawn point toward its run end, to two decimal
                // places.
                Assert.Equal((config.RunEnd - config.SpawnStart).ToHeading(), npc.Heading, 2);
                Assert.Contains(npc.Model.Name, BeachModels);
                Assert.True(npc.IsPersistent && npc.BlockPermanentEvents && npc.AlwaysKeepTask);
                Assert.Equal(5.2f, npc.MaxSpeed);
                Assert.True(npc.Task.IsRunning);
            }
        }

        [Fact]
        public void NpcJumpsWithin3MetresOfItsEndAndIsDeleted5SecondsAfter()
        {
            PlacePlayerAt(3);
            RunFramesUntil(() => FirstPedOf(3) != null, _loaded.AddSeconds(4));
            Ped npc = FirstPedOf(3);
            Vector3 end = _paths[2].RunEnd;
            RunFramesUntil(() => npc.Task.IsJumping, DateTime.Now.AddSeconds(4));
            DateTime jumped = DateTime.Now;

            Assert.True(npc.Task.IsJumping);
            Assert.False(npc.Task.IsRunning);
            // Between 2.5 and 3 m: the jump starts once within 3 m, and one frame of about 20 ms
            // at 5.2 m/s covers only about 0.1 m.
            Assert.InRange(Vector3.Distance(npc.Position, end), 2.5f, 3f);
            Assert.Equal((end - npc.Position).ToHeading(), npc.Heading, 2);
            // Deletion is checked 0.2 s either side of the 5 s mark to allow for frame timing.
            RunFramesUntil(jumped.AddSeconds(4.8));
            Assert.True(npc.Exists());
            RunFramesUntil(jumped.AddSeconds(5.2));
            Assert.False(npc.Exists());
        }

        [Fact]
        public void NpcThatNeverArrivesIsDeleted20SecondsAfterItsSpawn()
        {
            // Path 1 is the only path within 100 m of its spawn point; its first NPC is blocked where it stands.
            PlacePlayerAt(1);
            RunFramesUntil(() => World.GetAllPeds().Length > 0, _loaded.AddSeconds(4));
            DateTime spawned = DateTime.Now;
            Ped npc = World.GetAllPeds().Single();
            // With zero speed every step is zero, so the NPC keeps running in place and never gets
            // near its end to jump.
            npc.MaxSpeed = 0f;

            RunFramesUntil(spawned.AddSeconds(19.8));
            Assert.True(npc.Exists() && npc.Task.IsRunning);
            RunFramesUntil(spawned.AddSeconds(20.2));
            Assert.False(npc.Exists());
            Assert.DoesNotContain(_paths[0].NpcList, item => item.NpcObj == npc);
        }

        [Fact]
        public void LeavingTheRangeDeletesThatPathsNpcsAtOnceAndOthersKeepTheirs()
        {
            PlacePlayerAt(3);
            RunFramesUntil(() => World.GetAllPeds().Length > 0, _loaded.AddSeconds(4));
            // From path 7's spawn point, paths 4, 5 and 6 stay in range; 2, 3, 8 and 9 do not.
            Ped[] kept = { FirstPedOf(4), FirstPedOf(5), FirstPedOf(6) };
            Ped[] cleared = { FirstPedOf(2), FirstPedOf(3), FirstPedOf(8), FirstPedOf(9) };
            RunFramesUntil(DateTime.Now.AddSeconds(0.5));
            Assert.True(cleared.All(p => p.Task.IsRunning));

            PlacePlayerAt(7);
            // A single frame: the NPCs of paths now out of range must go within this one Tick.
            World.RunFrame(_script);
            Assert.True(cleared.All(p => !p.Exists()));
            Assert.True(kept.All(p => p.Exists()));
        }

        [Fact]
        public void NextNpcComes3SecondsAfterTheLastAndOneRemovedByTheGameIsDropped()
        {
            // Path 1 is the only path within 100 m of its spawn point.
            PlacePlayerAt(1);
            RunFramesUntil(() => World.GetAllPeds().Length > 0, _loaded.AddSeconds(4));
            DateTime spawned = DateTime.Now;
            // Removed outside the script, as the game might; the next frame must drop it from path
            // 1's list.
            World.GetAllPeds().Single().Delete();
            World.RunFrame(_script);
            Assert.Empty(_paths[0].NpcList);

            // The next spawn is timed from the first spawn, not from the removal: none at 2.8 s,
            // one at 3.2 s.
            RunFramesUntil(spawned.AddSeconds(2.8));
            Assert.Empty(World.GetAllPeds());
            RunFramesUntil(spawned.AddSeconds(3.2));
            Assert.Single(World.GetAllPeds());
        }
    }
}
