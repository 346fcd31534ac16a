/*
 * Matches a 2×2 or 3×3 crafting grid against a list of shaped recipes. Both the stored recipe and
 * the incoming grid are pushed to the top-left by ShiftItemsTopLeft, so a shape can match wherever
 * it sits in the grid. GetCraftingOutput spreads a 4-slot grid into a 3×3 layout and returns the
 * output of the first recipe that matches, or (null, 0). Initialize fetches items through
 * ItemManager, so it depends on ItemManager having been initialized first.
 */
using System;
using System.Collections.Generic;
using VoxelGame.Entities;

namespace VoxelGame.Items
{
    public static class Crafting
    {
        private class CraftingRecipe
        {
            public int GridSize;
            public BaseItem Output;
            public byte OutputCount;

            //2x2 or 3x3
            private BaseItem[] _craftingRecipe;

            /// <summary>
            /// GridSize comes from the array length: 4 gives 2 and 9 gives 3, while any other
            /// length leaves it at 0.
            /// </summary>
            public CraftingRecipe(BaseItem[] items, BaseItem output, byte count)
            {
                if (items.Length == 4)
                {
                    GridSize = 2;
                }
                else if (items.Length == 9)
                {
                    GridSize = 3;
                }

                _craftingRecipe = ShiftItemsTopLeft(items, GridSize);
                Output = output;
                OutputCount = count;
            }

            /// <summary>
            /// Items are compared by reference, and every cell of the 3×3 input must match,
            /// including the empty ones.
            /// </summary>
            public bool IsValid(BaseItem[] items)
            {
                if (items.Length < _craftingRecipe.Length) return false;

                for (int i = 0; i < items.Length; i++)
                {
                    //Assume 2x2
                    if (GridSize == 2)
                    {
                        // For a 2×2 recipe, i - i/3 maps the 3×3 cells 0, 1, 3, 4 to recipe cells
                        // 0, 1, 2, 3, so cell 4 (row 1, column 1) reads recipe cell 3; column 2
                        // and the cells from 5 upward must be null.
                        BaseItem itemToCheck = i % 3 == 2 || i >= 5 ? null : _craftingRecipe[i - i / 3];
                        if (items[i] != itemToCheck) return false; //If we're checking a position that isn't in our range, we need to test for null, else compare items
                    }
                    else
                    {
                        if (items[i] != _craftingRecipe[i]) return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Recipes are checked in insertion order, and the first match wins.
        /// </summary>
        private static readonly List<CraftingRecipe> _craftingRecipes = new ();

        public static void Initialize()
        {
            //Oak log -> Oak Planks
            AddCraftingRecipe(new CraftingRecipe(new BaseItem[4] { ItemManager.GetItemByID(ItemId.OakWoodLog), null, null, null }, ItemManager.GetItemByID(ItemId.OakWoodPlanks), 4));

            //2x Oak Planks -> Stick
            AddCraftingRecipe(new CraftingRecipe(new BaseItem[4] { ItemManager.GetItemByID(ItemId.OakWoodPlanks), null, ItemManager.GetItemByID(ItemId.OakWoodPlanks), null }, ItemManager.GetItemByID(ItemId.Stick), 4));

            //4x Oak Planks -> Crafting Table
            AddCraftingRecipe(new CraftingRecipe(new BaseItem[4] { ItemManager.GetItemByID(ItemId.OakWoodPlanks), ItemManager.GetItemByID(ItemId.OakWoodPlanks), ItemManager.GetItemByID(ItemId.OakWoodPlanks), ItemManager.GetItemByID(ItemId.OakWoodPlanks) }, ItemManager.GetItemByID(ItemId.CraftingTable), 1));
        }

        public static (BaseItem, byte) GetCraftingOutput(EntityInventory.Slot[] slots)
        {
            BaseItem[] items = new BaseItem[9];

            if (slots.Length == 4)
            {
                for (int i = 0; i < 9; i++)
                {
                    // Uses the same mapping as IsValid: 2×2 slot k lands in 3×3 cell 0, 1, 3 or 4,
                    // and the rest stay null.
                    items[i] = i % 3 == 2 || i >= 5 ? null : slots[i-(i/3)].Item;
                }
            }
            else
            {
                for (int i = 0; i < 9; i++)
                {
                    items[i] = slots[i].Item;
                }
            }

            BaseItem[] shiftedItems = ShiftItemsTopLeft(items, 3);

            for (int i = 0; i < _craftingRecipes.Count; i++)
            {
                if (_craftingRecipes[i].IsValid(shiftedItems))
                {
                    return new(_craftingRecipes[i].Output, _craftingRecipes[i].OutputCount);
                }
            }

            return new(null, 0);
        }

        /// <summary>
        /// Works on a copy. It counts leading nulls in row-major order, and each full gridSize of
        /// them is an empty top row to shift out. It then does the same in column-major order for
        /// empty left columns. Example 3×3 with one item X at cell 4: there are 4 leading nulls, so
        /// rowShift is 1 and X moves to cell 1. The column scan then finds 3 nulls before X, so
        /// colShift is 1 and X ends at cell 0.
        /// </summary>
        public static BaseItem[] ShiftItemsTopLeft(BaseItem[] data, int gridSize)
        {
            BaseItem[] result = new BaseItem[data.Length];

            Array.Copy(data, 0, result, 0, data.Length);

            int rowsEmpty = 0;
            
            for (int i = 0; i < result.Length; i++)
            {
                if (result[i] != null) break;

                rowsEmpty++;
            }

            if (rowsEmpty >= gridSize)
            {
                int rowShift = rowsEmpty / gridSize;

                for (int i = 0; i < result.Length - (gridSize * rowShift); i++)
                {
                    result[i] = result[i + (gridSize * rowShift)];

                    result[i + (gridSize * rowShift)] = null;
                }
            }

            rowsEmpty = 0;

            for (int i = 0; i < result.Length; i++)
            {
                // The index (i / gridSize) + (i % gridSize) * gridSize walks the grid column by
                // column: for a 3×3 grid it visits 0, 3, 6, 1, 4, 7, and so on.
                if (result[(i / gridSize) + ((i % gridSize) * gridSize)] != null) break;

                rowsEmpty++;
            }

            if (rowsEmpty >= gridSize)
            {
                int colShift = rowsEmpty / gridSize;

                for (int i = 0; i < result.Length - (gridSize * colShift); i++)
                {
                    // Each cell takes the value colShift places to its right and clears the
                    // source, visiting cells column by column.
                    result[(i / gridSize) + ((i % gridSize) * gridSize)] = result[(i / gridSize) + ((i % gridSize) * gridSize) + colShift];

                    result[(i / gridSize) + ((i % gridSize) * gridSize) + colShift] = null;
                }
            }

            return result;
        }

        private static void AddCraftingRecipe(CraftingRecipe craftingRecipe)
        {
            _craftingRecipes.Add(craftingRecipe);
        }
    }
}
