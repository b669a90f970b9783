/*
 * Loads the plug-in through a Session and checks what loading leaves behind. This is a config file
 * with its sections and defaults, a load message, and Harmony patches owned by the plug-in's GUID,
 * which disposing the session removes. The second test shows how a hand-edited config is read on
 * later loads. The legacy MaxStorage key seeds the tier 1 storage only while that key is new.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using Xunit;

namespace ArcadeStoneGenerator.Tests
{
    public class LoadTests
    {
        [Fact]
        public void Load_writes_the_config_applies_the_patches_and_unload_removes_them()
        {
            // This is not a using declaration, because the test disposes the session midway to
            // check that the patches go away.
            var session = new Session();
            string config = File.ReadAllText(session.ConfigFile);
            foreach (string expected in new[] { "[Generation]", "[Tiers]", "[Recipe]", "MaxStorage = 50", "Tier5_Interval = 3", "ReqStone = 25" })
                Assert.Contains(expected, config);
            Assert.Contains("ArcadeStoneGenerator v1.2.0 loaded and patches applied!", session.Output);
            var patched = new[] { AccessTools.Method(typeof(ZNetScene), "Awake"), AccessTools.Method(typeof(Player), "TakeInput"), AccessTools.Method(typeof(InventoryGui), "Hide") };
            foreach (var method in patched)
                Assert.Contains(ArcadeStoneGeneratorPlugin.PluginGuid, Harmony.GetPatchInfo(method).Owners);

            session.Dispose();

            foreach (var method in patched)
                Assert.DoesNotContain(ArcadeStoneGeneratorPlugin.PluginGuid, Harmony.GetPatchInfo(method)?.Owners.ToArray() ?? new string[0]);
        }

        [Fact]
        public void Edits_are_read_back_and_legacy_storage_seeds_only_a_new_tier1_key()
        {
            string dir = Session.NewConfigDir();
            Directory.CreateDirectory(dir);
            // This config holds only the legacy MaxStorage key, which the first load copies into
            // the tier 1 key.
            File.WriteAllText(Path.Combine(dir, ArcadeStoneGeneratorPlugin.PluginGuid + ".cfg"), "[Generation]\nMaxStorage = 80\n");
            string file;
            // The first session is disposed before the second loads from the same folder.
            using (var first = new Session(dir))
            {
                Assert.Equal(80, ArcadeStoneGeneratorPlugin.Tier1Storage.Value);
                file = first.ConfigFile;
            }

            // Changing MaxStorage now has no effect because the tier 1 key already exists. The
            // ordinary recipe edit is read back.
            File.WriteAllText(file, File.ReadAllText(file).Replace("MaxStorage = 80", "MaxStorage = 90").Replace("ReqCoal = 10", "ReqCoal = 3"));
            using (new Session(dir))
            {
                Assert.Equal(80, ArcadeStoneGeneratorPlugin.Tier1Storage.Value);
                Assert.Equal(3, ArcadeStoneGeneratorPlugin.ReqCoal.Value);
            }
        }
    }
}
