using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace ValheimCreativeMenu.Tests
{
    public class WorldLevelTests
    {
        private readonly ITestOutputHelper _out;
        public WorldLevelTests(ITestOutputHelper o) { _out = o; }

        [Fact]
        public void Scratch()
        {
            using var world = new TestWorld();
            world.Run("cheat nocost");
            foreach (var (name, level) in new[] { ("Boar", 5), ("Boar", 7), ("Bonemass", 4) })
            {
                CreativeActions.Activate(CreativeCatalog.Find(name), new ActionOptions { Quantity = 1, Quality = 1, Level = level });
            }
            world.Run("frame 30");
            foreach (Character c in Character.GetAllCharacters().Where(c => !(c is Player)))
            {
                var fx = c.GetComponentInChildren<LevelEffects>();
                _out.WriteLine(c.name + " lvl " + c.GetLevel() + " root " + c.transform.localScale.x + " fx " + fx.transform.localScale.x
                    + " mats " + string.Join(",", c.GetComponentsInChildren<Renderer>(true).Select(r => r.sharedMaterials[0].name + ":" + r.sharedMaterials[0].GetFloat("_Hue"))));
                var hud = EnemyHud.instance.GetHudObject(c);
                _out.WriteLine("  hud " + (hud == null ? "none" : string.Join(",", hud.GetComponentsInChildren<Transform>(true).Select(t => t.name + (t.gameObject.activeSelf ? "" : "-")))));
            }
            _out.WriteLine(world.Run("objects"));
            foreach (Character c in Character.GetAllCharacters().Where(c => !(c is Player)).ToList()) c.SetHealth(0);
            world.Run("frame 5");
            _out.WriteLine(world.Run("objects ragdoll"));
            _out.WriteLine(world.Run("reload ragdoll"));
            world.Run("frame 5");
            _out.WriteLine(world.Run("objects ragdoll"));
            foreach (Ragdoll r in Object.FindObjectsOfType<Ragdoll>())
                _out.WriteLine(r.name + " " + string.Join(",", r.GetComponentsInChildren<Renderer>(true).Select(x => x.sharedMaterials[0].name)));
            _out.WriteLine(string.Join("\n", world.Log));
        }
    }
}
