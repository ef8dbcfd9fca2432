// Part of the stand-in robot controller (a device stand-in; no robot is attached to these machines).
// Run on its own: RobotStandIn.exe <controller model> [<id>:<servo model>]... [/dev/ttyUSB<n>]
// e.g. RobotStandIn.exe OpenCM9.04 1:350 2:350 3:350 /dev/ttyUSB0
// It prints the port to open, then answers until its input ends; each input line prints its state.
using System;

namespace RobotStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: RobotStandIn.exe <controller model> [<id>:<servo model>]... [/dev/ttyUSB<n>]");
                return 2;
            }

            RobotController robot = new RobotController(args[0]);
            string link = null;
            for (int i = 1; i < args.Length; i++)
            {
                string[] pair = args[i].Split(':');
                if (pair.Length == 2) robot.AddServo(int.Parse(pair[0]), int.Parse(pair[1]));
                else link = args[i];
            }

            using (robot.Start(link))
            {
                Console.WriteLine(robot.LinkPath ?? robot.SlavePath);
                while (Console.ReadLine() != null)
                {
                    lock (robot.Sync)
                    {
                        foreach (LogEntry entry in robot.Log) Console.WriteLine(entry);
                        robot.Log.Clear();
                        foreach (Servo servo in robot.Servos.Values)
                        {
                            Console.WriteLine("servo {0}: torque {1} goal {2} present {3}", servo.Id, servo.Torque ? 1 : 0, servo.Goal, servo.Present);
                        }
                        Console.WriteLine("state {0}, playing page {1} step {2}", robot.State, robot.PlayingPage, robot.PlayingStep);
                    }
                }
            }
            return 0;
        }
    }
}
