/*
 * Sets nestDepth on every descendant node, one deeper per level; called with 1, children get 1 and
 * grandchildren 2, while the starting node is untouched.
 */
using RimWorld;
using Verse;

namespace GunMod
{
    public static class ThingCategoryNodeDatabase_Extension
    {
        public static void SetNestLevelRecursive(this TreeNode_ThingCategory node, int nestDepth)
        {
            foreach (ThingCategoryDef current in node.catDef.childCategories)
            {
                current.treeNode.nestDepth = nestDepth;
                current.treeNode.SetNestLevelRecursive(nestDepth + 1);
            }
        }
    }
}
