// Stand-in for the game's host loop: the small public calls that the example and the tests use to
// start a game, spawn and fire things, tick, and draw, print and click the open windows.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;

namespace StandIn
{
    /// <summary>
    /// A text drawn in the last frame, with its screen rect and colour.
    /// </summary>
    public class DrawnText
    {
        public string Text;
        public Rect Rect;
        public Color Color;
        public Window Window;

        public DrawnText(string text, Rect rect, Color color, Window window)
        {
            Text = text;
            Rect = rect;
            Color = color;
            Window = window;
        }
    }

    public static class Host
    {
        public const float ScreenWidth = 1024f;
        public const float ScreenHeight = 768f;

        public static readonly List<DrawnText> Drawn = new List<DrawnText>();
        public static readonly List<DrawnText> Tips = new List<DrawnText>();

        private static Window drawing;

        internal static void Record(Rect rect, string text)
        {
            Drawn.Add(new DrawnText(text, GUI.ToScreen(rect), GUI.color != Color.white ? GUI.color : GUI.contentColor, drawing));
        }

        public static Map StartGame(int size = 50)
        {
            Current.ProgramState = ProgramState.Playing;
            Map map = new Map(new IntVec3(size, 1, size));
            Find.Maps.Add(map);
            return map;
        }

        public static void EndGame()
        {
            Find.Maps.Clear();
            Find.WorldPawns.AllPawnsAliveOrDead.Clear();
            Current.ProgramState = ProgramState.Entry;
        }

        public static Thing Spawn(string defName, IntVec3 cell, Map map) => GenSpawn.Spawn(ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed(defName)), cell, map);

        /// <summary>
        /// Spawns the projectile at the firing cell and launches it at the target cell.
        /// </summary>
        public static Projectile Fire(string defName, IntVec3 from, IntVec3 to, Map map)
        {
            Projectile projectile = (Projectile)Spawn(defName, from, map);
            projectile.Launch(null, to);
            return projectile;
        }

        public static void Tick()
        {
            foreach (Thing thing in Find.Maps.SelectMany(x => x.listerThings.AllThings).ToList().Where(x => !x.Destroyed))
            {
                thing.Tick();
            }
        }

        /// <summary>
        /// Draws every open window, bottom first, recording its texts and tooltips.
        /// </summary>
        public static void Draw()
        {
            Drawn.Clear();
            Tips.Clear();
            Find.WindowStack.Windows.ToList().ForEach(DrawWindow);
        }

        private static void DrawWindow(Window window)
        {
            drawing = window;
            GUI.BeginGroup(window.windowRect);
            window.DoWindowContents(window.ContentRect);
            GUI.EndGroup();
            drawing = null;
        }

        /// <summary>
        /// The texts of every open window under its name, a line each; coloured ones are marked.
        /// </summary>
        public static string Screen()
        {
            Draw();
            return string.Join("\n", Drawn.GroupBy(x => x.Window).Select(window => $"[{window.Key.GetType().Name}]\n"
                + string.Join("\n", window.Select(x => (x.Color == Color.white ? "  " : x.Color == Color.red ? "  (red) " : "  (dim) ") + x.Text))));
        }

        /// <summary>
        /// Clicks the drawn text that equals the given one, else the one that starts with it, the
        /// topmost first; returns whether a button took the click.
        /// </summary>
        public static bool Click(string text)
        {
            Draw();
            DrawnText target = Drawn.LastOrDefault(x => x.Text == text) ?? Drawn.LastOrDefault(x => x.Text.StartsWith(text));
            if (target == null)
            {
                return false;
            }
            Event.current = new Event { type = EventType.MouseDown, mousePosition = new Vector2(target.Rect.x + target.Rect.width / 2f, target.Rect.y + target.Rect.height / 2f) };
            DrawWindow(target.Window);
            bool used = Event.current.type == EventType.Used;
            Event.current = new Event { type = EventType.Repaint, mousePosition = new Vector2(-1f, -1f) };
            Draw();
            return used;
        }

        /// <summary>
        /// Draws a frame, then closes the top window.
        /// </summary>
        public static void CloseTopWindow()
        {
            Draw();
            Find.WindowStack.TryRemove(Find.WindowStack.Windows.Last());
        }
    }
}
