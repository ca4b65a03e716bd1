// Stand-in for RAGE Plugin Hook's world objects: Entity, Ped, Vehicle, Blip and Player. Nothing moves but the player;
// each object keeps what the plug-in hands it.
using System;
using System.Drawing;
using System.Dynamic;

namespace Rage
{
    public abstract class WorldObject
    {
        private bool _exists = true;

        protected WorldObject()
        {
            Number = World.Add(this);
        }

        public int Number { get; private set; }

        internal bool IsAlive
        {
            get { return _exists; }
        }

        public void Delete()
        {
            // Only flags the object as gone; unlike Rage's Delete, nothing is removed from the
            // game.
            _exists = false;
        }
    }

    public static class WorldObjectExtensions
    {
        // Usable on a null field, as the callouts call it.
        public static bool Exists(this WorldObject worldObject)
        {
            return worldObject != null && worldObject.IsAlive;
        }
    }

    public abstract class Entity : WorldObject
    {
        private readonly ExpandoObject _metadata = new ExpandoObject();

        protected Entity(Model model, Vector3 position, float heading)
        {
            Model = model;
            Position = position;
            Heading = heading;
        }

        public Model Model { get; private set; }

        public Vector3 Position { get; set; }

        public float Heading { get; set; }

        public bool IsPersistent { get; set; }

        public dynamic Metadata
        {
            get { return _metadata; }
        }

        public float DistanceTo(Vector3 position)
        {
            return Position.DistanceTo(position);
        }

        public float DistanceTo(Entity entity)
        {
            return Position.DistanceTo(entity.Position);
        }

        public void Dismiss()
        {
            IsPersistent = false;
        }

        public override string ToString()
        {
            return GetType().Name + " #" + Number + " " + Model.Name;
        }
    }

    public class Ped : Entity
    {
        private static readonly Random _random = new Random();
        private static readonly string[] RandomModels = { "A_M_Y_GENSTREET_01", "A_F_Y_GENHOT_01" };

        /// <summary>
        /// The random model comes from the two names listed here; Rage picks from the game's ped
        /// models.
        /// </summary>
        public Ped(Vector3 position) : this(RandomModels[_random.Next(RandomModels.Length)], position, 0f)
        {
        }

        public Ped(Model model, Vector3 position, float heading) : base(model, position, heading)
        {
            Health = 200;
            Tasks = new PedTasks(this);
            Inventory = new PedInventory();
        }

        public PedTasks Tasks { get; private set; }

        public PedInventory Inventory { get; private set; }

        public bool BlockPermanentEvents { get; set; }

        public RelationshipGroup RelationshipGroup { get; set; }

        public int Accuracy { get; set; }

        public int Health { get; set; }

        public bool IsDead
        {
            get { return Health <= 0; }
        }

        public bool IsFemale
        {
            // Guessed from the model name, so any name without "_F_", the player's included,
            // counts as male; Rage asks the game.
            get { return Model.Name.ToUpperInvariant().Contains("_F_"); }
        }

        public bool IsCuffed { get; set; }

        public Vehicle CurrentVehicle { get; private set; }

        public void WarpIntoVehicle(Vehicle vehicle, int seatIndex)
        {
            // The seat index is ignored, and the ped simply takes the vehicle's position at that
            // moment.
            CurrentVehicle = vehicle;
            Position = vehicle.Position;
        }

        public Blip AttachBlip()
        {
            return new Blip(this);
        }
    }

    public class Vehicle : Entity
    {
        public Vehicle(Model model, Vector3 position) : this(model, position, 0f)
        {
        }

        public Vehicle(Model model, Vector3 position, float heading) : base(model, position, heading)
        {
        }

        public bool IsSirenOn { get; set; }

        public Ped CreateRandomDriver()
        {
            Ped driver = new Ped(Position);
            driver.WarpIntoVehicle(this, -1);
            return driver;
        }
    }

    public class Blip : WorldObject
    {
        private readonly Vector3 _position;

        public Blip(Vector3 position, float radius)
        {
            _position = position;
            Radius = radius;
        }

        internal Blip(Entity entity)
        {
            Entity = entity;
        }

        // The entity it follows, if attached to one.
        public Entity Entity { get; private set; }

        public Vector3 Position
        {
            get { return Entity == null ? _position : Entity.Position; }
        }

        public float Radius { get; private set; }

        public Color Color { get; set; }

        public float Alpha { get; set; }

        public string Name { get; set; }

        public float Scale { get; set; }

        public bool IsFriendly { get; set; }

        public bool IsRouteEnabled { get; set; }

        public Color RouteColor { get; private set; }

        public void EnableRoute(Color color)
        {
            IsRouteEnabled = true;
            RouteColor = color;
        }

        public override string ToString()
        {
            return "Blip #" + Number;
        }
    }

    public class Player
    {
        public Ped Character { get; internal set; }

        // Host side: the entity the player free-aims at, or null.
        public Entity AimTarget { get; set; }

        public bool IsFreeAimingAtEntity(Entity entity)
        {
            // True only for the entity the host's aim command set, with no check of line of sight
            // or distance as in the game.
            return entity != null && entity == AimTarget;
        }
    }

    public sealed class RelationshipGroup
    {
        public static readonly RelationshipGroup HatesPlayer = new RelationshipGroup("HATES_PLAYER");

        private RelationshipGroup(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
