/*
 * Runs the game scene through Play.Start and checks the lines the host writes. The first test
 * reads the boot output, expecting the hero's ready log and a WelnerixCommon database that is a
 * different object from the WelnerixDB resource. The second opens each window through
 * WelnerixCommon and WelnerixInventory, lets half a second pass, and expects no exception line and
 * a shown: line for every window path.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Welnerix.Tests
{
    public class BootTests
    {
        [Fact]
        public void BootRunsAwakeAndStartEvents()
        {
            using (var host = Play.Start())
            {
                List<string> seen = host.Output();
                Assert.Contains("Log string:hero ready", seen);
                Assert.NotNull(WelnerixCommon.Instance.welnerixDB);
                Assert.NotSame(Resources.Load("WelnerixDB"), WelnerixCommon.Instance.welnerixDB);
            }
        }

        [Fact]
        public void SceneHoldsWhatEveryWindowLooksUp()
        {
            using (var host = Play.Start())
            {
                List<string> boot = host.Output();
                WelnerixCommon pv = WelnerixCommon.Instance;
                WelnerixInventory inv = pv.GetComponent<WelnerixInventory>();
                GameObject player = GameObject.Find("Player");
                pv.ShowInventory(player);
                pv.ShowEquipment(player);
                pv.ShowVendor(GameObject.Find("Trader"));
                pv.ShowCrafting(player);
                inv.ToggleSkillsTree(player);
                inv.ToggleJournal(player);
                // The shown: lines are looked for only in this wait's output, not in the output of
                // the direct calls above.
                List<string> seen = host.Do("wait 0.5");
                Assert.DoesNotContain(boot.Concat(seen), l => l.StartsWith("Exception:"));
                foreach (string window in new[] { "Canvas Inventory/Inventory", "Canvas Equipment", "Canvas Vendor-Buy/Inventory",
                    "Canvas Vendor-Sell/Inventory", "Canvas Crafting", "Canvas Skills Tree/SkillsTree", "Canvas Journal" })
                    Assert.Contains("shown: /Welnerix/WelnerixGUI/" + window, seen);
            }
        }
    }
}
