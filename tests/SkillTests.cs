/*
 * Drives the demo scene through input lines such as key, hold, release, press, click, axis, aim
 * and wait, and checks skills, the skill tree, detectors, projectiles, weapons, the ammo HUD and
 * attitudes. Each test patches demo objects (Player, Anna, Pistol) or adds new ones through scene
 * text, then sends input through Run. Run gathers all output in order and fails on any exception
 * line. Results are read from the output lines, from SceneLoader.Objects by full path and from
 * components found by name.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using WelnerixHost;
using Xunit;

namespace Welnerix.Tests
{
    public class SkillTests
    {
        // A skill's projectile starts 3 m right of its launcher, above its head (SpawnForLaunch's offset), and
        // flies parallel to the launcher's aim: from here a bolt meets Anna, and a short walk right brings
        // her into the camera's centre ray.
        const string LeftOfAnna = "@/Player\n  .position = (0, 0, 1)\n";
        /// <summary>The pistol drawn from the start, by the scene's own event.</summary>
        const string Drawn = "@/Pistol\n  .WelnerixEvent.Events += UINode{Name = \"OnStart\", Instructions = \"Owner:UseItem(this, 'shoot', 0)\"}\n";
        /// <summary>
        /// This is the path of the first slot of the skill bar. Its ItemImage child is active while
        /// the slot's skill cools down, and itemcount holds its count text.
        /// </summary>
        const string Slot101 = "/Welnerix/WelnerixGUI/Canvas Skills/Skills Drag Area/SkillsPanel/Slot101/";

        static WelnerixEvent Ev(string name) { return GameObject.Find(name).GetComponent<WelnerixEvent>(); }
        /// <summary>
        /// This is null until the pistol has been drawn, as ThePistolFiresOnlyOnceDrawnByItsUse
        /// checks.
        /// </summary>
        static WelnerixWeapon Gun { get { return Ev("Pistol").currWeapon; } }

        static List<string> Run(Host host, params string[] lines)
        {
            // Each line is sent in turn and all outputs are joined in order. Any "Exception:" line
            // fails the test here, so callers only check what they expect.
            List<string> seen = lines.SelectMany(host.Do).ToList();
            Assert.DoesNotContain(seen, l => l.StartsWith("Exception:"));
            return seen;
        }

        [Fact]
        public void HotkeyRunsTheSlotsSkillOnceWithItsCoolDown()
        {
            // The Player gets an OnSkill event, so each skill run by the slot is counted by its
            // log.
            using (var host = Play.Start("@/Player\n  .WelnerixEvent.Events += UINode{Name = \"OnSkill\", Instructions = \"this:Log('on skill')\"}"))
            {
                // Alpha1 runs slot 101's skill. The skill logs "bolt away", and the Player's
                // OnSkill runs exactly once.
                List<string> seen = Run(host, "key Alpha1");
                Assert.Single(seen, "Log string:on skill");
                Assert.Contains("Log string:bolt away", seen);
                Assert.True(SceneLoader.Objects[Slot101 + "ItemImage"].activeSelf);
                // After 1 s the skill is still cooling down, so neither the key nor pressing the
                // slot fires it.
                Assert.DoesNotContain("Log string:bolt away", Run(host, "wait 1", "key Alpha1", "press Canvas Skills/Skills Drag Area/SkillsPanel/Slot101"));
                Run(host, "wait 2");
                // After 3 s in all, the cool-down is over and the slot's image is hidden.
                Assert.False(SceneLoader.Objects[Slot101 + "ItemImage"].activeSelf);
                Assert.Contains("Log string:bolt away", Run(host, "press Canvas Skills/Skills Drag Area/SkillsPanel/Slot101"));
            }
        }

        [Fact]
        public void ScriptRunsSkillThatHitsWhatItsDetectorMeetsThenEnds()
        {
            // slap reaches 2 m, starts after 0.5 s and lasts 1 s. The Mage stands at (3, 0, 4.5),
            // tagged like a person, and adds and runs slap at its start.
            using (var host = Play.Start("asset WelnerixDB WelnerixDB\n" +
                "  .skills += WelnerixSkill{id = \"slap\", skill_symbol = \"slap\", max_distance = 2, time_delay = 0.5, time_uptime = 1, Events = [" +
                "UINode{Name = \"OnSkillStart\", Instructions = \"this:Log('slap starts')\"}, UINode{Name = \"OnSkillHitObject\", Instructions = \"this:Log(this.FullName .. ' is slapped')\"}, " +
                "UINode{Name = \"OnSkillEnd\", Instructions = \"this:Log('slap ends')\"}]}\n" +
                "Mage [WelnerixEvent, CapsuleCollider]\n  .tag = PersonWelnerix\n  .position = (3, 0, 4.5)\n" +
                "  .WelnerixEvent.Events += UINode{Name = \"OnStart\", Instructions = \"this:AddSkill('slap') this:RunSkill('slap')\"}"))
            {
                WelnerixEvent mage = Ev("Mage");
                // Nothing has started at boot, because of the 0.5 s delay.
                Assert.DoesNotContain("Log string:slap starts", host.Output());
                List<string> seen = Run(host, "wait 0.6");
                // In OnSkillHitObject, this is the object that was hit, which is why its FullName
                // reads Anna.
                Assert.Equal(new[] { "Log string:slap starts", "Log string:Anna is slapped" }, seen.Where(l => l.Contains("slap")));
                Assert.Equal("slap", mage.runskills.Single().skill_symbol);
                // While running, the skill has exactly one HitObject detector on the Mage.
                Assert.Single(mage.Detectors, d => d.varname == "HitObject");
                // After the 1 s uptime, the skill ends, and both its run entry and its detector
                // are removed.
                Assert.Contains("Log string:slap ends", Run(host, "wait 1"));
                Assert.Empty(mage.runskills);
                Assert.DoesNotContain(mage.Detectors, d => d.varname == "HitObject");
            }
        }

        [Fact]
        public void SkillTreeEnablesASkillForAPointAndNeverTwice()
        {
            // aura is skill type 4. A new tree slot holds it, and the slot's button calls
            // SeparateSkillPoint(2) on the inventory.
            using (var host = Play.Start("asset WelnerixDB WelnerixDB\n" +
                "  .skills += WelnerixSkill{id = \"aura\", skill_symbol = \"aura\", skill_type = 4, Events = [UINode{Name = \"OnSkillStart\", Instructions = \"this:Log('aura')\"}]}\n" +
                "@/Welnerix/WelnerixGUI/Canvas Skills Tree/SkillsTree\n  Slot2 [Image, Button, WelnerixSetSkill]\n    .WelnerixSetSkill.Skill = WelnerixSkill{skill_symbol = \"aura\"}\n" +
                "    .Button.onClick += @/Welnerix WelnerixInventory.SeparateSkillPoint(2)\n    ItemImage [Image]"))
            {
                WelnerixEvent player = Ev("Player");
                player.ChangeClassValueAsFloat("basic_adventure", "skill_points", 1);
                const string tree = "/Welnerix/WelnerixGUI/Canvas Skills Tree/SkillsTree/";
                // One point was added above, and the tree shows 2, so the player starts with one.
                Assert.Contains(tree + "SkillPoints: 2", Run(host, "press Canvas Skills/SkillsTreeButton"));
                Image slot = SceneLoader.Objects[tree + "Slot2"].GetComponent<Image>();
                // A slot that is not white means its skill is not yet enabled.
                Assert.NotEqual(Color.white, slot.color);
                // One press spends a point, enables aura, runs its OnSkillStart and turns the slot
                // white.
                List<string> seen = Run(host, "press Canvas Skills Tree/SkillsTree/Slot2", "wait 0.1");
                Assert.Contains(tree + "SkillPoints: 1", seen);
                Assert.Contains("Log string:aura", seen);
                Assert.Equal(Color.white, slot.color);
                // A second press on an enabled skill spends nothing and doesn't run it again.
                Assert.DoesNotContain("Log string:aura", Run(host, "press Canvas Skills Tree/SkillsTree/Slot2", "wait 0.1"));
                Assert.True(player.Skills.Single(s => s.skill.skill_symbol == "aura").enable);
                Assert.Equal(1, player.GetClassValueAsFloat("basic_adventure", "skill_points"));

                WelnerixInventory inv = WelnerixCommon.Instance.GetComponent<WelnerixInventory>();
                inv.DisableSkill("aura");
                // After DisableSkill, redrawing the tree shows the slot as not enabled, and a
                // press then spends the last point to enable it again.
                inv.ShowSkillsTree(player.gameObject);
                Assert.NotEqual(Color.white, slot.color);
                Assert.Contains(tree + "SkillPoints: 0", Run(host, "press Canvas Skills Tree/SkillsTree/Slot2"));
                Assert.True(player.Skills.Single(s => s.skill.skill_symbol == "aura").enable);
            }
        }

        [Fact]
        public void WalkingNearThePersonFiresDetectEventsAndShowsTheInteractMenu()
        {
            // The Player logs "left" when it leaves an interact detection.
            using (var host = Play.Start("@/Player\n  .WelnerixEvent.Events += UINode{Name = \"OnDetectInteractExit\", Instructions = \"this:Log('left')\"}"))
            {
                // Walking right for 0.6 s brings Anna into range. The demo's own event logs "near
                // Anna", and the object menu shows her name.
                List<string> seen = Run(host, "axis Horizontal 1", "wait 0.6", "axis Horizontal 0");
                Assert.Contains("Log string:near Anna", seen);
                Assert.Contains("shown: /Welnerix/WelnerixGUI/Canvas Object Action/Pulpit", seen);
                Assert.Contains("/Welnerix/WelnerixGUI/Canvas Object Action/Pulpit/Text: Anna", seen);
                WelnerixEvent player = Ev("Player");
                // The internal values record the last detected object and the closest interactive
                // one.
                Assert.Equal("Anna", player.GetWelnerixInternalValues("LastDetectInteract").name);
                Assert.Equal("Anna", player.GetGOInternalValues("ClosestInterativeObject").name);
                // Another second of walking takes the Player out of range, which runs the exit
                // event and hides the menu.
                seen = Run(host, "axis Horizontal 1", "wait 1", "axis Horizontal 0");
                Assert.Contains("Log string:left", seen);
                Assert.Contains("hidden: /Welnerix/WelnerixGUI/Canvas Object Action/Pulpit", seen);
            }
        }

        [Fact]
        public void ProjectileSkillHitsPushesAndIsRemovedLeavingNoContact()
        {
            // The bolt starts 3 m right of its launcher, so from x = -3 it flies along x = 0
            // toward the Dummy at (0, 2, 4). Gravity is off, so only the hit moves the Dummy.
            using (var host = Play.Start("@/Player\n  .position = (-3, 0, 0)\n" +
                "Dummy [WelnerixEvent, Rigidbody, BoxCollider]\n  .tag = PersonWelnerix\n  .position = (0, 2, 4)\n" +
                "  .Rigidbody.useGravity = false\n  .WelnerixEvent.FullName = \"Dummy\""))
            {
                WelnerixEvent dummy = Ev("Dummy");
                Assert.Contains("Log string:Dummy is hit by the bolt", Run(host, "key Alpha1", "wait 0.5"));
                // The hit pushes the Dummy along +z, the bolt's direction of flight.
                Assert.True(dummy.GetComponent<Rigidbody>().velocity.z > 0f);
                Assert.Null(GameObject.Find("Bolt(Clone)"));
                Assert.Empty(Ev("Player").runskills);
                // After the bolt is removed, the Dummy keeps no contact entries for the Player.
                Assert.DoesNotContain(dummy.TriggerObjects, o => o.name == "Player");
                Assert.DoesNotContain(dummy.InteractObjects, o => o.name == "Player");
            }
        }

        [Fact]
        public void ProjectileWithoutAimTargetFliesAhead()
        {
            // With setting_TargetInTheMiddleOfTheScreen off, the skill has no aim target.
            using (var host = Play.Start("@/Player\n  .position = (0, 0, 6)\n  .WelnerixEvent.setting_TargetInTheMiddleOfTheScreen = false"))
            {
                Run(host, "key Alpha1", "wait 0.3");
                // After 0.3 s the bolt is more than 1.5 m past the Player's z of 6.
                Assert.True(GameObject.Find("Bolt(Clone)").transform.position.z > 7.5f);
            }
        }

        [Fact]
        public void Fire1ShootsTheWeaponInUseUntilTheClipIsEmptyAndRReloadsFromTheSupply()
        {
            // The pistol is drawn at start. The Crate is tagged wood, is on layer 8, stands 2 m
            // wide at (0, 0.5, 2), and logs both of its hit events.
            using (var host = Play.Start(Drawn + "Crate [WelnerixEvent, BoxCollider, Renderer]\n  .tag = wood\n  .layer = 8\n  .position = (0, 0.5, 2)\n  .BoxCollider.size = (2, 1, 1)\n" +
                "  .WelnerixEvent.Events += UINode{Name = \"OnHit\", Instructions = \"this:Log('crate OnHit')\"}\n" +
                "  .WelnerixEvent.Events += UINode{Name = \"OnHitMessage\", Instructions = \"this:Log('crate Hit')\"}"))
            {
                List<string> seen = Run(host, "aim on", "hold Fire1", "wait 2");
                // Holding Fire1 for 2 s empties the 6-round clip, and each shot runs both crate
                // events once.
                Assert.Equal(6, seen.Count(l => l == "Log string:crate Hit"));
                Assert.Equal(6, seen.Count(l => l == "Log string:crate OnHit"));
                Assert.Equal(0, Gun.currentRounds);
                Assert.NotNull(GameObject.Find("Sparks(Clone)"));
                Assert.NotEmpty(GameObject.Find("Crate").GetComponentsInChildren<BulletMarks>(true));
                Assert.Contains("Log string:reloading", Run(host, "release Fire1", "key R", "wait 1.5"));
                Assert.Equal(6, Gun.currentRounds);
                // The HUD shows a supply of 12 at boot, and refilling the clip's 6 leaves 6.
                Assert.Equal(6, Ev("Player").GetResource("ammo"));
            }
        }

        [Fact]
        public void ThePistolFiresOnlyOnceDrawnByItsUse()
        {
            using (var host = Play.Start())
            {
                // Fire and a click do nothing before the pistol is drawn, so it has no current
                // weapon.
                Run(host, "click Anna", "hold Fire1", "wait 0.5", "release Fire1");
                Assert.Null(Gun);
                // The pistol is drawn through the inventory: open it, pick slot 1, choose Use,
                // then click Anna.
                Run(host, "press Canvas Buttons/Inventory", "press Canvas Inventory/Inventory/Slot1", "press Canvas Inventory/MenuInventory/Use", "click Anna");
                Assert.Equal(5, Gun.currentRounds);
            }
        }

        [Fact]
        public void AmmoHudShowsTheRoundsAndSupplyOfTheWeaponInUse()
        {
            using (var host = Play.Start(Drawn))
            {
                List<string> boot = host.Output();
                // At boot the HUD shows the clip's 6 rounds and the supply's 12.
                Assert.Contains("/Welnerix/WelnerixHUDPOIUI/AmmoHud/VCount_curr: 6", boot);
                Assert.Contains("/Welnerix/WelnerixHUDPOIUI/AmmoHud/Text: 12", boot);
                // A single press and release fires one round.
                Assert.Contains("/Welnerix/WelnerixHUDPOIUI/AmmoHud/VCount_curr: 5", Run(host, "aim on", "hold Fire1", "release Fire1"));
                // Using "shoot" with a null item puts the weapon away, and after a frame the round
                // count is hidden.
                Ev("Player").UseItem(null, "shoot");
                Run(host, "wait 0.1");
                Assert.False(SceneLoader.Objects["/Welnerix/WelnerixHUDPOIUI/AmmoHud/VCount_curr"].activeSelf);
            }
        }

        [Fact]
        public void AttitudesPickTheFirstEnemyAndTheFightHudFollowsIt()
        {
            // The Player takes an attitude of -0.3 toward the PersonWelnerix tag and an Enemy
            // detector reaching 8. Anna gets a class template and a menu entry, Judge, in which
            // this is Anna and selected is the Player.
            using (var host = Play.Start("@/Player\n  .WelnerixEvent.Attitudes += EvNode{type = 0, s_value = \"PersonWelnerix\", f_value = -0.3}\n" +
                "  .WelnerixEvent.Detectors += EvNode{varname = \"Enemy\", f_value = 8}\n" +
                "@/Anna\n  .WelnerixEvent.classTemplates += WelnerixCTemplate{template_symbol = \"hero\", values = [WelnerixClasses{class_symbol = \"basic_adventure\"}]}\n" +
                "  .WelnerixEvent.Menu += UINode{Name = \"Judge\", Instructions = \"local e = selected:FindFirstEnemy() this:Log('enemy ' .. tostring(e)) " +
                "selected:AttitudeToObject(this, -0.3) this:Log(string.format('%.1f ', selected:GetAttitudeToObject(this)) .. selected:FindFirstEnemy().FullName .. ' seen ' .. tostring(selected:CheckSee(this)))\"}"))
            {
                List<string> seen = Run(host, "wait 0.1");
                // By 0.1 s the fight HUD is shown and follows Anna.
                Assert.Contains("shown: /Welnerix/WelnerixGUI/Canvas Object HUD/Pulpit", seen);
                Assert.Same(Ev("Anna"), WelnerixCommon.Instance.MenuForFight.GetComponent<WelnerixHud>().Owner);
                seen = Run(host, "click Anna", "press Canvas Object Action/MenuForObject/Button1");
                // With only the tag attitude, FindFirstEnemy gives nil.
                Assert.Contains("Log string:enemy nil", seen);
                // After a per-object -0.3 toward Anna, the attitude is expected to read -0.6, and
                // she becomes the first enemy.
                Assert.Contains("Log string:-0.6 Anna seen true", seen);
                // The per-object attitude is stored as the Player's only attitude of type 1.
                Assert.Single(Ev("Player").Attitudes, a => a.type == 1);
            }
        }

        [Fact]
        public void AnEndedSkillGivesNothingToLaterGunHits()
        {
            using (var host = Play.Start(Drawn + LeftOfAnna))
            {
                // The bolt reaches Anna within 2.5 s, and the skill then ends.
                Assert.Contains("Log string:Anna is hit by the bolt", Run(host, "key Alpha1", "wait 2.5"));
                // The 0.6 s walk right brings Anna into the camera's centre ray, so the single
                // shot hits her.
                List<string> seen = Run(host, "axis Horizontal 1", "wait 0.6", "axis Horizontal 0", "aim on", "hold Fire1", "release Fire1");
                Assert.Contains("Log string:Anna is shot", seen);
                // The gun hit runs only the gun's handler, not the ended skill's hit log.
                Assert.DoesNotContain("Log string:Anna is hit by the bolt", seen);
            }
        }

        [Fact]
        public void ShowingTheEquipmentAgainKeepsEachSkillSlotsNumber()
        {
            using (var host = Play.Start())
            {
                WelnerixInventory inv = WelnerixCommon.Instance.GetComponent<WelnerixInventory>();
                GameObject player = GameObject.Find("Player");
                // Showing the equipment, refreshing it and showing it again must leave slot 101's
                // count text empty.
                inv.ShowEquipment(player);
                inv.RefreshEquipment(player);
                inv.ShowEquipment(player);
                Run(host, "wait 0.1");
                Assert.Equal(string.Empty, SceneLoader.Objects[Slot101 + "itemcount"].GetComponent<Text>().text);
            }
        }

        [Fact]
        public void NextWeaponTypeThrowsAGrenadeFromTheCameraWithoutAWeaponReference()
        {
            // The Nade template sits far below the scene and is kinematic. The Launcher throws it
            // as a physics projectile with one round and a hit layer mask of 768, which is layers
            // 8 and 9. It is added as the pistol's second weapon type.
            using (var host = Play.Start(Drawn + "Nade [Grenade, Rigidbody, SphereCollider]\n  .position = (0, -50, 0)\n  .Rigidbody.isKinematic = true\n" +
                "Launcher [WelnerixWeapon]\n  .WelnerixWeapon.fireType = PHYSIC_PROJECTILE\n  .WelnerixWeapon.projectilePrefab = @Nade\n  .WelnerixWeapon.currentRounds = 1\n  .WelnerixWeapon.hitLayer = 768\n" +
                "@/Pistol\n  .WelnerixEvent.weaponsTypes += @Launcher"))
            {
                WelnerixEvent pistol = Ev("Pistol");
                // With two types, Next moves to index 1, Next again wraps to 0, and Prev wraps
                // back to 1.
                Assert.Equal(1, pistol.SetNextWeaponType());
                Run(host, "aim on", "hold Fire1", "release Fire1");
                Rigidbody nade = GameObject.Find("Nade(Clone)").GetComponent<Rigidbody>();
                // The thrown grenade leaves at a speed of 20 to three decimal places.
                Assert.Equal(20f, nade.velocity.magnitude, 3);
                Assert.Equal(0, pistol.SetNextWeaponType());
                Assert.Equal(1, pistol.SetPrevWeaponType());
            }
        }

        [Fact]
        public void ATypeChosenWhileTheGunIsDrawnKeepsItsFireRateAndThrowsItsProjectile()
        {
            // The Rifle fires at rate 2 from 9 rounds and uses the pistol's transform. The
            // Launcher throws a Nade prefab. Both are added after the pistol's own type.
            using (var host = Play.Start("Rifle [WelnerixWeapon]\n  .WelnerixWeapon.fireRate = 2\n  .WelnerixWeapon.currentRounds = 9\n  .WelnerixWeapon.hitLayer = 0\n  .WelnerixWeapon.weaponTransformReference = @Pistol\n" +
                "prefab Nade [Grenade, Rigidbody]\nLauncher [WelnerixWeapon]\n  .WelnerixWeapon.projectilePrefab = @Nade\n  .WelnerixWeapon.currentRounds = 1\n" +
                "@/Pistol\n  .WelnerixEvent.weaponsTypes += @Rifle\n  .WelnerixEvent.weaponsTypes += @Launcher"))
            {
                WelnerixEvent pistol = Ev("Pistol");
                // The pistol is drawn first and its type changed only afterwards, which is the
                // case under test.
                Ev("Player").UseItem(pistol, "shoot", 0);
                pistol.SetNextWeaponType();
                Run(host, "aim on", "hold Fire1", "wait 1", "release Fire1");
                // One second of fire at the Rifle's rate is expected to use 2 or 3 of its 9
                // rounds.
                Assert.InRange(Gun.currentRounds, 6, 7);
                // The next type is the Launcher, and a single shot throws a Nade.
                pistol.SetNextWeaponType();
                Run(host, "hold Fire1", "release Fire1");
                Assert.NotNull(GameObject.Find("Nade(Clone)"));
            }
        }

        [Fact]
        public void ClipsRunOutWithoutAnAmmoSymbol()
        {
            // With no ammo symbol and limited clips, reloads draw on totalClips, starting at 1.
            using (var host = Play.Start(Drawn + "@/Pistol\n  .WelnerixWeapon.AmmoSymbol = \"\"\n  .WelnerixWeapon.unlimited = false\n  .WelnerixWeapon.totalClips = 1"))
            {
                // Emptying the clip and reloading uses the one clip, which gives 6 rounds and 0
                // clips.
                Run(host, "aim on", "hold Fire1", "wait 2", "release Fire1", "key R", "wait 1.5");
                Assert.Equal(6, Gun.currentRounds);
                Assert.Equal(0, Gun.totalClips);
                // A second reload with no clips left leaves the emptied clip at 0.
                Run(host, "hold Fire1", "wait 2", "release Fire1", "key R", "wait 1.5");
                Assert.Equal(0, Gun.currentRounds);
                Assert.Equal(0, Gun.totalClips);
            }
        }

        [Fact]
        public void AWeaponGivenAwayNoLongerTakesTheFormerOwnersKeys()
        {
            using (var host = Play.Start(Drawn + "@/Pistol\n  .WelnerixWeapon.currentRounds = 3"))
            {
                // The pistol's Owner becomes Anna, so R, pressed for the Player, no longer reloads
                // it and its 3 rounds stay.
                Ev("Pistol").SetWelnerixInternalValues("Owner", Ev("Anna"));
                Assert.DoesNotContain("Log string:reloading", Run(host, "key R", "wait 1.5"));
                Assert.Equal(3, Gun.currentRounds);
            }
        }
    }
}
