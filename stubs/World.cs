// Stand-in for the game's GTA.World (ScriptHookVDotNet), not the real API, with the host's frame call.
using System;
using System.Collections.Generic;
using GTA.Math;

namespace GTA
{
    public static class World
    {
        private static readonly List<Ped> _peds = new List<Ped>();

        // Puts a ped of a loaded model into the world; null where the model is not loaded.
        public static Ped CreatePed(Model model, Vector3 position, float heading)
        {
            if (!model.IsLoaded) return null;
            Ped ped = new Ped(model, position, heading);
            _peds.Add(ped);
            return ped;
        }

        public static Ped[] GetAllPeds()
        {
            return _peds.ToArray();
        }

        internal static void Remove(Ped ped)
        {
            _peds.Remove(ped);
        }

        // Host side: one frame for one script; the peds move, then that script's Tick is raised.
        public static void RunFrame(Script script)
        {
            DateTime now = DateTime.Now;
            foreach (Ped ped in _peds)
            {
                ped.Move(now);
            }
            script.RaiseTick();
        }
    }
}
