/*
 * Draws a label in the Small font with middle-left alignment, then restores the caller's font and
 * anchor; the mouse-over highlight and tooltip appear only when tipText is not empty.
 */
using UnityEngine;
using Verse;

namespace GunMod
{
    public static class UIWrapper
    {
        public static void DoLabel(Rect rect, string label, string tipText = "")
        {
            GameFont font = Text.Font;
            TextAnchor anchor = Text.Anchor;
            Text.Font = GameFont.Small;
            Text.Anchor = TextAnchor.MiddleLeft;
            if (!tipText.NullOrEmpty())
            {
                Widgets.DrawHighlightIfMouseover(rect);
                if (Mouse.IsOver(rect))
                {
                    GUI.DrawTexture(rect, TexUI.HighlightTex);
                }
                TooltipHandler.TipRegion(rect, tipText);
            }
            Widgets.Label(rect, label);
            Text.Anchor = anchor;
            Text.Font = font;
        }
    }
}
