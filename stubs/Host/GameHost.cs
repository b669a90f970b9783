// Stand-in for the game process with BepInEx in it: loads plug-ins the way BepInEx does, makes
// the world (net scene, object database, inventory screen, players on their own peers), wakes it
// the way the game does and drives the frame loop. What a player does (keys, the hammer, walking,
// leaving an area) goes through the game stand-in's own code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Bootstrap;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace ValheimHost
{
    public sealed class GameHost : IDisposable
    {
        public const float FrameTime = 0.1f;

        public ZNetScene Scene { get; }
        public ObjectDB Db { get; }
        public InventoryGui Gui { get; }
        private readonly ObjectDB _menuDb;
        public Player Player => Player.m_localPlayer;

        public GameHost(string configPath)
        {
            // A previous session's plug-ins unload (and unpatch) before the engine forgets them.
            Chainloader.Unload();
            Engine.Reset();
            Paths.ConfigPath = configPath;
            Paths.ProcessName = "valheim.exe";
            LayerMask.SetLayerName(10, "piece");

            ZDOMan.instance = new ZDOMan();
            new GameObject("_NetScene").AddComponent<ZNet>();
            Gui = VanillaWorld.BuildGui();

            var holder = new GameObject("_Prefabs");
            holder.SetActive(false);
            var scene = new GameObject("_ZNetScene");
            scene.SetActive(false);
            Scene = scene.AddComponent<ZNetScene>();
            var db = new GameObject("_ObjectDB");
            db.SetActive(false);
            Db = db.AddComponent<ObjectDB>();
            VanillaWorld.Build(holder, Scene.m_prefabs, Db.m_items);
            // The database the main menu loaded, which the game copies into the world's.
            _menuDb = holder.AddComponent<ObjectDB>();
            _menuDb.m_items = new List<GameObject>(Db.m_items);
        }

        public void LoadPlugins(params Assembly[] assemblies) => Chainloader.LoadPlugins(assemblies);

        // The game scene loads: the net scene and the object database wake, then the game copies
        // the main menu's database into the world's.
        public void StartWorld()
        {
            Scene.gameObject.SetActive(true);
            Db.gameObject.SetActive(true);
            Db.CopyOtherDB(_menuDb);
            Frame();
        }

        // A player joins on a peer of their own and loads the objects around them.
        public Player Join(string name)
        {
            ZNetPeer peer = ZNet.instance.AddPeer(name);
            var go = new GameObject(name);
            go.transform.position = new Vector3(ZNet.instance.m_peers.Count - 1, 0f, 0f);
            peer.m_player = go.AddComponent<Player>();
            ZNet.instance.SwitchTo(peer);
            Scene.CreateObjects(peer);
            Frame();
            return peer.m_player;
        }

        // The next commands are this player's.
        public void As(string name)
        {
            ZNetPeer peer = ZNet.instance.m_peers.FirstOrDefault(p => string.Equals(p.m_playerName, name, StringComparison.OrdinalIgnoreCase));
            if (peer == null) throw new ArgumentException("No player called " + name);
            ZNet.instance.SwitchTo(peer);
        }

        public bool Give(string item, int amount)
        {
            GameObject prefab = Db.GetItemPrefab(item);
            if (prefab == null) throw new ArgumentException("No item called " + item);
            return Player.GetInventory().AddItem(prefab, amount);
        }

        // The hammer places a piece of its build table two metres in front of the player.
        public GameObject Build(string prefabName)
        {
            GameObject prefab = Scene.GetPrefab(prefabName);
            PieceTable table = Db.GetItemPrefab("Hammer").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;
            if (prefab == null || !table.m_pieces.Contains(prefab))
                throw new ArgumentException(prefabName + " is not in the Hammer's build table");
            GameObject placed = Player.PlacePiece(prefab, Player.transform.position + Vector3.forward * 2f, Quaternion.identity);
            Frame();
            return placed;
        }

        // What the crosshair lands on: the nearest object of this player's peer, within reach, that
        // shows hover text.
        public GameObject Aim()
        {
            Player.m_hovering = Scene.GetInstances(ZNet.instance.GetCurrentPeer())
                .Where(v => v.GetComponent<Hoverable>() != null && Vector3.Distance(v.transform.position, Player.transform.position) <= Player.m_maxInteractDistance)
                .OrderBy(v => Vector3.Distance(v.transform.position, Player.transform.position))
                .Select(v => v.gameObject)
                .FirstOrDefault();
            return Player.m_hovering;
        }

        public string HoverText()
        {
            GameObject target = Aim();
            return target != null ? target.GetComponent<Hoverable>().GetHoverText() : null;
        }

        // Presses the use key on what the player aims at, with Shift held if asked.
        public void Use(bool shift = false)
        {
            Aim();
            if (shift) Input.Hold(KeyCode.LeftShift);
            Input.Press(KeyCode.E);
            Frame();
            Input.Release(KeyCode.LeftShift);
        }

        // Tab: the game hides the inventory.
        public void CloseInventory()
        {
            Input.Press(KeyCode.Tab);
            Frame();
        }

        // Moves the player this many metres further from what they aim at.
        public void Walk(float metres)
        {
            GameObject target = Player.m_hovering != null ? Player.m_hovering : Aim();
            Vector3 away = target != null ? (Player.transform.position - target.transform.position).normalized : Vector3.back;
            Player.transform.position += away * metres;
            Frame();
        }

        // The player's area unloads (its objects go, their ZDOs stay), and loads again.
        public void Leave()
        {
            Scene.RemoveObjects(ZNet.instance.GetCurrentPeer());
            Frame();
        }

        public void Return()
        {
            Scene.CreateObjects(ZNet.instance.GetCurrentPeer());
            Frame();
        }

        // The hammer's remove on what the player aims at; returns the item stacks that dropped.
        public List<ItemDrop> Demolish()
        {
            var before = new HashSet<ItemDrop>(DroppedItems());
            GameObject target = Aim();
            if (target == null) return new List<ItemDrop>();
            target.GetComponent<WearNTear>().Remove();
            Frame();
            return DroppedItems().Where(d => !before.Contains(d)).ToList();
        }

        public List<ItemDrop> DroppedItems() => Engine.Roots().Where(r => r.activeInHierarchy).Select(r => r.GetComponent<ItemDrop>()).Where(d => d != null).ToList();

        // Clicks the named button on screen; a disabled one does nothing, as in the game.
        public bool Click(string buttonObjectName)
        {
            Button button = Gui.GetComponentsInChildren<Button>().FirstOrDefault(b => b.name == buttonObjectName);
            bool fired = button != null && button.Click();
            Frame();
            return fired;
        }

        // The texts shown under a screen object, in drawing order, without rich-text tags.
        public static List<string> Texts(GameObject root)
        {
            return root.GetComponentsInChildren<TMP_Text>()
                .Select(t => Regex.Replace(t.text ?? "", "<[^>]+>", ""))
                .Where(t => t.Length > 0)
                .ToList();
        }

        public void Wait(float seconds) => Engine.Run(seconds, Math.Max(FrameTime, seconds / 2000f));

        public void Frame() => Engine.Frame(FrameTime);

        // Quitting: the plug-ins unload.
        public void Dispose() => Chainloader.Unload();
    }
}
