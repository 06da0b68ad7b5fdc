/*
 * Plays the item features on the demo scene: picking up, inventory slots and the item menu,
 * equipment slots, the Wear dropdown, giving and trading, then narrower cases these rest on. Scene
 * text from Unarmed, Carried, Hood, Hat and On goes to Play.Start, and tests drive it with host
 * commands such as click, press, drag, enter, choose, slide and wait. The path constants join the
 * GUI root with slot numbers, and Dragged reads the item a slot's DragInventory holds, which is
 * how tests see what a slot shows. Demo objects such as Apple, Gold, Helmet, Anna, Trader, Bread
 * and Crown are used by name without being defined here.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using WelnerixHost;
using Xunit;

namespace Welnerix.Tests
{
    /// <summary>Items, inventory, equipment and trading, played on the demo scene through the host.</summary>
    public class ItemTests
    {
        /// <summary>
        /// G is the GUI root, and Gui() prefixes it to every path it is given. Inv and Eq end in
        /// "Slot" so that a number can be appended: Inv + 4 gives "Canvas
        /// Inventory/Inventory/Slot4", and Eq + 161 is the slot these tests pair with the "Head"
        /// equipment slot.
        /// </summary>
        const string G = "/Welnerix/WelnerixGUI/", Inv = "Canvas Inventory/Inventory/Slot", Menu = "Canvas Inventory/MenuInventory/";
        const string Eq = "Canvas Equipment/Equipment Drag Area/EquipmentPanel 3D/Slot", Buy = "Canvas Vendor-Buy/Inventory/";
        /// <summary>
        /// Yes is a whole host command. Hat is a member line with a four-space indent, so it
        /// belongs to a child declared by Carried.
        /// </summary>
        const string Yes = "press Canvas Vendor Transaction/ModalPanel/ModalDialog/Yes", Hat = "    .WelnerixEvent.Keywords = \"helmet\"\n";
        /// <summary>The hero without the demo's pistol, for tests that count or number all of its items.</summary>
        const string Unarmed = "@/Player\n  .WelnerixEvent.Items = []\n@/Pistol\n  .active = false\n";

        /// <summary>A scene line adding an event script to the object above.</summary>
        static string On(string e, string lua) { return "  .WelnerixEvent.Events += UINode{Name = \"" + e + "\", Instructions = \"" + lua + "\"}\n"; }

        /// <summary>Scene lines for an item the hero carries from the start: a hidden child of the Player.</summary>
        static string Carried(string name, string members = "", string entry = "")
        {
            // entry is spliced inside the EvNode braces, so it starts with a comma, as in ",
            // last_int = 2". Each call reopens "@/Player", so several calls can be chained.
            // members must use a four-space indent to land on the new child, which starts
            // inactive.
            return "@/Player\n  .WelnerixEvent.Items += EvNode{o_value = @/Player/" + name + entry + "}\n  " + name + " [WelnerixEvent]\n    .active = false\n" + members;
        }

        /// <summary>A second head item the hero carries, listed in the Wear dropdown before the Helmet.</summary>
        static readonly string Hood = Carried("Hood", "    .WelnerixEvent.EquipmentSlot = \"Head\"\n    .WelnerixEvent.picture = $HelmetIcon\n" + Hat);

        static WelnerixEvent Ev(string path) { return SceneLoader.Objects[path].GetComponent<WelnerixEvent>(); }
        static GameObject Gui(string path) { return SceneLoader.Objects[G + path]; }
        static WelnerixEvent Dragged(string slot) { return Gui(slot).GetComponent<DragInventory>().DragItem; }
        /// <summary>
        /// This is a plain cast, so an asset of another type throws InvalidCastException.
        /// </summary>
        static Sprite Icon(string name) { return (Sprite)SceneLoader.Assets[name]; }

        /// <summary>Clicks each thing and picks "Take" from its menu.</summary>
        static void Take(Host host, params string[] things)
        {
            // Button0 is the first entry of the object's menu. Things are taken in argument order,
            // and the later tests rely on that order for slot numbers, such as Apple in slot 1 and
            // Helmet in slot 2.
            foreach (string t in things) { host.Do("click " + t); host.Do("press Canvas Object Action/MenuForObject/Button0"); host.Do("wait 1"); }
        }

        /// <summary>Opens the inventory, presses a slot and a button of the item menu.</summary>
        static List<string> OpenMenu(Host host, int slot, string button)
        {
            // Returns only the output of the last press, the menu button, which tests search for
            // logs and shown or hidden panels.
            host.Do("press Canvas Buttons/Inventory");
            host.Do("press " + Inv + slot);
            return host.Do("press " + Menu + button);
        }

        /// <summary>Asserts the Hood is worn and in use, and the Helmet hidden and drawn again in the inventory's first slot.</summary>
        static void TheHoodIsWornAndTheHelmetBackInTheInventory(Host host)
        {
            WelnerixEvent player = Ev("Player"), helmet = Ev("Helmet");
            Assert.False(helmet.gameObject.activeSelf);
            Assert.Same(Ev("/Player/Hood"), player.GetUseItem("helmet"));
            Assert.Same(Ev("/Player/Hood"), player.GetItemInEquipmentSlot("Head"));
            // The inventory button is pressed twice so that slot 1 is checked after the inventory
            // has been drawn again.
            host.Do("press Canvas Buttons/Inventory");
            host.Do("press Canvas Buttons/Inventory");
            Assert.Same(helmet, Dragged(Inv + 1));
        }

        [Fact]
        public void PickUpTakesTheItemAndAddsItsSupplies()
        {
            // The plain demo scene, with its pistol still carried.
            using (var host = Play.Start())
            {
                Take(host, "Apple", "Gold");
                WelnerixEvent player = Ev("Player"), apple = Ev("Apple");
                Assert.Same(apple, player.GetItem("Apple"));
                Assert.Same(player, apple.GetWelnerixInternalValues("Owner"));
                Assert.False(apple.gameObject.activeSelf);
                Assert.Null(player.GetItem("Gold"));
                Assert.False(Ev("Gold").gameObject.activeSelf);
                // Gold is not kept as an item; taking it only raises the "gold" resource, to 15
                // here.
                Assert.Equal(15f, player.GetResource("gold"));
            }
        }

        [Fact]
        public void InventoryShowsPicturesCountsAndNumbersNewItemsIntoFreeSlots()
        {
            string nut = "    .WelnerixEvent.picture = $BreadIcon\n";
            // Both Nuts are given last_int 2, so they share slot 2 and slot 1 is free. Apple and
            // Helmet, taken later, must fill slots 1 and 3, skipping the occupied slot, and slot 4
            // stays empty.
            using (var host = Play.Start(Unarmed + Carried("Nut1", nut, ", last_int = 2") + Carried("Nut2", nut, ", last_int = 2")))
            {
                Take(host, "Apple", "Helmet");
                List<string> seen = host.Do("press Canvas Buttons/Inventory");
                Assert.Contains("shown: " + G + "Canvas Inventory/Inventory", seen);
                Assert.Contains(G + Inv + "2/itemcount: 2", seen);
                Assert.Same(Icon("AppleIcon"), Gui(Inv + 1).GetComponent<Image>().sprite);
                Assert.Same(Icon("BreadIcon"), Gui(Inv + 2).GetComponent<Image>().sprite);
                Assert.Same(Icon("HelmetIcon"), Gui(Inv + 3).GetComponent<Image>().sprite);
                Assert.Null(Dragged(Inv + 4));
            }
        }

        [Fact]
        public void MenuUseAndGiveReachTheNearestPerson()
        {
            // Reopens the Player to add an OnUse that logs, so the order of the three Use logs can
            // be checked.
            string hero = Unarmed + "@/Player\n" + On("OnUse", "this:Log('hero uses')");
            using (var host = Play.Start(hero))
            {
                Take(host, "Apple", "Helmet");
                // Moves the hero next to Anna; the 3 s wait lets the walk finish before the menu
                // is used.
                host.Do("click 4 0 1");
                host.Do("wait 3");
                List<string> seen = OpenMenu(host, 1, "Use");
                // Filtering to lines that start with "Log" makes the assertion check the exact
                // order: the hero, then the Apple, then Anna as the nearest person.
                Assert.Equal(new[] { "Log string:hero uses", "Log string:apple used", "Log string:Anna: something is used on me" }, seen.Where(l => l.StartsWith("Log")));
                WelnerixEvent player = Ev("Player"), anna = Ev("Anna"), apple = Ev("Apple");
                Assert.Same(apple, anna.GetWelnerixInternalValues("LastUse"));
                seen = OpenMenu(host, 1, "Give");
                Assert.Contains("Log string:Anna got Apple", seen);
                Assert.Same(apple, anna.GetItem("Apple"));
                Assert.Null(player.GetItem("Apple"));
                Assert.NotNull(player.GetItem("Helmet"));
            }
        }

        [Fact]
        public void MenuLookAtOrbitsThePreviewAndDropPutsTheItemAtTheFeet()
        {
            using (var host = Play.Start(Unarmed))
            {
                Take(host, "Apple");
                WelnerixEvent player = Ev("Player"), apple = Ev("Apple");
                List<string> seen = OpenMenu(host, 1, "Look");
                Assert.Contains("shown: " + G + "Canvas View Item", seen);
                Camera preview = SceneLoader.Objects["/Welnerix/PreviewItem/Camera Inventory"].GetComponent<Camera>();
                // The preview camera's orbit must target the Apple's own transform.
                Assert.Same(apple.transform, preview.GetComponent<MouseOrbit>().Target);
                Vector3 from = preview.transform.position;
                // One mouse-X step must move the preview by more than 0.1 while keeping its
                // distance to the Apple the same, to three decimals, which is an orbit and not a
                // pan.
                host.Do("axis Mouse X 1");
                host.Do("axis Mouse X 0");
                Assert.True((preview.transform.position - from).magnitude > 0.1f);
                Assert.Equal((from - apple.transform.position).magnitude, (preview.transform.position - apple.transform.position).magnitude, 3);
                // Back must return to the main camera and the inventory, leaving the Apple hidden.
                seen = host.Do("press Canvas View Item/Back");
                Assert.Contains("shown: /Main Camera", seen);
                Assert.Contains("shown: " + G + "Canvas Inventory/Inventory", seen);
                Assert.False(apple.gameObject.activeSelf);
                host.Do("press " + Inv + 1);
                host.Do("press " + Menu + "Drop");
                Assert.True(apple.gameObject.activeInHierarchy);
                // Drop must put the Apple within 0.01 of the Player's position, clear Items and
                // clear its Owner.
                Assert.True((apple.transform.position - player.transform.position).magnitude < 0.01f);
                Assert.Empty(player.Items);
                Assert.Null(apple.GetWelnerixInternalValues("Owner"));
            }
        }

        [Fact]
        public void DropOnASlotMovesOnAnEquipmentSlotEquipsAndOffItUnequips()
        {
            using (var host = Play.Start(Unarmed))
            {
                Take(host, "Apple", "Helmet");
                host.Do("press Canvas Buttons/Inventory");
                // Both the inventory and equipment panels are opened so that drags can go between
                // them.
                host.Do("press Canvas Buttons/Equipment");
                WelnerixEvent player = Ev("Player"), apple = Ev("Apple"), helmet = Ev("Helmet");
                host.Do("drag " + Inv + "1 -> " + Inv + "4");
                Assert.Same(apple, Dragged(Inv + 4));
                Assert.Null(Dragged(Inv + 1));
                // The item entry's last_int must record its new slot number, 4.
                Assert.Equal(4, player.Items[0].last_int);
                host.Do("drag " + Inv + "2 -> " + Eq + "161");
                Assert.Same(helmet, Dragged(Eq + 161));
                Assert.Same(helmet, player.GetItemInEquipmentSlot("Head"));
                // Equipping parents the Helmet under the Player's Head object and shows it.
                Assert.Same(SceneLoader.Objects["/Player/Head"].transform, helmet.transform.parent);
                Assert.True(helmet.gameObject.activeSelf);
                host.Do("drag " + Eq + "161 -> " + Inv + "5");
                // The 0.5 s wait comes before checking the redrawn slots and the hidden Helmet.
                host.Do("wait 0.5");
                Assert.Same(helmet, Dragged(Inv + 5));
                Assert.Null(Dragged(Eq + 161));
                Assert.False(helmet.gameObject.activeSelf);
            }
        }

        // A move while no skills panel was found: a worn item dragged off is still taken off.
        [Fact]
        public void DragOffWithoutASkillsPanelUnequips()
        {
            using (var host = Play.Start(Unarmed))
            {
                // The panel is cleared before any input, so every drag below runs without it.
                SceneLoader.Objects["/Welnerix"].GetComponent<WelnerixInventory>().SkillsPanel = null;
                Take(host, "Helmet");
                host.Do("press Canvas Buttons/Inventory");
                host.Do("press Canvas Buttons/Equipment");
                host.Do("drag " + Inv + "1 -> " + Eq + "161");
                host.Do("drag " + Eq + "161 -> " + Inv + "5");
                Assert.Null(Ev("Player").GetItemInEquipmentSlot("Head"));
                Assert.False(Ev("Helmet").gameObject.activeSelf);
            }
        }

        [Fact]
        public void UseItemWearsOnTheBoneReleasesTheSameKeywordsAndTheEquipmentShowsIt()
        {
            // The Helmet and the Hood both wear themselves through the same "helmet" keyword, so
            // using one must release the other.
            string wear = "selected:UseItem(this, 'helmet', 0)";
            // The Hood is a root scene object that can be taken like the demo items, hence its
            // two-space indent. The text then reopens the demo Helmet to add its events.
            string hood = "Hood [WelnerixEvent, SphereCollider]\n  .tag = ItemWelnerix\n  .layer = 8\n  .position = (1, 0.2, 2)\n" +
                "  .WelnerixEvent.Keywords = \"helmet\"\n  .WelnerixEvent.EquipmentSlot = \"Head\"\n  .WelnerixEvent.picture = $HelmetIcon\n" +
                "  .WelnerixEvent.Menu += UINode{Name = \"Take\", Instructions = \"selected:PickUp(this)\"}\n" +
                On("OnUse", wear) +
                On("OnStartUse", "this:Log('hood on')") +
                "@/Helmet\n" + On("OnUse", wear) +
                On("OnStartUse", "this:Log('helmet on')") +
                On("OnEndUse", "this:Log('helmet off')");
            using (var host = Play.Start(Unarmed + hood))
            {
                Take(host, "Helmet", "Hood");
                WelnerixEvent player = Ev("Player"), helmet = Ev("Helmet"), hoodEv = Ev("Hood");
                Assert.Contains("Log string:helmet on", OpenMenu(host, 1, "Use"));
                Assert.Same(helmet, player.GetUseItem("helmet"));
                Assert.Same(helmet, player.GetItemInEquipmentSlot("Head"));
                Assert.Same(SceneLoader.Objects["/Player/Head"].transform, helmet.transform.parent);
                List<string> seen = OpenMenu(host, 2, "Use");
                // Filtering to Log lines checks that the Helmet's OnEndUse runs before the Hood's
                // OnStartUse.
                Assert.Equal(new[] { "Log string:helmet off", "Log string:hood on" }, seen.Where(l => l.StartsWith("Log")));
                Assert.False(helmet.gameObject.activeSelf);
                Assert.Same(hoodEv, player.GetUseItem("helmet"));
                Assert.Same(hoodEv, player.GetItemInEquipmentSlot("Head"));
                seen = host.Do("press Canvas Buttons/Equipment");
                Assert.Contains("shown: " + G + "Canvas Equipment", seen);
                // Opening the equipment panel must put a "Player(Clone)" preview as the first
                // child of the equipment camera.
                Assert.Equal("Player(Clone)", SceneLoader.Objects["/Welnerix/Camera Equipment"].transform.GetChild(0).name);
                Assert.Same(hoodEv, Dragged(Eq + 161));
            }
        }

        [Fact]
        public void DropdownListsTheKeywordItemsEquipsTheChosenAndTheBlankReleases()
        {
            // The plain demo scene, including its pistol.
            using (var host = Play.Start())
            {
                Take(host, "Apple", "Helmet");
                host.Do("press Canvas Buttons/Equipment");
                host.Do("enter Canvas Equipment/Wear");
                Dropdown dd = Gui("Canvas Equipment/Wear").GetComponent<Dropdown>();
                // Only items with the "helmet" keyword are offered, so the Apple is missing. The
                // list ends with a blank option, whose image is null.
                Assert.Equal(new[] { Icon("HelmetIcon"), null }, dd.options.Select(o => o.image));
                WelnerixEvent player = Ev("Player"), helmet = Ev("Helmet");
                host.Do("choose Canvas Equipment/Wear 0");
                Assert.Same(helmet, player.GetUseItem("helmet"));
                Assert.True(helmet.gameObject.activeInHierarchy);
                // Choosing the blank option must release the Helmet and hide it.
                host.Do("choose Canvas Equipment/Wear 1");
                Assert.Null(player.GetUseItem("helmet"));
                Assert.False(helmet.gameObject.activeSelf);
            }
        }

        [Fact]
        public void VendorSellsOneAndThreeForGoldAndRefusesWhatTheBuyerCannotPay()
        {
            using (var host = Play.Start())
            {
                WelnerixEvent player = Ev("Player"), trader = Ev("Trader");
                // Bread sits in the trader's Slot1 with a count of 4. Its info box shows a count
                // of 2 and hides the item image, and Ok opens a slider whose maximum is 4.
                List<string> seen = host.Do("click Trader");
                Assert.Contains(G + Buy + "Slot1/itemcount: 4", seen);
                seen = host.Do("press " + Buy + "Slot1");
                Assert.Contains(G + Buy + "Info/SlotSource1/itemcount: 2", seen);
                Assert.False(Gui(Buy + "Info/SlotSource1/ItemImage").activeSelf);
                seen = host.Do("press " + Buy + "Info/Ok");
                Assert.Contains(G + "Canvas Vendor Transaction/ModalPanel/ModalDialog/Slider/MaxValue: 4", seen);
                // Confirming with the slider untouched buys one Bread, and the Player's gold drops
                // to 8.
                host.Do(Yes);
                Assert.Equal(1, player.CountItem("Bread"));
                Assert.Equal(3, trader.CountItem("Bread"));
                Assert.Equal(8f, player.GetResource("gold"));
                host.Do("press " + Buy + "Slot1");
                host.Do("press " + Buy + "Info/Ok");
                // Three more Bread take the Player's gold from 8 to 2, so each costs 2, and the
                // gold HUD must show 2.
                host.Do("slide Canvas Vendor Transaction/ModalPanel/ModalDialog/Slider 3");
                seen = host.Do(Yes);
                Assert.Contains("/Welnerix/WelnerixHUDPOIUI/GoldHud/Text: 2", seen);
                Assert.Equal(4, player.CountItem("Bread"));
                Assert.Equal(0, trader.CountItem("Bread"));
                Assert.Equal(58f, trader.GetResource("gold"));
                // The Crown in Slot2 shows its image but hides Ok. Pressing Ok anyway must buy
                // nothing, and calling BuyItem directly must return -1 without spending gold.
                host.Do("press " + Buy + "Slot2");
                Assert.True(Gui(Buy + "Info/SlotSource1/ItemImage").activeSelf);
                Assert.False(Gui(Buy + "Info/Ok").activeSelf);
                host.Do("press " + Buy + "Info/Ok");
                Assert.Equal(0, player.CountItem("Crown"));
                Assert.Equal(-1, WelnerixCommon.Instance.BuyItem("Crown", 1, trader.gameObject, player.gameObject));
                Assert.Equal(2f, player.GetResource("gold"));
            }
        }

        [Fact]
        public void ChestScriptGivesCountsAndDestroysItems()
        {
            // The chest's script takes the Apple from selected, logs the count, the pocket check
            // and the name, then destroys the Apple and logs the result and the pocket check
            // again.
            string chest = "Chest [WelnerixEvent, BoxCollider]\n  .layer = 8\n  .position = (2, 0.5, -3)\n" +
                On("OnClick", "this.pv:GiveItem('Apple', selected.gameObject, this.gameObject) " +
                "this:Log(this:CountItem('Apple') .. ' ' .. tostring(selected:CheckItemInPocket('Apple')) .. ' ' .. this:GetItem('Apple').name) " +
                "this:Log(tostring(this:DestroyItem('Apple')) .. ' ' .. tostring(this:CheckItemInPocket('Apple')))");
            using (var host = Play.Start(chest))
            {
                Take(host, "Apple");
                List<string> seen = host.Do("click Chest");
                Assert.Contains("Log string:1 false Apple", seen);
                Assert.Contains("Log string:true false", seen);
                // Compares with == null on purpose: Unity's overloaded equality treats the
                // destroyed Apple as null even though the reference remains in the dictionary.
                Assert.True(SceneLoader.Objects["Apple"] == null);
                WelnerixEvent player = Ev("Player");
                // CheckToBuy must report 5 for the trader's Bread and 0 for its Crown.
                Assert.Equal(5, player.CheckToBuy(Ev("/Trader/Bread")));
                Assert.Equal(0, player.CheckToBuy(Ev("/Trader/Crown")));
            }
        }

        // The rules these paths rest on.

        [Fact]
        public void SuppliesOfOneSymbolAddUpInAnEmptyPurse()
        {
            // Two supplies with the same symbol, 5 and 3, must add up to 8 in Anna's purse. With
            // supply_type = 1, the Purse itself must not join her Items.
            using (var host = Play.Start("Purse [WelnerixEvent]\n  .WelnerixEvent.supply_type = 1\n" +
                "  .WelnerixEvent.Supplies += WelnerixIngredient{symbol = \"gold\", quantity = 5}\n" +
                "  .WelnerixEvent.Supplies += WelnerixIngredient{symbol = \"gold\", quantity = 3}\n"))
            {
                WelnerixEvent anna = Ev("Anna");
                anna.TakeItem(SceneLoader.Objects["Purse"]);
                Assert.Equal(8f, anna.GetResource("gold"));
                Assert.Empty(anna.Items);
            }
        }

        [Fact]
        public void DropRemovesTheDroppedItemNotTheFirstOfItsName()
        {
            // The carried Apple is listed first, so the scene Apple taken later goes to slot 2,
            // and slot 2 is the one dropped.
            using (var host = Play.Start(Unarmed + Carried("Apple")))
            {
                Take(host, "Apple");
                OpenMenu(host, 2, "Drop");
                WelnerixEvent player = Ev("Player"), carried = Ev("/Player/Apple");
                // Single() also fails if more or fewer than one item is left.
                Assert.Same(carried, player.Items.Single().o_value);
                Assert.Same(player, carried.GetWelnerixInternalValues("Owner"));
                Assert.Null(Ev("Apple").GetWelnerixInternalValues("Owner"));
            }
        }

        [Fact]
        public void SellQuantityStartsAtOne()
        {
            using (var host = Play.Start())
            {
                host.Do("click Trader");
                host.Do("press " + Buy + "Slot1");
                host.Do("press " + Buy + "Info/Ok");
                // Three Bread are bought first, so the Player's sell slot 1 holds Bread.
                host.Do("slide Canvas Vendor Transaction/ModalPanel/ModalDialog/Slider 3");
                host.Do(Yes);
                host.Do("press Canvas Vendor-Sell/Inventory/Slot1");
                List<string> seen = host.Do("press Canvas Vendor-Sell/Inventory/Info/Ok");
                // The sell slider must start at 1, not keep the 3 from the purchase. After selling
                // one, each side must hold 2.
                Assert.Contains(G + "Canvas Vendor Transaction/ModalPanel/ModalDialog/Slider/CurrValue: 1", seen);
                host.Do(Yes);
                Assert.Equal(2, Ev("Player").CountItem("Bread"));
                Assert.Equal(2, Ev("Trader").CountItem("Bread"));
            }
        }

        [Fact]
        public void InventoryRedrawsTheSkillBoundToAClearedSlot()
        {
            // Slot6 is retagged EquipmentSlots, and the Player's fireball skill is bound to slot
            // 6.
            string skill = "@/Welnerix/WelnerixGUI/Canvas Inventory/Inventory/Slot6\n  .tag = EquipmentSlots\n" +
                "@/Player\n  .WelnerixEvent.Skills += WelnerixElementNode{skill = WelnerixSkill{id = \"fireball\"}, slot = 6}\n";
            using (var host = Play.Start(skill))
            {
                host.Do("press Canvas Buttons/Inventory");
                // Opening the inventory must draw a sprite in slot 6, the skill's slot, while slot
                // 5 stays without one.
                Assert.NotNull(Gui(Inv + 6).GetComponent<Image>().sprite);
                Assert.Null(Gui(Inv + 5).GetComponent<Image>().sprite);
            }
        }

        [Fact]
        public void EquippingOneOfAStackMovesOnlyThatOne()
        {
            // The carried Helmet is in slot 1 and the taken scene Helmet in slot 2.
            using (var host = Play.Start(Unarmed + Carried("Helmet", "    .WelnerixEvent.EquipmentSlot = \"Head\"\n" + Hat)))
            {
                Take(host, "Helmet");
                host.Do("press Canvas Buttons/Inventory");
                host.Do("press Canvas Buttons/Equipment");
                // Dropping slot 2 onto slot 1 stacks the two Helmets with a count of 2.
                List<string> seen = host.Do("drag " + Inv + "2 -> " + Inv + "1");
                Assert.Contains(G + Inv + "1/itemcount: 2", seen);
                host.Do("drag " + Inv + "1 -> " + Eq + "161");
                host.Do("wait 0.5");
                WelnerixEvent player = Ev("Player"), worn = Ev("Helmet"), carried = Ev("/Player/Helmet");
                Assert.Same(worn, player.GetItemInEquipmentSlot("Head"));
                // Items keeps the carried Helmet first: it stays at 1, and only the worn one moves
                // to 161. The count text must then be empty.
                Assert.Equal(new[] { 1, 161 }, player.Items.Select(i => i.last_int));
                Assert.Same(carried, Dragged(Inv + 1));
                Assert.Equal("", Gui(Inv + "1/itemcount").GetComponent<Text>().text);
            }
        }

        [Fact]
        public void AnUnequippedSetPartStaysHidden()
        {
            // The Outfit lists the Cap as a component. The Cap is declared right after with a
            // two-space indent, so it is the Player's child, and it starts inactive.
            string outfit = Carried("Outfit", "    .WelnerixEvent.ItemComponents += EvNode{o_value = @/Player/Cap}\n") +
                "  Cap [WelnerixEvent]\n    .active = false\n    .WelnerixEvent.EquipmentSlot = \"Head\"\n";
            using (var host = Play.Start(Unarmed + outfit))
            {
                host.Do("press Canvas Buttons/Inventory");
                host.Do("press Canvas Buttons/Equipment");
                GameObject cap = SceneLoader.Objects["/Player/Cap"];
                host.Do("drag " + Inv + "1 -> " + Eq + "161");
                // Equipping the Outfit must show the Cap, and taking it off must hide it again.
                Assert.True(cap.activeSelf);
                host.Do("drag " + Eq + "161 -> " + Inv + "3");
                host.Do("wait 0.5");
                Assert.False(cap.activeSelf);
            }
        }

        [Fact]
        public void EveryPrefilledEquipmentSlotStaysEquippedAtStart()
        {
            // Both slots and both items are set in the scene text, so the Knight starts equipped
            // with no input. The Cap's Hat line also makes it the "helmet" item in use.
            string knight = "Knight [WelnerixEvent]\n" +
                "  .WelnerixEvent.EquipmentSlots += EvNode{varname = \"Head\", go_value = @/Knight/Head, o_value = @/Knight/Cap}\n" +
                "  .WelnerixEvent.EquipmentSlots += EvNode{varname = \"RightHand\", go_value = @/Knight/Hand, o_value = @/Knight/Sword}\n" +
                "  .WelnerixEvent.Items += EvNode{o_value = @/Knight/Cap}\n  .WelnerixEvent.Items += EvNode{o_value = @/Knight/Sword}\n" +
                "  Head\n  Hand\n" +
                "  Cap [WelnerixEvent]\n    .WelnerixEvent.EquipmentSlot = \"Head\"\n" + Hat +
                "  Sword [WelnerixEvent]\n    .WelnerixEvent.EquipmentSlot = \"RightHand\"\n    .WelnerixEvent.Keywords = \"weapon\"\n";
            using (var host = Play.Start(knight))
            {
                WelnerixEvent k = Ev("Knight");
                Assert.Same(Ev("/Knight/Cap"), k.GetItemInEquipmentSlot("Head"));
                Assert.Same(Ev("/Knight/Sword"), k.GetItemInEquipmentSlot("RightHand"));
                Assert.Same(Ev("/Knight/Cap"), k.GetUseItem("helmet"));
                Assert.True(SceneLoader.Objects["/Knight/Cap"].activeSelf);
            }
        }

        [Fact]
        public void DropdownKeepsItsChoiceWhenTheListShrinks()
        {
            // Hat1 and Hat2 take slots 1 and 2 with the "helmet" keyword, so slot 3 holds the
            // Helmet taken after them.
            string hats = Carried("Hat1", Hat + "    .WelnerixEvent.picture = $AppleIcon\n") + Carried("Hat2", Hat + "    .WelnerixEvent.picture = $BreadIcon\n");
            using (var host = Play.Start(Unarmed + hats))
            {
                Take(host, "Helmet");
                host.Do("enter Canvas Equipment/Wear");
                host.Do("choose Canvas Equipment/Wear 2");
                // Dropping both hats shrinks the dropdown list after a choice has been made.
                // Entering it twice must raise no exception, the value must be 0, and the Helmet
                // must stay in use.
                OpenMenu(host, 1, "Drop");
                OpenMenu(host, 2, "Drop");
                List<string> seen = host.Do("enter Canvas Equipment/Wear");
                seen.AddRange(host.Do("enter Canvas Equipment/Wear"));
                Assert.DoesNotContain(seen, l => l.StartsWith("Exception"));
                Assert.Equal(0, Gui("Canvas Equipment/Wear").GetComponent<Dropdown>().value);
                Assert.Same(Ev("Helmet"), Ev("Player").GetUseItem("helmet"));
            }
        }

        [Fact]
        public void TheReceiverOwnsAnItemGivenByScriptOrByTheMenu()
        {
            // This chest gives the Helmet from the clicking character to itself.
            string chest = "Chest [WelnerixEvent, BoxCollider]\n  .layer = 8\n  .position = (2, 0.5, -3)\n" +
                On("OnClick", "this.pv:GiveItem('Helmet', selected.gameObject, this.gameObject)");
            using (var host = Play.Start(Unarmed + chest))
            {
                Take(host, "Apple", "Helmet");
                host.Do("click Chest");
                // Both ways of giving must set the receiver as Owner: the chest by script, Anna by
                // the Give menu.
                Assert.Same(Ev("Chest"), Ev("Helmet").GetWelnerixInternalValues("Owner"));
                host.Do("click 4 0 1");
                host.Do("wait 3");
                OpenMenu(host, 1, "Give");
                Assert.Same(Ev("Anna"), Ev("Apple").GetWelnerixInternalValues("Owner"));
            }
        }

        [Fact]
        public void AnEmptiedVendorSlotOffersNothing()
        {
            // 4 is the full stock of Bread, so the trader's Slot1 is emptied.
            string all = "slide Canvas Vendor Transaction/ModalPanel/ModalDialog/Slider 4";
            using (var host = Play.Start())
            {
                host.Do("click Trader");
                host.Do("press " + Buy + "Slot1");
                host.Do("press " + Buy + "Info/Ok");
                host.Do(all);
                host.Do(Yes);
                // Pressing the emptied slot must hold no item and hide Ok.
                host.Do("press " + Buy + "Slot1");
                Assert.Null(Dragged(Buy + "Slot1"));
                Assert.False(Gui(Buy + "Info/Ok").activeSelf);
                // Selling all 4 back must empty the Player's sell slot in the same way.
                host.Do("press Canvas Vendor-Sell/Inventory/Slot1");
                host.Do("press Canvas Vendor-Sell/Inventory/Info/Ok");
                host.Do(all);
                host.Do(Yes);
                Assert.Null(Dragged("Canvas Vendor-Sell/Inventory/Slot1"));
            }
        }

        [Fact]
        public void ASlotHoldingAnotherItemRefusesTheDrop()
        {
            using (var host = Play.Start(Unarmed))
            {
                Take(host, "Apple", "Helmet");
                host.Do("press Canvas Buttons/Inventory");
                // Slot 1 already holds the Apple, so dropping the Helmet there must leave both
                // items where they were.
                host.Do("drag " + Inv + "2 -> " + Inv + "1");
                Assert.Same(Ev("Apple"), Dragged(Inv + 1));
                Assert.Same(Ev("Helmet"), Dragged(Inv + 2));
            }
        }

        [Fact]
        public void WearingOneOfTwoItemsOfANameLeavesTheOtherInItsSlot()
        {
            // The carried Helmet is listed first in slot 1, and the taken scene Helmet goes to
            // slot 2.
            using (var host = Play.Start(Unarmed + Carried("Helmet", "    .WelnerixEvent.EquipmentSlot = \"Head\"\n    .WelnerixEvent.picture = $HelmetIcon\n" + Hat)))
            {
                Take(host, "Helmet");
                host.Do("enter Canvas Equipment/Wear");
                // Option 1 picks the scene Helmet, so the carried one must stay drawn in slot 1.
                host.Do("choose Canvas Equipment/Wear 1");
                Assert.Same(Ev("Helmet"), Ev("Player").GetItemInEquipmentSlot("Head"));
                host.Do("press Canvas Buttons/Inventory");
                Assert.Same(Ev("/Player/Helmet"), Dragged(Inv + 1));
            }
        }

        [Fact]
        public void AnItemDraggedOntoAWornOneReleasesItAndDraggedOffLeavesTheSlotEmpty()
        {
            // The Hood is carried in slot 1 with the "helmet" keyword. The demo Helmet gets an
            // OnUse that wears it.
            string hood = Carried("Hood", "    .WelnerixEvent.EquipmentSlot = \"Head\"\n" + Hat) + "@/Helmet\n" + On("OnUse", "selected:UseItem(this, 'helmet', 0)");
            using (var host = Play.Start(Unarmed + hood))
            {
                Take(host, "Helmet");
                // The Helmet, in slot 2, is worn by Use before the Hood is dragged onto the head
                // slot.
                OpenMenu(host, 2, "Use");
                host.Do("press Canvas Buttons/Inventory");
                host.Do("press Canvas Buttons/Equipment");
                host.Do("drag " + Inv + "1 -> " + Eq + "161");
                host.Do("wait 0.5");
                TheHoodIsWornAndTheHelmetBackInTheInventory(host);
                // Dragging the worn Hood off must leave the head slot empty and not put the Helmet
                // back on.
                host.Do("drag " + Eq + "161 -> " + Inv + "2");
                Assert.Null(Ev("Player").GetItemInEquipmentSlot("Head"));
            }
        }

        [Fact]
        public void AnItemTakenOffByTheDropdownIsDrawnInNoSlot()
        {
            using (var host = Play.Start(Unarmed))
            {
                Take(host, "Helmet");
                host.Do("press Canvas Buttons/Equipment");
                host.Do("enter Canvas Equipment/Wear");
                // Option 0 wears the Helmet and option 1, the blank, takes it off. After 0.5 s the
                // head slot must draw nothing.
                host.Do("choose Canvas Equipment/Wear 0");
                host.Do("choose Canvas Equipment/Wear 1");
                host.Do("wait 0.5");
                Assert.Null(Dragged(Eq + 161));
            }
        }

        [Fact]
        public void WearingAnotherItemReleasesTheOneDraggedOn()
        {
            using (var host = Play.Start(Unarmed + Hood))
            {
                Take(host, "Helmet");
                host.Do("press Canvas Buttons/Equipment");
                host.Do("press Canvas Buttons/Inventory");
                // The Helmet is worn by dragging it onto the head slot, and the Hood, option 0, is
                // then chosen in the dropdown.
                host.Do("drag " + Inv + "2 -> " + Eq + "161");
                host.Do("enter Canvas Equipment/Wear");
                host.Do("choose Canvas Equipment/Wear 0");
                TheHoodIsWornAndTheHelmetBackInTheInventory(host);
            }
        }

        [Fact]
        public void PointingAtTheDropdownAfterAScriptTookTheItemOffPutsNothingOn()
        {
            using (var host = Play.Start(Unarmed + Hood))
            {
                Take(host, "Helmet");
                host.Do("enter Canvas Equipment/Wear");
                // Option 1 wears the Helmet, listed after the Hood.
                host.Do("choose Canvas Equipment/Wear 1");
                WelnerixEvent player = Ev("Player");
                // The script releases the keyword and removes the Hood. Entering the dropdown
                // afterwards must not wear anything.
                player.UseItem(null, "helmet");
                player.RemoveItem(Ev("/Player/Hood"));
                host.Do("enter Canvas Equipment/Wear");
                Assert.Null(player.GetItemInEquipmentSlot("Head"));
                Assert.Null(player.GetUseItem("helmet"));
            }
        }

        [Fact]
        public void PointingAtTheDropdownKeepsTheItemInUse()
        {
            using (var host = Play.Start(Unarmed + "@/Helmet\n" + On("OnUse", "selected:UseItem(this, 'helmet', 0)")))
            {
                Take(host, "Helmet");
                // The Helmet is worn through its OnUse. Entering the dropdown must keep it in use
                // and show it as option 0.
                OpenMenu(host, 1, "Use");
                host.Do("enter Canvas Equipment/Wear");
                Assert.Same(Ev("Helmet"), Ev("Player").GetUseItem("helmet"));
                Assert.Equal(0, Gui("Canvas Equipment/Wear").GetComponent<Dropdown>().value);
            }
        }
    }
}
