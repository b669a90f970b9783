// Stand-in for the game's player and the interfaces of things a player hovers and uses, written
// from the plug-in's calls. Messages the HUD would show are printed and kept per player.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using Object = UnityEngine.Object;

public interface Hoverable
{
    string GetHoverText();
    string GetHoverName();
}

public interface Interactable
{
    bool Interact(Humanoid user, bool hold, bool alt);
    bool UseItem(Humanoid user, ItemDrop.ItemData item);
}

public class MessageHud
{
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2
    }
}

public class Humanoid : MonoBehaviour
{
    protected Inventory m_inventory = new Inventory(8, 4);
    // What this player's HUD has shown, oldest first.
    public readonly List<string> m_messages = new List<string>();

    public Inventory GetInventory() => m_inventory;

    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        m_messages.Add(msg);
        Console.WriteLine($"[{type}] {name}: {msg}");
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;

    public float m_maxCarryWeight = 300f;
    public float m_maxInteractDistance = 5f;
    // What the crosshair is on.
    public GameObject m_hovering;

    private void Update()
    {
        // Only the player at this screen reads the keyboard.
        if (m_localPlayer != this || !TakeInput()) return;
        if (Input.GetKeyDown(KeyCode.E) && m_hovering != null)
            Interact(m_hovering, false, Input.GetKey(KeyCode.LeftShift));
    }

    // Open panels keep the keys for themselves.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TakeInput() => !InventoryGui.IsVisible() && !StoreGui.IsVisible();

    public float GetMaxCarryWeight() => m_maxCarryWeight;

    public bool Interact(GameObject go, bool hold, bool alt)
    {
        Interactable interactable = go.GetComponentInParent<Interactable>();
        return interactable != null && interactable.Interact(this, hold, alt);
    }

    // The hammer: pays the piece's recipe from the pack and puts the piece into the world, or
    // names what is missing and places nothing.
    public GameObject PlacePiece(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        Piece piece = prefab.GetComponent<Piece>();
        List<string> missing = piece.m_resources
            .Where(r => m_inventory.CountItems(r.m_resItem.m_itemData.m_shared.m_name) < r.m_amount)
            .Select(r => $"{r.m_amount} {r.m_resItem.name}")
            .ToList();
        if (missing.Count > 0)
        {
            Message(MessageHud.MessageType.Center, "Missing requirements: " + string.Join(", ", missing));
            return null;
        }
        foreach (Piece.Requirement r in piece.m_resources)
            m_inventory.RemoveItem(r.m_resItem.m_itemData.m_shared.m_name, r.m_amount);
        return Object.Instantiate(prefab, position, rotation);
    }
}
