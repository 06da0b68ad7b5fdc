using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;

namespace Welnerix
{
	/// <summary>
	/// The drop target of an inventory, equipment or skill slot, named "Slot" plus its number. An
	/// item dragged from another slot and released here is moved by
	/// WelnerixInventory.SetItemInSlot. A slot with an EquipmentSlotAllow takes only items (or
	/// sets with a component) for that equipment slot. It also plays the slot's cool-down.
	/// </summary>
	public class DropInventory : MonoBehaviour, IDropHandler, IPointerEnterHandler, IPointerExitHandler
	{
		public int ItemIndex = -1;
		public WelnerixEvent DropItem;
		public GameObject DropSlot;
		public WelnerixEvent Owner;
		/// <summary>
		/// Lit while an item that may be dropped is over the slot.
		/// </summary>
		public Image containerImage;
		/// <summary>
		/// Shows the slot's item; SetItemInSlot draws it.
		/// </summary>
		public Image receivingImage;
		public string EquipmentSlotAllow = string.Empty;
		public bool EnableDrop = true;

		private Color normalColor;
		private bool highlighted;
		private Coroutine cooldown;

		public void OnDrop(PointerEventData data)
		{
			Unhighlight();
			DragInventory drag = GetDropped(data);
			if (drag == null)
			{
				return;
			}
			int slotnr = SlotNumber(gameObject);
			int oldslot = SlotNumber((drag.DragSlot != null) ? drag.DragSlot : drag.gameObject);
			if ((slotnr < 0) || (slotnr == oldslot))
			{
				return;
			}
			WelnerixInventory inv = WelnerixCommon.Instance.GetComponent<WelnerixInventory>();
			inv.SetItemInSlot(slotnr, drag.DragItem, oldslot);
		}

		public void OnPointerEnter(PointerEventData data)
		{
			if ((containerImage == null) || (GetDropped(data) == null) || highlighted)
			{
				return;
			}
			normalColor = containerImage.color;
			containerImage.color = Color.yellow;
			highlighted = true;
		}

		public void OnPointerExit(PointerEventData data)
		{
			Unhighlight();
		}

		/// <summary>
		/// Shows the cool-down on the slot's overlay go: plays its animation state animName from
		/// the start, and hides go after time seconds. While go is shown the slot's hotkey is
		/// ignored. A new call restarts the wait.
		/// </summary>
		public void PlayOneShotUIC(GameObject go, string animName, float time)
		{
			if (cooldown != null)
			{
				StopCoroutine(cooldown);
			}
			cooldown = StartCoroutine(PlayOneShotUI(go, animName, time));
		}

		private IEnumerator PlayOneShotUI(GameObject go, string animName, float time)
		{
			Animator anim = go.GetComponent<Animator>();
			if (anim != null)
			{
				anim.Play(animName, 0, 0f);
			}
			yield return new WaitForSeconds(time);
			if (go != null)
			{
				go.SetActive(false);
			}
			cooldown = null;
		}

		/// <summary>
		/// The DragInventory being dragged in data, when its item may be dropped here; else null.
		/// </summary>
		private DragInventory GetDropped(PointerEventData data)
		{
			if (!EnableDrop || (data.pointerDrag == null))
			{
				return null;
			}
			DragInventory drag = data.pointerDrag.GetComponent<DragInventory>();
			if ((drag == null) || (drag.gameObject == gameObject) || !drag.EnableDrag || (drag.DragItem == null))
			{
				return null;
			}
			if (EquipmentSlotAllow != string.Empty && !FitsEquipmentSlot(drag.DragItem))
			{
				return null;
			}
			// An inventory slot that holds another item refuses it; only the same item stacks.
			if (EquipmentSlotAllow == string.Empty && DropItem != null && DropItem.name.Replace("(Clone)", string.Empty) != drag.DragItem.name.Replace("(Clone)", string.Empty))
			{
				return null;
			}
			return drag;
		}

		private bool FitsEquipmentSlot(WelnerixEvent item)
		{
			if (item.EquipmentSlot == EquipmentSlotAllow)
			{
				return true;
			}
			for (int w = 0; w < item.ItemComponents.Count; w++)
			{
				if ((item.ItemComponents[w].o_value != null) && (item.ItemComponents[w].o_value.EquipmentSlot == EquipmentSlotAllow))
				{
					return true;
				}
			}
			return false;
		}

		private void Unhighlight()
		{
			if (highlighted && (containerImage != null))
			{
				containerImage.color = normalColor;
			}
			highlighted = false;
		}

		/// <summary>
		/// The number in a slot's name "Slot&lt;number&gt;", or -1.
		/// </summary>
		private static int SlotNumber(GameObject slot)
		{
			int nr;
			if (slot.name.StartsWith("Slot") && int.TryParse(slot.name.Substring(4), out nr))
			{
				return nr;
			}
			return -1;
		}
	}
}
