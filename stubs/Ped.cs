// Stand-in for the game's GTA.Ped and its tasks (ScriptHookVDotNet), not the real API.
using System;
using GTA.Math;

namespace GTA
{
    public class Ped
    {
        public readonly Model Model;
        public readonly PedTask Task = new PedTask();
        public Vector3 Position;
        public float Heading;
        public bool IsPersistent;
        public bool BlockPermanentEvents;
        public bool AlwaysKeepTask;
        // Run speed in metres per second.
        public float MaxSpeed;
        private bool _deleted;
        private DateTime _movedAt = DateTime.Now;

        internal Ped(Model model, Vector3 position, float heading)
        {
            Model = model;
            Position = position;
            Heading = heading;
        }

        public bool Exists()
        {
            return !_deleted;
        }

        public void Delete()
        {
            _deleted = true;
            World.Remove(this);
        }

        // Runs straight toward the task's target over the real time since the last move, and stops on it.
        internal void Move(DateTime now)
        {
            float step = MaxSpeed * (float)(now - _movedAt).TotalSeconds;
            _movedAt = now;
            if (!Task.Target.HasValue) return;
            Vector3 way = Task.Target.Value - Position;
            float left = Vector3.Distance(Task.Target.Value, Position);
            if (step >= left)
            {
                Position = Task.Target.Value;
                Task.Target = null;
                return;
            }
            Position = new Vector3(Position.X + way.X * step / left, Position.Y + way.Y * step / left,
                Position.Z + way.Z * step / left);
        }
    }

    public class PedTask
    {
        // Where the ped runs to; null while it does not run.
        internal Vector3? Target;
        private DateTime _jumpEnd;

        public bool IsRunning
        {
            get { return Target.HasValue; }
        }

        // A jump lasts one second.
        public bool IsJumping
        {
            get { return DateTime.Now < _jumpEnd; }
        }

        public void RunTo(Vector3 target, bool ignorePaths, int timeout)
        {
            Target = target;
        }

        public void Jump()
        {
            _jumpEnd = DateTime.Now.AddSeconds(1);
        }

        public void ClearAll()
        {
            Target = null;
            _jumpEnd = DateTime.MinValue;
        }
    }
}
