/*
 * Window for the gun list settings: opening it prepares menu state and caches, drawing hands the
 * list to the list UI and adds a red warning about missing weapon tags, and closing applies the
 * pending changes.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Verse;
using GunMod.GunListUI;

namespace GunMod
{
    public class Dialog_GunList : Window
    {
        public override Vector2 InitialSize => new Vector2(650, 700);

        private static readonly FieldInfo InactiveColorInfo = typeof(Widgets).GetField("InactiveColor", BindingFlags.Static | BindingFlags.NonPublic);

        public static Color InactiveColor = default(Color);

        public override void PreOpen()
        {
            base.PreOpen();
            // The first open runs the full setup; later opens only reapply the categorization
            // setting.
            if (!GunModMenu.fullyInitialized)
            {
                GunModMenu.InitializeChanges();
            }
            else
            {
                InjectionManager.ToggleCategorization(GunModMenu.categorize.Value);
            }
            WeaponTagCaching.Initialize(GunModMenu.gunList.Value.inactiveDefs);
            // Widgets.InactiveColor is non-public, so it is read once by reflection and cached
            // while the field still holds default(Color).
            if (InactiveColor == default(Color))
            {
                InactiveColor = (Color)InactiveColorInfo.GetValue(null);
            }
            GunModMenu.inFocus = null;
        }

        public override void PostClose()
        {
            GunModMenu.ApplyChanges();
            GunModMenu.inFocus = null;
        }

        public override void DoWindowContents(Rect inRect)
        {
            int missingTags = WeaponTagCaching.MissingTags.Count();
            float warningHeight = 0;
            string warningText = "";
            if (missingTags != 0)
            {
                // More than one missing tag selects the _Plural key.
                warningText = ("RF_WeaponTag_Warning" + (missingTags > 1 ? "_Plural" : "")).Translate(WeaponTagCaching.MissingTagString()).ToString();
                warningHeight = Text.CalcHeight(warningText, inRect.width);
            }
            // The list area gives up the warning height plus 24 pixels. With inRect y 0, height
            // 600 and a 40-pixel warning, the list is 536 high and the warning is drawn from y 560
            // to 600.
            Rect rect = new Rect(inRect.x, inRect.y, inRect.width, inRect.height - (warningHeight > 0 ? warningHeight + 24 : 0));
            // The font is saved before the list UI runs and restored at the end.
            GameFont font = Text.Font;
            GUI.BeginGroup(rect);
            FuzzyGunListUI.DoGunListConfigWindow(rect.AtZero(), ref GunModMenu.scrollPosition, ref GunModMenu.anyChanges, GunModMenu.gunList.Value, FuzzyGunList.cacheParentList, ref GunModMenu.inFocus);
            GUI.EndGroup();
            if (missingTags != 0)
            {
                Color originalColor = GUI.color;
                GUI.color = Color.red;
                Rect warningRect = new Rect(inRect.x + 10, rect.yMax + 24, inRect.width, warningHeight);
                UIWrapper.DoLabel(warningRect, warningText);
                GUI.color = originalColor;
            }
            Text.Font = font;
        }

        public Dialog_GunList()
        {
            doCloseX = true;
            onlyOneOfTypeAllowed = true;
            absorbInputAroundWindow = true;
            doCloseButton = false;
        }
    }
}
