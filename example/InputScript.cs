/*
 * Turns a text script of timed input events into a list sorted by time. Each InputEvent's Apply
 * then pushes its one change into Input: a key state, touch 0, acceleration or device orientation.
 * Arguments are parsed when Apply runs, not in Parse, so a bad key name or number only throws at
 * that point.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// One event a line: "&lt;seconds&gt; &lt;verb&gt; &lt;args&gt;". Verbs: press KEY, release KEY,
    /// touch X Y, move X Y, lift (a finger at a normalised point), tilt X (sideways tilt, -1..1),
    /// orient SIDE (the device turned to LandscapeLeft or LandscapeRight).
    /// </summary>
    public class InputEvent
    {
        public float time;
        public string verb;
        public string[] args;

        public void Apply()
        {
            switch (verb)
            {
                case "press": Input.SetKey(Key(args[0]), true); break;
                case "release": Input.SetKey(Key(args[0]), false); break;
                case "touch": Input.BeginTouch(0, Point()); break;
                case "move": Input.MoveTouch(0, Point()); break;
                case "lift": Input.EndTouch(0); break;
                // Only x comes from the script: "tilt 0.5" gives (0.5, 0, -1).
                case "tilt": Input.acceleration = new Vector3(Num(0), 0, -1); break;
                case "orient": Input.deviceOrientation = (DeviceOrientation)Enum.Parse(typeof(DeviceOrientation), args[0], true); break;
                default: throw new FormatException("unknown verb: " + verb);
            }
        }

        static KeyCode Key(string name)
        {
            return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
        }

        float Num(int i)
        {
            return float.Parse(args[i], CultureInfo.InvariantCulture);
        }

        Vector2 Point()
        {
            // Scales normalised coordinates to pixels: "touch 0.5 0.25" on an 800×600 screen gives
            // (400, 150).
            return new Vector2(Num(0) * Screen.width, Num(1) * Screen.height);
        }
    }

    public static class InputScript
    {
        public static List<InputEvent> Parse(string text)
        {
            var events = new List<InputEvent>();
            foreach (string raw in text.Split('\n'))
            {
                // Text after '#' is dropped, and lines left blank are skipped.
                string line = raw.Split('#')[0].Trim();
                if (line.Length == 0)
                    continue;
                // Null separators split on any whitespace. A line needs a time and a verb, while
                // parts[2..] may be empty.
                string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                events.Add(new InputEvent
                {
                    time = float.Parse(parts[0], CultureInfo.InvariantCulture),
                    verb = parts[1],
                    args = parts[2..]
                });
            }
            // OrderBy is stable, so events at the same time keep their file order.
            return events.OrderBy(e => e.time).ToList();
        }
    }
}
