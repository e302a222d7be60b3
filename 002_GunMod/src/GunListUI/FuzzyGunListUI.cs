/*
 * Draws a scrollable tree of weapon categories and weapon defs for editing a FuzzyGunList, with
 * two bulk buttons above it. DoGunListConfigWindow builds a Listing_TreeFuzzyGunList and starts it
 * at the Weapons category node. DoCategory and DoCategoryChildren then recurse through the
 * category tree, and DoThingDef draws one row per weapon. Clicking a row toggles allowance in
 * gunList and sets anyChanges through its ref parameter. The hovered weapon is handed back through
 * inFocus so that its row is drawn taller. The scroll content height is kept in a static field
 * from one call to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;
using Verse.Sound;
using RimWorld;

namespace GunMod.GunListUI
{
    public static class FuzzyGunListUI
    {
        /// <summary>
        /// Content height measured on an earlier call, because the scroll view has to be opened
        /// before the listing measures itself in this frame; the field is static, so every caller
        /// of this class shares it.
        /// </summary>
        private static float viewHeight;

        /// <returns>The essential height required to fit all options on the screen.</returns>
        public static float DoGunListConfigWindow(Rect rect, ref Vector2 scrollPosition, ref bool anyChanges, FuzzyGunList gunList, IEnumerable<ThingDef> parentList, ref ThingDef inFocus, int openMask = 1)
        {
            Widgets.DrawMenuSection(rect);
            Text.Font = GameFont.Tiny;

            // drawing buttons to reverse and reject
            float buttonsWidth = rect.width - 2;
            Rect buttonRect = new Rect(rect.x + 1, rect.y + 1, buttonsWidth / 2, 24);
            // Clear all first re-allows every def in parentList and then disallows them with
            // SkipNonRemovable rather than ForceRemove; a false result shows a rejection message,
            // and anyChanges is set either way.
            if (Widgets.ButtonText(buttonRect, "ClearAll".Translate().ToString(), true, true, true))
            {
                gunList.SetAllowAll(parentList);
                if (!gunList.SetDisallowAll(parentList, WeaponTagRemoveMode.SkipNonRemovable))
                    Messages.Message("RF_WeaponTag_Message".Translate().ToString(), MessageTypeDefOf.RejectInput, true);
                anyChanges = true;
            }
            buttonRect = new Rect(buttonRect.xMax + 1, buttonRect.y, buttonsWidth / 2, 24);
            if (Widgets.ButtonText(buttonRect, "AllowAll".Translate().ToString(), true, true, true))
            {
                gunList.SetAllowAll(parentList);
                anyChanges = true;
            }
            Text.Font = GameFont.Small;

            // drawing list
            rect.yMin = buttonRect.yMax;
            // The content is 16 pixels narrower than the outer rect to leave room for the vertical
            // scroll bar, and its height is the value measured earlier.
            Rect viewRect = new Rect(0, 0, rect.width - 16, viewHeight);
            Widgets.BeginScrollView(rect, ref scrollPosition, viewRect, true);
            // The listing gets a 9999 by 9999 area so it never clips rows; the scroll view bounds
            // what is visible, and the column width is narrowed right after Begin.
            Rect listingRect = new Rect(0, 0, 9999, 9999);
            Listing_TreeFuzzyGunList listing = new Listing_TreeFuzzyGunList(listingRect, gunList, parentList);
            listing.Begin(listingRect);
            listing.ColumnWidth = (rect.width - 24);
            TreeNode_ThingCategory root = DefDatabase<ThingCategoryDef>.GetNamed("Weapons", true).treeNode;     // Getting the root node for the ThingCategoryDef tree
            listing.DoCategoryChildren(root, 0, ref anyChanges, openMask, ref inFocus);  // Drawing the gunList
            listing.End();

            // getting values to see if scroll bar should be active.
            if (Event.current.type == EventType.Layout || viewHeight == 0)
            {
                // Measured only during the Layout event, or before any height is known, so the
                // next frame scrolls over the rows actually drawn; the padding is 32 with no
                // focused row and 12 with one, since DoThingDef already draws a focused row 32
                // high.
                viewHeight = listing.CurHeight + (inFocus == null ? 32 : 12);
            }

            Widgets.EndScrollView();
            // The caller gets the listing's own height, without the padding added to viewHeight.
            return listing.CurHeight;
        }
    }   // Class FuzzyGunListUI

    /// <summary>
    /// Tree listing whose rows are clickable: a click toggles allowance in gunList, and the state
    /// is shown by text colour rather than by a checkbox.
    /// </summary>
    public class Listing_TreeFuzzyGunList : Listing_Tree
    {
        private FuzzyGunList gunList;
        private IEnumerable<ThingDef> parentList;

        // Constructor: sets correct default values
        public Listing_TreeFuzzyGunList(Rect rect, FuzzyGunList gunList, IEnumerable<ThingDef> parentList) : base()
        {
            this.gunList = gunList;
            this.parentList = parentList;
        }

        // recursively draws all category nodes and thingDefs.
        public void DoCategoryChildren(TreeNode_ThingCategory node, int indentLevel, ref bool anyChanges, int openMask, ref ThingDef inFocus)
        {
            // draw all the child categories by alphebetical order.
            foreach (var subNode in node.ChildCategoryNodes.Where(x => x.catDef.DescendantThingDefs.Intersect(parentList).Any()).OrderBy(c => c.catDef.label))
            {
                // A child category is listed only if at least one of its descendant defs is in
                // parentList, so empty branches are hidden; subcategories come before this
                // category's own defs.
                this.DoCategory(subNode, indentLevel, ref anyChanges, openMask, ref inFocus);
            }
            // draw all the defs in this category by alphabetical order.
            foreach (ThingDef td in node.catDef.childThingDefs.OrderBy(n => n.label))
            {
                // With a null parentList every def directly in this category is drawn; otherwise
                // only those in parentList.
                if (parentList == null || parentList.Contains(td))
                {
                    this.DoThingDef(td, indentLevel, ref anyChanges, ref inFocus);
                }
            }
        }

        public void DoCategory(TreeNode_ThingCategory node, int indentLevel, ref bool anyChanges, int openMask, ref ThingDef inFocus)
        {
            base.OpenCloseWidget(node, indentLevel, openMask);
            CatPreviousProperties previousProperties = CatPropertyCaching.GetDef(node.catDef);

            // pull and inheritance, or push, or toggle.
            bool active = gunList.AllowanceStateOf(node.catDef) == MultiCheckboxState.Off;
            // active is true only when the category is fully off, so a click allows it; from a
            // partial or fully on state a click disallows it. The row starts half a spacing above
            // curY and 18 pixels past the indent position.
            Rect rowRect = new Rect(0, curY - verticalSpacing / 2, base.ColumnWidth, lineHeight + verticalSpacing);
            rowRect.xMin = (base.XAtIndentLevel(indentLevel) + 18f);
            Widgets.DrawHighlightIfMouseover(rowRect);
            if (Mouse.IsOver(rowRect))
            {
                GUI.DrawTexture(rowRect, TexUI.HighlightTex);
                if (Widgets.ButtonInvisible(rowRect))
                {
                    gunList.SetAllow(node.catDef, this.parentList, active, WeaponTagRemoveMode.ForceRemove);
                    anyChanges = true;
                    if (active)
                        SoundDefOf.Checkbox_TurnedOn.PlayOneShotOnCamera();
                    else
                        SoundDefOf.Checkbox_TurnedOff.PlayOneShotOnCamera();
                }
            }

            // set GUI color to inactive if check box is marked off
            Color originalColor = GUI.color;
            Color originalContentColor = GUI.contentColor;
            // An off category is drawn in the inactive colour; the previous colours are restored
            // after the label.
            if (active)
            {
                GUI.color = Dialog_GunList.InactiveColor;
                GUI.contentColor = Dialog_GunList.InactiveColor;
            }
            // drawing tip region, text anchor, and rects
            TooltipHandler.TipRegion(rowRect, "[" + previousProperties.modName + "]: " + node.LabelCap);
            // The label is cut to LabelWidth and grown 5 pixels above and below so the middle-left
            // text sits centred on a band taller than the line; it shows gunList.catCount over
            // FuzzyGunList.catCountCache, e.g. "Rifles (3/5)".
            rowRect.width = base.LabelWidth;
            Text.Anchor = TextAnchor.MiddleLeft;
            rowRect.yMax += 5;
            rowRect.yMin -= 5;
            // drawing label
            Widgets.Label(rowRect, node.LabelCap + " (" + gunList.catCount[node.catDef] + "/" + FuzzyGunList.catCountCache[node.catDef] + ")");
            // Text.Anchor is global, so it goes back to UpperLeft before anything else draws.
            Text.Anchor = TextAnchor.UpperLeft;
            // resetting GUI color
            if (active)
            {
                GUI.color = originalColor;
                GUI.contentColor = originalContentColor;
            }
            base.EndLine();

            // if category is opened per above method, draw all child categories and thingdefs.
            if (node.IsOpen(openMask))
            {
                // Children are drawn one indent level deeper, so the tree is walked depth-first in
                // drawing order.
                DoCategoryChildren(node, (indentLevel + 1), ref anyChanges, openMask, ref inFocus);
            }
        }   // method DoCategory

        /// <summary>
        /// The row height depends on focus, so this method advances curY itself at the end instead
        /// of calling EndLine.
        /// </summary>
        private void DoThingDef(ThingDef def, int nestLevel, ref bool anyChanges, ref ThingDef inFocusRef)
        {
            DefPreviousProperties previousProperties = DefPropertyCaching.GetDef(def);

            string tooltip = string.Concat(
                "[" + previousProperties.modName + "]: ",
                def.weaponTags.NullOrEmpty() ? "" : string.Join(", ", def.weaponTags.ToArray()));

            // The height is read before this frame's hover check, so a newly hovered row only
            // grows on the next frame.
            float rowHeight = (def == inFocusRef) ? 32 : lineHeight;
            Rect rect = new Rect(0, curY - verticalSpacing / 2, base.ColumnWidth, rowHeight + verticalSpacing);
            bool active = gunList.Allows(def);

            if (Mouse.IsOver(rect))
            {
                GUI.DrawTexture(rect, TexUI.HighlightTex);
                // The hovered weapon becomes the focused one and its row grows to 32; when the
                // mouse leaves, focus is released and the row is drawn at lineHeight.
                inFocusRef = def;
                if (Widgets.ButtonInvisible(rect))
                {
                    active = !active;
                    gunList.SetAllow(def, active, WeaponTagRemoveMode.ForceRemove);
                    anyChanges = true;
                    if (active)
                        SoundDefOf.Checkbox_TurnedOn.PlayOneShotOnCamera();
                    else
                        SoundDefOf.Checkbox_TurnedOff.PlayOneShotOnCamera();
                }
            }
            else if (def == inFocusRef)
            {
                inFocusRef = null;
                rowHeight = lineHeight;
            }

            // drawing text
            Color originalContentColor = GUI.contentColor;
            if (!active)
            {
                // A disallowed weapon is drawn red when any of its weapon tags is in MissingTags,
                // and in the inactive colour otherwise.
                if (!def.weaponTags.NullOrEmpty() && def.weaponTags.Any(x => WeaponTagCaching.MissingTags.Contains(x)))
                {
                    GUI.contentColor = Color.red;
                }
                else
                {
                    GUI.contentColor = Dialog_GunList.InactiveColor;
                }
            }

            float left = (base.XAtIndentLevel(nestLevel) + 18f);
            // The icon is a square as tall as the row, 32 pixels when focused; the label starts 10
            // pixels past the icon's space whether or not an icon was drawn.
            Rect icon = new Rect(left, curY, rowHeight, rowHeight);
            if (def.DrawMatSingle != null && def.DrawMatSingle.mainTexture != null)
            {
                Widgets.ThingIcon(icon, def);
            }
            left = (icon.xMax + 10f);
            Rect labelRect = new Rect(0, curY, base.ColumnWidth, rowHeight);
            labelRect.xMin = left;
            TooltipHandler.TipRegion(labelRect, tooltip);
            // swap label to left aligned list
            Text.Anchor = TextAnchor.MiddleLeft;
            labelRect.width = base.LabelWidth;
            labelRect.yMax += 5;
            labelRect.yMin -= 5;
            // Drawing text label
            Widgets.Label(labelRect, def.LabelCap);
            Text.Anchor = TextAnchor.UpperLeft;
            if (!active)
            {
                GUI.contentColor = originalContentColor;
            }

            // A focused row moves curY by 32 plus verticalSpacing, any other row by lineHeight
            // plus verticalSpacing.
            curY += rowHeight + verticalSpacing;
        } // method DoThingDef
    } // class Listing_TreeFuzzyGunList
}
