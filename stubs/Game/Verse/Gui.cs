// Stand-in for the game's immediate-mode GUI (Verse): windows, widgets and listings. Nothing is
// rendered; every text is recorded with its screen rect for the host (StandIn.Host), and buttons
// answer the host's mouse-down events.
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;

namespace Verse
{
    public enum GameFont
    {
        Tiny,
        Small,
        Medium
    }

    public enum MultiCheckboxState
    {
        On,
        Off,
        Partial
    }

    public abstract class Window
    {
        public Rect windowRect;
        public bool doCloseX;
        public bool doCloseButton = true;
        public bool onlyOneOfTypeAllowed;
        public bool absorbInputAroundWindow;

        public virtual Vector2 InitialSize => new Vector2(500f, 500f);

        protected virtual float Margin => 18f;

        public Rect ContentRect => new Rect(Margin, Margin, windowRect.width - 2 * Margin, windowRect.height - 2 * Margin);

        public virtual void PreOpen()
        {
        }

        public virtual void PostClose()
        {
        }

        public abstract void DoWindowContents(Rect inRect);
    }

    public class WindowStack
    {
        private readonly List<Window> windows = new List<Window>();

        public IReadOnlyList<Window> Windows => windows;

        /// <summary>
        /// Centres the window on the screen, runs PreOpen and opens it; a window of a type that
        /// allows only one replaces the open one.
        /// </summary>
        public void Add(Window window)
        {
            if (window.onlyOneOfTypeAllowed)
            {
                windows.Where(x => x.GetType() == window.GetType()).ToList().ForEach(x => TryRemove(x));
            }
            Vector2 size = window.InitialSize;
            window.windowRect = new Rect((Host.ScreenWidth - size.x) / 2f, (Host.ScreenHeight - size.y) / 2f, size.x, size.y);
            window.PreOpen();
            windows.Add(window);
        }

        public bool TryRemove(Window window)
        {
            if (!windows.Remove(window))
            {
                return false;
            }
            window.PostClose();
            return true;
        }
    }

    public static class Text
    {
        public static GameFont Font = GameFont.Small;
        public static TextAnchor Anchor = TextAnchor.UpperLeft;

        /// <summary>
        /// Lines of 22 pixels at 7 pixels a character.
        /// </summary>
        public static float CalcHeight(string text, float width) => 22f * System.Math.Max(1, (int)System.Math.Ceiling(text.Length * 7f / width));
    }

    public static class Mouse
    {
        public static bool IsOver(Rect rect) => GUI.ToScreen(rect).Contains(Event.current.mousePosition);
    }

    public static class TooltipHandler
    {
        public static void TipRegion(Rect rect, string tip) => Host.Tips.Add(new DrawnText(tip, GUI.ToScreen(rect), GUI.color, null));
    }

    public static class TexUI
    {
        public static readonly Texture2D HighlightTex = new Texture2D();
    }

    public static class GenUI
    {
        public static Rect AtZero(this Rect rect) => new Rect(0f, 0f, rect.width, rect.height);
    }

    public static class Widgets
    {
        private static Color InactiveColor = new Color(0.37f, 0.37f, 0.37f, 0.8f);

        public static void Label(Rect rect, string label) => Host.Record(rect, label);

        public static bool ButtonText(Rect rect, string label, bool drawBackground = true, bool doMouseoverSound = true, bool active = true)
        {
            Host.Record(rect, label);
            return active && ButtonInvisible(rect);
        }

        /// <summary>
        /// True on a mouse-down inside the rect; the event is used, so no other button takes it.
        /// </summary>
        public static bool ButtonInvisible(Rect rect, bool doMouseoverSound = true)
        {
            if (Event.current.type != EventType.MouseDown || !Mouse.IsOver(rect))
            {
                return false;
            }
            Event.current.Use();
            return true;
        }

        public static void DrawHighlightIfMouseover(Rect rect)
        {
        }

        public static void DrawMenuSection(Rect rect)
        {
        }

        public static void ThingIcon(Rect rect, ThingDef thingDef)
        {
        }

        public static void BeginScrollView(Rect outRect, ref Vector2 scrollPosition, Rect viewRect, bool showScrollbars = true)
        {
            GUI.BeginGroup(new Rect(outRect.x - scrollPosition.x, outRect.y - scrollPosition.y, viewRect.width, viewRect.height));
        }

        public static void EndScrollView()
        {
            GUI.EndGroup();
        }
    }

    public abstract class Listing
    {
        public float verticalSpacing = 2f;
        protected float curY;

        public float ColumnWidth { get; set; }

        public float CurHeight => curY;

        /// <summary>
        /// Opens a GUI group at the rect; End closes it.
        /// </summary>
        public void Begin(Rect rect)
        {
            GUI.BeginGroup(rect);
        }

        public virtual void End()
        {
            GUI.EndGroup();
        }
    }

    public abstract class Listing_Lines : Listing
    {
        public float lineHeight = 20f;
    }

    public class Listing_Tree : Listing_Lines
    {
        protected float LabelWidth => ColumnWidth - 26f;

        protected float XAtIndentLevel(int indentLevel) => indentLevel * 12f;

        protected void EndLine()
        {
            curY += lineHeight + verticalSpacing;
        }

        /// <summary>
        /// Draws "+" or "-" with the node's label; clicking it opens or closes the node.
        /// </summary>
        protected void OpenCloseWidget(TreeNode node, int indentLevel, int openMask)
        {
            Rect rect = new Rect(XAtIndentLevel(indentLevel), curY, 18f, lineHeight);
            if (Widgets.ButtonText(rect, (node.IsOpen(openMask) ? "- " : "+ ") + node.LabelCap))
            {
                node.SetOpen(openMask, !node.IsOpen(openMask));
            }
        }
    }
}

namespace Verse.Sound
{
    /// <summary>
    /// No sound is played.
    /// </summary>
    public static class SoundStarter
    {
        public static void PlayOneShotOnCamera(this SoundDef soundDef, Map onlyThisMap = null)
        {
        }
    }
}
