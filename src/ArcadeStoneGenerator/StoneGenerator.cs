/*
 * Runs a buildable stone well that stores stone in its networked object and lets players collect
 * it and upgrade three branches: speed, capacity and yield. Only the owner of the network view
 * changes state. A repeating timer on the owner turns elapsed game time into stone. A non-owner's
 * collect or upgrade goes to the owner by RPC, and the owner broadcasts effects back to every
 * client. On removal the owner drops the stored stone as item stacks. Harmony postfixes register
 * the prefab when the scene and item database start, and keep player and camera input off while
 * the upgrade UI is open.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using HarmonyLib;
using ArcadeStoneGenerator.Visuals;
using ArcadeStoneGenerator.UI;

namespace ArcadeStoneGenerator
{
    /// <summary>
    /// Reads all counts and levels from the network view's ZDO, so every client sees the same
    /// values and they persist with the world.
    /// </summary>
    public class StoneGenerator : MonoBehaviour, Hoverable, Interactable
    {
        private ZNetView m_nview;
        private Piece m_piece;

        /// <summary>
        /// These ZDO keys hold the stored count, the last time generation was credited, and the
        /// three branch levels.
        /// </summary>
        private const string ZdoCountKey    = "ArcadeStoneGen_Count";
        private const string ZdoLastTimeKey = "ArcadeStoneGen_LastTime";
        private const string ZdoSpeedKey    = "ArcadeStoneGen_SpeedLv";
        private const string ZdoCapKey      = "ArcadeStoneGen_CapLv";
        private const string ZdoYieldKey    = "ArcadeStoneGen_YieldLv";

        private void Awake()
        {
            m_nview = GetComponent<ZNetView>();
            m_piece = GetComponent<Piece>();

            // An invalid view registers no RPCs and schedules no generation, so such an instance
            // is inert.
            if(m_nview == null || !m_nview.IsValid())
                return;

            m_nview.Register("RPC_OnCollectStone",   new Action<long>(RPC_OnCollectStone));
            m_nview.Register<int>("RPC_CollectRequest", new Action<long, int>(RPC_CollectRequest));
            m_nview.Register<int, int>("RPC_CollectResult", new Action<long, int, int>(RPC_CollectResult));
            m_nview.Register<int>("RPC_ReturnStone", new Action<long, int>(RPC_ReturnStone));
            m_nview.Register<int, int>("RPC_UpgradeBranch", new Action<long, int, int>(RPC_UpgradeBranch));
            m_nview.Register<int, int>("RPC_OnBranchUpgraded", new Action<long, int, int>(RPC_OnBranchUpgraded));
            // The scene resets the view before it destroys a removed piece, so the stone drops
            // here, while the view is still valid.
            WearNTear wnt = GetComponent<WearNTear>();
            if (wnt != null) wnt.m_onDestroyed += OnDestroy;

            // Generation is checked every 1.5 seconds. The elapsed-time maths in UpdateGeneration
            // makes up for any check that is missed or late.
            InvokeRepeating(nameof(UpdateGeneration), 1.5f, 1.5f);
        }

        private void Start()
        {
            if(m_nview == null || !m_nview.IsValid())
                return;

            UpdateVisuals();
            if(m_nview.IsOwner() && ZNet.instance != null)
            {
                // Seeds the timestamp only once. A later load of a saved well keeps its old time,
                // so stone accrued while the area was unloaded is credited on the next tick.
                long lastTime = m_nview.GetZDO().GetLong(ZdoLastTimeKey, 0L);
                if(lastTime <= 0)
                {
                    m_nview.GetZDO().Set(ZdoLastTimeKey, (long)ZNet.instance.GetTimeSeconds());
                }
            }
        }

        public int GetSpeedLevel()
        {
            // Levels default to 1 and are clamped to 1..MaxLevel, so a missing or out-of-range ZDO
            // value still yields a valid tier.
            if(m_nview == null || !m_nview.IsValid()) return 1;
            return Mathf.Clamp(m_nview.GetZDO().GetInt(ZdoSpeedKey, 1), 1, StoneGeneratorTiers.MaxLevel);
        }

        public int GetCapacityLevel()
        {
            if(m_nview == null || !m_nview.IsValid()) return 1;
            return Mathf.Clamp(m_nview.GetZDO().GetInt(ZdoCapKey, 1), 1, StoneGeneratorTiers.MaxLevel);
        }

        public int GetYieldLevel()
        {
            if(m_nview == null || !m_nview.IsValid()) return 1;
            return Mathf.Clamp(m_nview.GetZDO().GetInt(ZdoYieldKey, 1), 1, StoneGeneratorTiers.MaxLevel);
        }

        public int GetBranchLevel(UpgradeBranch branch)
        {
            switch(branch)
            {
                case UpgradeBranch.Speed: return GetSpeedLevel();
                case UpgradeBranch.Capacity: return GetCapacityLevel();
                case UpgradeBranch.Yield: return GetYieldLevel();
                default: return 1;
            }
        }

        /// <summary>
        /// Ranges from 3 with every branch at level 1 up to three times MaxLevel; UpdateVisuals
        /// scales from this sum.
        /// </summary>
        public int GetTotalLevel()
        {
            return GetSpeedLevel() + GetCapacityLevel() + GetYieldLevel();
        }

        public float GetGenerationInterval()
        {
            return StoneGeneratorTiers.GetSpeedInterval(GetSpeedLevel());
        }

        public int GetMaxStorage()
        {
            return StoneGeneratorTiers.GetCapacityStorage(GetCapacityLevel());
        }

        public int GetGenerationYield()
        {
            return StoneGeneratorTiers.GetYieldPerCycle(GetYieldLevel());
        }

        public int GetCurrentCount()
        {
            if(m_nview == null || !m_nview.IsValid()) return 0;
            return m_nview.GetZDO().GetInt(ZdoCountKey, 0);
        }

        /// <summary>
        /// Only the owner credits stone, so two clients cannot add the same cycles twice.
        /// </summary>
        private void UpdateGeneration()
        {
            if(m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner())
                return;

            if(ZNet.instance == null)
                return;

            float interval = GetGenerationInterval();
            // A floor of half a second keeps the division below from exploding if a tier returns a
            // tiny or zero interval.
            if(interval < 0.5f)
                interval = 0.5f;

            int maxStorage = GetMaxStorage();
            int currentCount = GetCurrentCount();

            long now = (long)ZNet.instance.GetTimeSeconds();
            long lastTime = m_nview.GetZDO().GetLong(ZdoLastTimeKey, 0L);

            if(lastTime <= 0)
            {
                m_nview.GetZDO().Set(ZdoLastTimeKey, now);
                return;
            }

            // While full, the timestamp keeps moving to now, so emptying the well later does not
            // pay out the time spent full.
            if(currentCount >= maxStorage)
            {
                m_nview.GetZDO().Set(ZdoLastTimeKey, now); // Prevent accruing offline while at max
                return;
            }

            long elapsedSeconds = now - lastTime;
            if(elapsedSeconds < (long)interval)
                return;

            // Example: with an interval of 10, lastTime 100 and now 135, 35 seconds have passed,
            // giving 3 cycles. With a yield of 2 that adds 6, capped at max storage.
            int cyclesPassed = (int)(elapsedSeconds / interval);
            if(cyclesPassed <= 0)
                return;

            int yieldPerCycle = GetGenerationYield();
            int generatedAmount = cyclesPassed * yieldPerCycle;
            int newCount = Mathf.Min(currentCount + generatedAmount, maxStorage);

            m_nview.GetZDO().Set(ZdoCountKey, newCount);
            
            // Advances lastTime by whole cycles only, to 130 in the example, so the leftover 5
            // seconds count toward the next cycle.
            long accruedTimeSeconds = (long)(cyclesPassed * interval);
            m_nview.GetZDO().Set(ZdoLastTimeKey, lastTime + accruedTimeSeconds);
        }

        public string GetHoverText()
        {
            if(m_nview == null || !m_nview.IsValid()) return "";

            int current = GetCurrentCount();
            int max = GetMaxStorage();
            int sLv = GetSpeedLevel();
            int cLv = GetCapacityLevel();
            int yLv = GetYieldLevel();

            string statusStr = $"Speed: Lv{sLv} | Cap: Lv{cLv} | Yield: Lv{yLv}";

            string text =
                $"Stone Well [{statusStr}]\n" +
                $"Stone: [{current} / {max}]\n" +
                "[<color=yellow><b>$KEY_Use</b></color>] Collect stone   [<color=yellow><b>LeftShift + $KEY_Use</b></color>] Upgrade";

            // Localize swaps the $KEY_Use tokens for the player's bound key names.
            return Localization.instance.Localize(text);
        }

        public string GetHoverName()
        {
            return "Stone Well";
        }

        public float GetHoverOffset()
        {
            return 0f;
        }

        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            if(hold)
                return false;

            // Shift is read straight from the keyboard, so Shift plus use opens the upgrade UI in
            // place of collecting.
            bool wantUpgradeUI = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);

            if(wantUpgradeUI)
            {
                StoneGeneratorUI.Open(this);
                return true;
            }

            int current = GetCurrentCount();
            if (current <= 0)
            {
                user.Message(MessageHud.MessageType.Center, "The well is empty.");
                return false;
            }

            // A user that is not a Player becomes null here, and CollectStone then does nothing.
            CollectStone(user as Player);
            return true;
        }

        private void CollectStone(Player player)
        {
            if (player == null || m_nview == null || !m_nview.IsValid())
                return;

            int available = GetCurrentCount();
            if (available <= 0)
                return;

            // The owner changes the count directly. Any other client only asks, and the stone
            // arrives later through RPC_CollectResult.
            if (m_nview.IsOwner())
            {
                int canAdd = CalculateMaxStoneCanAdd(player, available);
                if (canAdd <= 0)
                {
                    player.Message(MessageHud.MessageType.Center, "Inventory full or overweight!");
                    return;
                }

                GameObject stonePrefab = ObjectDB.instance?.GetItemPrefab("Stone");
                if (stonePrefab == null)
                    return;

                int added = AddStonesToPlayer(player, stonePrefab, canAdd);
                if (added <= 0)
                {
                    player.Message(MessageHud.MessageType.Center, "Inventory full or overweight!");
                    return;
                }

                int remaining = Mathf.Max(0, available - added);
                // The well keeps only what actually entered the inventory. For example, 80
                // available and 55 added leaves 25.
                m_nview.GetZDO().Set(ZdoCountKey, remaining);
                m_nview.InvokeRPC(ZNetView.Everybody, "RPC_OnCollectStone");
                
                if (remaining > 0)
                {
                    player.Message(MessageHud.MessageType.TopLeft, $"Took {added} stone ({remaining} remaining in well)");
                }
                else
                {
                    player.Message(MessageHud.MessageType.TopLeft, $"Collected all {added} stone!");
                }
            }
            else
            {
                // Send request to owner
                m_nview.InvokeRPC("RPC_CollectRequest", available);
            }
        }

        private int AddStonesToPlayer(Player player, GameObject stonePrefab, int requestedAmount)
        {
            if (player == null || stonePrefab == null || requestedAmount <= 0)
                return 0;

            Inventory inventory = player.GetInventory();
            if (inventory == null)
                return 0;

            ItemDrop itemDrop = stonePrefab.GetComponent<ItemDrop>();
            // Falls back to 50 per stack when the prefab has no item data.
            int maxStackSize = (itemDrop != null && itemDrop.m_itemData != null && itemDrop.m_itemData.m_shared != null)
                ? itemDrop.m_itemData.m_shared.m_maxStackSize
                : 50;

            int addedTotal = 0;
            int remaining = requestedAmount;

            // Adds in stack-sized chunks and stops at the first refusal. For example, 120 with a
            // stack of 50 tries 50, 50, then 20. The return value counts only chunks that were
            // accepted.
            while (remaining > 0)
            {
                int chunk = Mathf.Min(remaining, maxStackSize);
                if (!inventory.AddItem(stonePrefab, chunk))
                {
                    break;
                }
                addedTotal += chunk;
                remaining -= chunk;
            }

            return addedTotal;
        }

        /// <summary>
        /// Returns the most stone the player can take: the least of the request, the weight
        /// headroom and the slot room.
        /// </summary>
        private int CalculateMaxStoneCanAdd(Player player, int requested)
        {
            if (player == null) return 0;
            Inventory inventory = player.GetInventory();
            if (inventory == null) return 0;

            GameObject stonePrefab = ObjectDB.instance?.GetItemPrefab("Stone");
            if (stonePrefab == null) return 0;

            ItemDrop itemDrop = stonePrefab.GetComponent<ItemDrop>();
            if (itemDrop == null || itemDrop.m_itemData == null) return 0;

            float stoneWeight = itemDrop.m_itemData.m_shared.m_weight;
            int maxStack = itemDrop.m_itemData.m_shared.m_maxStackSize;

            float currentWeight = inventory.GetTotalWeight();
            float maxCarry = player.GetMaxCarryWeight();
            float remainingWeight = maxCarry - currentWeight;

            int maxByWeight = requested;
            // A stone weight of zero or less leaves weight unlimited, so only the request and
            // slots limit the result.
            if (stoneWeight > 0f)
            {
                // Example: a carry limit of 300, 250 already carried and a stone weight of 2 give
                // 25. If the player is already over the limit, the result is 0.
                maxByWeight = Mathf.Max(0, Mathf.FloorToInt(remainingWeight / stoneWeight));
            }

            int freeSpaceInExistingStacks = 0;
            List<ItemDrop.ItemData> items = inventory.GetAllItems();
            foreach (ItemDrop.ItemData item in items)
            {
                if (item.m_shared.m_name == itemDrop.m_itemData.m_shared.m_name)
                {
                    freeSpaceInExistingStacks += Mathf.Max(0, maxStack - item.m_stack);
                }
            }

            // Counts every item as one occupied slot. For example, an 8×4 grid holding 30 items
            // leaves 2 empty slots, each able to take a full stack.
            int gridSize = inventory.GetWidth() * inventory.GetHeight();
            int occupiedSlots = inventory.GetAllItems().Count;
            int emptySlots = Mathf.Max(0, gridSize - occupiedSlots);

            int maxBySlots = freeSpaceInExistingStacks + (emptySlots * maxStack);

            int result = Mathf.Min(requested, Mathf.Min(maxByWeight, maxBySlots));
            return Mathf.Max(0, result);
        }

        /// <summary>
        /// Runs on the owner. It deducts the stone before replying, so two requests arriving close
        /// together cannot both take the same stone.
        /// </summary>
        private void RPC_CollectRequest(long sender, int requestedAmount)
        {
            if (m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner())
                return;

            int available = GetCurrentCount();
            int actualToTake = Mathf.Min(available, requestedAmount);

            if (actualToTake > 0)
            {
                m_nview.GetZDO().Set(ZdoCountKey, available - actualToTake);
                m_nview.InvokeRPC(sender, "RPC_CollectResult", actualToTake, available - actualToTake);
                m_nview.InvokeRPC(ZNetView.Everybody, "RPC_OnCollectStone");
            }
            else
            {
                // Replies even when nothing is left, so the requester gets an answer; a zero
                // amount makes RPC_CollectResult do nothing.
                m_nview.InvokeRPC(sender, "RPC_CollectResult", 0, available);
            }
        }

        private void RPC_CollectResult(long sender, int amountReceived, int remainingInWell)
        {
            // Runs on the requester and gives the stone to its local player. Anything that does
            // not fit is sent back rather than lost.
            Player localPlayer = Player.m_localPlayer;
            if (localPlayer == null || amountReceived <= 0)
                return;

            GameObject stonePrefab = ObjectDB.instance?.GetItemPrefab("Stone");
            if (stonePrefab == null)
                return;

            // The inventory can change between request and reply, so the room is checked again
            // here.
            int canAdd = CalculateMaxStoneCanAdd(localPlayer, amountReceived);
            int added = 0;

            if (canAdd > 0)
            {
                added = AddStonesToPlayer(localPlayer, stonePrefab, canAdd);
            }

            int failedToAdd = amountReceived - added;
            if (failedToAdd > 0)
            {
                // Return unadded stone to the owner's well
                m_nview.InvokeRPC("RPC_ReturnStone", failedToAdd);
                
                if (added > 0)
                {
                    localPlayer.Message(MessageHud.MessageType.TopLeft, $"Took {added} stone (inventory full)");
                }
                else
                {
                    localPlayer.Message(MessageHud.MessageType.Center, "Inventory full or overweight!");
                }
            }
            else
            {
                if (remainingInWell > 0)
                {
                    localPlayer.Message(MessageHud.MessageType.TopLeft, $"Took {amountReceived} stone ({remainingInWell} remaining in well)");
                }
                else
                {
                    localPlayer.Message(MessageHud.MessageType.TopLeft, $"Collected all {amountReceived} stone!");
                }
            }
        }

        private void RPC_ReturnStone(long sender, int amount)
        {
            if (m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner() || amount <= 0)
                return;

            int current = GetCurrentCount();
            int max = GetMaxStorage();
            // Returned stone is capped at current storage. If the well refilled meanwhile,
            // anything above max is lost.
            m_nview.GetZDO().Set(ZdoCountKey, Mathf.Min(current + amount, max));
        }

        public bool UseItem(Humanoid user, ItemDrop.ItemData item)
        {
            return false;
        }

        /// <summary>
        /// The owner applies the upgrade at once. Other clients broadcast it, and only the owner
        /// acts on it because ApplyUpgradeBranch checks ownership.
        /// </summary>
        public void RequestUpgradeBranch(UpgradeBranch branch, int targetLevel)
        {
            if (m_nview == null || !m_nview.IsValid())
                return;

            if (m_nview.IsOwner())
            {
                ApplyUpgradeBranch((int)branch, targetLevel);
            }
            else
            {
                m_nview.InvokeRPC(ZNetView.Everybody, "RPC_UpgradeBranch", (int)branch, targetLevel);
            }
        }

        private void ApplyUpgradeBranch(int branchInt, int targetLevel)
        {
            if (m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner())
                return;

            UpgradeBranch branch = (UpgradeBranch)branchInt;
            int currentLevel = GetBranchLevel(branch);

            // Accepts only a single step. At level 2 only a target of 3 passes, so a repeated or
            // stale request for 3 is refused once the level is already 3.
            if (targetLevel != currentLevel + 1 || targetLevel > StoneGeneratorTiers.MaxLevel)
                return;

            // Any branch value other than Speed or Capacity writes the Yield key.
            string zdoKey = branch switch
            {
                UpgradeBranch.Speed => ZdoSpeedKey,
                UpgradeBranch.Capacity => ZdoCapKey,
                _ => ZdoYieldKey
            };

            m_nview.GetZDO().Set(zdoKey, targetLevel);
            // Broadcasts the change so every client refreshes its visuals and effects, not just
            // the owner.
            m_nview.InvokeRPC(ZNetView.Everybody, "RPC_OnBranchUpgraded", branchInt, targetLevel);
        }

        private void RPC_UpgradeBranch(long sender, int branchInt, int targetLevel)
        {
            ApplyUpgradeBranch(branchInt, targetLevel);
        }

        /// <summary>
        /// Runs on every client, the owner included. The visuals re-read the new level from the
        /// ZDO.
        /// </summary>
        private void RPC_OnBranchUpgraded(long sender, int branchInt, int newLevel)
        {
            UpgradeBranch branch = (UpgradeBranch)branchInt;
            UpdateVisuals();

            // Play upgrade VFX
            GameObject vfxPrefab = ZNetScene.instance?.GetPrefab("vfx_Place_stone_wall_2x1") ?? ZNetScene.instance?.GetPrefab("vfx_stone_destroyed");
            if (vfxPrefab != null)
            {
                Instantiate(vfxPrefab, transform.position + Vector3.up * 1.0f, Quaternion.identity);
            }

            // Notify local player
            Player localPlayer = Player.m_localPlayer;
            // Only players within 8 meters see the message, so distant players on the server are
            // not notified.
            if (localPlayer != null && Vector3.Distance(localPlayer.transform.position, transform.position) <= 8f)
            {
                localPlayer.Message(MessageHud.MessageType.Center, $"{branch} upgraded to Level {newLevel}!");
            }

            // Refresh UI if open
            StoneGeneratorUI.OnBranchUpgraded(branch, newLevel);
        }

        public void UpdateVisuals()
        {
            int total = GetTotalLevel();

            // Scale bobber speed
            LodestoneBobber bobber = GetComponentInChildren<LodestoneBobber>();
            if (bobber != null)
            {
                // Every value is based on the all-level-1 total of 3. For example, a total of 6
                // gives a bobber speed of 14 + 3 × 2.2 = 20.6.
                bobber.Speed = 14.0f + (total - 3) * 2.2f;
            }

            // Scale lights
            Light[] lights = GetComponentsInChildren<Light>();
            foreach (Light light in lights)
            {
                // Lights are matched by object name, so renaming the child lights in the prefab
                // would stop them scaling.
                if (light.gameObject.name.Contains("Cyan"))
                {
                    light.intensity = 0.65f + (total - 3) * 0.08f;
                    light.range = 3.6f + (total - 3) * 0.15f;
                }
                else if (light.gameObject.name.Contains("Amber"))
                {
                    light.intensity = 0.45f + (total - 3) * 0.06f;
                }
            }
        }

        /// <summary>
        /// Only plays an effect; the count itself travels through the ZDO.
        /// </summary>
        private void RPC_OnCollectStone(long sender)
        {
            GameObject vfxPrefab = ZNetScene.instance?.GetPrefab("vfx_stone_destroyed")
                               ?? ZNetScene.instance?.GetPrefab("vfx_rock_destroyed");
            if (vfxPrefab != null)
            {
                Instantiate(vfxPrefab, transform.position + Vector3.up * 1.3f, Quaternion.identity);
            }
        }

        private void OnDestroy()
        {
            // Only the owner drops, while the view is valid: when the piece is removed (through
            // WearNTear), not when its area unloads. Stacks hold at most the vanilla 50.
            if(m_nview != null && m_nview.IsValid() && m_nview.IsOwner())
            {
                int current = GetCurrentCount();
                if(current > 0)
                {
                    GameObject stonePrefab = ObjectDB.instance?.GetItemPrefab("Stone");
                    if (stonePrefab != null)
                    {
                        while (current > 0)
                        {
                            // Drops stacks of at most 50. For example, 120 stored becomes stacks
                            // of 50, 50 and 20 just above the well.
                            int stackToDrop = Mathf.Min(current, 50);
                            GameObject droppedInstance = Instantiate(stonePrefab, transform.position + Vector3.up * 0.8f, Quaternion.identity);
                            var droppedItem = droppedInstance.GetComponent<ItemDrop>();
                            if (droppedItem != null)
                            {
                                droppedItem.m_itemData.m_dropPrefab = stonePrefab;
                                droppedItem.m_itemData.m_stack = stackToDrop;
                            }
                            current -= stackToDrop;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds the well's prefab when the scene starts; an exception is logged so the scene keeps
    /// loading.
    /// </summary>
    [HarmonyPatch(typeof(ZNetScene), "Awake")]
    internal static class ZNetScene_Awake_Patch
    {
        [HarmonyPostfix]
        private static void Postfix(ZNetScene __instance)
        {
            if (__instance == null)
                return;

            try
            {
                StoneGeneratorPrefabs.Init(__instance);
            }
            catch (Exception ex)
            {
                ArcadeStoneGeneratorPlugin.Log?.LogError($"Failed to init Stone Generator prefab in ZNetScene: {ex}");
            }
        }
    }

    [HarmonyPatch(typeof(ObjectDB), "Awake")]
    internal static class ObjectDB_Awake_Patch
    {
        [HarmonyPostfix]
        private static void Postfix(ObjectDB __instance)
        {
            // Skips an item database that is not yet filled, because finalizing needs item
            // prefabs.
            if (__instance == null || __instance.m_items.Count == 0)
                return;

            try
            {
                StoneGeneratorPrefabs.TryFinalize();
            }
            catch (Exception ex)
            {
                ArcadeStoneGeneratorPlugin.Log?.LogError($"Failed to finalize Stone Generator in ObjectDB.Awake: {ex}");
            }
        }
    }

    /// <summary>
    /// Finalizing is attempted again after the item database copies another, so TryFinalize can be
    /// reached from both postfixes.
    /// </summary>
    [HarmonyPatch(typeof(ObjectDB), "CopyOtherDB")]
    internal static class ObjectDB_CopyOtherDB_Patch
    {
        [HarmonyPostfix]
        private static void Postfix()
        {
            try
            {
                StoneGeneratorPrefabs.TryFinalize();
            }
            catch (Exception ex)
            {
                ArcadeStoneGeneratorPlugin.Log?.LogError($"Failed in ObjectDB.CopyOtherDB: {ex}");
            }
        }
    }

    [HarmonyPatch(typeof(Player), "TakeInput")]
    internal static class Player_TakeInput_Patch
    {
        /// <summary>
        /// Reports that the player takes no input while the well UI is open, so movement and
        /// actions are held off.
        /// </summary>
        [HarmonyPostfix]
        private static void Postfix(ref bool __result)
        {
            if (StoneGeneratorUI.IsOpen)
            {
                __result = false;
            }
        }
    }

    [HarmonyPatch(typeof(StoreGui), nameof(StoreGui.IsVisible))]
    internal static class StoreGui_IsVisible_Patch
    {
        /// <summary>
        /// Makes StoreGui.IsVisible report true while the well UI is open, so any check of it sees
        /// a menu as open.
        /// </summary>
        [HarmonyPostfix]
        private static void Postfix(ref bool __result)
        {
            if (StoneGeneratorUI.IsOpen)
            {
                __result = true;
            }
        }
    }

    [HarmonyPatch(typeof(GameCamera), "UpdateMouseCapture")]
    internal static class GameCamera_UpdateMouseCapture_Patch
    {
        /// <summary>
        /// Runs after the camera sets mouse capture each time, so the cursor stays unlocked and
        /// visible while the UI is open.
        /// </summary>
        [HarmonyPostfix]
        private static void Postfix()
        {
            if (StoneGeneratorUI.IsOpen)
            {
                ZCursor.LockState = CursorLockMode.None;
                ZCursor.Show();
            }
        }
    }

    /// <summary>
    /// Closing the inventory also closes the well UI.
    /// </summary>
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Hide))]
    internal static class InventoryGui_Hide_Patch
    {
        [HarmonyPostfix]
        private static void Postfix() { StoneGeneratorUI.Close(); }
    }
}
