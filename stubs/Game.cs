// Stand-in for the game's GTA.Game, Player and Model (ScriptHookVDotNet), not the real API.
using GTA.Math;

namespace GTA
{
    public static class Game
    {
        public static readonly Player Player = new Player();
    }

    public class Player
    {
        // The player's ped; the host side sets its Position.
        public readonly Ped Character = new Ped(new Model("player"), new Vector3(0f, 0f, 0f), 0f);
    }

    public class Model
    {
        public readonly string Name;

        public Model(string name)
        {
            Name = name;
        }

        public bool IsLoaded { get; private set; }

        public void Request(int timeout)
        {
            IsLoaded = true;
        }

        // Releases the model; peds already made of it keep it.
        public void MarkAsNoLongerNeeded()
        {
            IsLoaded = false;
        }
    }
}
