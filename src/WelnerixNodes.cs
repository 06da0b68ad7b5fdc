using UnityEngine;
using System.Collections.Generic;

namespace Welnerix
{
	/// <summary>
	/// Type codes of EvNode.type. TypeToName turns them into the As… suffix of the Save methods
	/// that the generated Lua calls.
	/// </summary>
	public enum VariableTypeEvent
	{
		String = 0,
		WelnerixEvent = 1,
		Float = 2,
		GameObject = 3,
		Vector3 = 4,
		Vector2 = 5,
		Bool = 6,
		AudioClip = 7
	}

	/// <summary>
	/// One typed variable or list entry. type says which value field holds the value (see
	/// VariableTypeEvent). In item lists select marks the item in use and last_int its inventory
	/// slot (-100 equipped and waiting for a slot, -1 none).
	/// </summary>
	[System.Serializable]
	public class EvNode : System.ICloneable
	{
		public string varname = string.Empty;
		public int type;
		public string s_value = string.Empty;
		public WelnerixEvent o_value;
		public float f_value;
		public GameObject go_value;
		public Vector3 v3_value;
		public Vector2 v2_value;
		public bool b_value;
		public AudioClip audio_value;
		/// <summary>
		/// WelnerixCommon.VariableOptions flags.
		/// </summary>
		public int options;
		public bool select;
		public int last_int = -1;
		public bool last_bool;
		public float last_float;
		public int last_type;
		public bool updateParent;
		/// <summary>
		/// a_int[0] is the state of a state machine entry or a vendor slot, a_int[2] a weapon type
		/// index.
		/// </summary>
		public int[] a_int = new int[3];

		object System.ICloneable.Clone() {
			return (Clone());
		}
		/// <summary>
		/// a_int is copied, so the copy's array is its own. Object references stay shared.
		/// </summary>
		public EvNode Clone() {
			EvNode slot = (EvNode) this.MemberwiseClone();
			if (a_int != null)
			{
				slot.a_int = (int[]) a_int.Clone();
			}
		return (slot);
		}
	}

	/// <summary>
	/// Two layers and whether they collide.
	/// </summary>
	[System.Serializable]
	public class EvData
	{
		public int i1;
		public int i2;
		public bool b1;
	}

	/// <summary>
	/// A language file of "source";"translation" lines.
	/// </summary>
	[System.Serializable]
	public class FileNode
	{
		public TextAsset textfile;
	}

	/// <summary>
	/// An event or menu entry. Instructions and ViewConditions are Lua. A repeating event runs
	/// every repeat_period seconds after repeat_start; repeat_nr is its running slot (0 not
	/// started).
	/// </summary>
	[System.Serializable]
	public class UINode : System.ICloneable
	{
		public string Name = string.Empty;
		public string ViewConditions = string.Empty;
		public string Instructions = string.Empty;
		public Sprite Picture;
		public bool repeat;
		public int repeat_nr;
		public float repeat_start;
		public float repeat_period;

		object System.ICloneable.Clone() {
			return (Clone());
		}
		public UINode Clone() {
			UINode slot = (UINode) this.MemberwiseClone();
		return (slot);
		}
	}

	/// <summary>
	/// A link from exit node_out of a dialog node to the node whose element_id is node_in.
	/// </summary>
	[System.Serializable]
	public class NodeInOut
	{
		public int node_out;
		public int node_in;
	}

	/// <summary>
	/// A dialog node. podrodzaj: 0 speech (conversationtxt), 1 script (u_node.Instructions), 2
	/// choice, 3 condition. alternatives and conditions go index for index.
	/// </summary>
	[System.Serializable]
	public class DialogElement : System.ICloneable
	{
		public int element_id;
		public List<NodeInOut> l_inout = new List<NodeInOut>(0);
		public Rect ed_pos;
		public bool StartNode;
		public int podrodzaj;
		public string conversationtxt = string.Empty;
		public UINode u_node = new UINode();
		public int indexFn;
		public List<string> alternatives = new List<string>(0);
		public List<string> conditions = new List<string>(0);

		object System.ICloneable.Clone() {
			return (Clone());
		}
		/// <summary>
		/// Links, u_node and both string lists are copied, so the copy can be edited on its own.
		/// </summary>
		public DialogElement Clone() {
			DialogElement slot = (DialogElement) this.MemberwiseClone();
			slot.l_inout = new List<NodeInOut>(0);
			for (int i = 0; i < l_inout.Count; i++)
			{
				NodeInOut link = new NodeInOut();
				link.node_out = l_inout[i].node_out;
				link.node_in = l_inout[i].node_in;
				slot.l_inout.Add(link);
			}
			if (u_node != null)
			{
				slot.u_node = u_node.Clone();
			}
			slot.alternatives = new List<string>(alternatives);
			slot.conditions = new List<string>(conditions);
		return (slot);
		}
	}

	/// <summary>
	/// A character's skill or crafting type entry. slot is the hotbar number, below 0 when the
	/// skill is not on the bar.
	/// </summary>
	[System.Serializable]
	public class WelnerixElementNode
	{
		public WelnerixSkill skill;
		public bool enable = true;
		public int slot = -1;
		public WelnerixCraftingType craftingType;
	}

	/// <summary>
	/// An entry of WelnerixSkill.Skills.
	/// </summary>
	[System.Serializable]
	public class WelnerixDataNode : System.ICloneable
	{
		object System.ICloneable.Clone() {
			return (Clone());
		}
		public WelnerixDataNode Clone() {
			WelnerixDataNode slot = (WelnerixDataNode) this.MemberwiseClone();
		return (slot);
		}
	}
}
