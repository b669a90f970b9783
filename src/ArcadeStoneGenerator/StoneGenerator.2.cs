/*
 * Runs the generator piece: a timer on the owner credits stone from elapsed game time, a use
 * action moves that stone into the player's inventory, and removal drops whatever is left. The
 * count and the last credited time live in the piece's ZDO under two keys, so every client reads
 * the same values and only the peer that owns the view writes them. Interact claims ownership
 * before touching the count, then broadcasts an RPC that plays a rock effect on each peer.
 * Destruction is routed through WearNTear so the drop happens while the view is still valid.
 */
using UnityEngine;

namespace ArcadeStoneGenerator
{
    public class StoneGenerator : MonoBehaviour, Hoverable, Interactable
    {
        private ZNetView m_nview;
        private Piece m_piece;
        
        /// <summary>
        /// These strings are the ZDO lookup keys. A different key reads the default, so stored
        /// counts and times would not be found.
        /// </summary>
        private const string ZdoCountKey = "ArcadeStoneGen_Count";
        private const string ZdoLastTimeKey = "ArcadeStoneGen_LastTime";

        private void Awake()
        {
            m_nview = GetComponent<ZNetView>();
            m_piece = GetComponent<Piece>();

            if (m_nview == null || !m_nview.IsValid()) return;

            m_nview.Register("RPC_OnCollectStone", RPC_OnCollectStone);
            // The scene resets the view before it destroys a removed piece, so the stone drops
            // here, while the view is still valid.
            WearNTear wnt = GetComponent<WearNTear>();
            if (wnt != null) wnt.m_onDestroyed += OnDestroy;
            // The timer fires every 2 seconds on every peer, but UpdateGeneration returns at once
            // unless this peer owns the view.
            InvokeRepeating("UpdateGeneration", 2f, 2f);
        }

        private void Start()
        {
            if (m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner()) return;
            if (ZNet.instance != null)
            {
                long lastTime = m_nview.GetZDO().GetLong(ZdoLastTimeKey, 0L);
                // Seeded only when unset, so a reloaded piece keeps its old timestamp.
                // UpdateGeneration then credits the time that passed while it was unloaded, up to
                // MaxStorage.
                if (lastTime <= 0L)
                {
                    m_nview.GetZDO().Set(ZdoLastTimeKey, (long)ZNet.instance.GetTimeSeconds());
                }
            }
        }

        private void UpdateGeneration()
        {
            if (m_nview == null || !m_nview.IsValid() || !m_nview.IsOwner()) return;
            if (ZNet.instance == null) return;

            float interval = ArcadeStoneGeneratorPlugin.GenerationIntervalSeconds.Value;
            // The 0.5-second floor keeps a zero or negative setting from dividing by zero below.
            if (interval < 0.5f) interval = 0.5f;

            int maxStorage = ArcadeStoneGeneratorPlugin.MaxStorage.Value;
            int currentCount = m_nview.GetZDO().GetInt(ZdoCountKey, 0);
            long nowTime = (long)ZNet.instance.GetTimeSeconds();
            long lastTime = m_nview.GetZDO().GetLong(ZdoLastTimeKey, 0L);

            // A peer that gains ownership of a piece never seeded in Start records the current
            // time and starts counting from the next tick.
            if (lastTime <= 0L)
            {
                m_nview.GetZDO().Set(ZdoLastTimeKey, nowTime);
                return;
            }

            if (currentCount >= maxStorage)
            {
                // Full storage - pause generation and keep updating lastTime to prevent massive bursts when space opens up
                m_nview.GetZDO().Set(ZdoLastTimeKey, nowTime);
                return;
            }

            long deltaSeconds = nowTime - lastTime;
            // The comparison uses the interval truncated to whole seconds. With an interval under
            // 1, any non-negative delta passes and generateCount decides the outcome.
            if (deltaSeconds >= (long)interval)
            {
                // Example with an interval of 20: lastTime 100 and nowTime 145 give a delta of 45
                // and a generateCount of 2.
                int generateCount = (int)(deltaSeconds / interval);
                if (generateCount > 0)
                {
                    int newCount = currentCount + generateCount;
                    // Capped at MaxStorage, so stone beyond the cap from a long gap is not
                    // credited.
                    if (newCount > maxStorage)
                    {
                        newCount = maxStorage;
                    }
                    
                    m_nview.GetZDO().Set(ZdoCountKey, newCount);
                    
                    // Advance lastTime only by the time used for credited production to preserve partial time progress
                    long elapsedUsed = (long)(generateCount * interval);
                    // Continuing the example, lastTime becomes 140 rather than 145, so the
                    // leftover 5 seconds count toward the next stone.
                    m_nview.GetZDO().Set(ZdoLastTimeKey, lastTime + elapsedUsed);
                }
            }
        }

        public string GetHoverText()
        {
            if (m_nview == null || !m_nview.IsValid()) return "";
            int count = m_nview.GetZDO().GetInt(ZdoCountKey, 0);
            int max = ArcadeStoneGeneratorPlugin.MaxStorage.Value;
            // Localize replaces $KEY_Use with the bound use key.
            string hint = $"Stone Generator [{count} / {max}]\n[<color=yellow><b>$KEY_Use</b></color>] Take stone";
            return Localization.instance.Localize(hint);
        }

