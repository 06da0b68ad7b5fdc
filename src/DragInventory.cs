using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Welnerix
{
	/// <summary>
	/// The drag source of an inventory, equipment or skill slot. WelnerixInventory fills it with
	/// the item the slot shows; while it is dragged an icon of the item follows the pointer, and
	/// the DropInventory it is released on moves the item.
	/// </summary>
	public class DragInventory : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		public WelnerixEvent DragItem;
		public GameObject DragSlot;
		/// <summary>
		/// Where the drag icon is shown; null uses the slot's canvas.
		/// </summary>
		public Transform DragParent;
		public WelnerixEvent Owner;
		public bool EnableDrag = true;

		private GameObject icon;

		public void OnBeginDrag(PointerEventData data)
		{
			if (!EnableDrag || (DragItem == null))
			{
				return;
			}
			Transform parent = DragParent;
			if (parent == null)
			{
				Canvas canvas = GetComponentInParent<Canvas>();
				parent = (canvas != null) ? canvas.transform : transform.parent;
			}
			icon = new GameObject("DragIcon");
			icon.transform.SetParent(parent, false);
			Image image = icon.AddComponent<Image>();
			image.sprite = DragItem.picture;
			// The icon must not catch the pointer, or the drop would land on the icon itself.
			image.raycastTarget = false;
			icon.transform.position = data.position;
		}

		public void OnDrag(PointerEventData data)
		{
			if (icon != null)
			{
				icon.transform.position = data.position;
			}
		}

		public void OnEndDrag(PointerEventData data)
		{
			if (icon != null)
			{
				Destroy(icon);
				icon = null;
			}
		}
	}
}
