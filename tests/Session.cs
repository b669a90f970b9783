using System;
using System.IO;
using System.Linq;
using System.Reflection;
using ArcadeDrawers;
using ArcadeStoneGenerator;
using ArcadeStoneGenerator.UI;
using ArcadeTrophyVault;
using UnityEngine;
using UnityEngine.StandIn;
using ValheimHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ArcadeStoneGenerator.Tests
{
    // One game session the way the host runs it: BepInEx loads the plug-in (and the companions),
    // the world wakes, Alice joins. The console (log and HUD) is captured.
    internal sealed class Session : IDisposable
    {
        private readonly TextWriter _console = Console.Out;
        private readonly StringWriter _output = new StringWriter();

        public GameHost Host { get; }
        public string ConfigDir { get; }
        public string ConfigFile => Path.Combine(ConfigDir, ArcadeStoneGeneratorPlugin.PluginGuid + ".cfg");
        public string Output => _output.ToString();
        public Player Player => Host.Player;

        public Session(string configDir = null, bool companions = true, Action<GameHost> beforeStart = null)
        {
            ConfigDir = configDir ?? NewConfigDir();
            Console.SetOut(_output);
            // The companion checks run once per game session; every test is a new session.
            foreach (Type compat in new[] { typeof(ArcadeDrawersCompat), typeof(ArcadeTrophyVaultCompat) })
                compat.GetField("_initialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            Host = new GameHost(ConfigDir);
            Assembly[] plugins = companions
                ? new[] { typeof(ArcadeStoneGeneratorPlugin).Assembly, typeof(DrawerNetwork).Assembly, typeof(TrophyVaultCrafting).Assembly }
                : new[] { typeof(ArcadeStoneGeneratorPlugin).Assembly };
            Host.LoadPlugins(plugins);
            beforeStart?.Invoke(Host);
            Host.StartWorld();
            Host.Join("Alice");
        }

        public static string NewConfigDir() => Path.Combine(Path.GetTempPath(), "asg-tests", Guid.NewGuid().ToString("N"));

        public GameObject Prefab => Host.Scene.GetPrefab(StoneGeneratorPrefabs.PrefabName);

        // Alice pays the default recipe and places a well.
        public StoneGenerator BuildWell()
        {
            Host.Give("Placeable_HardRock", 1);
            Host.Give("Thunderstone", 1);
            Host.Give("Coal", 10);
            Host.Give("Stone", 25);
            return Host.Build(StoneGeneratorPrefabs.PrefabName).GetComponent<StoneGenerator>();
        }

        public static ZDO Zdo(StoneGenerator well) => well.GetComponent<ZNetView>().GetZDO();

        public int Count(string item) => Player.GetInventory().GetAllItems().Where(i => i.m_dropPrefab.name == item).Sum(i => i.m_stack);

        public string LastMessage => Player.m_messages.LastOrDefault();

        public GameObject Panel => Host.Gui.GetComponentInChildren<StoneGeneratorUI>()?.gameObject;

        // The texts of one requirement row of the open panel.
        public string[] Row(string item) => GameHost.Texts(Panel.transform.GetComponentsInChildren<Transform>().First(t => t.name == "Req_" + item).gameObject).ToArray();

        public void Dispose()
        {
            Host.Dispose();
            Console.SetOut(_console);
            // Unity logs what a behaviour throws and goes on; a test must not.
            Assert.Empty(Engine.Exceptions);
        }
    }
}
