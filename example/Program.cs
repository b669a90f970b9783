// The example program: does the host's part (BepInEx loading the plug-ins, the game world, the
// frame loop) on the stand-ins and reads commands, one a line, printing what the game would show.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using ArcadeDrawers;
using ArcadeStoneGenerator;
using ArcadeStoneGenerator.UI;
using ArcadeStoneGenerator.Visuals;
using ArcadeTrophyVault;
using UnityEngine;
using UnityEngine.UI;
using ValheimHost;

// Printed at start, after a command that fails to parse, and for any word the switch does not
// know.
const string Help = @"Commands:
  give ITEM N | pack | drawers ITEM N | vault ITEM N
  build | wait SECONDS | hover | look | use | shift use
  panel | click SPEED|CAPACITY|YIELD|UPGRADE | close | walk METRES
  join NAME | as NAME | leave | return | demolish | quit";

// The using declaration disposes the host when the program ends, after "quit" or at the end of
// input; settings files go under BepInEx/config in the current directory.
using var host = new GameHost(Path.Combine(Environment.CurrentDirectory, "BepInEx", "config"));
// Plug-ins load before the world starts, and the first player to join is named "Player".
host.LoadPlugins(typeof(ArcadeStoneGeneratorPlugin).Assembly, typeof(DrawerNetwork).Assembly, typeof(TrophyVaultCrafting).Assembly);
host.StartWorld();
host.Join("Player");
Console.WriteLine(Help);

string line;
while ((line = Console.ReadLine()) != null)
{
    // Words are split on spaces with empty entries dropped, so "give  Stone 5" still gives three
    // words; the command word is case-sensitive, so "Give" prints the help.
    string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (w.Length == 0) continue;
    if (w[0] == "quit") break;
    try
    {
        Run(w);
    }
    catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
    {
        // Only parse and index errors land here, and the loop goes on: "give Stone" has no w[2]
        // and "wait soon" fails in float.Parse; any other exception ends the program.
        Console.WriteLine(e.Message + "\n" + Help);
    }
}

