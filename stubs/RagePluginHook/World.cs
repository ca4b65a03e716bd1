// Stand-in for RAGE Plugin Hook's Rage.World: keeps every ped, vehicle and blip made, numbered in the order made.
using System.Collections.Generic;
using System.Linq;

namespace Rage
{
    public static class World
    {
        private static readonly List<WorldObject> _objects = new List<WorldObject>();

        public static Vector3 GetNextPositionOnStreet(Vector3 position)
        {
            return position;
        }

        // Host side: what exists now, and one object by its number.
        public static IEnumerable<WorldObject> Objects
        {
            get { return _objects.Where(o => o.Exists()).ToList(); }
        }

        public static WorldObject GetObject(int number)
        {
            return number >= 1 && number <= _objects.Count && _objects[number - 1].Exists() ? _objects[number - 1] : null;
        }

        internal static int Add(WorldObject worldObject)
        {
            _objects.Add(worldObject);
            return _objects.Count;
        }

        internal static void Clear()
        {
            _objects.Clear();
        }
    }
}
