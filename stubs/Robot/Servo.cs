// Part of the stand-in robot controller (a device stand-in; no robot is attached to these machines).
// One servo on the controller's bus: its register table and a present position that follows the
// goal while torque is on.
using System;

namespace RobotStandIn
{
    public class Servo
    {
        public readonly int Id;
        public readonly int Model;
        public readonly byte[] Table = new byte[256];

        /// <summary>
        /// True for the newer register layout (torque 64, goal velocity 104, goal 116, present
        /// 132, 4-byte positions); false for the older one (torque 24, goal 30, speed 32, present
        /// 36, or 37 on model 350, 2-byte positions).
        /// </summary>
        public readonly bool NewLayout;
        public readonly int TorqueAddress;
        public readonly int GoalAddress;
        public readonly int SpeedAddress;
        public readonly int PresentAddress;
        public readonly int ValueSize;
        public readonly int Resolution;

        readonly double unitsPerSecondPerSpeed;
        double position;

        public Servo(int id, int model, byte firmware)
        {
            Id = id;
            Model = model;
            NewLayout = model >= 1000 || model == 30 || model == 311 || model == 321;
            bool fineSteps = NewLayout || model == 29 || model == 310 || model == 320 || model == 360;
            Resolution = fineSteps ? 4096 : 1024;
            double angleRange = fineSteps ? 360.0 : 300.0;

            TorqueAddress = NewLayout ? 64 : 24;
            GoalAddress = NewLayout ? 116 : 30;
            SpeedAddress = NewLayout ? 104 : 32;
            PresentAddress = NewLayout ? 132 : (model == 350 ? 37 : 36);
            ValueSize = NewLayout ? 4 : 2;
            // One speed unit is 0.229 rpm on the newer servos and 0.111 rpm on the older ones.
            unitsPerSecondPerSpeed = (NewLayout ? 0.229 : 0.111) * 6.0 * Resolution / angleRange;

            Table[0] = (byte)(model & 0xFF);
            Table[1] = (byte)(model >> 8);
            Table[NewLayout ? 6 : 2] = firmware;
            Table[NewLayout ? 7 : 3] = (byte)id;
            Goal = Resolution / 2;
            Present = Resolution / 2;
        }

        public bool Torque
        {
            get { return Table[TorqueAddress] != 0; }
            set { Table[TorqueAddress] = (byte)(value ? 1 : 0); }
        }

        public int Goal
        {
            get { return GetValue(GoalAddress, ValueSize); }
            set { SetValue(GoalAddress, ValueSize, value); }
        }

        public int Speed
        {
            get { return GetValue(SpeedAddress, ValueSize); }
            set { SetValue(SpeedAddress, ValueSize, value); }
        }

        public int Present
        {
            get { return GetValue(PresentAddress, ValueSize); }
            set
            {
                SetValue(PresentAddress, ValueSize, value);
                position = value;
            }
        }

        public int GetValue(int address, int size)
        {
            int value = 0;
            for (int i = 0; i < size; i++) value |= Table[address + i] << (8 * i);
            return value;
        }

        public void SetValue(int address, int size, int value)
        {
            for (int i = 0; i < size; i++) Table[address + i] = (byte)(value >> (8 * i));
        }

        /// <summary>
        /// Moves the present position toward the goal for elapsedMs, at the speed register's rate
        /// (0 means as fast as it goes: there in one step). Nothing moves while torque is off.
        /// </summary>
        public void Step(double elapsedMs)
        {
            int present = Present;
            if ((int)Math.Round(position) != present) position = present;
            if (!Torque) return;

            int goal = Goal;
            if (goal == present) return;

            int speed = Speed;
            double step = speed == 0 ? double.MaxValue : speed * unitsPerSecondPerSpeed * elapsedMs / 1000.0;
            double distance = goal - position;
            position = Math.Abs(distance) <= step ? goal : position + Math.Sign(distance) * step;
            SetValue(PresentAddress, ValueSize, (int)Math.Round(position));
        }
    }
}
