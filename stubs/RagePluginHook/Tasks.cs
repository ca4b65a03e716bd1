// Stand-in for RAGE Plugin Hook's ped tasks and inventory: each task call is kept as the ped's task, in progress
// until cleared; weapons given are kept.
using System.Collections.Generic;

namespace Rage
{
    public enum TaskStatus
    {
        NoTask,
        InProgress
    }

    public enum AnimationFlags
    {
        Loop = 1
    }

    public enum VehicleDrivingFlags
    {
        StopAtDestination = 1
    }

    public class PedTasks
    {
        private readonly Ped _ped;
        private float _hatedTargetRadius = -1f;

        internal PedTasks(Ped ped)
        {
            _ped = ped;
        }

        // Host side: the task in progress, or null.
        public string Current { get; private set; }

        public TaskStatus CurrentTaskStatus
        {
            get { return Current == null ? TaskStatus.NoTask : TaskStatus.InProgress; }
        }

        public void FightAgainst(Ped target)
        {
            Assign("FightAgainst(" + target + ")");
        }

        public void FightAgainstClosestHatedTarget(float radius)
        {
            Assign("FightAgainstClosestHatedTarget(" + radius + ")");
            _hatedTargetRadius = radius;
        }

        public void StandStill(int timeout)
        {
            Assign("StandStill(" + timeout + ")");
        }

        public void PutHandsUp(int timeout, Ped facing)
        {
            Assign("PutHandsUp(" + timeout + ", " + facing + ")");
        }

        public void Cower(int timeout)
        {
            Assign("Cower(" + timeout + ")");
        }

        public void AchieveHeading(float heading)
        {
            Assign("AchieveHeading(" + heading + ")");
        }

        public void PlayAnimation(string animationDictionary, string animationName, float blendInSpeed, AnimationFlags flags)
        {
            Assign("PlayAnimation(" + animationDictionary + ", " + animationName + ", " + flags + ")");
        }

        public void Wander()
        {
            Assign("Wander()");
        }

        public void DriveToPosition(Vector3 position, float speed, VehicleDrivingFlags flags, float acceptedDistance)
        {
            Assign("DriveToPosition(" + position + ", " + speed + ", " + flags + ")");
        }

        public void ClearImmediately()
        {
            Assign(null);
        }

        // Each frame: a fight against the closest hated target ends when no hated target (the player, for a ped that
        // hates the player) is within its radius.
        internal void Update()
        {
            Ped player = Game.LocalPlayer.Character;
            if (_hatedTargetRadius >= 0f && (_ped.RelationshipGroup != RelationshipGroup.HatesPlayer || _ped.DistanceTo(player) > _hatedTargetRadius))
            {
                Assign(null);
            }
        }

        private void Assign(string task)
        {
            Current = task;
            _hatedTargetRadius = -1f;
        }
    }

    public class PedInventory
    {
        public PedInventory()
        {
            Weapons = new List<string>();
        }

        // Host side: the weapons given, in order.
        public List<string> Weapons { get; private set; }

        public void GiveNewWeapon(string weaponName, short ammoCount, bool equipNow)
        {
            Weapons.Add(weaponName + " x" + ammoCount + (equipNow ? " (equipped)" : ""));
        }
    }
}
