/*
 * Drives a demo scene through the host's text commands (click, press, wait) and through scripts
 * run as the hero's event, then checks the hero's quest list, quest markers, journal and crafting
 * windows. Run, AcceptFromAnna and TakeApple wrap the common steps, and each returns the output
 * lines it produced so tests can search them. Each test starts its own host in a using block, so
 * the host is disposed when the test ends. Tests in this assembly run one at a time, which matters
 * because GameObject.Find searches one global scene.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using WelnerixHost;
using Xunit;

namespace Welnerix.Tests
{
    public class QuestTests
    {
        /// <summary>
        /// Path prefixes under /Welnerix/WelnerixGUI/. They are joined with child names to build
        /// both the press targets and the output lines the tests expect.
        /// </summary>
        const string Journal = "Canvas Journal/Journal/", Crafting = "Canvas Crafting/Crafting/";
        /// <summary>The hero without the demo's pistol, for tests that list all of its items.</summary>
        const string Unarmed = "@/Player\n  .WelnerixEvent.Items = []\n@/Pistol\n  .active = false\n";
        /// <summary>
        /// Spawns a copy of the Apple at the hero's position and hands it to TakeItem. The hero
        /// therefore ends up holding an item named "Apple(Clone)", as the crafting test expects.
        /// </summary>
        const string SpawnApple = "this:TakeItem(this.pv:SpawnForLaunch(this.pv:Find('Apple').gameObject, this.gameObject, this.transform.position))";

        /// <summary>
        /// Looked up again on every access, so a test always reads the Player of its own host
        /// rather than one kept from an earlier test.
        /// </summary>
        static WelnerixEvent Hero { get { return GameObject.Find("Player").GetComponent<WelnerixEvent>(); } }

        /// <summary>Runs a designer's script as the hero's event, then a frame.</summary>
        static List<string> Run(Host host, string script)
        {
            Hero.CallEvent(string.Empty, script);
            // A short wait lets the script's effects take hold. The lines it returns are where the
            // script's Log output appears.
            return host.Do("wait 0.05");
        }

        /// <summary>"I will help." in Anna's talk gives the hero the quest "pie", and her talk goes on into its dialogue.</summary>
        static List<string> AcceptFromAnna(Host host)
        {
            // The click starts Anna's talk, and the 8-second wait lets the dialogue reach the
            // choice buttons.
            host.Do("click Anna");
            host.Do("wait 8");
            // Output of the wait after the choice is joined with the press output, so HUD lines
            // written once the quest starts are returned too.
            return host.Do("press Canvas Choice/Choice1").Concat(host.Do("wait 10")).ToList();
        }

        static List<string> TakeApple(Host host)
        {
            host.Do("click Apple");
            // Presses the first button of the Apple's object menu. Only the lines from that press
            // are returned.
            return host.Do("press Canvas Object Action/MenuForObject/Button0");
        }

        /// <summary>
        /// i indexes Hero.qMarkers and defaults to the first marker.
        /// </summary>
        static PointOfInterestMarker Marker(int i = 0) { return Hero.qMarkers[i].GetComponent<PointOfInterestMarker>(); }

        static void AssertOnScreenAt(PointOfInterestMarker m, string target)
        {
            // The target's world position is turned into a screen point, and only its x and y are
            // compared.
            Vector3 at = Camera.main.WorldToScreenPoint(GameObject.Find(target).transform.position);
            // A marker counts as visible only when it is active in the hierarchy and its Image is
            // enabled.
            Assert.True(m.gameObject.activeInHierarchy && m.GetComponent<Image>().enabled);
            Assert.True((m.transform.position - new Vector3(at.x, at.y, 0)).magnitude < 0.01f, "marker at " + m.transform.position);
        }

        /// <summary>
        /// GameObject.Find finds only active objects, so false also means the element is hidden.
        /// </summary>
        static bool Shown(string gui) { return GameObject.Find("/Welnerix/WelnerixGUI/" + gui) != null; }

        /// <summary>
        /// "Log string:" is 11 characters long, so "Log string:false" becomes "false".
        /// </summary>
        static List<string> Logged(List<string> seen) { return seen.Where(l => l.StartsWith("Log string:")).Select(l => l.Substring(11)).ToList(); }

        [Fact]
        public void AnnaGivesTheQuestActiveWithItsMarkerOnTheApple()
        {
            using (Host host = Play.Start())
            {
                List<string> seen = AcceptFromAnna(host);
                host.Do("wait 0.1");
                WelnerixDialog q = Hero.Quests.Single();
                Assert.Equal("pie", q.dialog_symbol);
                Assert.Equal(1, q.active);
                // The HUD line joins the quest title and its status text.
                Assert.Contains("/Welnerix/WelnerixHUDPOIUI/QuestInfo/questnr(Clone): A pie for Anna: find an apple", seen);
                // The first marker is tied to this exact quest object and sits on the Apple.
                Assert.Same(q, Marker().quest);
                AssertOnScreenAt(Marker(), "Apple");
            }
        }

        [Fact]
        public void AcceptQuestByNameOrSymbolListsItOnce()
        {
            using (Host host = Play.Start())
            {
                // The quest is accepted once by title and once by symbol, then by a name that
                // matches no quest. One quest and one marker must result.
                Run(host, "this:AcceptQuest('A pie for Anna') this:AcceptQuest('pie') this:AcceptQuest('no such quest')");
                Assert.Single(Hero.Quests);
                Assert.Single(Hero.qMarkers);
            }
        }

        [Fact]
        public void QuestValuesAndStatusAreSetAndReadBack()
        {
            using (Host host = Play.Start())
            {
                host.Output();
                // Before the quest is accepted, IsQuestAccepted logs "false".
                Assert.Equal(new[] { "false" }, Logged(Run(host, "this:Log(tostring(this:IsQuestAccepted('pie')))")));
                AcceptFromAnna(host);
                List<string> seen = Run(host, "this:SetQuestValueAsFloat('pie', 'apples', 2) this:SetQuestValueAsString('pie', 'giver', 'Anna') this:SetQuestStatus('pie', 'started') "
                    + "this:Log(this:GetQuestValueAsFloat('pie', 'apples') .. this:GetQuestValueAsString('pie', 'giver') .. this:CheckQuestStatus('pie') .. tostring(this:IsQuestAccepted('pie'))) "
                    + "this:SetQuestStatus('pie', 'rejected') this:Log(this:GetQuestStatus('pie') .. tostring(this:IsQuestAccepted('pie')))");
                // The first line joins the float, the string, the status and the accepted flag in
                // that order. Once the status is set to "rejected", IsQuestAccepted reads false.
                Assert.Equal(new[] { "2.0Annastartedtrue", "rejectedfalse" }, Logged(seen));
            }
        }

        [Fact]
        public void DoneValueIsStoredAndReadBack()
        {
            using (Host host = Play.Start())
            {
                AcceptFromAnna(host);
                List<string> seen = Run(host, "this:Log(tostring(this:GetDoneQuestValue('pie', 'asked'))) this:SetDoneQuestValue('pie', 'asked') this:Log(tostring(this:GetDoneQuestValue('pie', 'asked')))");
                // A done value reads false until SetDoneQuestValue sets it, and true afterwards.
                Assert.Equal(new[] { "false", "true" }, Logged(seen));
            }
        }

        [Fact]
        public void TakingTheAppleRunsOnUpdateQuestWhichMovesTheMarkerToAnna()
        {
            using (Host host = Play.Start())
            {
                AcceptFromAnna(host);
                List<string> seen = TakeApple(host);
                host.Do("wait 0.1");
                // Taking the apple moves the status to "bake it", and the HUD line changes with
                // it.
                Assert.Equal("bake it", Hero.GetQuestStatus("pie"));
                Assert.Contains("/Welnerix/WelnerixHUDPOIUI/QuestInfo/questnr(Clone): A pie for Anna: bake it", seen);
                Assert.Single(Hero.qMarkers);
                // The quest's only marker moves from the Apple to Anna.
                AssertOnScreenAt(Marker(), "Anna");
            }
        }

        [Fact]
        public void OnUpdateQuestSkipsCompletedQuests()
        {
            using (Host host = Play.Start())
            {
                AcceptFromAnna(host);
                Run(host, "this:SetQuestStatus('pie', 'completed')");
                TakeApple(host);
                // The apple was still taken, yet the completed status is unchanged.
                Assert.Equal("completed", Hero.GetQuestStatus("pie"));
            }
        }

        [Fact]
        public void QuestInfoShowsOneLinePerQuest()
        {
            using (Host host = Play.Start())
            {
                AcceptFromAnna(host);
                Run(host, "this:AcceptQuest('anna') this:QuestInfo('anna', 'Talk to Anna') this:QuestInfo('pie', 'Bake a pie')");
                Transform info = GameObject.Find("/Welnerix/WelnerixHUDPOIUI/QuestInfo").transform;
                // Only active children are read. Their order must follow the order the quests were
                // accepted, with pie first.
                Assert.Equal(new[] { "Bake a pie", "Talk to Anna" }, info.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.GetComponent<Text>().text));
            }
        }

        [Fact]
        public void MarkersAreAddedAndRemovedByNameAndTurnedOff()
        {
            using (Host host = Play.Start())
            {
                AcceptFromAnna(host);
                Run(host, "this:QuestMarkerByNameAdd('pie', 'Anna')");
                // Adding a marker by name appends it after the Apple marker the quest already had.
                Assert.Equal(new[] { "Apple", "Anna" }, Hero.qMarkers.Select(m => m.GetComponent<PointOfInterestMarker>().idname));
                Run(host, "this:QuestMarkerByNameRemove('pie', 'Apple')");
                Assert.Single(Hero.qMarkers);
                AssertOnScreenAt(Marker(), "Anna");
                Run(host, "this:QuestMarkerOff('pie')");
                // After QuestMarkerOff the marker object stays in the list, but it has no target
                // and its Image is disabled. The quest's TargetMarker value is cleared as well.
                Assert.Null(Marker().TargetMarker);
                Assert.False(Marker().GetComponent<Image>().enabled);
                Assert.Null(Hero.GetQuestValueAsGameObject("pie", "TargetMarker"));
            }
        }

        [Fact]
        public void RemovingAMarkerThatIsNotThereLeavesTheQuestsMarker()
        {
            using (Host host = Play.Start())
            {
                AcceptFromAnna(host);
                Run(host, "this:AcceptQuest('anna') this:QuestMarker('anna', this.pv:Find('Anna'))");
                // Trader has no marker. The Anna marker belongs to quest 'anna', so removing
                // 'Anna' under 'pie' must leave it in place.
                Run(host, "this:QuestMarkerByNameRemove('pie', 'Trader') this:QuestMarkerByNameRemove('pie', 'Anna')");
                Assert.Equal(new[] { "Apple", "Anna" }, Hero.qMarkers.Select(m => m.GetComponent<PointOfInterestMarker>().idname));
                // Pie's TargetMarker value stays on the Apple.
                Assert.Same(GameObject.Find("Apple"), Hero.GetQuestValueAsGameObject("pie", "TargetMarker"));
                AssertOnScreenAt(Marker(), "Apple");
            }
        }

        [Fact]
        public void MarkerMadeBeforeItsQuestIsListedIsCleanedUp()
        {
            using (Host host = Play.Start())
            {
                // The marker is made before 'pie' is in the quest list.
                Run(host, "this:QuestMarker('pie', this.pv:Find('Anna'))");
                AcceptFromAnna(host);
                // After acceptance exactly one marker remains, and it belongs to the listed quest.
                Assert.Same(Hero.Quests[0], Marker().quest);
                Assert.Single(Hero.qMarkers);
            }
        }

        [Fact]
        public void EachJournalEntryShowsItsOwnQuest()
        {
            using (Host host = Play.Start())
            {
                Run(host, "this:AcceptQuest('pie') this:AcceptQuest('anna')");
                host.Do("press Canvas Windows/Journal");
                // Quests are accepted pie first, so the entry whose target ends in #2 is expected
                // to show anna's title.
                Assert.Contains("/Welnerix/WelnerixGUI/" + Journal + "Item Title: anna", host.Do("press " + Journal + "ScrollRectItem/Content/BItem(Clone)#2"));
            }
        }

        [Fact]
        public void JournalListsTheQuestShowsItsTextAndSelectTracksIt()
        {
            using (Host host = Play.Start())
            {
                AcceptFromAnna(host);
                TakeApple(host);
                List<string> seen = host.Do("press Canvas Windows/Journal");
                Assert.Contains("/Welnerix/WelnerixGUI/" + Journal + "ScrollRectItem/Content/BItem(Clone)/Text: A pie for Anna", seen);
                // Each entry shows the quest's current status, here "bake it" because the apple
                // was taken.
                Assert.Contains("/Welnerix/WelnerixGUI/" + Journal + "ScrollRectItem/Content/BItem(Clone)/status: bake it", seen);
                host.Do("press " + Journal + "ScrollRectItem/Content/BItem(Clone)/Show");
                // Turning the Show toggle off untracks the quest: it becomes inactive and its
                // marker is dropped.
                Assert.Equal(0, Hero.Quests[0].active);
                Assert.Empty(Hero.qMarkers);
                seen = host.Do("press " + Journal + "ScrollRectItem/Content/BItem(Clone)");
                Assert.Contains("/Welnerix/WelnerixGUI/" + Journal + "Item Description: Anna would like an apple pie.", seen);
                host.Do("press " + Journal + "Select");
                host.Do("wait 0.1");
                // Select tracks the quest again. Its marker returns on Anna, which matches the
                // "bake it" stage.
                Assert.Equal(1, Hero.Quests[0].active);
                AssertOnScreenAt(Marker(), "Anna");
                // Pressing the Journal window button while the journal is open hides it.
                Assert.Contains("hidden: /Welnerix/WelnerixGUI/Canvas Journal", host.Do("press Canvas Windows/Journal"));
            }
        }

        [Fact]
        public void AnUntrackedQuestsShowToggleIsOffWhenTheJournalOpensAgain()
        {
            using (Host host = Play.Start())
            {
                Run(host, "this:AcceptQuest('pie')");
                host.Do("press Canvas Windows/Journal");
                host.Do("press " + Journal + "ScrollRectItem/Content/BItem(Clone)/Show");
                // Closes the journal and then reopens it.
                host.Do("press Canvas Windows/Journal");
                host.Do("press Canvas Windows/Journal");
                host.Do("press " + Journal + "ScrollRectItem/Content/BItem(Clone)/Show");
                // The toggle must show as off when the journal reopens, so that this press turns
                // tracking back on and active reads 1.
                Assert.Equal(1, Hero.Quests[0].active);
            }
        }

        [Fact]
        public void PieIsCraftedFromGoldAndTheApple()
        {
            using (Host host = Play.Start(Unarmed))
            {
                // Unarmed leaves the Apple as the hero's only item.
                TakeApple(host);
                host.Do("press Canvas Windows/Crafting");
                List<string> seen = host.Do("press " + Crafting + "ScrollRectType/Content/BType(Clone)");
                Assert.Contains("/Welnerix/WelnerixGUI/" + Crafting + "ScrollRectItem/Content/BItem(Clone)/Text: Apple pie", seen);
                seen = host.Do("press " + Crafting + "ScrollRectItem/Content/BItem(Clone)");
                Assert.Contains("/Welnerix/WelnerixGUI/" + Crafting + "Item Description: Baked from an apple.", seen);
                Assert.True(Shown(Crafting + "Ok"));
                seen = host.Do("press " + Crafting + "Ok");
                seen.AddRange(host.Do("wait 0.5"));
                // The gold HUD shows 9 after crafting.
                Assert.Contains("/Welnerix/WelnerixHUDPOIUI/GoldHud/Text: 9", seen);
                // Crafting consumes the apple, so the pie is the only item left.
                Assert.Equal(new[] { "Pie" }, Hero.Items.Select(i => i.o_value.name));
                // The Ok button is gone once the pie is made.
                Assert.False(Shown(Crafting + "Ok"));
            }
        }

        [Fact]
        public void CraftingTakesOneSupplyEntryAndOneComponentACopyCounting()
        {
            // The hero starts with two separate gold entries, 10 and 5.
            using (Host host = Play.Start(Unarmed + "@/Player\n  .WelnerixEvent.Supplies = [WelnerixIngredient{symbol = \"gold\", quantity = 10}, WelnerixIngredient{symbol = \"gold\", quantity = 5}]"))
            {
                WelnerixInventory inv = WelnerixCommon.Instance.GetComponent<WelnerixInventory>();
                Run(host, SpawnApple);
                host.Do("press Canvas Windows/Crafting");
                host.Do("press " + Crafting + "ScrollRectType/Content/BType(Clone)");
                host.Do("press " + Crafting + "ScrollRectItem/Content/BItem(Clone)");
                // A single apple is already enough to show the Ok button.
                Assert.True(Shown(Crafting + "Ok"));
                // A second apple is added before Ok is pressed.
                Run(host, SpawnApple);
                host.Do("press " + Crafting + "Ok");
                // One gold is taken from the first entry only, so 10 becomes 9 while the 5 stays.
                Assert.Equal(new[] { 9f, 5f }, Hero.Supplies.Select(s => s.quantity));
                // One of the two apple copies is consumed and the other stays next to the pie.
                Assert.Equal(new[] { "Apple(Clone)", "Pie" }, Hero.Items.Select(i => i.o_value.name));
            }
        }

        [Fact]
        public void OwnerWithCraftingTypesSeesOnlyItsEnabledOnes()
        {
            // Gives the hero its own crafting type list with an enabled "tools" type added.
            using (Host host = Play.Start("@/Player\n  .WelnerixEvent.CraftingTypes += WelnerixElementNode{craftingType = WelnerixCraftingType{type_symbol = \"tools\"}, enable = true}"))
            {
                // The crafting window must list no type button at all for this hero.
                Assert.DoesNotContain(host.Do("press Canvas Windows/Crafting"), l => l.Contains("BType(Clone)"));
            }
        }
    }
}
