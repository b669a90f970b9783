// Stand-in for the game's inventory and store panels, camera mouse capture, cursor and
// localisation, written from the plug-in's calls.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;

    public RectTransform m_player;
    public RectTransform m_container;
    public TMP_Text m_containerName;
    private bool m_visible;

    private void Awake()
    {
        instance = this;
    }

    private void Update()
    {
        // Tab or Escape closes the inventory.
        if (m_visible && (Input.GetKeyDown(KeyCode.Tab) || Input.GetKeyDown(KeyCode.Escape)))
            Hide();
    }

    public static bool IsVisible() => instance != null && instance.m_visible;

    public void Show(Container container, int activeGroup = 1)
    {
        m_visible = true;
        m_containerName.text = container != null ? container.m_name : "";
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Hide()
    {
        m_visible = false;
    }
}

public class StoreGui : MonoBehaviour
{
    public static StoreGui instance;

    public GameObject m_rootPanel;

    private void Awake()
    {
        instance = this;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool IsVisible() => instance != null && instance.m_rootPanel != null && instance.m_rootPanel.activeSelf;
}

public class GameCamera : MonoBehaviour
{
    private void LateUpdate()
    {
        UpdateMouseCapture();
    }

    // The cursor is free while a panel wants the mouse, locked to the view otherwise.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateMouseCapture()
    {
        bool free = InventoryGui.IsVisible() || StoreGui.IsVisible();
        ZCursor.LockState = free ? CursorLockMode.None : CursorLockMode.Locked;
        if (free) ZCursor.Show();
        else ZCursor.Hide();
    }
}

public static class ZCursor
{
    public static CursorLockMode LockState { get; set; } = CursorLockMode.Locked;
    public static bool Visible { get; private set; }

    public static void Show() => Visible = true;

    public static void Hide() => Visible = false;
}

public class Localization
{
    private static Localization m_instance;
    public static Localization instance => m_instance ?? (m_instance = new Localization());

    // $KEY_ words name the key bound to an action; Use is on E by default.
    private readonly Dictionary<string, string> m_translations = new Dictionary<string, string> { { "KEY_Use", "E" } };

    public string Localize(string text)
    {
        return Regex.Replace(text, @"\$(\w+)", m => m_translations.TryGetValue(m.Groups[1].Value, out string word) ? word : "[" + m.Groups[1].Value + "]");
    }
}
