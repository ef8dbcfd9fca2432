// Part of the stand-in robot controller (a device stand-in; no robot is attached to these machines).
// Playing pages from the controller's memory: each step moves the joints from where they are to
// the step's positions (plus the joint offsets) over the step's time, then holds for its pause;
// times are 8 ms ticks scaled by the page speed. A page plays its repeat count, then its next
// page. Stop ends playback at the end of the page being played; exit plays that page's exit page
// there instead, then ends.
using System;
using System.Collections.Generic;

namespace RobotStandIn
{
    public class PlayEvent
    {
        public double TimeMs;
        public int Page;
        /// <summary>The step started, or -1 when playback ended.</summary>
        public int Step;
        public int Pass;
        public int PauseTicks;
        public int TimeTicks;

        public override string ToString()
        {
            return Step < 0
                ? string.Format("{0,9:F1} end", TimeMs)
                : string.Format("{0,9:F1} page {1} pass {2} step {3} time {4} pause {5}", TimeMs, Page, Pass, Step, TimeTicks, PauseTicks);
        }
    }

    public partial class RobotController
    {
        public readonly List<PlayEvent> PlayTrace = new List<PlayEvent>();

        bool playing;
        PageImage playImage;
        int playPage;
        int playStep = -1;
        int playPass;
        double stepStart;
        readonly int[] stepFrom = new int[PageImage.JointCount];
        readonly HashSet<int> playDriven = new HashSet<int>();
        bool stopAsked;
        bool exitAsked;
        bool onExitPages;

        public bool IsPlaying
        {
            get { lock (Sync) return playing; }
        }

        /// <summary>The page being played, 0 when nothing plays.</summary>
        public int PlayingPage
        {
            get { lock (Sync) return playing ? playPage : 0; }
        }

        /// <summary>The step being played, -1 when nothing plays.</summary>
        public int PlayingStep
        {
            get { lock (Sync) return playing ? playStep : -1; }
        }

        /// <summary>Starts page number page from memory. False when that page holds no valid page.</summary>
        bool Play(int page)
        {
            Note(false, "(play " + page + ")");
            stopAsked = false;
            exitAsked = false;
            onExitPages = false;
            if (!StartPage(page))
            {
                EndPlay();
                return false;
            }
            return true;
        }

        bool StartPage(int page)
        {
            if (page <= 0 || page >= PageCount) return false;
            PageImage image = PageImage.Decode(Memory, page * PageSize);
            if (!image.ChecksumOk)
            {
                Note(false, "page " + page + " has no valid page image (checksum)");
                return false;
            }
            playing = true;
            playImage = image;
            playPage = page;
            playPass = 0;
            ControlTable[PlayStatusAddress] = 1;
            BeginStep(0);
            return true;
        }

        void BeginStep(int step)
        {
            playStep = step;
            stepStart = now;
            for (int j = 0; j < PageImage.JointCount; j++)
            {
                Servo servo;
                stepFrom[j] = Servos.TryGetValue(j, out servo) ? servo.Present : 0;
            }
            if (step < playImage.Steps.Count)
            {
                PageStep s = playImage.Steps[step];
                PlayTrace.Add(new PlayEvent { TimeMs = now, Page = playPage, Step = step, Pass = playPass, PauseTicks = s.Pause, TimeTicks = s.Time });
            }
        }

        void StopPlay()
        {
            if (playing) stopAsked = true;
        }

        void ExitPlay()
        {
            if (playing && !onExitPages) exitAsked = true;
        }

        void EndPlay()
        {
            if (playing) PlayTrace.Add(new PlayEvent { TimeMs = now, Page = playPage, Step = -1, Pass = playPass });
            playing = false;
            playStep = -1;
            playDriven.Clear();
            ControlTable[PlayStatusAddress] = 0;
        }

        void TickPlay()
        {
            // Several steps may end within one tick (zero times), so this loops until a step is
            // still under way; a chain of empty pages going round waits for the next tick.
            for (int round = 0; playing && round < 64; round++)
            {
                if (playStep >= playImage.Steps.Count)
                {
                    EndPass();
                    continue;
                }

                PageStep step = playImage.Steps[playStep];
                double moveMs = step.Time * PageImage.TickMs * playImage.TimeScale;
                double pauseMs = step.Pause * PageImage.TickMs * playImage.TimeScale;
                double elapsed = now - stepStart;
                double fraction = moveMs <= 0 ? 1.0 : Math.Min(1.0, elapsed / moveMs);

                for (int j = 0; j < PageImage.JointCount; j++)
                {
                    Servo servo;
                    if (!step.Enabled[j] || !Servos.TryGetValue(j, out servo)) continue;
                    int target = Clamp(step.Positions[j] + DecodeOffset(j), servo.Resolution);
                    int value = (int)Math.Round(stepFrom[j] + (target - stepFrom[j]) * fraction);
                    servo.Torque = true;
                    servo.Goal = value;
                    servo.Present = value;
                    playDriven.Add(j);
                }

                if (elapsed < moveMs + pauseMs) return;
                BeginStep(playStep + 1);
            }
        }

        void EndPass()
        {
            playPass++;
            if (stopAsked)
            {
                EndPlay();
            }
            else if (exitAsked)
            {
                exitAsked = false;
                onExitPages = true;
                if (!StartPage(playImage.Exit)) EndPlay();
            }
            else if (playPass < Math.Max(1, playImage.Repeat))
            {
                BeginStep(0);
            }
            else if (playImage.Next != 0)
            {
                if (!StartPage(playImage.Next)) EndPlay();
            }
            else
            {
                EndPlay();
            }
        }
    }
}
