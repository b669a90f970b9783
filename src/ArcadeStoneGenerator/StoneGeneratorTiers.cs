/*
 * Defines a seven-level upgrade ladder for three branches of a stone generator and what each level
 * costs, then checks and spends those costs against what a player holds. The numeric stat tables
 * feed the per-branch info builders, which choose display text and a requirement list.
 * GetBranchInfo clamps the level and routes by branch. Counting combines the player's inventory
 * with drawer and trophy-vault storage through compat layers. ConsumeRequirements calls
 * CanPlayerAfford first, then drains each requirement from the backpack, the vault, the drawers
 * and finally a native removal, matching items by prefab name with a fallback to the shared name
 * looked up in the object database.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ArcadeStoneGenerator
{
    public static class StoneGeneratorTiers
    {
        /// <summary>
        /// Highest tier of every branch; the stat tables saturate at this level and GetBranchInfo
        /// clamps requested levels to 1..MaxLevel.
        /// </summary>
        public const int MaxLevel = 7;

        // ==========================================
        // Speed Branch Intervals
        // ==========================================
        public static float GetSpeedInterval(int level)
        {
            // Seconds between production cycles, so lower is faster. Levels above MaxLevel get the
            // top-tier 1 second, and anything below 1 (including 0 and negatives) falls back to
            // the base 20 seconds, so bad input never throws.
            switch (level)
            {
                case 1: return 20.0f; // 1 / 20s
                case 2: return 14.0f; // 1 / 14s
                case 3: return 9.0f;  // 1 / 9s
                case 4: return 5.5f;  // 1 / 5.5s
                case 5: return 3.5f;  // 1 / 3.5s
                case 6: return 2.0f;  // 1 / 2s
                case 7: return 1.0f;  // 1 / 1s
                default: return level > MaxLevel ? 1.0f : 20.0f;
            }
        }

        // ==========================================
        // Storage Capacity Tiers
        // ==========================================
        public static int GetCapacityStorage(int level)
        {
            // Maximum number of stones the generator can hold; out-of-range levels saturate the
            // same way as speed, with above 7 giving 10000 and 0 or negative giving 100.
            switch (level)
            {
                case 1: return 100;
                case 2: return 250;
                case 3: return 600;
                case 4: return 1200;
                case 5: return 2500;
                case 6: return 5000;
                case 7: return 10000;
                default: return level > MaxLevel ? 10000 : 100;
            }
        }

        // ==========================================
        // Yield Per Cycle Tiers
        // ==========================================
        public static int GetYieldPerCycle(int level)
        {
            // Stones produced per cycle; as with the other tables, levels above 7 return 20 and
            // levels below 1 return 1.
            switch (level)
            {
                case 1: return 1;
                case 2: return 2;
                case 3: return 3;
                case 4: return 5;
                case 5: return 8;
                case 6: return 12;
                case 7: return 20;
                default: return level > MaxLevel ? 20 : 1;
            }
        }

        // ==========================================
        // TierInfo Requirement Mappings
        // ==========================================
        public static BranchTierInfo GetBranchInfo(UpgradeBranch branch, int level)
        {
            // Enforce clamping to valid range 1-7
            level = Mathf.Clamp(level, 1, MaxLevel);

            // An unrecognised branch value falls to the Speed level 1 entry rather than throwing,
            // so callers always receive an info object.
            switch (branch)
            {
                case UpgradeBranch.Speed:
                    return GetSpeedInfo(level);
                case UpgradeBranch.Capacity:
                    return GetCapacityInfo(level);
                case UpgradeBranch.Yield:
                    return GetYieldInfo(level);
                default:
                    return GetSpeedInfo(1);
            }
        }

        /// <summary>
        /// Builds the Speed tier card, with its stats text derived from GetSpeedInterval; levels 2
        /// to 7 each require one boss trophy, two materials and Stone. The 0.# format drops a
        /// trailing zero, so level 1 shows "1 / 20s" and level 4 shows "1 / 5.5s".
        /// </summary>
        private static BranchTierInfo GetSpeedInfo(int level)
        {
            float interval = GetSpeedInterval(level);
            string stats = $"1 / {interval:0.#}s";

            switch (level)
            {
                // Level 1 is the starting tier and has an empty requirement list; CanPlayerAfford
                // treats an empty list as affordable, and ConsumeRequirements then removes
                // nothing.
                case 1: // MK I - Base
                    return new BranchTierInfo(UpgradeBranch.Speed, 1, "RUSTIC CYCLE", "Earthen meadow spring seepage", stats,
                        new List<TierRequirement>());
                case 2: // MK II
                    return new BranchTierInfo(UpgradeBranch.Speed, 2, "COPPER LEYLINE HARMONIC", "Copper veins channel subterranean currents", stats,
                        new List<TierRequirement>
                {
                    new TierRequirement("TrophyEikthyr", "Eikthyr Trophy", 1),
                    new TierRequirement("Copper", "Copper", 20),
                    new TierRequirement("Flint", "Flint", 15),
                    new TierRequirement("Stone", "Stone", 150)
                });
                case 3: // MK III
                    return new BranchTierInfo(UpgradeBranch.Speed, 3, "IRON HYDRO-PULSE", "High-pressure swamp leyline extraction chamber", stats,
                        new List<TierRequirement>
                {
                    new TierRequirement("TrophyTheElder", "The Elder Trophy", 1),
                    new TierRequirement("Iron", "Iron", 25),
                    new TierRequirement("SurtlingCore", "Surtling Core", 5),
                    new TierRequirement("Stone", "Stone", 350)
                });
                case 4: // MK IV
                    return new BranchTierInfo(UpgradeBranch.Speed, 4, "SILVER RESONANCE CORE", "Mountain frequency oscillating at glacial speeds", stats,
                        new List<TierRequirement>
                {
                    new TierRequirement("TrophyBonemass", "Bonemass Trophy", 1),
                    new TierRequirement("Silver", "Silver", 30),
                    new TierRequirement("Obsidian", "Obsidian", 20),
                    new TierRequirement("Stone", "Stone", 750)
                });
                case 5: // MK V
                    return new BranchTierInfo(UpgradeBranch.Speed, 5, "BLACKMETAL VORTEX", "Plains wind vortex channeling kinetic earth force", stats,
                        new List<TierRequirement>
                {
                    new TierRequirement("TrophyDragonQueen", "Moder Trophy", 1),
                    new TierRequirement("BlackMetal", "Black Metal", 30),
                    new TierRequirement("Needle", "Needle", 10),
                    new TierRequirement("Stone", "Stone", 1500)
                });
                case 6: // MK VI
                    return new BranchTierInfo(UpgradeBranch.Speed, 6, "EITR-CHARGED CONDUIT", "Mistlands magic accelerates molecular fracturing", stats,
                        new List<TierRequirement>
                {
                    new TierRequirement("TrophyGoblinKing", "Yagluth Trophy", 1),
                    new TierRequirement("Eitr", "Refined Eitr", 15),
                    new TierRequirement("BlackMarble", "Black Marble", 30),
                    new TierRequirement("Stone", "Stone", 3000)
                });
                case 7: // MK VII
                    return new BranchTierInfo(UpgradeBranch.Speed, 7, "VOLCANIC APEX SURGE", "Ashlands molten mantle driving continuous eruption", stats,
                        new List<TierRequirement>
                {
                    new TierRequirement("TrophySeekerQueen", "The Queen Trophy", 1),
                    new TierRequirement("FlametalNew", "Flametal", 20),
                    new TierRequirement("CharredBone", "Charred Bone", 15),
                    new TierRequirement("Stone", "Stone", 5000)
                });
                default:
                    // Only reachable when this builder is called directly with a level outside
                    // 1..7, because GetBranchInfo clamps first; the recursion ends because level 1
                    // has its own case.
                    return GetSpeedInfo(1);
            }
        }

        /// <summary>
        /// Builds the Capacity tier card; N0 formats the storage with group separators and no
        /// decimals, so 10000 becomes "10,000 stones" under a culture that uses commas. Unlike the
        /// Speed and Yield branches, its lists contain no trophy requirement.
        /// </summary>
        private static BranchTierInfo GetCapacityInfo(int level)
        {
            int storage = GetCapacityStorage(level);
            string stats = $"{storage:N0} stones";

            switch (level)
            {
                case 1: // MK I - Base
                    return new BranchTierInfo(UpgradeBranch.Capacity, 1, "EARTHEN BASIN", "Basic open stone collection pit", stats,
                        new List<TierRequirement>());
                case 2: // MK II
                    return new BranchTierInfo(UpgradeBranch.Capacity, 2, "BRONZE-BRACED RESERVOIR", "Interlocked timber and bronze reinforced lining", stats,
                        new List<TierRequirement>
                {
                    new TierRequirement("Bronze", "Bronze", 15),
                    new TierRequirement("Coal", "Coal", 30),
                    new TierRequirement("Wood", "Wood", 50),
                    new TierRequirement("Stone", "Stone", 150)
                });
                case 3: // MK III
                    return new BranchTierInfo(UpgradeBranch.Capacity, 3, "IRONBOUND VAULT", "Heavy forged iron bands seal deep drainage", stats,
                        new List<TierRequirement>
                {
                    new TierRequirement("Iron", "Iron", 20),
                    new TierRequirement("ElderBark", "Ancient Bark", 30),
                    new TierRequirement("Chain", "Chain", 3),
                    new TierRequirement("Stone", "Stone", 350)
                });
                case 4: // MK IV
                    return new BranchTierInfo(UpgradeBranch.Capacity, 4, "GLACIAL SILO", "Permafrost-hardened crystalline cavern", stats,
                        new List<TierRequirement>
                {
                    new TierRequirement("Silver", "Silver", 25),
                    new TierRequirement("FreezeGland", "Freeze Gland", 10),
                    new TierRequirement("Crystal", "Crystal", 10),
                    new TierRequirement("Stone", "Stone", 750)
                });
                case 5: // MK V
                    return new BranchTierInfo(UpgradeBranch.Capacity, 5, "BLACKMETAL FORTRESS SILO", "Reinforced dark alloy pressure bulkhead", stats,
                        new List<TierRequirement>
                {
                    new TierRequirement("BlackMetal", "Black Metal", 30),
                    new TierRequirement("Tar", "Tar", 20),
                    new TierRequirement("FineWood", "Fine Wood", 40),
                    new TierRequirement("Stone", "Stone", 1500)
                });
                case 6: // MK VI
                    return new BranchTierInfo(UpgradeBranch.Capacity, 6, "BLACK MARBLE LABYRINTH", "Dimensional cache carved from ancient dvergr stone", stats,
                        new List<TierRequirement>
                {
                    new TierRequirement("BlackMarble", "Black Marble", 50),
                    new TierRequirement("YggdrasilWood", "Yggdrasil Wood", 30),
                    new TierRequirement("Carapace", "Carapace", 20),
                    new TierRequirement("Stone", "Stone", 3000)
                });
                case 7: // MK VII
                    return new BranchTierInfo(UpgradeBranch.Capacity, 7, "GRAUSTEN COLOSSEUM CITADEL", "Ashlands basalt megalith with bottomless spatial abyss", stats,
                        new List<TierRequirement>
                {
                    new TierRequirement("Grausten", "Grausten", 100),
                    new TierRequirement("FlametalNew", "Flametal", 25),
                    new TierRequirement("MorgenSinew", "Morgen Sinew", 5),
                    new TierRequirement("Stone", "Stone", 5000)
                });
                default:
                    // Same guard as the Speed builder: only hit for a level outside 1..7, and it
                    // resolves to the base tier that costs nothing.
                    return GetCapacityInfo(1);
            }
        }

        /// <summary>
        /// Builds the Yield tier card with stats text such as "8 / cycle"; levels 2 to 7 each
        /// require one trophy, two materials and Stone, with the Stone cost rising from 200 to
        /// 6000.
        /// </summary>
        private static BranchTierInfo GetYieldInfo(int level)
        {
            int yieldCount = GetYieldPerCycle(level);
            string stats = $"{yieldCount} / cycle";

            switch (level)
            {
                case 1: // MK I - Base
                    return new BranchTierInfo(UpgradeBranch.Yield, 1, "SOLO CRACKING", "Single fracture point draws solitary stones", stats,
                        new List<TierRequirement>());
                case 2: // MK II
                    return new BranchTierInfo(UpgradeBranch.Yield, 2, "DUAL CHISEL FISSURE", "Twin bronze resonance wedges split two rocks at once", stats,
                        new List<TierRequirement>
                {
                    new TierRequirement("TrophyEikthyr", "Eikthyr Trophy", 1),
                    new TierRequirement("Bronze", "Bronze", 20),
                    new TierRequirement("Tin", "Tin", 20),
                    new TierRequirement("Stone", "Stone", 200)
                });
                case 3: // MK III
                    return new BranchTierInfo(UpgradeBranch.Yield, 3, "TRIPLE ROOT SHATTER", "Ancient roots and swamp acid cleave three boulders simultaneously", stats,
                        new List<TierRequirement>
                {
                    new TierRequirement("TrophyTheElder", "The Elder Trophy", 1),
                    new TierRequirement("Iron", "Iron", 30),
                    new TierRequirement("Guck", "Guck", 10),
                    new TierRequirement("Stone", "Stone", 450)
                });
                case 4: // MK IV
                    return new BranchTierInfo(UpgradeBranch.Yield, 4, "QUINT FROSTBLAST", "Silver vibrations shatter mineral veins into 5 chunks", stats,
                        new List<TierRequirement>
                {
                    new TierRequirement("TrophyBonemass", "Bonemass Trophy", 1),
                    new TierRequirement("Silver", "Silver", 35),
                    new TierRequirement("WolfFang", "Wolf Fang", 15),
                    new TierRequirement("Stone", "Stone", 900)
                });
                case 5: // MK V
                    return new BranchTierInfo(UpgradeBranch.Yield, 5, "OCTA-GEODE ERUPTION", "Plains leyline overload yields 8 prime stones per strike", stats,
                        new List<TierRequirement>
                {
                    new TierRequirement("TrophyDragonQueen", "Moder Trophy", 1),
                    new TierRequirement("BlackMetal", "Black Metal", 35),
                    new TierRequirement("Flax", "Flax", 25),
                    new TierRequirement("Stone", "Stone", 1800)
                });
                case 6: // MK VI
                    return new BranchTierInfo(UpgradeBranch.Yield, 6, "DOZEN EITR DISRUPTION", "Pure magic implosion generates 12 stones each cycle", stats,
                        new List<TierRequirement>
                {
                    new TierRequirement("TrophyGoblinKing", "Yagluth Trophy", 1),
                    new TierRequirement("Eitr", "Refined Eitr", 20),
                    new TierRequirement("Sap", "Sap", 20),
                    new TierRequirement("Stone", "Stone", 3500)
                });
                case 7: // MK VII
                    return new BranchTierInfo(UpgradeBranch.Yield, 7, "TITANIC MAGMA QUARRY", "Fader's celestial flame extracts 20 stones in a blazing shower", stats,
                        new List<TierRequirement>
                {
                    new TierRequirement("TrophyFader", "Lord Fader Trophy", 1),
                    new TierRequirement("FlametalNew", "Flametal", 30),
                    new TierRequirement("AskBladder", "Ask Bladder", 5),
                    new TierRequirement("Stone", "Stone", 6000)
                });
                default:
                    // Same out-of-range guard as the other builders; it resolves to the base tier
                    // that costs nothing.
                    return GetYieldInfo(1);
            }
        }

        // ==========================================
        // Inventory Counting Helpers (Including Remote Drawer Storage)
        // ==========================================
        public static int CountPlayerItemsOnly(Player player, string itemPrefabName)
        {
            // A missing player or inventory counts as zero rather than throwing, so callers can
            // add this to other sources without checking.
            if (player == null || player.GetInventory() == null) return 0;

            var inv = player.GetInventory();

            // Step 1: Resolve prefab name string to Shared Data Display name key (e.g., "$item_wood")
            string resolvedName = null;
            // Looks up the item's shared name, which inventory entries can still be matched by
            // when they have no drop prefab. If the object database is not ready or the prefab is
            // unknown, resolvedName stays null and only prefab-name matching applies.
            GameObject prefab = ObjectDB.instance?.GetItemPrefab(itemPrefabName);
            if (prefab != null)
            {
                ItemDrop itemDrop = prefab.GetComponent<ItemDrop>();
                if (itemDrop != null && itemDrop.m_itemData != null && itemDrop.m_itemData.m_shared != null)
                {
                    resolvedName = itemDrop.m_itemData.m_shared.m_name;
                }
            }

            // Step 2: Count raw inventory items
            int totalCount = 0;
            var items = inv.GetAllItems();
            // Each stack is added at most once, because a prefab-name match skips the shared-name
            // test through continue; for example, Stone stacks of 50 and 30 give 80.
            foreach (var item in items)
            {
                if (item == null) continue;

                // Entries with no drop prefab can only be counted by the shared-name match below.
                string dropPrefabName = item.m_dropPrefab != null ? item.m_dropPrefab.name : null;

                // Match original prefab name directly
                if (!string.IsNullOrEmpty(dropPrefabName) &&
                    string.Equals(dropPrefabName, itemPrefabName, StringComparison.OrdinalIgnoreCase))
                {
                    totalCount += item.m_stack;
                    continue;
                }

                // Match resolved shared data name key fallback
                if (!string.IsNullOrEmpty(resolvedName) && item.m_shared != null &&
                    string.Equals(item.m_shared.m_name, resolvedName, StringComparison.OrdinalIgnoreCase))
                {
                    totalCount += item.m_stack;
                }
            }

            // Step 3: Fallback to native inventory count if still zero
            if (totalCount == 0)
            {
                // Runs only when the manual scan found nothing, trying the inventory's own count
                // by shared name and then by the raw prefab name; a nonzero manual total is
                // returned unchanged.
                if (!string.IsNullOrEmpty(resolvedName))
                {
                    totalCount = inv.CountItems(resolvedName, -1, true);
                }

                if (totalCount == 0)
                {
                    totalCount = inv.CountItems(itemPrefabName, -1, true);
                }
            }

            return totalCount;
        }

        public static int CountDrawerItems(string itemPrefabName)
        {
            // Without the drawer integration, drawers add nothing to any total.
            if (!ArcadeDrawersCompat.IsAvailable) return 0;

            // Try prefab name first (e.g. "Wood")
            int count = ArcadeDrawersCompat.GetDrawerItemCount(itemPrefabName);
            // A zero or negative result for the prefab name triggers one retry with the shared
            // name; a positive first result is returned without a second query.
            if (count <= 0)
            {
                // Fallback to resolved shared data name key (e.g. "$item_wood")
                GameObject prefab = ObjectDB.instance?.GetItemPrefab(itemPrefabName);
                if (prefab != null)
                {
                    ItemDrop itemDrop = prefab.GetComponent<ItemDrop>();
                    if (itemDrop != null && itemDrop.m_itemData != null && itemDrop.m_itemData.m_shared != null)
                    {
                        string sharedName = itemDrop.m_itemData.m_shared.m_name;
                        if (!string.IsNullOrEmpty(sharedName))
                        {
                            count = ArcadeDrawersCompat.GetDrawerItemCount(sharedName);
                        }
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Adds the inventory, drawer and trophy-vault counts and reports each part through the out
        /// parameters. For example, 100 Stone in the backpack, 40 in drawers and 0 in the vault
        /// returns 140.
        /// </summary>
        public static int CountTotalAvailableItems(Player player, string itemPrefabName, out int fromInventory, out int fromDrawers, out int fromVault)
        {
            fromInventory = CountPlayerItemsOnly(player, itemPrefabName);
            fromDrawers = CountDrawerItems(itemPrefabName);
            fromVault = ArcadeTrophyVaultCompat.GetTrophyCount(itemPrefabName);

            // As with drawers, the vault is asked by prefab name first and by shared name only
            // when that gives zero or less.
            if (fromVault <= 0)
            {
                GameObject prefab = ObjectDB.instance?.GetItemPrefab(itemPrefabName);
                if (prefab != null)
                {
                    ItemDrop itemDrop = prefab.GetComponent<ItemDrop>();
                    if (itemDrop != null && itemDrop.m_itemData != null && itemDrop.m_itemData.m_shared != null)
                    {
                        string sharedName = itemDrop.m_itemData.m_shared.m_name;
                        if (!string.IsNullOrEmpty(sharedName))
                        {
                            fromVault = ArcadeTrophyVaultCompat.GetTrophyCount(sharedName);
                        }
                    }
                }
            }

            return fromInventory + fromDrawers + fromVault;
        }

        /// <summary>
        /// Wrapper that discards the per-source breakdown; CanPlayerAfford calls it once for each
        /// requirement.
        /// </summary>
        public static int CountPlayerItems(Player player, string itemPrefabName)
        {
            return CountTotalAvailableItems(player, itemPrefabName, out _, out _, out _);
        }

        public static bool CanPlayerAfford(Player player, BranchTierInfo info)
        {
            // A null player, info or requirement list means not affordable. Each requirement is
            // checked on its own against the combined total, and the first shortfall ends the
            // check.
            if (player == null || info == null || info.Requirements == null) return false;

            foreach (var req in info.Requirements)
            {
                int owned = CountPlayerItems(player, req.ItemPrefabName);
                if (owned < req.Amount)
                {
                    return false;
                }
            }
            return true;
        }

        public static bool ConsumeRequirements(Player player, BranchTierInfo info)
        {
            // Spending starts only after the whole affordability check passes, so a shortfall on
            // any requirement leaves every source untouched.
            if (!CanPlayerAfford(player, info)) return false;

            var inv = player.GetInventory();
            foreach (var req in info.Requirements)
            {
                // Tracks how much of this requirement is still owed while it is drained from each
                // source in turn: backpack, trophy vault, drawers, then native removal.
                int neededRemaining = req.Amount;

                // Resolve display name for fallback matching
                string resolvedName = null;
                // The shared name is resolved here the same way as in counting, so items matched
                // by either name during the check can also be matched for removal.
                GameObject prefab = ObjectDB.instance?.GetItemPrefab(req.ItemPrefabName);
                if (prefab != null)
                {
                    ItemDrop itemDrop = prefab.GetComponent<ItemDrop>();
                    if (itemDrop != null && itemDrop.m_itemData != null && itemDrop.m_itemData.m_shared != null)
                    {
                        resolvedName = itemDrop.m_itemData.m_shared.m_name;
                    }
                }

                if (inv != null)
                {
                    // Step 1: Remove from backpack first
                    var items = inv.GetAllItems();
                    // Walks from the last slot backwards so that removing an emptied stack, if
                    // that shrinks the list, does not shift entries still to be visited; the loop
                    // stops as soon as nothing more is owed.
                    for (int i = items.Count - 1; i >= 0 && neededRemaining > 0; i--)
                    {
                        var item = items[i];
                        if (item == null) continue;

                        bool matches = false;
                        string dropPrefabName = item.m_dropPrefab != null ? item.m_dropPrefab.name : null;

                        if (!string.IsNullOrEmpty(dropPrefabName) &&
                            string.Equals(dropPrefabName, req.ItemPrefabName, StringComparison.OrdinalIgnoreCase))
                        {
                            matches = true;
                        }
                        else if (!string.IsNullOrEmpty(resolvedName) && item.m_shared != null &&
                            string.Equals(item.m_shared.m_name, resolvedName, StringComparison.OrdinalIgnoreCase))
                        {
                            matches = true;
                        }

                        if (matches)
                        {
                            // Takes no more than the slot holds: with 150 Stone owed and a slot of
                            // 50, the slot drops to 0 and is removed, leaving 100 owed for the
                            // next slot.
                            int takeFromSlot = Mathf.Min(item.m_stack, neededRemaining);
                            item.m_stack -= takeFromSlot;
                            neededRemaining -= takeFromSlot;

                            if (item.m_stack <= 0)
                            {
                                inv.RemoveItem(item);
                            }
                        }
                    }
                }

                // Step 2: If still needed, take from Trophy Vault
                if (neededRemaining > 0 && ArcadeTrophyVaultCompat.IsAvailable)
                {
                    // Withdraws by prefab name first, then asks for only the remainder under the
                    // shared name; for example, if 1 trophy is owed and 0 come back by prefab
                    // name, it retries for 1 by shared name.
                    int takenVault = ArcadeTrophyVaultCompat.WithdrawTrophy(req.ItemPrefabName, neededRemaining);
                    if (takenVault < neededRemaining && !string.IsNullOrEmpty(resolvedName))
                    {
                        takenVault += ArcadeTrophyVaultCompat.WithdrawTrophy(resolvedName, neededRemaining - takenVault);
                    }
                    neededRemaining -= takenVault;
                }

                // Step 3: If still needed, take from drawers
                if (neededRemaining > 0 && ArcadeDrawersCompat.IsAvailable)
                {
                    // Drawers are drained after the vault, the reverse of the order in which
                    // CountTotalAvailableItems sums them; the same retry from prefab name to
                    // shared name applies.
                    int takenFromDrawers = ArcadeDrawersCompat.TakeFromDrawers(req.ItemPrefabName, neededRemaining);
                    if (takenFromDrawers < neededRemaining && !string.IsNullOrEmpty(resolvedName))
                    {
                        takenFromDrawers += ArcadeDrawersCompat.TakeFromDrawers(resolvedName, neededRemaining - takenFromDrawers);
                    }
                    neededRemaining -= takenFromDrawers;
                }

                // Last-resort fallback: native removal by shared name
                if (neededRemaining > 0 && inv != null)
                {
                    // Last attempt, through the inventory's own removal, for whatever is still
                    // owed: by shared name when it is known, otherwise by prefab name.
                    if (!string.IsNullOrEmpty(resolvedName))
                    {
                        inv.RemoveItem(resolvedName, neededRemaining, -1, true);
                    }
                    else
                    {
                        inv.RemoveItem(req.ItemPrefabName, neededRemaining, -1, true);
                    }
                }
            }
            return true;
        }
    }
}
