// Part of the stand-in robot controller (a device stand-in; no robot is attached to these machines).
// One 512-byte motion page as the controller keeps it in memory: name at 0..13, repeat at 15, unit
// at 16, step count at 20, speed at 22, accel 24, next page 25, exit page 26, checksum at 31 (all
// 512 bytes sum to 0xFF), compliance from 32, and from 64 one 64-byte row per step (at most 7):
// joint j's position at +2j (low byte first; 0x4000 marks a disabled joint), pause and time in
// 8 ms ticks at +62/+63.
using System;
using System.Collections.Generic;
using System.Text;

namespace RobotStandIn
{
    public class PageStep
    {
        public readonly int[] Positions = new int[PageImage.JointCount];
        public readonly bool[] Enabled = new bool[PageImage.JointCount];
        /// <summary>Pause and time in 8 ms ticks.</summary>
        public int Pause;
        public int Time;
    }

    public class PageImage
    {
        public const int Size = 512;
        public const int JointCount = 26;
        public const int MaxSteps = 7;
        public const double TickMs = 8.0;

        public string Name;
        public int Repeat;
        public int Unit;
        public int StepCount;
        public int SpeedByte;
        public int Accel;
        public int Next;
        public int Exit;
        public bool ChecksumOk;
        public readonly int[] Compliance = new int[JointCount];
        public readonly List<PageStep> Steps = new List<PageStep>();

        /// <summary>
        /// How much longer than their tick counts the steps take: the speed byte over 32 when the
        /// unit byte is set (speed 1.0 is stored as 32), else 1.
        /// </summary>
        public double TimeScale
        {
            get { return Unit != 0 && SpeedByte != 0 ? SpeedByte / 32.0 : 1.0; }
        }

        public static PageImage Decode(byte[] data, int offset)
        {
            PageImage page = new PageImage();

            int sum = 0;
            for (int i = 0; i < Size; i++) sum += data[offset + i];
            page.ChecksumOk = (sum & 0xFF) == 0xFF;

            int nameLength = 0;
            while (nameLength < 14 && data[offset + nameLength] != 0) nameLength++;
            page.Name = Encoding.UTF8.GetString(data, offset, nameLength);

            page.Repeat = data[offset + 15];
            page.Unit = data[offset + 16];
            page.StepCount = data[offset + 20];
            page.SpeedByte = data[offset + 22];
            page.Accel = data[offset + 24];
            page.Next = data[offset + 25];
            page.Exit = data[offset + 26];
            for (int j = 0; j < JointCount; j++) page.Compliance[j] = data[offset + 32 + j] & 0x0F;

            for (int i = 0; i < Math.Min(page.StepCount, MaxSteps); i++)
            {
                int row = offset + 64 + 64 * i;
                PageStep step = new PageStep();
                for (int j = 0; j < JointCount; j++)
                {
                    int raw = data[row + 2 * j] | (data[row + 2 * j + 1] << 8);
                    step.Enabled[j] = (raw & 0x4000) == 0;
                    step.Positions[j] = raw & 0x0FFF;
                }
                step.Pause = data[row + 62];
                step.Time = data[row + 63];
                page.Steps.Add(step);
            }
            return page;
        }
    }
}