        public string GetHoverName()
        {
            return "Stone Generator";
        }

        public float GetHoverOffset()
        {
            return 0f;
        }

        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            // Holding the use key does not repeat collection; only a single press acts.
            if (hold) return false;

            Player player = user as Player;
            if (player == null || m_nview == null || !m_nview.IsValid()) return false;
            // Only the owner's timer writes the count, so the collector takes ownership before
            // reading and writing it.
            m_nview.ClaimOwnership();

            int count = m_nview.GetZDO().GetInt(ZdoCountKey, 0);
            if (count <= 0)
            {
                user.Message(MessageHud.MessageType.Center, "Generator is empty.");
                return false;
            }

            GameObject stonePrefab = ObjectDB.instance?.GetItemPrefab("Stone");
            if (stonePrefab == null) return false;

            ItemDrop itemDrop = stonePrefab.GetComponent<ItemDrop>();
            if (itemDrop == null) return false;

            // Chunks are capped at the stone stack size, so each AddItem call asks for at most one
            // stack.
            int stackLimit = itemDrop.m_itemData.m_shared.m_maxStackSize;
            int extracted = 0;
            int targetTransfer = count;

            // Try passing large chunks to optimize performance while preventing partial-transfer voids
            while (extracted < targetTransfer)
            {
                // Example with 120 stored and a stack size of 50: the loop requests 50, then 50,
                // then 20.
                int chunkSize = Mathf.Min(targetTransfer - extracted, stackLimit);
                bool addedLarge = player.GetInventory().AddItem(stonePrefab, chunkSize);
                
                if (addedLarge)
                {
                    extracted += chunkSize;
                }
                else
                {
                    // Large chunk addition failed (likely due to inventory space limits).
                    // Fall back to single-unit loop to transfer all possible items into remaining slots.
                    bool anySmallAdded = false;
                    // Single units fill whatever space is left. If this loop stops on a failed add
                    // after some success, the outer loop tries once more and exits on the next
                    // failure.
                    while (extracted < targetTransfer)
                    {
                        if (player.GetInventory().AddItem(stonePrefab, 1))
                        {
                            extracted++;
                            anySmallAdded = true;
                        }
                        else
                        {
                            break;
                        }
                    }
                    
                    if (!anySmallAdded)
                    {
                        break; // Inventory is truly full
                    }
                }
            }

            if (extracted > 0)
            {
                // Only the extracted amount is removed; stone that did not fit stays stored.
                int remainder = count - extracted;
                m_nview.GetZDO().Set(ZdoCountKey, remainder);
                user.Message(MessageHud.MessageType.TopLeft, $"Took {extracted} stone ({remainder}/{ArcadeStoneGeneratorPlugin.MaxStorage.Value})");
                // Sent to every peer, including this one, so each plays the collection effect
                // locally.
                m_nview.InvokeRPC(ZNetView.Everybody, "RPC_OnCollectStone");
                return true;
            }
            else
            {
                user.Message(MessageHud.MessageType.Center, "Your inventory is full!");
                return false;
            }
        }

        public bool UseItem(Humanoid user, ItemDrop.ItemData item)
        {
            return false;
        }

        private void RPC_OnCollectStone(long sender)
        {
            // Tries a second effect name when the first is not registered. If neither is found, no
            // effect plays.
            GameObject effectPrefab = ZNetScene.instance?.GetPrefab("vfx_stone_destroyed");
            if (effectPrefab == null)
            {
                effectPrefab = ZNetScene.instance?.GetPrefab("vfx_rock_destroyed");
            }

            if (effectPrefab != null)
            {
                UnityEngine.Object.Instantiate(effectPrefab, transform.position + Vector3.up * 1.3f, Quaternion.identity);
            }
        }

        private void OnDestroy()
        {
            // Only the owner drops the contents, so each client destroying its copy does not
            // duplicate stone; it drops when the piece is removed (through WearNTear), while the
            // view is still valid.
            if (m_nview != null && m_nview.IsValid() && m_nview.IsOwner())
            {
                int count = m_nview.GetZDO().GetInt(ZdoCountKey, 0);
                if (count > 0)
                {
                    GameObject stonePrefab = ObjectDB.instance?.GetItemPrefab("Stone");
                    if (stonePrefab != null)
                    {
                        while (count > 0)
                        {
                            // Drops in stacks of at most 50, so 120 stored gives drops of 50, 50
                            // and 20.
                            int dropAmount = Mathf.Min(count, 50);
                            GameObject dropped = UnityEngine.Object.Instantiate(stonePrefab, transform.position + Vector3.up * 0.8f, Quaternion.identity);
                            ItemDrop dropComp = dropped.GetComponent<ItemDrop>();
                            if (dropComp != null)
                            {
                                // The chunk size is written into each dropped object's stack,
                                // replacing the prefab's default amount.
                                dropComp.m_itemData.m_stack = dropAmount;
                            }
                            count -= dropAmount;
                        }
                    }
                }
            }
        }
    }
}
