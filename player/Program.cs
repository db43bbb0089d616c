// The start: plays the Unity player and the native app. Builds the scene, runs the frame loop and
// reads stdin: `Method [argument]` is a native message to NativeMessageReceiver, `@...` lines play
// the device (see README).
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Threading;
using UnityEngine;

namespace Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Lines travel from the reader thread to the frame loop through this queue, so a
            // blocking ReadLine never holds up a frame; ended is set once stdin closes.
            ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
            bool ended = false;
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    lines.Enqueue(line);
                }
                ended = true;
            });
            // A background thread does not keep the process alive, so returning from Main ends it
            // even while ReadLine is still waiting.
            reader.IsBackground = true;
            Scene.Build();
            // The scene starts (Start runs before the first Update) before the native side speaks.
            UnityPlayer.Frames(1);
            reader.Start();
            while (true)
            {
                string line;
                // Every queued line runs before the next frame, so lines that arrive together act
                // within one frame.
                while (lines.TryDequeue(out line))
                {
                    bool goOn = true;
                    try
                    {
                        goOn = Run(line);
                    }
                    catch (Exception e)
                    {
                        // A bad line, such as "@frames x" whose int.Parse throws, is reported, and
                        // the remaining lines still run.
                        Console.Error.WriteLine("player: cannot run \"" + line + "\": " + e.Message);
                    }
                    if (!goOn)
                    {
                        return Quit();
                    }
                }
                // The reader sets ended only after enqueuing its last line, so ended together with
                // an empty queue means no line is left.
                if (ended && lines.IsEmpty)
                {
                    return Quit();
                }
                // A frame passes on each pass of the loop even with no input, so the scene keeps
                // updating while stdin is idle.
                UnityPlayer.Frames(1);
            }
        }

        // The app quits: every object of the scene is destroyed (OnDisable, OnDestroy).
        private static int Quit()
        {
            UnityPlayer.Reset();
            return 0;
        }

        /// <summary>Runs one stdin line; false on @quit.</summary>
        public static bool Run(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                return true;
            }
            // The head ends at the first space and the rest is trimmed: "OnResult  a b" gives head
            // "OnResult" and rest "a b", and a line without a space gets rest "".
            int space = line.IndexOf(' ');
            string head = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            if (!head.StartsWith("@"))
            {
                // Any head without @ is taken as a method name on the receiver, and rest goes
                // along as its one string argument.
                UnityPlayer.SendMessage(Scene.ReceiverName, head, rest);
                return true;
            }
            switch (head)
            {
                case "@quit":
                    return false;
                case "@frames":
                    // "@frames 10" advances ten frames before the next queued line runs.
                    UnityPlayer.Frames(int.Parse(rest, CultureInfo.InvariantCulture));
                    break;
                case "@found":
                    EasyAR.Device.Found(rest);
                    break;
                case "@lost":
                    EasyAR.Device.Lost(rest);
                    break;
                case "@scan":
                    EasyAR.Device.Scan(rest);
                    break;
                case "@cloud":
                    EasyAR.Device.Cloud(rest);
                    break;
                case "@key":
                    Input.SetKeyDown(ParseKey(rest));
                    break;
                case "@click":
                    if (!UnityPlayer.Click(rest))
                    {
                        Console.Error.WriteLine("player: nothing to click named " + rest);
                    }
                    break;
                case "@touch":
                    Input.SetTouches(ParseTouches(rest));
                    break;
                case "@gyro":
                    string[] e = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    // "@gyro 10 20 30" sets the attitude to Euler(10, 20, 30) with gravity
                    // straight down; fewer than three numbers throw, and Main reports the line.
                    Input.SetGyro(Quaternion.Euler(F(e[0]), F(e[1]), F(e[2])), new Vector3(0f, -1f, 0f));
                    break;
                default:
                    Console.Error.WriteLine("player: unknown device line " + head);
                    break;
            }
            return true;
        }

        private static KeyCode ParseKey(string name)
        {
            // A lone digit such as "5" becomes KeyCode.Alpha5; other names parse
            // case-insensitively, so "escape" gives KeyCode.Escape.
            if (name.Length == 1 && char.IsDigit(name[0]))
            {
                return (KeyCode)Enum.Parse(typeof(KeyCode), "Alpha" + name);
            }
            return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
        }

        // "@touch PHASE x,y [x,y]": one or two fingers with the same phase (Began, Moved, Ended).
        private static Touch[] ParseTouches(string text)
        {
            string[] parts = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            TouchPhase phase = (TouchPhase)Enum.Parse(typeof(TouchPhase), parts[0], true);
            // The first word is the shared phase and each later word is one finger: "Moved 10,20
            // 30,40" gives two touches with fingerIds 0 and 1.
            Touch[] touches = new Touch[parts.Length - 1];
            for (int i = 1; i < parts.Length; i++)
            {
                string[] xy = parts[i].Split(',');
                Vector2 position = new Vector2(F(xy[0]), F(xy[1]));
                // The delta is taken against the same finger's position on the previous touch
                // line, so last (10,20) and now (15,20) give (5,0). A finger new to this line gets
                // zero, and Began always gets zero.
                Vector2 delta = i - 1 < s_LastTouch.Length ? position - s_LastTouch[i - 1] : Vector2.zero;
                touches[i - 1] = new Touch { fingerId = i - 1, position = position, deltaPosition = phase == TouchPhase.Began ? Vector2.zero : delta, phase = phase };
            }
            // The saved positions are replaced on each call, so a line with fewer fingers forgets
            // the others.
            s_LastTouch = new Vector2[touches.Length];
            for (int i = 0; i < touches.Length; i++)
            {
                s_LastTouch[i] = touches[i].position;
            }
            return touches;
        }

        private static Vector2[] s_LastTouch = new Vector2[0];

        private static float F(string s)
        {
            // The invariant culture makes "1.5" parse the same way under every system locale.
            return float.Parse(s, CultureInfo.InvariantCulture);
        }
    }
}
