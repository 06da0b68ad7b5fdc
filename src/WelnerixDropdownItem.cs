/*
 * Fills a UI Dropdown with the items of a WelnerixEvent that match Keywords and puts the chosen
 * one to use. DropdownItems runs whenever the pointer enters. It rebuilds ddlist and the options
 * side by side, with one entry per matching weapon type when showWeapon is set and one per item
 * otherwise, adds a blank entry last, and selects what the object is using. ChangeItem maps the
 * dropdown's index back through ddlist, shows that entry's picture on the dropdown, calls UseItem
 * and refreshes the inventory display.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;

namespace Welnerix
{
    public class WelnerixDropdownItem : MonoBehaviour,IPointerEnterHandler
    {
        public string Keywords = string.Empty;
        /// <summary>
        /// When null, both methods fall back to the WelnerixEvent on
        /// WelnerixCommon.Instance.Selected[0].
        /// </summary>
        public WelnerixEvent obj = null;
        public bool showWeapon = true;
        Dropdown dd;
        /// <summary>
        /// Entry k matches option k. o_value holds the item, and with showWeapon a_int[2] holds the
        /// weapon type index.
        /// </summary>
        List<EvNode> ddlist = new List<EvNode>(0);
        public EvNode selectItem = null;
        void Start()
        {
            dd = GetComponent<Dropdown>();
            // Starts with no valid option chosen. DropdownItems later moves the selection to the
            // item in use or the blank entry.
            dd.value = -1;
        }
        public void OnPointerEnter(PointerEventData data)
        {
            DropdownItems();
        }
        /// <summary>
        /// The blank entry's index equals ddlist.Count, so choosing it clears the selection. A
        /// selection puts the weapon type's picture on the dropdown, or else the item's; with
        /// neither, the Template child's sprite is used.
        /// </summary>
        public void ChangeItem()
        {
            if (ddlist.Count == dd.value)
            {
                selectItem = null;
            }
            else if (ddlist.Count > 0)
            {
                selectItem = ddlist[dd.value];
            }
            bool isselect = false;
            if (selectItem != null && selectItem.o_value != null)
            {
                if (showWeapon)
                {
                    if (selectItem.o_value.weaponsTypes[selectItem.a_int[2]].picture != null)
                    {
                        dd.GetComponent<Image>().sprite = selectItem.o_value.weaponsTypes[selectItem.a_int[2]].picture;
                        isselect =true;
                    }
                    else if (selectItem.o_value.picture != null)
                    {
                        dd.GetComponent<Image>().sprite = selectItem.o_value.picture;
                        isselect =true;
                    }
                }
                else
                {
                    if (selectItem.o_value.picture != null)
                    {
                        dd.GetComponent<Image>().sprite = selectItem.o_value.picture;
                        isselect = true;
                    }
                }
            }

            if (isselect==false)
            {
                foreach (Transform t in dd.transform)
                {
                    if (t.gameObject.name == "Template")
                    {
                        dd.GetComponent<Image>().sprite = t.GetComponent<Image>().sprite;
                    }
                }
            }
            if (obj == null)
            {
                obj = WelnerixCommon.Instance.Selected[0].GetComponent<WelnerixEvent>();
            }

            if (selectItem != null && selectItem.o_value != null)
            {
                // The weapon type index travels with the item, and clearing passes null and 0.
                obj.UseItem(selectItem.o_value, Keywords, selectItem.a_int[2]);
            }
            else
            {
                obj.UseItem(null, Keywords, 0);
            }
            // Redraws the equipment: the full panel through ShowEquipment_C when it is open,
            // otherwise a refresh for the owner if there is one.
            WelnerixInventory inv = WelnerixCommon.Instance.GetComponent<WelnerixInventory>();
            if (inv.EquipmentPanel.activeInHierarchy)
            {
                StartCoroutine(inv.ShowEquipment_C(inv.Owner.gameObject));
            }
            else if (inv.Owner != null)
            {
                inv.RefreshEquipment(inv.Owner.gameObject);
            }
        }
        public void DropdownItems()
        {
            if (dd == null)
            {
                dd = GetComponent<Dropdown>();
                dd.value = -1;
            }
            // The current choice is captured before the lists are cleared. The rebuild then shows
            // what is worn, which may have changed by another path, so it changes nothing.
            if (ddlist.Count == dd.value)
            {
                selectItem = null;
            }
            else if (ddlist.Count > 0)
            {
                selectItem = ddlist[dd.value];
            }
            dd.options.Clear();
            ddlist.Clear();
            if (obj == null)
            {
                obj = WelnerixCommon.Instance.Selected[0].GetComponent<WelnerixEvent>();
            }
            if (obj != null && obj.Items != null)
            {
                if (obj.Items.Count > 0)
                {
                    for (int i = 0; i < obj.Items.Count; i++)
                    {
                        if (obj.Items[i].o_value == null)
                        {
                            continue;
                        }
                        // With showWeapon each weapon type is its own entry. It needs its own
                        // picture or the item's, and its keywords must match; its picture is the
                        // weapon type's when there is one.
                        if (showWeapon)
                        {
                            for (int d = 0; d < obj.Items[i].o_value.weaponsTypes.Count; d++)
                            {
                                if (obj.Items[i].o_value.weaponsTypes[d].picture != null || obj.Items[i].o_value.picture!=null)
                                {
                                    if (obj.Items[i].o_value.weaponsTypes[d].Keywords.Contains(Keywords))
                                    {
                                        Dropdown.OptionData dv;
                                        if (obj.Items[i].o_value.weaponsTypes[d].picture != null)
                                        {
                                            dv = new Dropdown.OptionData(obj.Items[i].o_value.weaponsTypes[d].picture);
                                        }
                                        else
                                        {
                                            dv = new Dropdown.OptionData(obj.Items[i].o_value.picture);
                                        }

                                        EvNode n = new EvNode();
                                        n.o_value = obj.Items[i].o_value;
                                        n.a_int[2] = d;
                                        ddlist.Add(n);
                                        dd.options.Add(dv);
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (obj.Items[i].o_value.picture != null)
                            {
                                if (obj.Items[i].o_value.Keywords.Contains(Keywords))
                                {
                                    Dropdown.OptionData dv = new Dropdown.OptionData(obj.Items[i].o_value.picture);

                                    EvNode n = new EvNode();
                                    n.o_value = obj.Items[i].o_value;
                                    ddlist.Add(n);
                                    dd.options.Add(dv);
                                }
                            }
                        }

                    }
                }
            }

            // The blank entry is added last so its index equals ddlist.Count. The dropdown shows the
            // item in use (and its weapon type), or the blank when none is.
            Dropdown.OptionData select = new Dropdown.OptionData("");
            dd.options.Add(select);
            // Example: item A with matching types 0 and 1 and item B with none give options [A/0,
            // A/1, blank]. If A is in use with currWeaponId 1, the value becomes 1, and with
            // nothing in use it becomes 2.
            int keep = ddlist.FindIndex(n => n.o_value == obj.GetUseItem(Keywords) && (!showWeapon || n.a_int[2] == n.o_value.currWeaponId));
            dd.value = (keep < 0) ? dd.options.Count - 1 : keep;
        }
    }
}