void Run(string[] w)
{
    // The invariant culture makes "0.5" a half whatever the machine's locale; counts are then cast
    // to int, dropping the fraction, so "give Stone 2.9" asks for 2.
    float Number(int i) => float.Parse(w[i], CultureInfo.InvariantCulture);
    switch (w[0])
    {
        case "give":
            Console.WriteLine(host.Give(w[1], (int)Number(2)) ? $"{w[2]} {w[1]} into the pack" : "The pack has no room for that");
            break;
        case "pack":
            Inventory inv = host.Player.GetInventory();
            // Used slots are the stacks held, set against a grid of width times height: two stacks
            // in an 8 by 4 grid print "2/32".
            Console.WriteLine($"Pack: {inv.GetAllItems().Count}/{inv.GetWidth() * inv.GetHeight()} slots, weight {inv.GetTotalWeight()}/{host.Player.GetMaxCarryWeight()}");
            foreach (ItemDrop.ItemData item in inv.GetAllItems())
                Console.WriteLine($"  {item.m_stack} {item.m_dropPrefab.name}");
            break;
        case "drawers":
            // The drawers and the vault take items through their static Put, and nothing is
            // printed.
            DrawerNetwork.Put(w[1], (int)Number(2));
            break;
        case "vault":
            TrophyVaultCrafting.Put(w[1], (int)Number(2));
            break;
        case "build":
            if (host.Build(StoneGeneratorPrefabs.PrefabName) != null) Console.WriteLine("The Stone Well stands two metres ahead");
            break;
        case "wait":
            host.Wait(Number(1));
            break;
        case "hover":
            Console.WriteLine(host.HoverText() ?? "Nothing in sight");
            break;
        case "look":
            GameObject well = host.Aim();
            if (well == null)
            {
                Console.WriteLine("Nothing in sight");
                break;
            }
            Transform model = well.transform.Find("ArcadeStoneGen_VisualContainer");
            // Clones carry their source's name plus "_VisualClone", so stripping it groups them:
            // three stone_pillar_VisualClone children print as "3 stone_pillar".
            var parts = Enumerable.Range(0, model.childCount).GroupBy(i => model.GetChild(i).name.Replace("_VisualClone", ""));
            Console.WriteLine("Made of " + string.Join(", ", parts.Select(g => $"{g.Count()} {g.Key}")) + $"; {well.GetComponents<BoxCollider>().Length} colliders");
            Transform lodestone = well.GetComponentInChildren<LodestoneBobber>().transform;
            Console.WriteLine($"Lodestone at height {lodestone.localPosition.y:0.000}, turned {lodestone.eulerAngles.y:0.0} degrees, spinning at {lodestone.GetComponent<LodestoneBobber>().Speed:0.0}/s");
            foreach (Light light in well.GetComponentsInChildren<Light>())
                Console.WriteLine($"{light.name}: intensity {light.intensity:0.00}, range {light.range:0.00}");
            Sprite icon = well.GetComponent<Piece>().m_icon;
            Console.WriteLine(icon != null ? $"Build icon: {icon.rect.width}x{icon.rect.height} sprite" : "No build icon");
            break;
        case "use":
            host.Use();
            break;
        // The guard sends a bare "shift" to the default case, which prints the help.
        case "shift" when w.Length > 1 && w[1] == "use":
            host.Use(shift: true);
            break;
        case "panel":
            // The lookup skips inactive objects, so a panel that exists but is hidden reads as
            // closed.
            StoneGeneratorUI ui = host.Gui.GetComponentInChildren<StoneGeneratorUI>();
            if (ui == null)
            {
                Console.WriteLine("The upgrade panel is closed");
                break;
            }
            // A line a section of the panel, and one a requirement row.
            Transform content = ui.transform.Find("Content");
            for (int i = 0; i < content.childCount; i++)
            {
                // One list of texts per requirement row (each LayoutElement under the section),
                // plus a flat copy used to strike row texts off the section line.
                var rows = content.GetChild(i).GetComponentsInChildren<LayoutElement>().Select(r => GameHost.Texts(r.gameObject)).ToList();
                var inRows = rows.SelectMany(r => r).ToList();
                // Each section text is struck once from the flat copy if a row holds it, so a
                // label that sits in a row and also appears elsewhere in the section still prints
                // once here; newlines become spaces.
                Console.WriteLine("  " + string.Join(" | ", GameHost.Texts(content.GetChild(i).gameObject).Where(t => !inRows.Remove(t))).Replace("\n", " "));
                foreach (var row in rows)
                    Console.WriteLine("    - " + string.Join(" | ", row));
            }
            Button upgrade = ui.GetComponentsInChildren<Button>().First(b => b.name == "UpgradeBtn");
            Console.WriteLine(upgrade.interactable ? "  [upgrade button enabled]" : "  [upgrade button disabled]");
            Console.WriteLine($"  [cursor {(ZCursor.Visible ? "shown" : "hidden")}, lock {ZCursor.LockState}; keys to the player: {host.Player.TakeInput()}; store open: {StoreGui.IsVisible()}]");
            break;
        case "click":
            // "upgrade" in any case names UpgradeBtn and anything else names a tab, so "click
            // speed" targets Tab_SPEED.
            string target = w[1].ToUpperInvariant() == "UPGRADE" ? "UpgradeBtn" : "Tab_" + w[1].ToUpperInvariant();
            if (!host.Click(target)) Console.WriteLine("Nothing happens");
            break;
        case "close":
            host.CloseInventory();
            break;
        case "walk":
            host.Walk(Number(1));
            break;
        case "join":
            // The current player's name is kept so that control returns to them once the newcomer
            // has joined.
            string current = host.Player.name;
            host.Join(w[1]);
            host.As(current);
            Console.WriteLine($"{w[1]} joins on a peer of their own");
            break;
        case "as":
            host.As(w[1]);
            break;
        case "leave":
            host.Leave();
            break;
        case "return":
            host.Return();
            break;
        case "demolish":
            foreach (ItemDrop drop in host.Demolish())
                Console.WriteLine($"Dropped {drop.m_itemData.m_stack} {drop.m_itemData.m_dropPrefab.name}");
            break;
        default:
            Console.WriteLine(Help);
            break;
    }
}
