/*
 * Drives the inventory, vendor buy and sell, equipment, skill bar, skills tree, quest journal and
 * crafting windows for a character. Awake finds any UI reference the inspector left empty by
 * walking the children of /Welnerix/WelnerixGUI. The Show methods then redraw numbered "Slot"
 * grids from a WelnerixEvent's Items, Skills, EquipmentSlots, Quests or Supplies, binding each
 * slot's DragInventory and DropInventory to an item and its index. Shared state ties the steps
 * together: Owner and Vendor are whoever was drawn last, ActiveItem and the buy and sell indexes
 * come from slot buttons, and countitem holds per-slot stack counts. Menu actions such as
 * PressUse, PressDrop and PressGive work on Items[ActiveItem], so ButtonNr must choose a slot
 * first; BuyItem and SellItem capture a transaction that BuyItemYesButton finishes.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

using System.Xml.Serialization;
using Welnerix;

namespace Welnerix
{
	[System.Serializable]	
	public class WelnerixInventory : MonoBehaviour
	{
		/// <summary>
		/// The inventory grid. Its children named "Slot" plus a number are the item slots, and the
		/// number is matched against an item entry's last_int.
		/// </summary>
		public GameObject UiInventory = null;
		/// <summary>
		/// Context menu for one inventory slot. ButtonNr opens it, and each Press action closes it
		/// after acting on ActiveItem.
		/// </summary>
		public GameObject MenuInventory = null;

		/// <summary>
		/// Second grid of numbered slots; SetItemInSlot draws the same slot number here as in
		/// UiInventory.
		/// </summary>
		public GameObject SkillsPanel = null;
		/// <summary>
		/// Skills tree panel; its slots carry a WelnerixSetSkill naming the skill they teach.
		/// </summary>
		public GameObject SkillsTree = null;
		public GameObject EquipmentPanel = null;

		/// <summary>
		/// Menu shown while PressLookAt previews an item; BackInventory and OffInventory hide it.
		/// </summary>
		public GameObject PreviewMenuInventory = null;
		/// <summary>
		/// Vendor sell grid, filled from the player's items by ShowOwner.
		/// </summary>
		public GameObject SellUiInventory = null;
		/// <summary>
		/// Vendor buy grid, filled from the vendor's items by ShowVendor, which also stores it in
		/// VendorWindow.
		/// </summary>
		public GameObject BuyUiInventory = null;
		/// <summary>
		/// Modal canvas with the quantity slider, shown by BuyItem or SellItem when more than one
		/// unit can change hands.
		/// </summary>
		public GameObject TransactionUiInventory = null;

		public GameObject DropdownItems1 = null;

		/// <summary>
		/// Character whose items are drawn and acted on. Nearly every Show method reassigns it, so
		/// later actions use whoever was drawn last.
		/// </summary>
		public WelnerixEvent Owner = null;
		/// <summary>
		/// The other party at a vendor: the seller in BuyItem and the buyer in SellItem. ShowVendor
		/// sets it.
		/// </summary>
		public WelnerixEvent Vendor = null;
		/// <summary>
		/// Camera used to inspect an item. Its MouseOrbit component gives the spot the item is
		/// moved to and the transform it orbits.
		/// </summary>
		public Camera PreviewCameraInventory = null;

		/// <summary>
		/// Cached WelnerixCommon.Instance, fetched again by most methods that use it.
		/// </summary>
		WelnerixCommon pv = null;
		/// <summary>
		/// Index into the selected character's Items, taken from a slot's DropInventory.ItemIndex
		/// by ButtonNr or found by PressSkill. It stays -1 until one of them sets it.
		/// </summary>
		public int ActiveItem = -1; // IndexInventoryItem
		/// <summary>
		/// Index into the vendor's Items for the buy slot clicked last.
		/// </summary>
		public int BuyActiveItem = -1; // IndexInventoryItem
		/// <summary>
		/// Index into the player's Items for the sell slot clicked last.
		/// </summary>
		public int SellActiveItem = -1; // IndexInventoryItem

		public bool ShoopMode = false;

		/// <summary>
		/// Item, seller and buyer captured when the quantity modal opens. BuyItemYesButton reads
		/// these, not ItemForBuy or Vendor, so the confirmed trade matches what the modal showed. A
		/// sale uses the same three fields.
		/// </summary>
		private WelnerixEvent TransactionItemForBuy = null;
		private WelnerixEvent TransactionVendor = null;
		private WelnerixEvent TransactionBuyer = null;

		/// <summary>
		/// Object shown by PressLookAt; it holds its original transform and kinematic state for
		/// BackInventory to restore.
		/// </summary>
		WelnerixEvent previewItem = null;

		/// <summary>
		/// Inventory window found by ToggleInventory or ShowInventory. CraftingItem refreshes the
		/// grid only while this window is active.
		/// </summary>
		public GameObject InventoryWindow = null;
		public GameObject VendorWindow = null;

		/// <summary>
		/// Quest chosen in the journal by PrepareJournal; SelectQuest works on it.
		/// </summary>
		WelnerixDialog SelectedQuest = null;
		public GameObject CraftingWindow = null;
		public GameObject JournalWindow = null;
		/// <summary>
		/// Template buttons found by name in the crafting and journal lists. They are hidden and
		/// cloned once per entry, and the clones are named with "(Clone)" so a later redraw can
		/// find and destroy them.
		/// </summary>
		GameObject CraftingprefabButtonType = null;
		GameObject CraftingprefabButtonItem = null;
		GameObject JournalprefabButtonType = null;
		GameObject JournalprefabButtonItem = null;
		/// <summary>
		/// Content transforms that the cloned list buttons are parented to.
		/// </summary>
		Transform CraftingparentType = null;
		Transform CraftingparentItem = null;
		Transform JournalparentItem = null;
		/// <summary>
		/// Recipe chosen by PrepareCrafting and used up by CraftingItem.
		/// </summary>
		public WelnerixCraftingItem ItemForCrafting = null;

		/// <summary>
		/// Item in the buy or sell slot clicked last. It is null when that slot is empty, and
		/// BuyItem or SellItem then do nothing.
		/// </summary>
		public WelnerixEvent ItemForBuy = null;
		public WelnerixEvent ItemForSell = null;

		/// <summary>
		/// Maps a slot number to an item index. ShowInventory writes it while drawing, and
		/// ClearSlot writes -1 for an emptied slot.
		/// </summary>
		private int[] step2but = new int[300];
		/// <summary>
		/// Slot number the moved item is leaving. SetItemInSlot sets it and SetObjInSlot reads it
		/// to find which entry to renumber.
		/// </summary>
		private int replaceSlot = -1;
		/// <summary>
		/// Stack count per slot number: how many item entries share that slot. Slot numbers must
		/// stay below 200. ShowInventory rebuilds it from zero, and SetItemInSlot raises the count
		/// for the new slot and lowers it for the old one.
		/// </summary>
		private int[] countitem = new int[200];
		/// <summary>
		/// Symbol of the recipe shown last, so CraftingItem can redraw it after crafting changes
		/// the owner's stock.
		/// </summary>
		string lastprparecrafting = string.Empty;

		/// <summary>
		/// Any reference not set in the inspector is found by name under /Welnerix/WelnerixGUI, so
		/// renaming those canvases or children breaks the lookup.
		/// </summary>
		private void Awake()
		{
			pv = WelnerixCommon.Instance;
			GameObject launcher = GameObject.Find("/Welnerix/WelnerixGUI");
			// Transaction canvas, journal and skills tree are looked up only inside this block. If
			// the four references tested here are all set in the inspector, those three stay as
			// the inspector left them.
			if (UiInventory == null || SellUiInventory == null || BuyUiInventory == null || CraftingWindow == null)
			{
				foreach (Transform child  in launcher.gameObject.transform) 
				{
					if(child.gameObject.name == "Canvas Inventory")
					{
						foreach (Transform child1  in child) 
						{
							if(child1.gameObject.name == "Inventory" && UiInventory == null)
							{
								UiInventory = child1.gameObject;
							}
						}

					}

					if(child.gameObject.name == "Canvas Vendor Transaction")
					{
						// The modal canvas starts hidden; BuyItem and SellItem turn it on only
						// when choosing a quantity.
						child.gameObject.SetActive(false);
						TransactionUiInventory = child.gameObject;
					}

					if(child.gameObject.name == "Canvas Vendor-Buy")
					{
						// The canvas is turned on but its Inventory child is hidden. Later code
						// can then show the grid by toggling the child alone.
						child.gameObject.SetActive(true);
						foreach (Transform child1  in child) 
						{
							if(child1.gameObject.name == "Inventory" && BuyUiInventory == null)
							{
								BuyUiInventory = child1.gameObject;
								BuyUiInventory.SetActive(false);
							}
						}
					}

					if(child.gameObject.name == "Canvas Vendor-Sell")
					{
						child.gameObject.SetActive(true);
						foreach (Transform child1  in child) 
						{
							if(child1.gameObject.name == "Inventory" && SellUiInventory == null)
							{
								SellUiInventory = child1.gameObject;
								SellUiInventory.SetActive(false);
							}
						}
					}

					if(child.gameObject.name == "Canvas Crafting" && CraftingWindow == null)
					{
						CraftingWindow = child.gameObject;
						CraftingWindow.SetActive(false);
					}

					if(child.gameObject.name == "Canvas Journal" && JournalWindow == null)
					{
						JournalWindow = child.gameObject;
						JournalWindow.SetActive(false);
					}

					if(child.gameObject.name == "Canvas Skills Tree")
					{
						child.gameObject.SetActive(true);
						foreach (Transform child1  in child) 
						{
							if(child1.gameObject.name == "SkillsTree" && SkillsTree == null)
							{
								SkillsTree = child1.gameObject;
								SkillsTree.SetActive(false);
							}
						}
					}
				}
			}

			// The break stops at the first "Canvas Inventory" once its children have been
			// searched.
			if(MenuInventory == null)
			{
				foreach (Transform child  in launcher.gameObject.transform) 
				{
					if(child.gameObject.name == "Canvas Inventory")
					{
						foreach (Transform child1  in child) 
						{
							if(child1.gameObject.name == "MenuInventory")
							{
								MenuInventory = child1.gameObject;
							}
						}
						break;
					}
				}
			}

			if(SkillsPanel == null)
			{
				foreach (Transform child  in launcher.gameObject.transform) 
				{
					if(child.gameObject.name == "Canvas Skills")
					{
						foreach (Transform child1  in child) 
						{
							if(child1.gameObject.name == "Skills Drag Area")
							{
								// This break leaves only the innermost loop, so the outer loops go
								// on over the remaining children.
								foreach (Transform child2  in child1) 
								{
									if(child2.gameObject.name == "SkillsPanel")
									{
										SkillsPanel = child2.gameObject;
										break;
									}
								}
							}
						}

					}
				}
			}

			if(EquipmentPanel == null)
			{
				foreach (Transform child  in launcher.gameObject.transform) 
				{
					if(child.gameObject.name == "Canvas Equipment")
					{
						foreach (Transform child1  in child) 
						{
							if(child1.gameObject.name == "Equipment Drag Area")
							{
								foreach (Transform child2  in child1) 
								{
									if(child2.gameObject.name == "EquipmentPanel 3D")
									{
										EquipmentPanel = child2.gameObject;
										break;
									}
								}
							}
						}
					}
				}
			}

			if(DropdownItems1 == null)
			{
				foreach (Transform child  in launcher.gameObject.transform) 
				{
					if(child.gameObject.name == "Canvas Mobile Button")
					{
						foreach (Transform child1  in child) 
						{
							if(child1.gameObject.name == "Panel")
							{
								foreach (Transform child2  in child1) 
								{
									if(child2.gameObject.name == "DropdownItems1")
									{
										DropdownItems1 = child2.gameObject;
										break;
									}
								}
							}
						}
					}
				}
			}

			if (PreviewMenuInventory == null)
			{
				foreach (Transform child  in launcher.gameObject.transform) 
				{
					if(child.gameObject.name == "Canvas View Item")
					{
						PreviewMenuInventory = child.gameObject;
						break;
					}
				}
			}

			if (PreviewCameraInventory == null)
			{
				// If /Welnerix/PreviewItem or its "Camera Inventory" child is missing, the camera
				// stays null and PressLookAt does nothing.
				GameObject preview = GameObject.Find("/Welnerix/PreviewItem");
				if(preview)
				{
					foreach (Transform child  in preview.transform) 
					{
						if(child.gameObject.name == "Camera Inventory")
						{
							PreviewCameraInventory = child.GetComponent<Camera>();
							break;
						}
					}
				}
			}

			// OffInventory uses UiInventory and MenuInventory with no null check, so both must be
			// set or found by this point.
			OffInventory();
		}

		// Use this for initialization
		void Start ()
		{
			pv = WelnerixCommon.Instance;
			// Owner defaults to the first selected character when there is one; ShowInventory and
			// the other Show methods replace it later.
			if(pv.Selected.Count>0 && pv.Selected[0]!=null)
			{
				Owner = WelnerixCommon.Instance.Selected[0].GetComponent<WelnerixEvent>();
			}
		}	

		void OnEnable()
		{
			pv = WelnerixCommon.Instance;
			if(pv != null)
			{
				// BlockTarget is raised while this component is enabled and lowered in OnDisable.
				// The null check covers the case where the WelnerixCommon singleton does not exist
				// yet.
				pv.BlockTarget = true;
			}
		}

		void OnDisable()
		{
			pv = WelnerixCommon.Instance;
			if(pv != null)
			{
				pv.BlockTarget = false;
			}
		}

		
		public void OnInventory()
		{
			UiInventory.gameObject.SetActive(true);
		}
		
		public void OffInventory()
		{
			// Preview camera and preview menu are optional and checked for null. The inventory
			// grid and menu are not.
			if(PreviewCameraInventory!=null)
			{
				PreviewCameraInventory.gameObject.SetActive(false);
			}
			
			if(PreviewMenuInventory!=null)
			{
				PreviewMenuInventory.gameObject.SetActive(false);
			}
			UiInventory.gameObject.SetActive(false);
			MenuInventory.gameObject.SetActive(false);
		}
		
		public void OffMenu()
		{
			MenuInventory.gameObject.SetActive(false);
		}

		/// <summary>
		/// Opens the slot menu for the slot named "Slot"+step. An empty slot returns before the
		/// menu opens and leaves ActiveItem as it was. If no slot has that name, the menu still
		/// opens and acts on the ActiveItem left by an earlier call.
		/// </summary>
		public void ButtonNr(int step)
		{
			foreach (Transform child  in UiInventory.gameObject.transform) 
			{
				if(child.gameObject.name == "Slot"+step)
				{
					if(child.GetComponent<DragInventory>().DragItem == null)
					{
						return;
					}
					ActiveItem = child.GetComponent<DropInventory>().ItemIndex;
				}
			}
			MenuInventory.gameObject.SetActive(true);			
		}

		/// <summary>
		/// Shows the price of the vendor item in slot step. The Info panel is cleared first, and
		/// then each price ingredient fills the next SlotSource (1, 2, ...) with its supply picture
		/// and quantity.
		/// </summary>
		public void BuyButtonNr(int step)
		{
			Transform info = null;
			int nrsupply = 1;
			GameObject okButton = null;
			Transform slotChildBt = null;
			ItemForBuy = null;
			foreach (Transform child  in BuyUiInventory.gameObject.transform) 
			{
				if(child.gameObject.name == "Slot"+step)
				{
					BuyActiveItem = child.GetComponent<DropInventory>().ItemIndex;
					ItemForBuy = child.GetComponent<DragInventory>().DragItem;
				}
				
				if(child.gameObject.name == "Info")
				{
					info = child;
					foreach (Transform child1  in child) 
					{
						if(child1.gameObject.name.Contains("Item Title"))
						{
							child1.GetComponent<Text>().text = string.Empty;
						}
						if(child1.gameObject.name.Contains("Item Description"))
						{
							child1.GetComponent<Text>().text = string.Empty;
						}
						if(child1.gameObject.name.Contains("SlotSource"))
						{
							child1.gameObject.SetActive(false);
						}
						if(child1.gameObject.name == "Ok")
						{
							okButton = child1.gameObject;
							child1.gameObject.SetActive(false);
						}
					}
				}
			}

			// Ok stays hidden when the clicked slot is empty, because the clearing pass above
			// already switched it off.
			if(ItemForBuy == null)
			{
				return;
			}

			foreach (WelnerixIngredient ing in ItemForBuy.Price)
			{
				foreach (Transform child  in info) 
				{
					if(child.gameObject.name.Contains("Item Title"))
					{
						child.GetComponent<Text>().text = pv.dTtranslate(ItemForBuy.FullName);
					}
					
					if(child.gameObject.name.Contains("Item Description"))
					{
						child.GetComponent<Text>().text = pv.dTtranslate(ItemForBuy.Description);
					}

					// The slot's ItemImage overlay is switched on here and taken off below when
					// the buyer has enough. A visible overlay therefore marks a missing
					// ingredient.
					if(child.gameObject.name.Contains("SlotSource"+nrsupply))
					{
						foreach (WelnerixSupply sup in pv.welnerixDB.supply)
						{
							if(sup.symbol == ing.symbol)
							{
								child.GetComponent<Image>().sprite = Instantiate(sup.picture);
							}
						}
						child.gameObject.SetActive(true);
						foreach (Transform child2  in child)
						{
							if(child2.gameObject.name == "itemcount")
							{
								child2.gameObject.SetActive(true);
								child2.GetComponent<Text>().text = ing.quantity.ToString();
								break;
							}
						}
						slotChildBt = child;

						foreach (Transform child2  in slotChildBt) 
						{
							if(child2.gameObject.name == "ItemImage")
							{
								child2.gameObject.SetActive(true);
								break;
							}
						}
						break;
					}
				}
				
				// The player must hold at least the price quantity in one Supplies entry with that
				// symbol. For example, a price of 5 against a held 7 takes the overlay off, while
				// a held 3 leaves it on and keeps Ok hidden.
				foreach (WelnerixIngredient owneing in Owner.Supplies)
				{
					if(owneing.symbol ==ing.symbol && owneing.quantity >= ing.quantity)
						{
						foreach (Transform child2  in slotChildBt) 
						{
							if(child2.gameObject.name == "ItemImage")
							{
								child2.gameObject.SetActive(false);
								break;
							}
						}
					}
				}
				nrsupply++;
			}

			// Ok appears only when no visible SlotSource still shows its overlay. An item with an
			// empty Price list shows Ok at once.
			if(okButton!=null)
			{
				bool show = true;
				foreach (Transform child  in info) 
				{
					if(child.gameObject.activeSelf && child.gameObject.name.Contains("SlotSource"))
					{
						foreach (Transform child1  in child) 
						{
							if(child1.gameObject.name == "ItemImage" && child1.gameObject.activeSelf)
							{
								show = false;
							}
						}
					}
				}
				okButton.SetActive(show);
			}
		}

		/// <summary>
		/// Mirror of BuyButtonNr for the player's item in sell slot step. It tests the vendor's
		/// Supplies, so Ok depends on whether the vendor can pay the price.
		/// </summary>
		public void SellButtonNr(int step)
		{
			Transform info = null;
			int nrsupply = 1;
			GameObject okButton = null;
			Transform slotChildBt = null;
			ItemForSell = null;
			foreach (Transform child  in SellUiInventory.gameObject.transform) 
			{
				if(child.gameObject.name == "Slot"+step)
				{
					SellActiveItem = child.GetComponent<DropInventory>().ItemIndex;
					ItemForSell = child.GetComponent<DragInventory>().DragItem;
				}
				
				if(child.gameObject.name == "Info")
				{
					info = child;
					foreach (Transform child1  in child) 
					{
						if(child1.gameObject.name.Contains("Item Title"))
						{
							child1.GetComponent<Text>().text = string.Empty;
						}
						if(child1.gameObject.name.Contains("Item Description"))
						{
							child1.GetComponent<Text>().text = string.Empty;
						}
						if(child1.gameObject.name.Contains("SlotSource"))
						{
							child1.gameObject.SetActive(false);
						}
						if(child1.gameObject.name == "Ok")
						{
							okButton = child1.gameObject;
							child1.gameObject.SetActive(false);
						}
					}
				}
			}

			if (ItemForSell == null)
			{
				return;
			}

			foreach (WelnerixIngredient ing in ItemForSell.Price)
			{
				foreach (Transform child  in info) 
				{
					if(child.gameObject.name.Contains("Item Title"))
					{
						child.GetComponent<Text>().text = pv.dTtranslate(ItemForSell.FullName);
					}
					
					if(child.gameObject.name.Contains("Item Description"))
					{
						child.GetComponent<Text>().text = pv.dTtranslate(ItemForSell.Description);
					}
					
					if(child.gameObject.name.Contains("SlotSource"+nrsupply))
					{
						foreach (WelnerixSupply sup in pv.welnerixDB.supply)
						{
							if(sup.symbol == ing.symbol)
							{
								child.GetComponent<Image>().sprite = Instantiate(sup.picture);
							}
						}
						child.gameObject.SetActive(true);
						foreach (Transform child2  in child)
						{
							if(child2.gameObject.name == "itemcount")
							{
								child2.gameObject.SetActive(true);
								child2.GetComponent<Text>().text = ing.quantity.ToString();
								break;
							}
						}
						slotChildBt = child;
						
						foreach (Transform child2  in slotChildBt) 
						{
							if(child2.gameObject.name == "ItemImage")
							{
								child2.gameObject.SetActive(true);
								break;
							}
						}
						break;
					}
				}
				
				foreach (WelnerixIngredient owneing in Vendor.Supplies)
				{
					if (owneing.symbol == ing.symbol && owneing.quantity >= ing.quantity)
					{
						foreach (Transform child2  in slotChildBt) 
						{
							if(child2.gameObject.name == "ItemImage")
							{
								child2.gameObject.SetActive(false);
								break;
							}
						}
					}
				}
				nrsupply++;
			}
			
			if(okButton!=null)
			{
				bool show = true;
				foreach (Transform child  in info) 
				{
					if(child.gameObject.activeSelf && child.gameObject.name.Contains("SlotSource"))
					{
						foreach (Transform child1  in child) 
						{
							if(child1.gameObject.name == "ItemImage" && child1.gameObject.activeSelf)
							{
								show = false;
							}
						}
					}
				}
				okButton.SetActive(show);
			}
		}

		/// <summary>
		/// Copies the transaction slider's value into its CurrValue label. The path
		/// ModalPanel/ModalDialog/Slider/CurrValue must match the modal's hierarchy.
		/// </summary>
		public void SetBuyItemSlider()
		{
			foreach (Transform child  in TransactionUiInventory.transform) 
			{
				if(child.gameObject.name=="ModalPanel")
				{
					foreach (Transform child1  in child) 
					{
						if (child1.gameObject.name=="ModalDialog")
						{
							foreach (Transform child2  in child1) 
							{
								if (child2.gameObject.name=="Slider")
								{
									foreach (Transform child3  in child2) 
									{
										if (child3.gameObject.name=="CurrValue")
										{
											child3.gameObject.GetComponent<Text>().text = child2.gameObject.GetComponent<Slider>().value.ToString();
										}
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Buys the item in the clicked buy slot. The quantity offered is the lower of the vendor's
		/// stock of that name and what Owner.CheckToBuy allows; for example, a stock of 4 and a
		/// limit of 2 gives a slider up to 2.
		/// </summary>
		public void BuyItem()
		{
			// set params to modal
			if(ItemForBuy == null)
			{
				return;
			}
			TransactionItemForBuy = ItemForBuy;
			TransactionVendor = Vendor;
			TransactionBuyer = Owner;
			// A count of 0 on either side ends here. Exactly one unit is bought at once with no
			// modal.
			int count = Vendor.CountItem(ItemForBuy.name);
			int slots = Owner.CheckToBuy(ItemForBuy);
			if(count > slots)
			{
				count = slots;
			}

			if(count == 0)
			{
				return;
			}
			
			if(count == 1)
			{
				// WelnerixCommon.BuyItem takes the seller before the buyer. SellItem passes the
				// same two in the other order.
				pv.BuyItem(ItemForBuy.name, 1, Vendor.gameObject, Owner.gameObject);
				ShowVendor(Vendor.gameObject);
			}
			else
			{
				// The modal slider's range is 1 to count, and it starts at 1 with the item's
				// picture and name in the text panel.
				foreach (Transform child  in TransactionUiInventory.transform) 
				{
					if(child.gameObject.name=="ModalPanel")
					{
						foreach (Transform child1  in child) 
						{
							if (child1.gameObject.name=="ModalDialog")
							{
								foreach (Transform child2  in child1) 
								{
									if (child2.gameObject.name=="Slider")
									{
										child2.gameObject.GetComponent<Slider>().maxValue = count;
										foreach (Transform child3  in child2) 
										{
											if (child3.gameObject.name=="MaxValue")
											{
												child3.gameObject.GetComponent<Text>().text = count.ToString();
											}
											
											if (child3.gameObject.name=="CurrValue")
											{
												int defaultcount = 1;
												child2.gameObject.GetComponent<Slider>().value = defaultcount;
												child3.gameObject.GetComponent<Text>().text = defaultcount.ToString();
											}
										}
									}
									
									if (child2.gameObject.name=="TextPanel")
									{
										foreach (Transform child3  in child2) 
										{
											if (child3.gameObject.name=="Image")
											{
												child3.gameObject.GetComponent<Image>().sprite = ItemForBuy.picture;
											}
											
											if (child3.gameObject.name=="Text")
											{
												child3.gameObject.GetComponent<Text>().text = pv.dTtranslate(ItemForBuy.FullName);
											}
										}
									}
								}
							}
						}
					}
				}
				TransactionUiInventory.SetActive(true);
			}
		}

		/// <summary>
		/// Same flow as BuyItem with the roles swapped: the player sells to the vendor. The result
		/// goes into the shared transaction fields, so BuyItemYesButton completes both kinds of
		/// trade.
		/// </summary>
		public void SellItem()
		{
			// set params to modal
			if(ItemForSell == null)
			{
				return;
			}
			TransactionItemForBuy = ItemForSell;
			TransactionVendor = Owner;
			TransactionBuyer = Vendor;
			int count = Owner.CountItem(ItemForSell.name);
			int slots = Vendor.CheckToBuy(ItemForSell);
			if(count > slots)
			{
				count = slots;
			}

			if(count == 0)
			{
				return;
			}
			
			if(count == 1)
			{
				pv.BuyItem(ItemForSell.name, 1, Owner.gameObject, Vendor.gameObject);
				ShowVendor(Vendor.gameObject);
			}
			else
			{
				foreach (Transform child  in TransactionUiInventory.transform) 
				{
					if(child.gameObject.name=="ModalPanel")
					{
						foreach (Transform child1  in child) 
						{
							if (child1.gameObject.name=="ModalDialog")
							{
								foreach (Transform child2  in child1) 
								{
									if (child2.gameObject.name=="Slider")
									{
										child2.gameObject.GetComponent<Slider>().maxValue = count;
										foreach (Transform child3  in child2) 
										{
											if (child3.gameObject.name=="MaxValue")
											{
												child3.gameObject.GetComponent<Text>().text = count.ToString();
											}
											
											if (child3.gameObject.name=="CurrValue")
											{
												int defaultcount = 1;
												child2.gameObject.GetComponent<Slider>().value = defaultcount;
												child3.gameObject.GetComponent<Text>().text = defaultcount.ToString();
											}
										}
									}
									
									if (child2.gameObject.name=="TextPanel")
									{
										foreach (Transform child3  in child2) 
										{
											if (child3.gameObject.name=="Image")
											{
												child3.gameObject.GetComponent<Image>().sprite = ItemForSell.picture;
											}
											
											if (child3.gameObject.name=="Text")
											{
												child3.gameObject.GetComponent<Text>().text = pv.dTtranslate(ItemForSell.FullName);
											}
										}
									}
								}
							}
						}
					}
				}
				TransactionUiInventory.SetActive(true);
			}
		}

		/// <summary>
		/// Cancels by hiding the modal. The captured transaction is left as it is and is replaced
		/// at the next BuyItem or SellItem.
		/// </summary>
		public void BuyItemNoButton()
		{
			TransactionUiInventory.SetActive(false);
		}


		/// <summary>
		/// Confirms the modal trade. Stock and room are checked again first, so a party that
		/// changed since the modal opened can end the trade with a count of 0; the amount traded is
		/// then read from the slider.
		/// </summary>
		public void BuyItemYesButton()
		{
			TransactionUiInventory.SetActive(false);
			// set params to modal
			if(TransactionItemForBuy == null)
			{
				return;
			}
			int count = TransactionVendor.CountItem(TransactionItemForBuy.name);
			int slots = TransactionBuyer.CheckToBuy(TransactionItemForBuy);
			if(count > slots)
			{
				count = slots;
			}
			
			if(count == 0)
			{
				return;
			}
			foreach (Transform child  in TransactionUiInventory.transform) 
			{
				if(child.gameObject.name=="ModalPanel")
				{
					foreach (Transform child1  in child) 
					{
						if (child1.gameObject.name=="ModalDialog")
						{
							foreach (Transform child2  in child1) 
							{
								if (child2.gameObject.name=="Slider")
								{
									foreach (Transform child3  in child2) 
									{
										if (child3.gameObject.name=="CurrValue")
										{
											count = (int)child2.gameObject.GetComponent<Slider>().value;
											pv.BuyItem(TransactionItemForBuy.name, count, TransactionVendor.gameObject, TransactionBuyer.gameObject);
										}
									}
								}
							}
						}
					}
				}
			}
			// Redraws with the Vendor field, not TransactionVendor. After a sale the transaction's
			// seller is the player, but the vendor is still the window to redraw.
			ShowVendor(Vendor.gameObject);
		}

		/// <summary>
		/// Uses the selected character's Items[ActiveItem]. When the character's stored
		/// "ClosestInterativeObject" has a WelnerixEvent, the item is used on it: the target
		/// records the item as "LastUse" and receives OnUseOnMe. Otherwise only the character and
		/// the item get OnUse. Both ways close the slot menu and the inventory.
		/// </summary>
		public void PressUse()
		{
			pv = WelnerixCommon.Instance;
			bool found = false;
			if(pv != null)
			{
				WelnerixEvent owner = pv.Selected[0].GetComponent<WelnerixEvent>();
				GameObject go = owner.GetGOInternalValues("ClosestInterativeObject");
				WelnerixEvent target = null;
				if(go)
				{
					target = go.GetComponent<WelnerixEvent>();
				}

				if(target)
				{
					found = true;
					pv.Selected[0].GetComponent<WelnerixEvent>().CallEvent("OnUse", string.Empty);
					// An entry with no object still fires the character's and the target's events,
					// but nothing is stored as "LastUse".
					if(pv.Selected[0].GetComponent<WelnerixEvent>().Items[ActiveItem].o_value)
					{
						pv.Selected[0].GetComponent<WelnerixEvent>().Items[ActiveItem].o_value.CallEvent("OnUse", string.Empty);
						target.SetWelnerixInternalValues("LastUse", pv.Selected[0].GetComponent<WelnerixEvent>().Items[ActiveItem].o_value);
					}
					target.CallEvent("OnUseOnMe", string.Empty);
					MenuInventory.gameObject.SetActive(false);
					UiInventory.gameObject.SetActive(false);
				}
			}

			if(!found)
			{
				WelnerixEvent ev = pv.Selected[0].GetComponent<WelnerixEvent>();
				ev.CallEvent("OnUse", string.Empty);
				WelnerixObjCommon item = ev.Items[ActiveItem].o_value;
				item.CallEvent("OnUse", string.Empty);
				MenuInventory.gameObject.SetActive(false);
				UiInventory.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Turns on the owner's skill with this symbol, adding it when the owner lacks it. Skills
		/// of skill_type 4 are run as soon as they are enabled. After AddSkill the new node is read
		/// from the end of Skills.
		/// </summary>
		public bool EnableSkill(string skill_symbol)
		{
			bool foundTo = false;
			for (int i = 0; i<Owner.Skills.Count; i++)
			{
				if (Owner.Skills[i].skill.skill_symbol == skill_symbol)
				{
					Owner.Skills[i].enable = true;
					if (Owner.Skills[i].skill.skill_type == 4)
					{
						Owner.RunSkill(skill_symbol);
					}
					foundTo = true;
					break;
				}
			}

			if(!foundTo)
			{
				Owner.AddSkill(skill_symbol, true);
				if(Owner.Skills[Owner.Skills.Count-1].skill.skill_type == 4)
				{
					Owner.RunSkill(skill_symbol);
				}
				foundTo = true;
			}

			return foundTo;
		}



		/// <summary>
		/// Only the first node with the symbol is disabled, and an unknown symbol changes nothing.
		/// </summary>
		public void DisableSkill(string skill_symbol)
		{
			for (int i = 0; i<Owner.Skills.Count; i++)
			{
				if (Owner.Skills[i].skill.skill_symbol == skill_symbol)
				{
					Owner.Skills[i].enable = false;
					break;
				}
			}
		}

		/// <summary>
		/// Fires slot nr of the skill bar. An inventory item numbered nr is used through PressUse.
		/// Otherwise an owner skill bound to slot nr is fired, with the owner itself as the item.
		/// </summary>
		public void PressSkill(int nr)
		{
			// Nothing fires while one of the windows tracked by WelnerixCommon is open.
			if(WelnerixCommon.Instance.CheckActiveWindows(string.Empty))
			{
				return ;
			}

			// GameObject.Find returns the first active object of that name anywhere in the scene.
			// A visible ItemImage overlay on it blocks the press.
			GameObject sl = GameObject.Find("Slot"+nr);
			if(sl)
			{
				foreach (Transform child  in sl.transform) 
				{
					if(child.gameObject.name == "ItemImage" && child.gameObject.activeSelf)
					{
						return;
					}
				}
			}
			pv = WelnerixCommon.Instance;
			WelnerixEvent owner = pv.Selected[0].GetComponent<WelnerixEvent>();
			WelnerixObjCommon item = null;
			int count = 0;
			for (int i = 0; i<owner.Items.Count; i++)
			{
				if (owner.Items[i].last_int == nr)
				{
					// ActiveItem is set before PressUse, which reads Items[ActiveItem].
					ActiveItem = i;
					PressUse();
					item = pv.Selected[0].GetComponent<WelnerixEvent>().Items[ActiveItem].o_value;
					break;
				}
			}

			// count keeps the index of the matching skill node. For an inventory item it stays 0,
			// so the item's first skill is the one fired.
			if(item == null)
			{
				for (int i = 0; i<owner.Skills.Count; i++)
				{
					if (owner.Skills[i].slot == nr)
					{
						count = i;
						pv.SetCameraCrossHair(owner.Skills[count].skill.crosshair);
						item = pv.Selected[0].GetComponent<WelnerixEvent>();
						break;
					}
				}
			}

			// OnSkill goes to the owner, and also to the item when the item is a separate object.
			if(item)
			{
				owner.CallEvent("OnSkill", string.Empty);
				if(item != owner)
				{
					item.CallEvent("OnSkill", string.Empty);
				}
				if(item.Skills != null && item.Skills.Count>0)	
				{
					bool startDestroyAgain = false;
					pv.SetCameraCrossHair(item.Skills[count].skill.crosshair);
					// se adauga variabilele skillului in memoria proprietarului
					for (int l = 0; l<item.Skills[count].skill.LocalValues.Count; l++) 
					{
						// Each of the skill's local values is copied into the owner's memory as a
						// Temporary value of the matching type; types not listed here are skipped.
						if(item.Skills[count].skill.LocalValues[l].type == (int)VariableTypeEvent.WelnerixEvent) 
						{
							owner.SetWelnerixInternalValues(item.Skills[count].skill.LocalValues[l].varname, item.Skills[count].skill.LocalValues[l].o_value, WelnerixCommon.VariableOptions.Temporary);
						}
						if(item.Skills[count].skill.LocalValues[l].type == (int)VariableTypeEvent.Float) 
						{
							owner.SetFloatInternalValues(item.Skills[count].skill.LocalValues[l].varname, item.Skills[count].skill.LocalValues[l].f_value, WelnerixCommon.VariableOptions.Temporary);
						}
						if(item.Skills[count].skill.LocalValues[l].type == (int)VariableTypeEvent.GameObject) 
						{
							owner.SetGOInternalValues(item.Skills[count].skill.LocalValues[l].varname, item.Skills[count].skill.LocalValues[l].go_value, WelnerixCommon.VariableOptions.Temporary);
						}
						if(item.Skills[count].skill.LocalValues[l].type == (int)VariableTypeEvent.Vector3) 
						{
							owner.SetVector3InternalValues(item.Skills[count].skill.LocalValues[l].varname, item.Skills[count].skill.LocalValues[l].v3_value, WelnerixCommon.VariableOptions.Temporary);
						}
						if(item.Skills[count].skill.LocalValues[l].type == (int)VariableTypeEvent.Vector2) 
						{
							owner.SetVector2InternalValues(item.Skills[count].skill.LocalValues[l].varname, item.Skills[count].skill.LocalValues[l].v2_value, WelnerixCommon.VariableOptions.Temporary);
						}
						if(item.Skills[count].skill.LocalValues[l].type == (int)VariableTypeEvent.Bool) 
						{
							owner.SetBoolInternalValues(item.Skills[count].skill.LocalValues[l].varname, item.Skills[count].skill.LocalValues[l].b_value, WelnerixCommon.VariableOptions.Temporary);
						}
						if(item.Skills[count].skill.LocalValues[l].type == (int)VariableTypeEvent.AudioClip) 
						{
							owner.SetAudioClipInternalValues(item.Skills[count].skill.LocalValues[l].varname, item.Skills[count].skill.LocalValues[l].audio_value, WelnerixCommon.VariableOptions.Temporary);
						}
					}

					// se deplaseaza time next  in momentul apasarii butonului
					item.CountSkill(item.Skills[count].skill.time_nextcountdown, nr);

					// se lanseaza toate Events
					for(int e = 0; e< item.Skills[count].skill.Events.Count; e++)
					{
						// Instructions is passed as the event text. OnSkillStart and OnSkillEnd
						// run on the owner with the "HitObject" name, and OnSkillButtonPress runs
						// on the item.
						string uid = item.Skills[count].skill.Events[e].Instructions;
						// se lanseaza delayed fiecare event
						if(item.Skills[count].skill.Events[e].Name == "OnSkillStart")
						{
							StartCoroutine(owner.StartSkillAfter("HitObject", item.Skills[count].skill, uid));
						}
						if(item.Skills[count].skill.Events[e].Name == "OnSkillButtonPress")
						{
							StartCoroutine(item.DoStringC(uid));
						}
						if(item.Skills[count].skill.Events[e].Name == "OnSkillEnd")
						{
							startDestroyAgain = true;
							StartCoroutine(owner.DestroySkillAfter("HitObject", item.Skills[count].skill, uid, null, -1f));
						}
					}
					// A skill with no OnSkillEnd event still gets a DestroySkillAfter call, with
					// empty instructions.
					if(!startDestroyAgain)
					{
						StartCoroutine(owner.DestroySkillAfter("HitObject", item.Skills[count].skill, string.Empty, null, -1f));
					}
				}
			}
		}

		/// <summary>
		/// The hotkeys: a key of the database's input table (Button1 or Button2) presses slot val.
		/// </summary>
		void Update()
		{
			// Keys are read every frame, and each input table entry fires its own slot, so two
			// entries bound to the same key both fire.
			foreach (WelnerixInput input in WelnerixCommon.Instance.welnerixDB.inputs)
			{
				if (Input.GetKeyDown(input.Button1) || Input.GetKeyDown(input.Button2))
				{
					PressSkill(input.val);
				}
			}
		}

		/// <summary>
		/// Drops Items[ActiveItem] of the selected character at the character's feet and removes it
		/// from the list. A prefab asset is cloned first so a scene object is dropped, and the
		/// clone keeps a link to it in myprefab.
		/// </summary>
		public void PressDrop()
		{
			pv = WelnerixCommon.Instance;
			if(pv != null)
			{
				pv.Selected[0].GetComponent<WelnerixEvent>().CallEvent("OnDrop", string.Empty);
			}
			WelnerixEvent ev = pv.Selected[0].GetComponent<WelnerixEvent>().Items[ActiveItem].o_value;
			bool isPrefab = pv.IsPrefab(ev.gameObject);
			if(isPrefab)
			{
				WelnerixEvent ev2 = Instantiate(ev);
				ev2.myprefab = ev.gameObject;
				pv.Selected[0].GetComponent<WelnerixEvent>().Items[ActiveItem].o_value = ev2;


			}

			pv.Selected[0].GetComponent<WelnerixEvent>().Items[ActiveItem].o_value.CallEvent("OnDrop", string.Empty);

			// posY is the mesh height times the local Y scale, and the item is raised by half of
			// it. A mesh 2 units high at scale 0.5 stands 1 unit tall and is placed 0.5 above the
			// character's position.
			float posY = 0;
			if(pv.Selected[0].GetComponent<WelnerixEvent>().Items[ActiveItem].o_value.gameObject.GetComponent<MeshFilter>() != null)
			{
				Mesh mesh = pv.Selected[0].GetComponent<WelnerixEvent>().Items[ActiveItem].o_value.gameObject.GetComponent<MeshFilter>().mesh;
				posY = (mesh.bounds.size.y * pv.Selected[0].GetComponent<WelnerixEvent>().Items[ActiveItem].o_value.gameObject.transform.localScale.y);
			}
			pv.Selected[0].GetComponent<WelnerixEvent>().Items[ActiveItem].o_value.gameObject.transform.position = pv.Selected[0].gameObject.transform.position;
			pv.Selected[0].GetComponent<WelnerixEvent>().Items[ActiveItem].o_value.gameObject.transform.position += new Vector3(0, posY/2, 0);
			pv.Selected[0].GetComponent<WelnerixEvent>().Items[ActiveItem].o_value.gameObject.SetActive(true);
			// Unparenting with worldPositionStays true keeps the position just set.
			pv.Selected[0].GetComponent<WelnerixEvent>().Items[ActiveItem].o_value.gameObject.transform.SetParent(null , true);



			// The dropped entry itself is removed, after the scene copy has been placed.
			pv.Selected[0].GetComponent<WelnerixEvent>().Items[ActiveItem].o_value.RemoveInternalValues("Owner");
			pv.Selected[0].GetComponent<WelnerixEvent>().Items.RemoveAt(ActiveItem);

			// ActiveItem now points past the removed entry, so ButtonNr must choose a slot again
			// before the next menu action.
			MenuInventory.gameObject.SetActive(false);
			UiInventory.gameObject.SetActive(false);

		}

		
		
		public void PressLookAt()
		{
			OffInventory();
			pv = WelnerixCommon.Instance;
			if(pv != null && PreviewCameraInventory != null)
			{
				pv.GameCamera.gameObject.SetActive(false);
				PreviewCameraInventory.gameObject.SetActive(true);
				WelnerixEvent item = pv.Selected[0].GetComponent<WelnerixEvent>();

				if(item.Items[ActiveItem].o_value.ObjInPreview != null)
				{
					previewItem = item.Items[ActiveItem].o_value.ObjInPreview;
				}
				else
				{
					previewItem = item.Items[ActiveItem].o_value;
				}
				previewItem.CallEvent("OnInventoryLookAtStart", string.Empty);
				bool isPrefab = pv.IsPrefab(previewItem.gameObject);
				if(isPrefab)
				{
					GameObject initialItem = previewItem.gameObject;
					previewItem = Instantiate(previewItem);
					previewItem.myprefab = initialItem;
					if(item.Items[ActiveItem].o_value.ObjInPreview == null)
					{
						pv.Selected[0].GetComponent<WelnerixEvent>().Items[ActiveItem].o_value = previewItem;
					}
				}

				// Local transform and kinematic state are saved on the object and restored by
				// BackInventory. The body is made kinematic so it does not fall at the preview
				// spot.
				previewItem.orgTranslocalScale = previewItem.transform.localScale;
				previewItem.orgTranslocalRotation = previewItem.transform.localRotation;
				previewItem.orgTranslocalPosition = previewItem.transform.localPosition;
				if(previewItem.gameObject.GetComponent<Rigidbody>() != null)
				{
					previewItem.orgisKinematic = previewItem.gameObject.GetComponent<Rigidbody>().isKinematic;
					previewItem.gameObject.GetComponent<Rigidbody>().isKinematic = true;
				}
				else if(previewItem.gameObject.GetComponent<Rigidbody2D>() != null)
				{
					previewItem.orgisKinematic = previewItem.gameObject.GetComponent<Rigidbody2D>().isKinematic;
					previewItem.gameObject.GetComponent<Rigidbody2D>().isKinematic = true;
				}
				
				previewItem.gameObject.gameObject.transform.position = PreviewCameraInventory.GetComponent<MouseOrbit>().scene.transform.position;

				// The previous orbit target is hidden before the new item becomes the target.
				PreviewCameraInventory.GetComponent<MouseOrbit>().Target.gameObject.SetActive(false);
				PreviewCameraInventory.GetComponent<MouseOrbit>().Target = previewItem.gameObject.transform;
				PreviewCameraInventory.GetComponent<MouseOrbit>().Target.gameObject.SetActive(true);
				PreviewMenuInventory.SetActive(true);
			}
		}

		/// <summary>
		/// Passes Items[ActiveItem] to the object stored as "ClosestInterativeObject". The target
		/// must be active. The item's "Owner" value is pointed at the target, and the same entry
		/// object is added to the target's Items before it leaves the giver's list.
		/// </summary>
		public void PressGive()
		{
			pv = WelnerixCommon.Instance;
			if(pv != null)
			{
				WelnerixEvent owner = pv.Selected[0].GetComponent<WelnerixEvent>();
				GameObject go = owner.GetGOInternalValues("ClosestInterativeObject");
				WelnerixEvent target = null;
				if(go)
				{
					target = go.GetComponent<WelnerixEvent>();
				}
				
				if(target && target.gameObject.activeSelf)
				{
					owner.CallEvent("OnGive", string.Empty);
					owner.Items[ActiveItem].o_value.CallEvent("OnGive", string.Empty);
					owner.Items[ActiveItem].o_value.SetWelnerixInternalValues("Owner", target);
					target.Items.Add(owner.Items[ActiveItem]);
					owner.Items.Remove(owner.Items[ActiveItem]);
					target.CallEvent("OnReceive", string.Empty);

					MenuInventory.gameObject.SetActive(false);
					UiInventory.gameObject.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Puts obj into every slot whose DropInventory allows slotname, in the equipment panels,
		/// the mobile button panel and every object tagged "EquipmentSlots". Slot numbers come from
		/// the name after its first four characters, so "Slot165" is slot 165. Only matches in
		/// "EquipmentPanel 3D" set the return value, and the last one wins; -1 means none was found
		/// there.
		/// </summary>
		public int SetItemInSlotEq(string slotname, WelnerixObjCommon obj)
		{
			if(slotname == string.Empty)
			{
				return -1;
			}
			int found = -1;
			GameObject launcher = GameObject.Find("/Welnerix/WelnerixGUI");
			if(launcher)
			{
				foreach (Transform child  in launcher.gameObject.transform) 
				{
					if(child.gameObject.name == "Canvas Equipment")
					{
						foreach (Transform child1  in child) 
						{
							if(child1.gameObject.name == "Equipment Drag Area")
							{
								foreach (Transform child2 in child1) 
								{
									if(child2.gameObject.name == "EquipmentPanel 3D")
									{
										foreach (Transform child3  in child2) 
										{
											DropInventory dr = child3.GetComponent<DropInventory>();
											if(dr && dr.EquipmentSlotAllow == slotname)
											{
												// Convert.ToInt32 throws when the name after "Slot"
												// is not a number.
												found = Convert.ToInt32(child3.name.Substring(4));
												SetObjInSlot(child3.gameObject, obj, found);
											}
										}
									}
									if(child2.gameObject.name == "EquipmentPanel 2D")
									{
										foreach (Transform child3  in child2) 
										{
											DropInventory dr = child3.GetComponent<DropInventory>();
											if(dr && dr.EquipmentSlotAllow == slotname)
											{
												SetObjInSlot(child3.gameObject, obj, Convert.ToInt32(child3.name.Substring(4)));
											}
										}
									}
								}
							}
						}
						
					}

					if(child.gameObject.name == "Canvas Mobile Button")
					{
						foreach (Transform child1  in child) 
						{
							if(child1.gameObject.name == "Panel")
							{
								foreach (Transform child2 in child1) 
								{
									DropInventory dr = child2.GetComponent<DropInventory>();
									if(dr && dr.EquipmentSlotAllow == slotname)
									{
										SetObjInSlot(child2.gameObject, obj, Convert.ToInt32(child2.name.Substring(4)));
									}
								}
							}
						}
						
					}
				}
			}

			GameObject[] gotags = GameObject.FindGameObjectsWithTag("EquipmentSlots");
			foreach (GameObject go1 in gotags) 
			{
				DropInventory dr = go1.GetComponent<DropInventory>();
				if(dr && dr.EquipmentSlotAllow == slotname)
				{
					SetObjInSlot(go1, obj, Convert.ToInt32(go1.name.Substring(4)));
				}
			}
			return found;
		}

		/// <summary>
		/// Binds a skill node to the tagged slot named "Slot"+slotnr; the slot holds that one skill.
		/// </summary>
		public void SetSkillInSlot(int slotnr, WelnerixElementNode obj)
		{
			GameObject[] gotags = GameObject.FindGameObjectsWithTag("EquipmentSlots");
			foreach (GameObject go1 in gotags) 
			{
				if(go1)
				{
					Transform child = go1.gameObject.transform;
					// Substring(0,4) throws for a tagged object whose name is shorter than four
					// characters.
					if (child.gameObject.name.Substring(0,4) == "Slot" && child.gameObject.name.Substring(4) == slotnr.ToString())
					{
						obj.slot = slotnr;
						child.gameObject.SetActive(true);
						child.gameObject.GetComponent<DropInventory>().DropSlot = child.gameObject;
						child.gameObject.GetComponent<DropInventory>().Owner = Owner;
						child.gameObject.GetComponent<DropInventory>().containerImage = child.gameObject.GetComponent<Image>();
						child.gameObject.GetComponent<DropInventory>().receivingImage = child.gameObject.GetComponent<Image>();
						child.gameObject.GetComponent<DragInventory>().DragSlot = child.gameObject;
						child.gameObject.GetComponent<DragInventory>().Owner = Owner;
						child.gameObject.GetComponent<DragInventory>().DragParent = null;
						// Listeners are cleared so the slot button runs no stale handler.
						child.GetComponent<Button>().onClick.RemoveAllListeners();
						if(obj.skill.picture)
						{
							child.GetComponent<Image>().sprite = Instantiate(obj.skill.picture);
						}
						foreach (Transform child1  in child.transform) 
						{
							if(child1.gameObject.name == "itemcount")
							{
								countitem[slotnr] = 1;
								if(countitem[slotnr] > 1)
								{
									child1.GetComponent<Text>().text = countitem[slotnr].ToString();
								}
								else
								{
									child1.GetComponent<Text>().text = string.Empty;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Moves obj into slot slotnr and renumbers its entry. The inventory and skills grid slot
		/// with that number redraw it, and a tagged equipment slot with that number equips it. The
		/// slot it left, oldslot, is then emptied or redrawn with what remains there. When oldslot
		/// is -1 it is read from the entry's last_int in its owner's Items.
		/// </summary>
		public void SetItemInSlot(int slotnr, WelnerixObjCommon obj, int oldslot = -1)
		{
			if(oldslot == -1)
			{
				WelnerixObjCommon owner = obj.GetWelnerixInternalValues("Owner");
				if(owner)
				{
					foreach (EvNode item in owner.Items) 
					{
						if(item.o_value == obj)
						{
							oldslot = item.last_int;
							break;
						}
					}
				}
			}

			// SetObjInSlot reads replaceSlot to pick which same-named entry takes the new number.
			replaceSlot = oldslot;
			foreach (Transform child  in UiInventory.gameObject.transform) 
			{
				if (child.gameObject.name.Substring(0,4) == "Slot" && child.gameObject.name.Substring(4) == slotnr.ToString())
				{
					// Raised before drawing, so the label already counts the arriving item.
					countitem[slotnr]++;
					SetObjInSlot(child.gameObject, obj, slotnr);
				}
			}

			if(SkillsPanel!=null)
			{
				foreach (Transform child  in SkillsPanel.gameObject.transform) 
				{
					if (child.gameObject.name.Substring(0,4) == "Slot" && child.gameObject.name.Substring(4) == slotnr.ToString())
					{
						countitem[slotnr]++;
						SetObjInSlot(child.gameObject, obj, slotnr);
					}
				}
			}

			// A tagged slot with this number means obj is being worn: its entry's last_int becomes
			// slotnr, and the owner's EquipmentSlots entry named by obj.EquipmentSlot takes it.
			bool foundPos = false;
			List<string> diffEquipment = new List<string>(0);
			GameObject[] gotags = GameObject.FindGameObjectsWithTag("EquipmentSlots");
			foreach (GameObject go in  gotags) 
			{
				if (go.gameObject.name.Substring(0,4) == "Slot" && go.gameObject.name.Substring(4) == slotnr.ToString())
				{
					foundPos = true;
					WelnerixObjCommon owner = obj.GetWelnerixInternalValues("Owner");
					if(owner)
					{
						foreach (EvNode item in owner.Items) 
						{
							if(item.o_value == obj)
							{
								item.last_int = slotnr;
							}
						}
					}
					
					for ( int y = 0; y < Owner.EquipmentSlots.Count; y++)
					{
						if(Owner.EquipmentSlots[y].varname == obj.EquipmentSlot)
						{
							// myprefab is set only on clones made from a prefab. Such a clone in
							// the slot is destroyed at once and not merely released.
							if (Owner.EquipmentSlots[y].o_value != null && Owner.EquipmentSlots[y].o_value.myprefab != null)
							{
								DestroyImmediate(Owner.EquipmentSlots[y].o_value.gameObject);
								Owner.EquipmentSlots[y].o_value = null;
							}
							// The item worn there before is released, as when it is dragged off; the
							// inventory gives it a free slot when it is next drawn.
							if (Owner.EquipmentSlots[y].o_value != null && Owner.EquipmentSlots[y].o_value != obj)
							{
								Owner.Items.FindAll(e => e.o_value == Owner.EquipmentSlots[y].o_value).ForEach(e => e.select = false);
								Owner.SetOffInItemEquipment(Owner.EquipmentSlots[y].o_value);
							}
							// b_value and last_bool are cleared so the slot no longer reads as
							// emptied, and ShowEquipment draws the item.
							Owner.EquipmentSlots[y].o_value = (WelnerixEvent)obj;
							Owner.EquipmentSlots[y].b_value = false;
							Owner.EquipmentSlots[y].last_bool = false;
							// The worn item is in use, so wearing another one for this slot releases it.
							Owner.Items.FindAll(e => e.o_value == obj).ForEach(e => e.select = true);

							SetObjInSlot(go.gameObject, obj, slotnr);
							break;
						}
						else
						{
							// An item with no slot of its own can fill the slot of one of its
							// components. diffEquipment records those slot names.
							for ( int w = 0; w < obj.ItemComponents.Count; w++)
							{
								if(Owner.EquipmentSlots[y].varname == obj.ItemComponents[w].o_value.EquipmentSlot)
								{
									diffEquipment.Add(obj.ItemComponents[w].o_value.EquipmentSlot);
									if (Owner.EquipmentSlots[y].o_value != null && Owner.EquipmentSlots[y].o_value.myprefab != null)
									{
										DestroyImmediate(Owner.EquipmentSlots[y].o_value.gameObject);
										Owner.EquipmentSlots[y].o_value = null;
									}
									Owner.EquipmentSlots[y].o_value = (WelnerixEvent)obj;
									Owner.EquipmentSlots[y].b_value = false;
									Owner.EquipmentSlots[y].last_bool = false;
									
									SetObjInSlot(go.gameObject, obj, slotnr);
									break;
								}
							}
						}
					}
				}
			}

			// Slot numbers of 0 and below are not real grid slots, so nothing is released for
			// them. A stack count that falls to 0 empties the old slot in both grids. Otherwise
			// the slot is redrawn with the first remaining entry numbered oldslot.
			if(oldslot>0)
			{
				countitem[oldslot]--;
				if(countitem[oldslot] < 0)
				{
					countitem[oldslot] = 0;
				}
				if(countitem[oldslot] <= 0)
				{
					foreach (Transform child2  in UiInventory.gameObject.transform) 
					{
						if (child2.gameObject.name.Substring(0,4) == "Slot" && child2.gameObject.name.Substring(4) == oldslot.ToString())
						{
							ClearSlot(child2.gameObject, oldslot);
						}
					}
					if(SkillsPanel != null)
					foreach (Transform child2  in SkillsPanel.gameObject.transform) 
					{
						if (child2.gameObject.name.Substring(0,4) == "Slot" && child2.gameObject.name.Substring(4) == oldslot.ToString())
						{
							ClearSlot(child2.gameObject, oldslot);
						}
					}
					
				}
				else
				{
					WelnerixObjCommon item = null;
					for (int itsl = 0; itsl<Owner.Items.Count; itsl++)
					{
						if(Owner.Items[itsl].last_int == oldslot)
						{
							item = Owner.Items[itsl].o_value;
							break;
						}
					}
					
					foreach (Transform child2  in UiInventory.gameObject.transform) 
					{
						if (child2.gameObject.name.Substring(0,4) == "Slot" && child2.gameObject.name.Substring(4) == oldslot.ToString())
						{
							SetObjInSlot(child2.gameObject, item, oldslot);
						}
					}
					if(SkillsPanel != null)
					foreach (Transform child2  in SkillsPanel.gameObject.transform) 
					{
						if (child2.gameObject.name.Substring(0,4) == "Slot" && child2.gameObject.name.Substring(4) == oldslot.ToString())
						{
							SetObjInSlot(child2.gameObject, item, oldslot);
						}
					}
				}
				
				List<string> oldEquipment = new List<string>(0);
				// Slot numbers from 160 up are equipment slots. Leaving one unequips the item: it is
				// hidden and no longer in use, the slot holds no item, and b_value false and
				// last_bool true mark the slot as emptied.
				if(oldslot >= 160)
				{
					for ( int y = 0; y < Owner.EquipmentSlots.Count; y++)
					{
						if(Owner.EquipmentSlots[y].varname == obj.EquipmentSlot)
						{
							if (Owner.EquipmentSlots[y].o_value != null && Owner.EquipmentSlots[y].o_value.myprefab != null)
							{
								DestroyImmediate(Owner.EquipmentSlots[y].o_value.gameObject);
								Owner.EquipmentSlots[y].o_value = null;
							}
							if (Owner.EquipmentSlots[y].o_value != null)
							{
								Owner.EquipmentSlots[y].o_value.gameObject.SetActive(false);
							}
							Owner.EquipmentSlots[y].o_value = null;
							Owner.Items.FindAll(e => e.o_value == obj).ForEach(e => e.select = false);
							Owner.EquipmentSlots[y].b_value = false;
							Owner.EquipmentSlots[y].last_bool = true;
							break;
						}
						else
						{
							for ( int w = 0; w < obj.ItemComponents.Count; w++)
							{
								if(Owner.EquipmentSlots[y].varname == obj.ItemComponents[w].o_value.EquipmentSlot)
								{
									oldEquipment.Add(obj.ItemComponents[w].o_value.EquipmentSlot);
									Owner.EquipmentSlots[y].o_value.ItemComponents[w].o_value.gameObject.SetActive(false);
									Owner.EquipmentSlots[y].b_value = false;
									Owner.EquipmentSlots[y].last_bool = true;
									break;
								}
							}
						}
					}
				}
				
				// Tagged slots are cleared when the old slot became empty or was an equipment
				// slot. Slots for component names collected in oldEquipment are cleared as well;
				// otherwise the tagged slot is redrawn with what remains.
				if(countitem[oldslot] <= 0 || oldslot >= 160)
				{
					gotags = GameObject.FindGameObjectsWithTag("EquipmentSlots");
					foreach (GameObject go in  gotags) 
					{
						bool found = false;
						for ( int w = 0; w < oldEquipment.Count; w++)
						{
							if(go.gameObject.GetComponent<DropInventory>().EquipmentSlotAllow == oldEquipment[w])
							{
								found = true;
							}
						}
						if(found || (go.gameObject.name.Substring(0,4) == "Slot" && go.gameObject.name.Substring(4) == oldslot.ToString()))
						{
							ClearSlot(go, oldslot);
						}		
					}
				}
				else
				{
					WelnerixObjCommon item = null;
					for (int itsl = 0; itsl<Owner.Items.Count; itsl++)
					{
						if(Owner.Items[itsl].last_int == oldslot)
						{
							item = Owner.Items[itsl].o_value;
							break;
						}
					}
					gotags = GameObject.FindGameObjectsWithTag("EquipmentSlots");
					foreach (GameObject go1 in  gotags) 
					{
						if (go1.gameObject.name.Substring(0,4) == "Slot" && go1.gameObject.name.Substring(4) == oldslot.ToString())
						{
							SetObjInSlot(go1.gameObject, item, oldslot);
						}
					}
					
				}
			}
			
			// The equipment panel is redrawn only when something was worn or taken off, and that
			// redraw runs a moment later through ShowEquipment_C.
			if(oldslot >= 160 || foundPos )
			{
				StartCoroutine(ShowEquipment_C(Owner.gameObject));
			}
		}

		public IEnumerator ShowEquipment_C(GameObject g)
		{
			// WaitForSeconds counts scaled time, so with Time.timeScale at 0 the redraw waits
			// until time runs again.
			yield return new WaitForSeconds(0.1f);
			ShowEquipment(g);
		}
		
		/// <summary>
		/// Empties one slot: all drag and drop bindings and listeners are removed and the picture
		/// is reset to the slot's ItemImage sprite. Owner's skills bound to the same slot number
		/// are then drawn back in, so a skill sharing the number survives the clear. Owner must be
		/// set.
		/// </summary>
		public void ClearSlot(GameObject t, int oldslot)
		{
			t.gameObject.SetActive(true);
			t.gameObject.GetComponent<DropInventory>().DropItem = null;
			t.gameObject.GetComponent<DropInventory>().DropSlot = null;
			t.gameObject.GetComponent<DropInventory>().Owner = null;
			t.gameObject.GetComponent<DropInventory>().ItemIndex = -1;
			t.gameObject.GetComponent<DropInventory>().containerImage = null;
			t.gameObject.GetComponent<DropInventory>().receivingImage = null;
			t.gameObject.GetComponent<DragInventory>().DragItem = null;
			t.gameObject.GetComponent<DragInventory>().DragSlot = null;
			t.gameObject.GetComponent<DragInventory>().DragParent = null;
			t.gameObject.GetComponent<DragInventory>().Owner = null;
			t.GetComponent<Button>().onClick.RemoveAllListeners();
			// ItemIndex was set to -1 just above, so the map records -1 for this slot.
			step2but[oldslot] = t.gameObject.GetComponent<DropInventory>().ItemIndex;
			t.GetComponent<Image>().sprite = null;
			foreach (Transform child2  in t.transform) 
			{
				if(child2.gameObject.name == "itemcount")
				{
					child2.GetComponent<Text>().text = string.Empty;
				}
				if(child2.gameObject.name == "ItemImage")
				{
					t.gameObject.GetComponent<Image>().sprite = child2.gameObject.GetComponent<Image>().sprite;
				}
			}
			for (int sk = 0; sk<Owner.Skills.Count; sk++)
			{
				if(Owner.Skills[sk].slot == oldslot)
				{
					SetSkillInSlot(Owner.Skills[sk].slot, Owner.Skills[sk]);
				}
			}
		}
		
		/// <summary>
		/// Draws objSlot into slot t and binds its drag and drop components to Owner. A null
		/// objSlot leaves an empty but bound slot. Names are compared without "(Clone)", so a clone
		/// and its prefab count as the same item.
		/// </summary>
		public void SetObjInSlot(GameObject t, WelnerixObjCommon objSlot, int slot)
		{
			if(objSlot)
			{
				int slotPos = slot;
				WelnerixObjCommon owner = objSlot.GetWelnerixInternalValues("Owner");
				// When SetItemInSlot has already put objSlot's own entry in this slot, or the entry
				// waits for the slot its caller gives it (-100, an item just worn), no other entry of
				// the same name is moved.
				if(owner && !owner.Items.Exists(e => e.o_value == objSlot && (e.last_int == slotPos || e.last_int == -100)))
				{
					foreach (EvNode item in owner.Items) 
					{
						if(item.o_value != null && item.o_value.name.Replace("(Clone)", string.Empty) == objSlot.name.Replace("(Clone)", string.Empty))
						{
							// The first same-named entry still numbered with the slot being left,
							// or waiting at -100, takes slotPos.
							if(replaceSlot == item.last_int || item.last_int == -100)
							{
								item.last_int = slotPos;
								break;
							}
						}
					}
				}
			}
			
			t.gameObject.SetActive(true);
			t.gameObject.GetComponent<DropInventory>().DropItem = (WelnerixEvent)objSlot;
			t.gameObject.GetComponent<DropInventory>().DropSlot = t.gameObject;
			t.gameObject.GetComponent<DropInventory>().Owner = Owner;
			
			// ItemIndex is the first index in Owner.Items holding this object. When there is none,
			// the index from the slot's last binding is kept.
			for (int i = 0; i< Owner.Items.Count; i++)
			{
				if (Owner.Items[i].o_value == objSlot)
				{
					t.gameObject.GetComponent<DropInventory>().ItemIndex = i;
					break;
				}
			}
			
			t.gameObject.GetComponent<DropInventory>().containerImage = t.gameObject.GetComponent<Image>();
			t.gameObject.GetComponent<DropInventory>().receivingImage = t.gameObject.GetComponent<Image>();
			t.gameObject.GetComponent<DragInventory>().DragItem = (WelnerixEvent)objSlot;
			t.gameObject.GetComponent<DragInventory>().DragSlot = t.gameObject;
			t.gameObject.GetComponent<DragInventory>().DragParent = null;
			t.gameObject.GetComponent<DragInventory>().Owner = Owner;
			t.GetComponent<Button>().onClick.RemoveAllListeners();
			if(objSlot)
			{
				t.GetComponent<Image>().sprite = objSlot.picture;			
			}
			foreach (Transform child2  in t.transform) 
			{
				if(child2.gameObject.name == "itemcount")
				{
					// The count shows only for stacks of two or more, and a negative slot number
					// skips the lookup.
					if(slot >= 0 && countitem[slot] > 1)
					{
						child2.GetComponent<Text>().text = countitem[slot].ToString();
					}
					else
					{
						child2.GetComponent<Text>().text = string.Empty;
					}
				}
			}
		}
		
		/// <summary>
		/// Leaves the preview opened by PressLookAt, so previewItem must be set. The saved
		/// transform and kinematic state are restored, the item is hidden, cameras are switched
		/// back and the inventory reopens.
		/// </summary>
		public void BackInventory()
		{
			previewItem.transform.localScale = previewItem.orgTranslocalScale;
			previewItem.transform.localRotation = previewItem.orgTranslocalRotation;
			previewItem.transform.localPosition = previewItem.orgTranslocalPosition;
			
			if(previewItem.gameObject.GetComponent<Rigidbody>() != null)
			{
				previewItem.gameObject.GetComponent<Rigidbody>().isKinematic = previewItem.orgisKinematic;
			}
			else if(previewItem.gameObject.GetComponent<Rigidbody2D>() != null)
			{
				previewItem.gameObject.GetComponent<Rigidbody2D>().isKinematic = previewItem.orgisKinematic;
			}

			previewItem.gameObject.SetActive(false);
			pv.GameCamera.gameObject.SetActive(true);
			PreviewCameraInventory.gameObject.SetActive(false);

			PreviewMenuInventory.SetActive(false);
			
			previewItem.CallEvent("OnInventoryLookAtStop", string.Empty);
			OnInventory();
		}

		/// <summary>
		/// Opening the equipment canvas redraws it for gobj's character. Closing it only hides it.
		/// </summary>
		public void ToggleEquipment(GameObject gobj)
		{
			GameObject launcher = GameObject.Find("/Welnerix/WelnerixGUI");
			foreach (Transform child  in launcher.gameObject.transform) 
			{
				if(child.gameObject.name == "Canvas Equipment")
				{
					if(child.gameObject.activeSelf)
					{
						child.gameObject.SetActive(false);
					}
					else
					{
						child.gameObject.SetActive(true);
						ShowEquipment(gobj);
					}
					break;
				}
			}
		}
		
		/// <summary>
		/// Redraws the equipment panel for gobj's character, or for the selected one when gobj has
		/// no WelnerixEvent. Skill entries are refreshed from the database copy first.
		/// </summary>
		public void ShowEquipment(GameObject gobj)
		{
			GameObject launcher = GameObject.Find("/Welnerix/WelnerixGUI");
			foreach (Transform child  in launcher.gameObject.transform) 
			{
				if(child.gameObject.name == "Canvas Equipment")
				{
					child.gameObject.SetActive(true);
					break;
				}
			}

			WelnerixEvent owner;
			if(gobj == null || gobj.GetComponent<WelnerixEvent>() == null)
			{
				owner = WelnerixCommon.Instance.Selected[0].GetComponent<WelnerixEvent>();
			}
			else
			{
				owner = gobj.GetComponent<WelnerixEvent>();
			}

			// The character is shown in the equipment camera before the slots are drawn.
			pv.ShowInCameraEquipment(owner);

			// Owner is set here because ClearSlot and SetObjInSlot bind slots to Owner.
			Owner = owner;

			// update skills
			foreach (WelnerixSkill sk in pv.welnerixDB.skills)
			{
				for ( int c = 0; c < owner.Skills.Count; c++)
				{
					if(owner.Skills[c].skill.id == sk.id)
					{
						owner.Skills[c].skill = sk;
					}
					if (owner.Skills[c].slot >= 0)
					{
						SetSkillInSlot(owner.Skills[c].slot, owner.Skills[c]);
					}
				}
			}
			GameObject[] gotags = GameObject.FindGameObjectsWithTag("EquipmentSlots");
			foreach (GameObject sl in gotags) 
			{
				if(sl != null && sl.gameObject.GetComponent<DropInventory>()!=null)
				{
					DropInventory drop = sl.gameObject.GetComponent<DropInventory>();
					// Emptied first, so a slot with nothing worn is drawn empty.
					ClearSlot(sl, Convert.ToInt32(sl.gameObject.name.Substring(4)));

					for ( int y = 0; y < owner.EquipmentSlots.Count; y++)
					{
						Transform child = sl.gameObject.transform;
						WelnerixEvent itemToEquip = null;
						// An equipment entry fills this slot when its name equals the slot's
						// EquipmentSlotAllow; unnamed entries are skipped.
						if (child != null && owner.EquipmentSlots[y].varname != string.Empty && owner.EquipmentSlots[y].varname == drop.EquipmentSlotAllow)
						{
							bool diff = false;
							// A visible component of the worn item that belongs in this slot is
							// drawn here instead of the whole item. Its number is its owner's
							// last_int, and the tagged slot's own number is used only when no
							// entry is found.
							if (owner.EquipmentSlots[y].o_value != null && owner.EquipmentSlots[y].o_value.ItemComponents != null && owner.EquipmentSlots[y].o_value.ItemComponents.Count > 0)
							{
								for ( int w = 0; w < owner.EquipmentSlots[y].o_value.ItemComponents.Count; w++)
								{
									if(owner.EquipmentSlots[y].o_value.ItemComponents[w].o_value.EquipmentSlot == drop.EquipmentSlotAllow && owner.EquipmentSlots[y].o_value.ItemComponents[w].o_value.gameObject.activeSelf)
									{	
										diff = true;
										itemToEquip = owner.EquipmentSlots[y].o_value.ItemComponents[w].o_value;
										int slotPr = Convert.ToInt32(sl.gameObject.name.Substring(4));
										WelnerixObjCommon ownerEq = itemToEquip.GetWelnerixInternalValues("Owner");
										if(ownerEq)
										{
											foreach (EvNode item in ownerEq.Items) 
											{
												if(item.o_value == itemToEquip)
												{
													slotPr = item.last_int;
												}
											}
										}
										SetObjInSlot(child.gameObject, itemToEquip, slotPr);
									}
								}
							}

							if(!diff && owner.EquipmentSlots[y].o_value)
							{
								// The whole item is drawn when its object is active, or when it is
								// not shown on the model and the slot has not been marked emptied
								// through last_bool.
								if(owner.EquipmentSlots[y].o_value.gameObject.activeSelf || (!owner.EquipmentSlots[y].o_value.showOnModel && !owner.EquipmentSlots[y].last_bool))
								{
									itemToEquip = owner.EquipmentSlots[y].o_value;
									int slotPr = Convert.ToInt32(sl.gameObject.name.Substring(4));
									WelnerixObjCommon ownerEq = itemToEquip.GetWelnerixInternalValues("Owner");
									if(ownerEq)
									{
										foreach (EvNode item in ownerEq.Items) 
										{
											if(item.o_value == itemToEquip)
											{
												slotPr = item.last_int;
											}
										}
									}
									SetObjInSlot(child.gameObject, itemToEquip, slotPr);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Same slot redraw as ShowEquipment, without turning on the equipment canvas or updating
		/// the equipment camera. It can therefore refresh the bindings while the panel is closed.
		/// </summary>
		public void RefreshEquipment(GameObject gobj)
		{
			pv = WelnerixCommon.Instance;
			WelnerixEvent owner;
			if(gobj == null || gobj.GetComponent<WelnerixEvent>() == null)
			{
				owner = WelnerixCommon.Instance.Selected[0].GetComponent<WelnerixEvent>();
			}
			else
			{
				owner = gobj.GetComponent<WelnerixEvent>();
			}
			
			Owner = owner;
			
			// update skills
			foreach (WelnerixSkill sk in pv.welnerixDB.skills)
			{
				for ( int c = 0; c < owner.Skills.Count; c++)
				{
					if(owner.Skills[c].skill.id == sk.id)
					{
						owner.Skills[c].skill = sk;
					}
					if (owner.Skills[c].slot >= 0)
					{
						SetSkillInSlot(owner.Skills[c].slot, owner.Skills[c]);
					}
				}
			}
			GameObject[] gotags = GameObject.FindGameObjectsWithTag("EquipmentSlots");
			foreach (GameObject sl in gotags) 
			{
				if(sl != null && sl.gameObject.GetComponent<DropInventory>()!=null)
				{
					DropInventory drop = sl.gameObject.GetComponent<DropInventory>();
					ClearSlot(sl, Convert.ToInt32(sl.gameObject.name.Substring(4)));
					
					for ( int y = 0; y < owner.EquipmentSlots.Count; y++)
					{
						Transform child = sl.gameObject.transform;
						WelnerixEvent itemToEquip = null;
						if (child != null && owner.EquipmentSlots[y].varname != string.Empty && owner.EquipmentSlots[y].varname == drop.EquipmentSlotAllow)
						{
							bool diff = false;
							if (owner.EquipmentSlots[y].o_value != null && owner.EquipmentSlots[y].o_value.ItemComponents != null && owner.EquipmentSlots[y].o_value.ItemComponents.Count > 0)
							{
								for ( int w = 0; w < owner.EquipmentSlots[y].o_value.ItemComponents.Count; w++)
								{
									if(owner.EquipmentSlots[y].o_value.ItemComponents[w].o_value.EquipmentSlot == drop.EquipmentSlotAllow && owner.EquipmentSlots[y].o_value.ItemComponents[w].o_value.gameObject.activeSelf)
									{	
										diff = true;
										itemToEquip = owner.EquipmentSlots[y].o_value.ItemComponents[w].o_value;
										int slotPr = Convert.ToInt32(sl.gameObject.name.Substring(4));
										WelnerixObjCommon ownerEq = itemToEquip.GetWelnerixInternalValues("Owner");
										if(ownerEq)
										{
											foreach (EvNode item in ownerEq.Items) 
											{
												if(item.o_value == itemToEquip)
												{
													slotPr = item.last_int;
												}
											}
										}
										SetObjInSlot(child.gameObject, itemToEquip, slotPr);
									}
								}
							}
							
							if(!diff && owner.EquipmentSlots[y].o_value)
							{
								if(owner.EquipmentSlots[y].o_value.gameObject.activeSelf || (!owner.EquipmentSlots[y].o_value.showOnModel && !owner.EquipmentSlots[y].last_bool))
								{
									itemToEquip = owner.EquipmentSlots[y].o_value;
									int slotPr = Convert.ToInt32(sl.gameObject.name.Substring(4));
									WelnerixObjCommon ownerEq = itemToEquip.GetWelnerixInternalValues("Owner");
									if(ownerEq)
									{
										foreach (EvNode item in ownerEq.Items) 
										{
											if(item.o_value == itemToEquip)
											{
												slotPr = item.last_int;
											}
										}
									}
									SetObjInSlot(child.gameObject, itemToEquip, slotPr);
								}
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Turns on the inventory canvas and toggles its "Inventory" child. Only opening redraws
		/// the grid for gobj's character.
		/// </summary>
		public void ToggleInventory(GameObject gobj)
		{
			GameObject launcher = GameObject.Find("/Welnerix/WelnerixGUI");
			foreach (Transform child  in launcher.gameObject.transform) 
			{
				if(child.gameObject.name == "Canvas Inventory")
				{
					child.gameObject.SetActive(true);
					foreach (Transform child1  in child) 
					{
						if(child1.gameObject.name == "Inventory")
						{
							InventoryWindow = child1.gameObject;
						}
					}
					if(InventoryWindow.activeSelf)
					{
						InventoryWindow.SetActive(false);
					}
					else
					{
						InventoryWindow.SetActive(true);
						ShowInventory(gobj);

					}
					break;
				}
			}
		}
		
		/// <summary>
		/// Redraws the inventory grid for gobj's character, or for the selected one. Every slot is
		/// cleared and hidden, entries without a slot number get one, each entry is bound to the
		/// slot with its number, and then all slots are shown.
		/// </summary>
		public void ShowInventory(GameObject gobj)
		{
			GameObject launcher = GameObject.Find("/Welnerix/WelnerixGUI");

			foreach (Transform child in launcher.gameObject.transform) 
			{
				if(child.gameObject.name == "Canvas Inventory")
				{
					child.gameObject.SetActive(true);
					foreach (Transform child1 in child) 
					{
						if(child1.gameObject.name == "Inventory")
						{
							InventoryWindow = child1.gameObject;
						}
					}
					break;
				}
			}
			WelnerixEvent owner;
			if(gobj == null || gobj.GetComponent<WelnerixEvent>() == null)
			{
				owner = WelnerixCommon.Instance.Selected[0].GetComponent<WelnerixEvent>();
			}
			else
			{
				owner = gobj.GetComponent<WelnerixEvent>();
			}
			Owner = owner;

			// Counts start from zero and are rebuilt by the drawing pass below.
			countitem = new int[200];
			int k = 0;
			foreach (Transform child  in UiInventory.gameObject.transform) 
			{

				// Substring(0,4) throws for any child of the grid whose name is shorter than four
				// characters.
				if(child.gameObject.name.Substring(0,4) == "Slot")
				{
					child.gameObject.SetActive(false);
					if (child.gameObject.GetComponent<DragInventory>() == null)
					{
						child.gameObject.AddComponent(typeof(DragInventory));
					}

					if (child.gameObject.GetComponent<DropInventory>() == null)
					{
						child.gameObject.AddComponent(typeof(DropInventory));
					}
					ClearSlot(child.gameObject, Convert.ToInt32(child.gameObject.name.Substring(4)));
					k++;
				}
			}
			UiInventory.SetActive(true);


			int kg = 0;
			int kall = 1;

			List<int> diff = new List<int>(0);
			// max is the highest number held by an entry with an object, and diff collects the
			// unused numbers from 1 to max-1. For numbers 1, 3 and 5 the gaps are 2 and 4.
			int max = 0;
			for (int it = 0; it<owner.Items.Count; it++)
			{
				if(owner.Items[it].o_value && owner.Items[it].last_int > max)
				{
					max = owner.Items[it].last_int;
				}
			}
			if(max > 0)
			{
				for (int b = 1; b<max; b++) 
				{
					bool found = false;
					for (int c = 0; c<owner.Items.Count; c++)
					{
						if(owner.Items[c].last_int == b)
						{
							found = true;
						}
					}
					if(!found)
					{
						diff.Add(b);
					}
				}
			}

			for (int itg = 0; itg<owner.Items.Count; itg++)
			{
				// Entries numbered from -99 to 0 take the lowest gap, or max+1 once the gaps run
				// out. With gaps 2 and 4 and three new entries, they get 2, 4 and 6. Numbers of
				// -100 and below are left alone.
				if(owner.Items[itg].last_int <= 0 && owner.Items[itg].last_int > -100)
				{
					if(diff.Count > 0)
					{
						owner.Items[itg].last_int = diff[0];
						diff.RemoveAt(0);
					}
					else
					{
						owner.Items[itg].last_int = ++max;
					}
				}
			}

			for (int itab = 0; itab<owner.Items.Count; itab++)
			{


				// Entries sharing a number share a slot. Each one raises countitem for the label,
				// and the last one drawn owns the slot's DropItem and ItemIndex.
				foreach (Transform child in UiInventory.gameObject.transform) {
					if (child.gameObject.name.Substring (0, 4) == "Slot" &&
                        owner.Items [itab].last_int.ToString () == child.gameObject.name.Substring (4)) {
						kall = owner.Items [itab].last_int;
						child.gameObject.SetActive (true);
						if (child.gameObject.GetComponent<DragInventory> () == null) {
							child.gameObject.AddComponent (typeof(DragInventory));
						}

						if (child.gameObject.GetComponent<DropInventory> () == null) {
							child.gameObject.AddComponent (typeof(DropInventory));
						}
						child.gameObject.GetComponent<DropInventory> ().DropItem = owner.Items [itab].o_value;
						child.gameObject.GetComponent<DropInventory> ().DropSlot = child.gameObject;
						child.gameObject.GetComponent<DropInventory> ().Owner = Owner;
						child.gameObject.GetComponent<DropInventory> ().ItemIndex = itab;
						child.gameObject.GetComponent<DropInventory> ().containerImage = child.gameObject.GetComponent<Image> ();
						child.gameObject.GetComponent<DropInventory> ().receivingImage = child.gameObject.GetComponent<Image> ();
						child.gameObject.GetComponent<DragInventory> ().DragItem = owner.Items [itab].o_value;
						child.gameObject.GetComponent<DragInventory> ().DragSlot = child.gameObject;
						child.gameObject.GetComponent<DragInventory> ().DragParent = null;
						child.gameObject.GetComponent<DragInventory> ().Owner = Owner;
						step2but [kall] = itab;
						if (owner.Items [itab].o_value != null) {
							child.GetComponent<Image> ().sprite = owner.Items [itab].o_value.picture;
						} else {
							child.GetComponent<Image> ().sprite = null;
						}
						foreach (Transform child1 in child.transform) {
							if (child1.gameObject.name == "itemcount") {
								countitem [kall]++;
								if (countitem [kall] > 1) {
									child1.GetComponent<Text> ().text = countitem [kall].ToString ();
								} else {
									child1.GetComponent<Text> ().text = string.Empty;
								}
							}
						}
						kall++;
						break;
					}
				}

				kg++;
			}

			// All slots are turned on at the end, so empty ones show as empty frames.
			foreach (Transform child in UiInventory.gameObject.transform) {
				if (child.gameObject.name.Substring (0, 4) == "Slot") {
					child.gameObject.SetActive (true);
					kg++;
				}
			}
		}
		
			
			
		/// <summary>
		/// Opens the vendor screen. gobj's character, or the selected one when gobj has none,
		/// becomes Vendor and fills the buy grid; the selected character becomes Owner and fills
		/// the sell grid through ShowOwner. Both grids have drag and drop turned off, so trades
		/// happen only through the buttons.
		/// </summary>
		public void ShowVendor(GameObject gobj)
		{
			// This local array keeps the vendor's stack counts apart from the inventory counts in
			// the countitem field.
			int[] countitem = new int[200];
			VendorWindow = BuyUiInventory;

			if(VendorWindow == null)
			{
				return;
			}

			if(WelnerixCommon.Instance.Selected.Count>0 && pv.Selected[0]!=null)
			{
				Owner = WelnerixCommon.Instance.Selected[0].GetComponent<WelnerixEvent>();
			}
			WelnerixEvent vendor;
			if(gobj == null || gobj.GetComponent<WelnerixEvent>() == null)
			{
				vendor = WelnerixCommon.Instance.Selected[0].GetComponent<WelnerixEvent>();
			}
			else
			{
				vendor = gobj.GetComponent<WelnerixEvent>();
			}
			Vendor = vendor;

			
			int k = 0;
			foreach (Transform child in VendorWindow.gameObject.transform) 
			{
				if(child.gameObject.name.Substring(0,4) == "Slot")
				{
					child.gameObject.SetActive(false);
					if (child.gameObject.GetComponent<DragInventory>() == null)
					{
						child.gameObject.AddComponent(typeof(DragInventory));
					}
					
					if (child.gameObject.GetComponent<DropInventory>() == null)
					{
						child.gameObject.AddComponent(typeof(DropInventory));
					}
					child.gameObject.GetComponent<DragInventory>().EnableDrag = false;
					child.gameObject.GetComponent<DragInventory>().DragItem = null;
					child.gameObject.GetComponent<DropInventory>().EnableDrop = false;
					foreach (Transform child1  in child.transform) 
					{
						if(child1.gameObject.name == "itemcount")
						{
							child1.GetComponent<Text>().text = string.Empty;
						}
						if(child1.gameObject.name == "ItemImage")
						{
							child1.gameObject.SetActive(false);
							child.gameObject.GetComponent<Image>().sprite = child1.gameObject.GetComponent<Image>().sprite;
						}
					}
					k++;
				}

				if(child.gameObject.name == "Info")
				{
					foreach (Transform child1  in child) 
					{
						if(child1.gameObject.name.Contains("Item Title"))
						{
							child1.GetComponent<Text>().text = string.Empty;
						}
						if(child1.gameObject.name.Contains("Item Description"))
						{
							child1.GetComponent<Text>().text = string.Empty;
						}
						if(child1.gameObject.name.Contains("SlotSource"))
						{
							child1.gameObject.SetActive(false);
						}
						if(child1.gameObject.name == "Ok")
						{
							child1.gameObject.SetActive(false);
						}
					}
				}
			}
			VendorWindow.SetActive(true);

			foreach (Transform child in SellUiInventory.gameObject.transform) 
			{
				if(child.gameObject.name.Substring(0,4) == "Slot")
				{
					child.gameObject.SetActive(false);
					if (child.gameObject.GetComponent<DragInventory>() == null)
					{
						child.gameObject.AddComponent(typeof(DragInventory));
					}
					
					if (child.gameObject.GetComponent<DropInventory>() == null)
					{
						child.gameObject.AddComponent(typeof(DropInventory));
					}
					child.gameObject.GetComponent<DragInventory>().EnableDrag = false;
					child.gameObject.GetComponent<DropInventory>().EnableDrop = false;
					foreach (Transform child1  in child.transform) 
					{
						if(child1.gameObject.name == "itemcount")
						{
							child1.GetComponent<Text>().text = string.Empty;
						}
						if(child1.gameObject.name == "ItemImage")
						{
							child1.gameObject.SetActive(false);
							child.gameObject.GetComponent<Image>().sprite = child1.gameObject.GetComponent<Image>().sprite;
						}
					}
					k++;
				}
				
				if(child.gameObject.name == "Info")
				{
					foreach (Transform child1  in child) 
					{
						if(child1.gameObject.name.Contains("Item Title"))
						{
							child1.GetComponent<Text>().text = string.Empty;
						}
						if(child1.gameObject.name.Contains("Item Description"))
						{
							child1.GetComponent<Text>().text = string.Empty;
						}
						if(child1.gameObject.name.Contains("SlotSource"))
						{
							child1.gameObject.SetActive(false);
						}
						if(child1.gameObject.name == "Ok")
						{
							child1.gameObject.SetActive(false);
						}
					}
				}
			}
			SellUiInventory.SetActive(true);

			int kg = 0;
			int kall = 1;
			
			List<int> diff = new List<int>(0);
			int max = 0;
			// Vendor slots are numbered by a_int[0] and not by last_int, so a shop position is
			// kept apart from the inventory slot. Every entry needs at least one a_int element.
			for (int it = 0; it<vendor.Items.Count; it++)
			{
				if(vendor.Items[it].a_int[0] > max)
				{
					max = vendor.Items[it].a_int[0];
				}
			}
			if(max > 0)
			{
				for (int b = 1; b<max; b++) 
				{
					bool found = false;
					for (int c = 0; c<vendor.Items.Count; c++)
					{
						if(vendor.Items[c].a_int[0] == b)
						{
							found = true;
						}
					}
					if(!found)
					{
						diff.Add(b);
					}
				}
			}
			
			for (int itg = 0; itg<vendor.Items.Count; itg++)
			{
				// Only entries with a price are placed. An unnumbered one first takes the number
				// of a numbered entry with the same name minus "(Clone)", so copies stack. For
				// example, Potion at 3 and two unnumbered Potion(Clone) entries all land in slot
				// 3, labelled 3.
				if(vendor.Items[itg].a_int[0] <= 0 && vendor.Items[itg].o_value.Price.Count > 0)
				{
					bool gasit = false;
					for (int itg1 = 0; itg1<vendor.Items.Count; itg1++)
					{
						if(vendor.Items[itg].o_value.name.Replace("(Clone)", string.Empty) == vendor.Items[itg1].o_value.name.Replace("(Clone)", string.Empty) && vendor.Items[itg1].a_int[0] >0)
						{
							vendor.Items[itg].a_int[0] = vendor.Items[itg1].a_int[0];
							gasit = true;
							break;
						}
					}
					if(!gasit)
					{
						if(diff.Count > 0)
						{
							vendor.Items[itg].a_int[0] = diff[0];
							diff.RemoveAt(0);
						}
						else
						{
							vendor.Items[itg].a_int[0] = ++max;
						}
					}
				}
			}
			
			for (int itab = 0; itab<vendor.Items.Count; itab++)
			{
				
				
				foreach (Transform child in VendorWindow.gameObject.transform) 
				{
					// Entries without a price are never bound, so they stay off the buy grid.
					if (child.gameObject.name.Substring (0, 4) == "Slot" && vendor.Items [itab].o_value.Price.Count > 0 &&
                        vendor.Items [itab].a_int [0].ToString () == child.gameObject.name.Substring (4)) {
						kall = vendor.Items [itab].a_int [0];
						child.gameObject.SetActive (true);
						if (child.gameObject.GetComponent<DragInventory> () == null) {
							child.gameObject.AddComponent (typeof(DragInventory));
						}
						
						if (child.gameObject.GetComponent<DropInventory> () == null) {
							child.gameObject.AddComponent (typeof(DropInventory));
						}
						child.gameObject.GetComponent<DropInventory> ().DropItem = vendor.Items [itab].o_value;
						child.gameObject.GetComponent<DropInventory> ().DropSlot = child.gameObject;
						child.gameObject.GetComponent<DropInventory> ().Owner = Owner;
						child.gameObject.GetComponent<DropInventory> ().ItemIndex = itab;
						child.gameObject.GetComponent<DropInventory> ().containerImage = child.gameObject.GetComponent<Image> ();
						child.gameObject.GetComponent<DropInventory> ().receivingImage = child.gameObject.GetComponent<Image> ();
						child.gameObject.GetComponent<DragInventory> ().DragItem = vendor.Items [itab].o_value;
						child.gameObject.GetComponent<DragInventory> ().DragSlot = child.gameObject;
						child.gameObject.GetComponent<DragInventory> ().DragParent = null;
						child.gameObject.GetComponent<DragInventory> ().Owner = Owner;

						child.GetComponent<Image> ().sprite = vendor.Items [itab].o_value.picture;
						
						foreach (Transform child1 in child.transform) {
							if (child1.gameObject.name == "itemcount") {
								countitem [kall]++;
								if (countitem [kall] > 1) {
									child1.GetComponent<Text> ().text = countitem [kall].ToString ();
								} else {
									child1.GetComponent<Text> ().text = string.Empty;
								}
							}
						}
						break;
					}
				}
				kg++;
			}
			
			
			
			
			foreach (Transform child in VendorWindow.gameObject.transform) 
			{
				if(child.gameObject.name.Substring(0,4) == "Slot")
				{
					child.gameObject.SetActive(true);
					kg++;
				}
			}
			// The sell grid is drawn last, for the player taken from the selection above.
			ShowOwner(Owner.gameObject);
		}

		/// <summary>
		/// Fills the sell grid with gobj's items, or the selected character's, using the same
		/// a_int[0] numbering and name-stacking as ShowVendor. Items without a price do not appear.
		/// </summary>
		public void ShowOwner(GameObject gobj)
		{
			int[] countitem = new int[200];			
			if(SellUiInventory == null)
			{
				return;
			}
			WelnerixEvent owner;
			if(gobj == null || gobj.GetComponent<WelnerixEvent>() == null)
			{
				owner = WelnerixCommon.Instance.Selected[0].GetComponent<WelnerixEvent>();
			}
			else
			{
				owner = gobj.GetComponent<WelnerixEvent>();
			}
			Owner = owner;
			
			int k = 0;
			foreach (Transform child in SellUiInventory.gameObject.transform) 
			{
				if(child.gameObject.name.Substring(0,4) == "Slot")
				{
					child.gameObject.SetActive(false);
					if (child.gameObject.GetComponent<DragInventory>() == null)
					{
						child.gameObject.AddComponent(typeof(DragInventory));
					}
					
					if (child.gameObject.GetComponent<DropInventory>() == null)
					{
						child.gameObject.AddComponent(typeof(DropInventory));
					}
					child.gameObject.GetComponent<DragInventory>().EnableDrag = false;
					child.gameObject.GetComponent<DragInventory>().DragItem = null;
					child.gameObject.GetComponent<DropInventory>().EnableDrop = false;
					foreach (Transform child1  in child.transform) 
					{
						if(child1.gameObject.name == "itemcount")
						{
							child1.GetComponent<Text>().text = string.Empty;
						}
						if(child1.gameObject.name == "ItemImage")
						{
							child1.gameObject.SetActive(false);
							child.gameObject.GetComponent<Image>().sprite = child1.gameObject.GetComponent<Image>().sprite;
						}
					}
					k++;
				}
				
				if(child.gameObject.name == "Info")
				{
					foreach (Transform child1  in child) 
					{
						if(child1.gameObject.name.Contains("Item Title"))
						{
							child1.GetComponent<Text>().text = string.Empty;
						}
						if(child1.gameObject.name.Contains("Item Description"))
						{
							child1.GetComponent<Text>().text = string.Empty;
						}
						if(child1.gameObject.name.Contains("SlotSource"))
						{
							child1.gameObject.SetActive(false);
						}
						if(child1.gameObject.name == "Ok")
						{
							child1.gameObject.SetActive(false);
						}
					}
				}
			}
			SellUiInventory.SetActive(true);
			
			// This pass resets the sell slots the same way as the pass above.
			foreach (Transform child in SellUiInventory.gameObject.transform) 
			{
				if(child.gameObject.name.Substring(0,4) == "Slot")
				{
					child.gameObject.SetActive(false);
					if (child.gameObject.GetComponent<DragInventory>() == null)
					{
						child.gameObject.AddComponent(typeof(DragInventory));
					}
					
					if (child.gameObject.GetComponent<DropInventory>() == null)
					{
						child.gameObject.AddComponent(typeof(DropInventory));
					}
					child.gameObject.GetComponent<DragInventory>().EnableDrag = false;
					child.gameObject.GetComponent<DropInventory>().EnableDrop = false;
					foreach (Transform child1  in child.transform) 
					{
						if(child1.gameObject.name == "itemcount")
						{
							child1.GetComponent<Text>().text = string.Empty;
						}
						if(child1.gameObject.name == "ItemImage")
						{
							child1.gameObject.SetActive(false);
							child.gameObject.GetComponent<Image>().sprite = child1.gameObject.GetComponent<Image>().sprite;
						}
					}
					k++;
				}
				
				if(child.gameObject.name == "Info")
				{
					foreach (Transform child1  in child) 
					{
						if(child1.gameObject.name.Contains("Item Title"))
						{
							child1.GetComponent<Text>().text = string.Empty;
						}
						if(child1.gameObject.name.Contains("Item Description"))
						{
							child1.GetComponent<Text>().text = string.Empty;
						}
						if(child1.gameObject.name.Contains("SlotSource"))
						{
							child1.gameObject.SetActive(false);
						}
						if(child1.gameObject.name == "Ok")
						{
							child1.gameObject.SetActive(false);
						}
					}
				}
			}
			SellUiInventory.SetActive(true);
			
			int kg = 0;
			int kall = 1;
			
			List<int> diff = new List<int>(0);
			int max = 0;
			for (int it = 0; it<owner.Items.Count; it++)
			{
				if(owner.Items[it].a_int[0] > max)
				{
					max = owner.Items[it].a_int[0];
				}
			}
			if(max > 0)
			{
				for (int b = 1; b<max; b++) 
				{
					bool found = false;
					for (int c = 0; c<owner.Items.Count; c++)
					{
						if(owner.Items[c].a_int[0] == b)
						{
							found = true;
						}
					}
					if(!found)
					{
						diff.Add(b);
					}
				}
			}
			
			for (int itg = 0; itg<owner.Items.Count; itg++)
			{
				if(owner.Items[itg].a_int[0] <= 0 && owner.Items[itg].o_value.Price.Count > 0)
				{
					bool gasit = false;
					for (int itg1 = 0; itg1<owner.Items.Count; itg1++)
					{
						if(owner.Items[itg].o_value.name.Replace("(Clone)", string.Empty) == owner.Items[itg1].o_value.name.Replace("(Clone)", string.Empty) && owner.Items[itg1].a_int[0] >0)
						{
							owner.Items[itg].a_int[0] = owner.Items[itg1].a_int[0];
							gasit = true;
							break;
						}
					}
					if(!gasit)
					{
						if(diff.Count > 0)
						{
							owner.Items[itg].a_int[0] = diff[0];
							diff.RemoveAt(0);
						}
						else
						{
							owner.Items[itg].a_int[0] = ++max;
						}
					}
				}
			}
			
			for (int itab = 0; itab<owner.Items.Count; itab++)
			{
				
				
				foreach (Transform child in SellUiInventory.gameObject.transform) 
				{
					if (child.gameObject.name.Substring(0,4) == "Slot" && owner.Items[itab].o_value.Price.Count > 0 && owner.Items[itab].a_int[0].ToString() == child.gameObject.name.Substring(4))
					{
						kall = owner.Items[itab].a_int[0];
						child.gameObject.SetActive(true);
						if (child.gameObject.GetComponent<DragInventory>() == null)
						{
							child.gameObject.AddComponent(typeof(DragInventory));
						}
						
						if (child.gameObject.GetComponent<DropInventory>() == null)
						{
							child.gameObject.AddComponent(typeof(DropInventory));
						}
						child.gameObject.GetComponent<DropInventory>().DropItem = owner.Items[itab].o_value;
						child.gameObject.GetComponent<DropInventory>().DropSlot = child.gameObject;
						child.gameObject.GetComponent<DropInventory>().Owner = Owner;
						child.gameObject.GetComponent<DropInventory>().ItemIndex = itab;
						child.gameObject.GetComponent<DropInventory>().containerImage = child.gameObject.GetComponent<Image>();
						child.gameObject.GetComponent<DropInventory>().receivingImage = child.gameObject.GetComponent<Image>();
						child.gameObject.GetComponent<DragInventory>().DragItem = owner.Items[itab].o_value;
						child.gameObject.GetComponent<DragInventory>().DragSlot = child.gameObject;
						child.gameObject.GetComponent<DragInventory>().DragParent = null;
						child.gameObject.GetComponent<DragInventory>().Owner = Owner;
						
						child.GetComponent<Image>().sprite = owner.Items[itab].o_value.picture;
						
						foreach (Transform child1  in child.transform) 
						{
							if(child1.gameObject.name == "itemcount")
							{
								countitem[kall]++;
								if(countitem[kall] > 1)
								{
									child1.GetComponent<Text>().text = countitem[kall].ToString();
								}
								else
								{
									child1.GetComponent<Text>().text = string.Empty;
								}
							}
						}
						break;
					}
				}
				kg++;
			}
			
			
			
			
			foreach (Transform child in SellUiInventory.gameObject.transform) 
			{
				if(child.gameObject.name.Substring(0,4) == "Slot")
				{
					child.gameObject.SetActive(true);
					kg++;
				}
			}
		}


		// Skills tree
		public void SeparateSkillPoint(int slot)
		{
			if(Owner.GetClassValueAsFloat("basic_adventure", "skill_points") > 0)
			{
				foreach (Transform child in SkillsTree.gameObject.transform) 
				{
					if(child.gameObject.name == "Slot"+slot)
					{
						if(child.gameObject.GetComponent<WelnerixSetSkill>() != null && child.gameObject.GetComponent<WelnerixSetSkill>().Skill != null)
						{
							WelnerixSkill skill = child.gameObject.GetComponent<WelnerixSetSkill>().Skill;
							if(skill == null)
							{
								continue;
							}
							if(skill.skill_symbol==string.Empty)
							{
								continue;
							}
							bool ok = false;
							// The && skips EnableSkill for a slot that is already white.
							ok = child.gameObject.GetComponent<Image>().color != Color.white && EnableSkill(child.gameObject.GetComponent<WelnerixSetSkill>().Skill.skill_symbol);
							foreach (Transform child2  in child.transform) 
							{
								if(child2.gameObject.name == "ItemImage")
								{
									child2.gameObject.SetActive(false);
									if(child.gameObject.GetComponent<Image>().color == Color.white)
									{
										ok = false;
									}
									child.gameObject.GetComponent<Image>().color = Color.white;
								}
							}
							if(ok)
							{
								Owner.ChangeClassValueAsFloat("basic_adventure", "skill_points", -1);
								ShowSkillsTree(Owner.gameObject);
							}
						}
					}
				}
			}
		}

		public void ToggleSkillsTree(GameObject gobj)
		{
			if(SkillsTree.activeSelf)
			{
				SkillsTree.SetActive(false);
			}
			else
			{
				SkillsTree.SetActive(true);
				ShowSkillsTree(gobj);
			}
		}

		/// <summary>
		/// Redraws the skills tree for gobj's character, or for the selected one. Each slot with a
		/// skill takes the color of the "Blockade" child as its locked look, then turns white when
		/// the owner has an enabled node with the same skill_symbol. The "SkillPoints" label shows
		/// the owner's points.
		/// </summary>
		public void ShowSkillsTree(GameObject gobj)
		{
			if(SkillsTree == null)
			{
				return;
			}
			WelnerixEvent owner;
			GameObject blockade = null;
			GameObject points = null;
			if(gobj == null || gobj.GetComponent<WelnerixEvent>() == null)
			{
				owner = WelnerixCommon.Instance.Selected[0].GetComponent<WelnerixEvent>();
			}
			else
			{
				owner = gobj.GetComponent<WelnerixEvent>();
			}
			Owner = owner;

			foreach (Transform child  in SkillsTree.gameObject.transform) 
			{
				if(child.gameObject.name == "Blockade")
				{
					blockade = child.gameObject;
				}
				if(child.gameObject.name == "SkillPoints")
				{
					points = child.gameObject;
					Text valuetxt = points.GetComponent<Text>();
					float value = Owner.GetClassValueAsFloat("basic_adventure", "skill_points");
					valuetxt.text = value.ToString();
				}
			}
			SkillsTree.SetActive(true);
			foreach (Transform child in SkillsTree.gameObject.transform) 
			{
				if(child.gameObject.name.Substring(0,4) == "Slot" && child.gameObject.GetComponent<WelnerixSetSkill>() != null && child.gameObject.GetComponent<WelnerixSetSkill>().Skill != null)
				{
					child.gameObject.SetActive(true);
					if (child.gameObject.GetComponent<DragInventory>() == null)
					{
						child.gameObject.AddComponent(typeof(DragInventory));
					}
					
					if (child.gameObject.GetComponent<DropInventory>() == null)
					{
						child.gameObject.AddComponent(typeof(DropInventory));
					}
					child.gameObject.GetComponent<DragInventory>().EnableDrag = false;
					child.gameObject.GetComponent<DropInventory>().EnableDrop = false;
					foreach (Transform child2  in child.transform) 
					{
						if(child2.gameObject.name == "itemcount")
						{
							child2.GetComponent<Text>().text = string.Empty;
						}
						if(child2.gameObject.name == "ItemImage")
						{
							child2.gameObject.SetActive(false);
							// A "Blockade" child must exist for any slot with an ItemImage child.
							child.gameObject.GetComponent<Image>().color = blockade.GetComponent<Image>().color;
						}
					}

					WelnerixSkill skill = child.gameObject.GetComponent<WelnerixSetSkill>().Skill;
					if(skill == null)
					{
						continue;
					}

					foreach (WelnerixElementNode skillNode in owner.Skills)
					{
						if(skillNode.skill != null && skillNode.skill.skill_symbol == child.gameObject.GetComponent<WelnerixSetSkill>().Skill.skill_symbol)
						{
							foreach (Transform child2  in child.transform) 
							{
								if(child2.gameObject.name == "ItemImage")
								{
									child2.gameObject.SetActive(false);
									if(skillNode.enable)
									{
										child.gameObject.GetComponent<Image>().color = Color.white;
									}
								}
							}
						}
					}
				}
			}
			SkillsTree.SetActive(true);
		}

		/// <summary>
		/// Opening the journal canvas redraws it for gobj's character. Closing it only hides it.
		/// </summary>
		public void ToggleJournal(GameObject gobj)
		{
			GameObject launcher = GameObject.Find("/Welnerix/WelnerixGUI");
			foreach (Transform child  in launcher.gameObject.transform) 
			{
				if(child.gameObject.name == "Canvas Journal")
				{
					JournalWindow = child.gameObject;
					if(JournalWindow.activeSelf)
					{
						JournalWindow.SetActive(false);
					}
					else
					{
						child.gameObject.SetActive(true);
						ShowJournal(gobj);
					}
					break;
				}
			}
		}
		
		/// <summary>
		/// Resets the journal: the quest button clones are destroyed, the templates hidden, and Ok
		/// and every child whose name contains "Slot" switched off. Owner is then set and all of
		/// its quests are listed.
		/// </summary>
		public void ShowJournal(GameObject gobj)
		{
			GameObject launcher = GameObject.Find("/Welnerix/WelnerixGUI");
			foreach (Transform child  in launcher.gameObject.transform) 
			{
				if(child.gameObject.name == "Canvas Journal")
				{
					JournalWindow = child.gameObject;
					child.gameObject.SetActive(true);
					foreach (Transform child1  in child) 
					{
						if(child1.gameObject.name == "Journal")
						{
							foreach (Transform child2  in child1) 
							{	
								if(child2.gameObject.name == "ScrollRectType")
								{
									foreach (Transform child3  in child2) 
									{
										if(child3.gameObject.name == "Content")
										{
											foreach (Transform child4  in child3.transform) 
											{
												if(child4.gameObject.name == "BType(Clone)")
												{
													Destroy(child4.gameObject);
												}
												
												if(child4.gameObject.name == "BType")
												{
													JournalprefabButtonType = child4.gameObject;
													JournalprefabButtonType.SetActive(false);
												}
											}
										}
									}
								}
								
								if(child2.gameObject.name == "ScrollRectItem")
								{
									foreach (Transform child3  in child2) 
									{
										if(child3.gameObject.name == "Content")
										{
											foreach (Transform child4  in child3.transform) 
											{
												if(child4.gameObject.name == "BItem(Clone)")
												{
													Destroy(child4.gameObject);
												}
												
												if(child4.gameObject.name == "BItem")
												{
													JournalprefabButtonItem = child4.gameObject;
													JournalprefabButtonItem.SetActive(false);
												}
											}
										}
									}
								}

								if(child2.gameObject.name == "Ok" || child2.gameObject.name.Contains("Slot"))
								{
									child2.gameObject.SetActive(false);
								}
							}
						}
					}					
					break;
				}
			}
			WelnerixEvent owner;
			if(gobj == null || gobj.GetComponent<WelnerixEvent>() == null)
			{
				owner = WelnerixCommon.Instance.Selected[0].GetComponent<WelnerixEvent>();
			}
			else
			{
				owner = gobj.GetComponent<WelnerixEvent>();
			}
			Owner = owner;

			ShowJournalItmes(string.Empty);
		}
		
		/// <summary>
		/// Lists every quest of Owner as a cloned button. type is not read, so all quests appear.
		/// The detail panel is cleared first.
		/// </summary>
		public void ShowJournalItmes(string type)
		{
			GameObject launcher = GameObject.Find("/Welnerix/WelnerixGUI");
			foreach (Transform child  in launcher.gameObject.transform) 
			{
				if(child.gameObject.name == "Canvas Journal")
				{
					child.gameObject.SetActive(true);
					JournalWindow = child.gameObject;
					foreach (Transform child1  in child) 
					{
						if(child1.gameObject.name == "Journal")
						{
							foreach (Transform child2  in child1) 
							{	
								if(child2.gameObject.name == "ScrollRectItem")
								{
									foreach (Transform child3  in child2) 
									{
										if(child3.gameObject.name == "Content")
										{
											JournalparentItem = child3;
											foreach (Transform child4  in child3.transform) 
											{
												if(child4.gameObject.name == "BItem(Clone)")
												{
													// Destroy takes effect at the end of the frame, so
													// old clones are still children while the new ones
													// are added.
													Destroy(child4.gameObject);
												}
												
												if(child4.gameObject.name == "BItem")
												{
													JournalprefabButtonItem = child4.gameObject;
													JournalprefabButtonItem.SetActive(false);
												}
											}
										}
									}
								}
								if(child2.gameObject.name.Contains("SlotTarget"))
								{
									child2.gameObject.SetActive(false);
								}
								
								if(child2.gameObject.name.Contains("Item Title"))
								{
									child2.GetComponent<Text>().text = string.Empty;
								}
								
								if(child2.gameObject.name.Contains("Item Description"))
								{
									child2.GetComponent<Text>().text = string.Empty;
								}
								
								if(child2.gameObject.name.Contains("SlotSource"))
								{
									child2.gameObject.SetActive(false);
								}
							}
						}
					}					
					break;
				}
			}
			int cn = 0;
			foreach (WelnerixDialog q in Owner.Quests)
			{
				{
					GameObject go = Instantiate(JournalprefabButtonItem);
					
					go.transform.SetParent(JournalparentItem ,true);
					go.transform.localScale = new Vector3(1, 1, 1);
					RectTransform rectTransform = (RectTransform) go.transform;
					// Buttons are stacked by hand from y 245, each one its height plus 5 lower.
					// Buttons 30 high sit at 245, 210, 175 and so on.
					go.transform.localPosition = new Vector3(-55, 245 - (cn*(rectTransform.rect.height+5)), 0);
					Button button = go.GetComponent<Button>();
					
					foreach (Transform child1  in go.transform) 
					{
						if(child1.gameObject.name == "Text")
						{
							child1.GetComponent<Text>().text = pv.dTtranslate(q.dialog_name);
						}
						else if(child1.gameObject.name == "Image")
						{
							child1.GetComponent<Image>().color = q.QuestMarkerColor;
						}
						else if(child1.gameObject.name == "Show")
						{			
							string paramc1 =  q.dialog_symbol;
							// Drawn from whether the quest is tracked before the listener is added.
							child1.gameObject.GetComponent<Toggle>().isOn = q.active > 0;
							child1.gameObject.GetComponent<Toggle>().onValueChanged.AddListener(
								delegate(bool value)
								{
									// The handler reads the toggle's own isOn. Rewarded quests
									// hide the toggle, so they cannot be tracked again.
									Owner.SelectQuest(paramc1, child1.gameObject.GetComponent<Toggle>().isOn);
								}
							);
							if(q.GetStringLocalValues("QuestStatus") == "rewarded")
							{
								child1.gameObject.SetActive(false);
							}
							else
							{
								child1.gameObject.SetActive(true);
							}
						}
						else if(child1.gameObject.name == "status")
						{
							child1.GetComponent<Text>().text = pv.dTtranslate(q.GetStringLocalValues("QuestStatus"));
						}
					}
					
					
					// The symbol is copied into a local that the click handler captures, so each
					// button opens its own quest.
					string param =  q.dialog_symbol;
					button.onClick.AddListener(() =>
					                        {
						PrepareJournal(param);
					});
					go.SetActive(true);
					cn++;
				}
			}
		}

		/// <summary>
		/// Shows one quest's title, description and Select button. When several quests share the
		/// symbol, the last one is taken. A rewarded quest hides Select.
		/// </summary>
		public void PrepareJournal(string symbol)
		{
			SelectedQuest = null;
			foreach (WelnerixDialog sm in Owner.Quests)
			{
				if(sm.dialog_symbol == symbol)
				{
					SelectedQuest = sm;
				}
			}
			if(SelectedQuest == null)
			{
				return;
			}
			GameObject launcher = GameObject.Find("/Welnerix/WelnerixGUI");
			if(launcher)
			{
				GameObject selectButton = null;
				foreach (Transform child  in launcher.gameObject.transform) 
				{
					if(child.gameObject.name == "Canvas Journal")
					{
						foreach (Transform child1  in child) 
						{
							if(child1.gameObject.name == "Journal")
							{
								foreach (Transform child2  in child1) 
								{
									if(child2.gameObject.name.Contains("Item Title"))
									{
										child2.GetComponent<Text>().text = pv.dTtranslate(SelectedQuest.dialog_name);
									}
									if(child2.gameObject.name.Contains("Item Description"))
									{
										child2.GetComponent<Text>().text = pv.dTtranslate(SelectedQuest.GetStringLocalValues("QuestDescription"));
									}
									if(child2.gameObject.name.Contains("SlotSource"))
									{
										child2.gameObject.SetActive(false);
									}
									if(child2.gameObject.name == "Select")
									{
										selectButton = child2.gameObject;
										if(SelectedQuest.GetStringLocalValues("QuestStatus") == "rewarded")
										{
											selectButton.SetActive(false);
										}
										else
										{
											selectButton.SetActive(true);
										}
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Needs PrepareJournal to have chosen a quest first. The quest is tracked and its marker
		/// placed on the GameObject stored as its "TargetMarker".
		/// </summary>
		public void SelectQuest()
		{
			Owner.SelectQuest(SelectedQuest.dialog_symbol, true);
			Owner.QuestMarkerGO(SelectedQuest.dialog_symbol, SelectedQuest.GetGOLocalValues("TargetMarker"), true );
		}

		// crafting
		public void ToggleCrafting(GameObject gobj)
		{
			GameObject launcher = GameObject.Find("/Welnerix/WelnerixGUI");
			foreach (Transform child  in launcher.gameObject.transform) 
			{
				if(child.gameObject.name == "Canvas Crafting")
				{
					CraftingWindow = child.gameObject;
					if(CraftingWindow.activeSelf)
					{
						CraftingWindow.SetActive(false);
					}
					else
					{
						child.gameObject.SetActive(true);
						ShowCrafting(gobj);
					}
					break;
				}
			}
		}
		
		/// <summary>
		/// Rebuilds the list of crafting types for gobj's character, or for the selected one, after
		/// destroying the old clones. Each type button opens that type's recipes through
		/// ShowCraftingItmes.
		/// </summary>
		public void ShowCrafting(GameObject gobj)
		{
			GameObject launcher = GameObject.Find("/Welnerix/WelnerixGUI");
			foreach (Transform child  in launcher.gameObject.transform) 
			{
				if(child.gameObject.name == "Canvas Crafting")
				{
					CraftingWindow = child.gameObject;
					child.gameObject.SetActive(true);
					foreach (Transform child1  in child) 
					{
						if(child1.gameObject.name == "Crafting")
						{
							foreach (Transform child2  in child1) 
							{	
								if(child2.gameObject.name == "ScrollRectType")
								{
									foreach (Transform child3  in child2) 
									{
										if(child3.gameObject.name == "Content")
										{
											CraftingparentType = child3;
											foreach (Transform child4  in child3.transform) 
											{
												if(child4.gameObject.name == "BType(Clone)")
												{
													Destroy(child4.gameObject);
												}
												
												if(child4.gameObject.name == "BType")
												{
													CraftingprefabButtonType = child4.gameObject;
													CraftingprefabButtonType.SetActive(false);
												}
											}
										}
									}
								}
								
								if(child2.gameObject.name == "ScrollRectItem")
								{
									foreach (Transform child3  in child2) 
									{
										if(child3.gameObject.name == "Content")
										{
											foreach (Transform child4  in child3.transform) 
											{
												if(child4.gameObject.name == "BItem(Clone)")
												{
													Destroy(child4.gameObject);
												}
												
												if(child4.gameObject.name == "BItem")
												{
													CraftingprefabButtonItem = child4.gameObject;
													CraftingprefabButtonItem.SetActive(false);
												}
											}
										}
									}
								}
								
								if(child2.gameObject.name == "Ok" || child2.gameObject.name.Contains("Slot"))
								{
									child2.gameObject.SetActive(false);
								}
							}
						}
					}					
					break;
				}
			}
			WelnerixEvent owner;
			if(gobj == null || gobj.GetComponent<WelnerixEvent>() == null)
			{
				owner = WelnerixCommon.Instance.Selected[0].GetComponent<WelnerixEvent>();
			}
			else
			{
				owner = gobj.GetComponent<WelnerixEvent>();
			}
			Owner = owner;
			int cntype = 0;
			foreach (WelnerixCraftingType sm in pv.welnerixDB.crafting_types)
			{
				// When the owner has a CraftingTypes list, only the types it has enabled are
				// listed. With an empty list, all database types are shown.
				if(Owner.CraftingTypes != null && Owner.CraftingTypes.Count > 0)
				{
					bool found = false;
					foreach (WelnerixElementNode n in Owner.CraftingTypes)
					{
						if(n.craftingType != null && n.enable)
						{
							if(sm.type_symbol == n.craftingType.type_symbol)
							{
								found = true;
								break;
							}
						}
					}
					if(!found)
					{
						continue;
					}
				}
				
				GameObject go = Instantiate(CraftingprefabButtonType);
				
				go.transform.SetParent(CraftingparentType ,true);
				go.transform.localScale = new Vector3(1, 1, 1);
				RectTransform rectTransform = (RectTransform) go.transform;
				// Laid out like the journal buttons: from y 245 down, each its height plus 5
				// lower.
				go.transform.localPosition = new Vector3(-55, 245 - (cntype*(rectTransform.rect.height+5)), 0);
				Button button = go.GetComponent<Button>();
				
				foreach (Transform child1  in go.transform) 
				{
					if(child1.gameObject.name == "Text")
					{
						child1.GetComponent<Text>().text = pv.dTtranslate(sm.type_name);
					}
					if(child1.gameObject.name == "Image")
					{
						if(sm.picture != null)
						{
							child1.GetComponent<Image>().sprite = Instantiate(sm.picture);
						}
					}
				}
				
				
				string param =  sm.type_symbol;
				button.onClick.AddListener(() =>
				                        {
					ShowCraftingItmes(param);
				});
				go.SetActive(true);
				cntype++;
			}
		}

		/// <summary>
		/// Lists the database recipes whose type_symbol equals type and clears the recipe detail
		/// panel. Each button opens its recipe through PrepareCrafting.
		/// </summary>
		public void ShowCraftingItmes(string type)
		{
			GameObject launcher = GameObject.Find("/Welnerix/WelnerixGUI");
			foreach (Transform child  in launcher.gameObject.transform) 
			{
				if(child.gameObject.name == "Canvas Crafting")
				{
					child.gameObject.SetActive(true);
					CraftingWindow = child.gameObject;
					foreach (Transform child1  in child) 
					{
						if(child1.gameObject.name == "Crafting")
						{
							foreach (Transform child2  in child1) 
							{	
								if(child2.gameObject.name == "ScrollRectItem")
								{
									foreach (Transform child3  in child2) 
									{
										if(child3.gameObject.name == "Content")
										{
											CraftingparentItem = child3;
											foreach (Transform child4  in child3.transform) 
											{
												if(child4.gameObject.name == "BItem(Clone)")
												{
													Destroy(child4.gameObject);
												}
												
												if(child4.gameObject.name == "BItem")
												{
													CraftingprefabButtonItem = child4.gameObject;
													CraftingprefabButtonItem.SetActive(false);
												}
											}
										}
									}
								}
								if(child2.gameObject.name.Contains("SlotTarget"))
								{
									child2.gameObject.SetActive(false);
								}
								
								if(child2.gameObject.name.Contains("Item Title"))
								{
									child2.GetComponent<Text>().text = string.Empty;
								}
								
								if(child2.gameObject.name.Contains("Item Description"))
								{
									child2.GetComponent<Text>().text = string.Empty;
								}
								
								if(child2.gameObject.name.Contains("SlotSource"))
								{
									child2.gameObject.SetActive(false);
								}
								if(child2.gameObject.name == "Ok")
								{
									child2.gameObject.SetActive(false);
								}
							}
						}
					}					
					break;
				}
			}
			int cn = 0;
			foreach (WelnerixCraftingItem sm in pv.welnerixDB.crafting_items)
			{
				if(sm != null && sm.type_symbol == type)
				{
					GameObject go = Instantiate(CraftingprefabButtonItem);
					
					go.transform.SetParent(CraftingparentItem ,true);
					go.transform.localScale = new Vector3(1, 1, 1);
					RectTransform rectTransform = (RectTransform) go.transform;
					go.transform.localPosition = new Vector3(-55, 245 - (cn*(rectTransform.rect.height+5)), 0);
					Button button = go.GetComponent<Button>();
					
					foreach (Transform child1  in go.transform) 
					{
						if(child1.gameObject.name == "Text")
						{
							child1.GetComponent<Text>().text = pv.dTtranslate(sm.item_name);
						}
						if(child1.gameObject.name == "Image")
						{
							// Each recipe's item must have a picture, since it is cloned with no
							// null check.
							child1.GetComponent<Image>().sprite = Instantiate(sm.item.picture);
						}
					}
					
					
					string param =  sm.item_symbol;
					button.onClick.AddListener(() =>
					                        {
						PrepareCrafting(param);
					});
					go.SetActive(true);
					cn++;
				}
			}
		}

		/// <summary>
		/// Shows a recipe: its result in SlotTarget, then one SlotSource per ingredient. Supplies
		/// come first, and components with an object carry the numbering on. Two supplies and one
		/// component fill SlotSource1, SlotSource2 and SlotSource3.
		/// </summary>
		public void PrepareCrafting(string symbol)
		{
			lastprparecrafting = symbol;
			ItemForCrafting = null;
			foreach (WelnerixCraftingItem sm in pv.welnerixDB.crafting_items)
			{
				if(sm.item_symbol == symbol)
				{
					ItemForCrafting = sm;
				}
			}

			if(ItemForCrafting == null)
			{
				return;
			}
			GameObject launcher = GameObject.Find("/Welnerix/WelnerixGUI");
			if(launcher)
			{
				int nrsupply = 1;
				GameObject okButton = null;
				Transform slotChildBt = null;

				Transform info = null;
				foreach (Transform child in launcher.gameObject.transform) 
				{
					if(child.gameObject.name == "Canvas Crafting")
					{
						foreach (Transform child1  in child) 
						{
							if(child1.gameObject.name == "Crafting")
							{
								info = child1;
								foreach (Transform child2  in child1) 
								{
									if(child2.gameObject.name.Contains("SlotTarget"))
									{
										child2.gameObject.SetActive(true);
										child2.GetComponent<Image>().sprite = Instantiate(ItemForCrafting.item.picture);
									}
									if(child2.gameObject.name.Contains("Item Title"))
									{
										child2.GetComponent<Text>().text = pv.dTtranslate(ItemForCrafting.item_name);
									}
									
									if(child2.gameObject.name.Contains("Item Description"))
									{
										child2.GetComponent<Text>().text = pv.dTtranslate(ItemForCrafting.item_description);
									}
									if(child2.gameObject.name.Contains("SlotSource"))
									{
										child2.gameObject.SetActive(false);
									}
									if(child2.gameObject.name == "Ok")
									{
										okButton = child2.gameObject;
										child2.gameObject.SetActive(false);
									}
								}

								// As at the vendor, a visible ItemImage overlay marks an
								// ingredient the owner lacks. A supply counts only when one
								// Supplies entry holds the full quantity.
								foreach (WelnerixIngredient ing in ItemForCrafting.Supplies)
								{
									foreach (Transform child2  in child1) 
									{
										if(child2.gameObject.name.Contains("SlotSource"+nrsupply))
										{
											foreach (WelnerixSupply sup in pv.welnerixDB.supply)
											{
												if(sup.symbol == ing.symbol)
												{
													child2.GetComponent<Image>().sprite = Instantiate(sup.picture);
												}
											}
											child2.gameObject.SetActive(true);
											foreach (Transform child3  in child2)
											{
												if(child3.gameObject.name == "itemcount")
												{
													child3.gameObject.SetActive(true);
													child3.GetComponent<Text>().text = ing.quantity.ToString();
													break;
												}
											}
											slotChildBt = child2;
											
											foreach (Transform child3  in slotChildBt) 
											{
												if(child3.gameObject.name == "ItemImage")
												{
													child3.gameObject.SetActive(true);
													break;
												}
											}
											break;
										}
									}

									foreach (WelnerixIngredient owneing in Owner.Supplies)
									{
										if(owneing.symbol ==ing.symbol && owneing.quantity >= ing.quantity)
										{
											foreach (Transform child2  in slotChildBt) 
											{
												if(child2.gameObject.name == "ItemImage")
												{
													child2.gameObject.SetActive(false);
													break;
												}
											}
										}
									}
									nrsupply++;
								}
								// Components hide their quantity label, because each is checked by
								// name only, and components without an object get no slot.
								foreach (EvNode ing in ItemForCrafting.ItemComponents)
								{
									if(ing.o_value != null)
									{
										foreach (Transform child2  in child1) 
										{
											if(child2.gameObject.name.Contains("SlotSource"+nrsupply))
											{
												child2.gameObject.SetActive(true);
												foreach (Transform child3  in child2) 
												{
													if(child3.gameObject.name == "itemcount")
													{
														child3.gameObject.SetActive(false);
														break;
													}
												}
												child2.GetComponent<Image>().sprite = Instantiate(ing.o_value.picture);
												slotChildBt = child2;

												foreach (Transform child3  in slotChildBt) 
												{
													if(child3.gameObject.name == "ItemImage")
													{
														child3.gameObject.SetActive(true);
														break;
													}
												}
												break;
											}
										}
										// A component counts as present when the owner holds an
										// item of the same name, without "(Clone)".
										foreach (EvNode owneing in Owner.Items)
										{
											if(owneing.o_value.name.Replace("(Clone)", string.Empty) == ing.o_value.name.Replace("(Clone)", string.Empty))
											{
												foreach (Transform child2  in slotChildBt) 
												{
													if(child2.gameObject.name == "ItemImage")
													{
														child2.gameObject.SetActive(false);
														break;
													}
												}
											}
										}
										nrsupply++;
									}
								}
								// Ok appears only when no visible SlotSource still shows its
								// overlay, and CraftingItem is run from it.
								if(okButton!=null)
								{
									bool show = true;
									foreach (Transform child2  in info) 
									{
										if(child2.gameObject.activeSelf && child2.gameObject.name.Contains("SlotSource"))
										{
											foreach (Transform child3  in child2) 
											{
												if(child3.gameObject.name == "ItemImage" && child3.gameObject.activeSelf)
												{
													show = false;
												}
											}
										}
									}
									okButton.SetActive(show);
								}
							}
						}
					}
				}

			}
		}

		/// <summary>
		/// Takes each recipe supply from the first owner entry that holds enough of it. For each
		/// component, the first owner item whose name, without "(Clone)", matches is removed. The
		/// result is then added.
		/// </summary>
		public void CraftingItem()
		{
			// PrepareCrafting has already checked the ingredients before Ok appeared; here each
			// supply subtracts from the first entry that covers it. For example, a need of 3
			// against 5 held leaves 2.
			for (int b = 0; b < ItemForCrafting.Supplies.Count; b++)
			{
				for (int it = 0; it<Owner.Supplies.Count; it++) 
				{
					if(ItemForCrafting.Supplies[b].symbol == Owner.Supplies[it].symbol && ItemForCrafting.Supplies[b].quantity <= Owner.Supplies[it].quantity)
					{
						Owner.Supplies[it].quantity -= ItemForCrafting.Supplies[b].quantity;
						break;
					}
				}
			}

			for (int b = 0; b < ItemForCrafting.ItemComponents.Count; b++)
			{
				for (int it = 0; it<Owner.Items.Count; it++) 
				{
					if(ItemForCrafting.ItemComponents[b].o_value != null && Owner.Items[it].o_value.name.Replace("(Clone)", string.Empty) == ItemForCrafting.ItemComponents[b].o_value.name.Replace("(Clone)", string.Empty))
					{
						Owner.Items.RemoveAt(it);
						break;
					}
				}
			}

			// The crafted item is added, a message confirms it and the recipe is redrawn against
			// the changed stock.
			Owner.ItemsAdd(ItemForCrafting.item);

			pv.MsgBox(pv.dTtranslate("Crafting ok"));
			PrepareCrafting(lastprparecrafting);
			// The inventory is refreshed only when its window is open, half a second later through
			// ShowInventory_C.
			if(InventoryWindow!=null && InventoryWindow.activeSelf)
			{
				StartCoroutine(ShowInventory_C(Owner.gameObject));
			}
		}

		private IEnumerator ShowInventory_C(GameObject go)
		{
			// The half-second wait counts scaled time, like ShowEquipment_C.
			yield return new WaitForSeconds(0.5f);
			ShowInventory(go);
		}
	}
}
