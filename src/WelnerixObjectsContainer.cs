using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

namespace Welnerix
{
	/// <summary>
	/// The Lua global App. WelnerixForLua holds the shared values (this, selected, interactObj)
	/// that every generated script declares as locals; the Global methods read and write
	/// WelnerixCommon.Instance.GlobalValues. The Save methods are the write-backs the generated
	/// scripts call with the list index; an index past the end is ignored, and each returns 1.
	/// </summary>
	public class WelnerixObjectsContainer
	{
		public List<EvNode> WelnerixForLua = new List<EvNode>(0);

		/// <summary>
		/// Updates the entry with this name, or appends one of type 1.
		/// </summary>
		public void SetWelnerixForLua(string varname, WelnerixEvent value)
		{
			for (int a = 0; a < WelnerixForLua.Count; a++)
			{
				if (WelnerixForLua[a].varname == varname)
				{
					WelnerixForLua[a].type = 1;
					WelnerixForLua[a].o_value = value;
					return;
				}
			}
			EvNode node = new EvNode();
			node.varname = varname;
			node.type = 1;
			node.o_value = value;
			WelnerixForLua.Add(node);
		}

		public WelnerixEvent GetWelnerixForLua(string varname)
		{
			EvNode node = Find(WelnerixForLua, varname, 1);
			return node != null ? node.o_value : null;
		}

		public GameObject GetGOForLua(string varname)
		{
			EvNode node = Find(WelnerixForLua, varname, 3);
			return node != null ? node.go_value : null;
		}

		public int SaveWelnerixForLuaAsString(int i, string varname, string value)
		{
			EvNode node = At(WelnerixForLua, i, 0);
			if (node != null) node.s_value = value;
			return 1;
		}
		public int SaveWelnerixForLuaAsWelnerixEvent(int i, string varname, WelnerixEvent value)
		{
			EvNode node = At(WelnerixForLua, i, 1);
			if (node != null) node.o_value = value;
			return 1;
		}
		/// <summary>
		/// The value also goes into s_value as a Lua number literal, since a type 2 entry is
		/// declared from s_value.
		/// </summary>
		public int SaveWelnerixForLuaAsFloat(int i, string varname, float value)
		{
			EvNode node = At(WelnerixForLua, i, 2);
			if (node != null)
			{
				node.f_value = value;
				node.s_value = value.ToString("R", CultureInfo.InvariantCulture);
			}
			return 1;
		}
		public int SaveWelnerixForLuaAsGameObject(int i, string varname, GameObject value)
		{
			EvNode node = At(WelnerixForLua, i, 3);
			if (node != null) node.go_value = value;
			return 1;
		}
		public int SaveWelnerixForLuaAsVector3(int i, string varname, Vector3 value)
		{
			EvNode node = At(WelnerixForLua, i, 4);
			if (node != null) node.v3_value = value;
			return 1;
		}
		public int SaveWelnerixForLuaAsVector2(int i, string varname, Vector2 value)
		{
			EvNode node = At(WelnerixForLua, i, 5);
			if (node != null) node.v2_value = value;
			return 1;
		}
		public int SaveWelnerixForLuaAsBool(int i, string varname, bool value)
		{
			EvNode node = At(WelnerixForLua, i, 6);
			if (node != null) node.b_value = value;
			return 1;
		}
		public int SaveWelnerixForLuaAsAudioClip(int i, string varname, AudioClip value)
		{
			EvNode node = At(WelnerixForLua, i, 7);
			if (node != null) node.audio_value = value;
			return 1;
		}

		/// <summary>
		/// The Get…GlobalValues lookups return the first global with this name and type, or the
		/// type's default.
		/// </summary>
		public WelnerixEvent GetWelnerixGlobalValues(string varname)
		{
			EvNode node = Find(WelnerixCommon.Instance.GlobalValues, varname, 1);
			return node != null ? node.o_value : null;
		}
		public GameObject GetGOGlobalValues(string varname)
		{
			EvNode node = Find(WelnerixCommon.Instance.GlobalValues, varname, 3);
			return node != null ? node.go_value : null;
		}
		public Vector3 GetVector3GlobalValues(string varname)
		{
			EvNode node = Find(WelnerixCommon.Instance.GlobalValues, varname, 4);
			return node != null ? node.v3_value : Vector3.zero;
		}
		public Vector2 GetVector2GlobalValues(string varname)
		{
			EvNode node = Find(WelnerixCommon.Instance.GlobalValues, varname, 5);
			return node != null ? node.v2_value : Vector2.zero;
		}
		public bool GetBoolGlobalValues(string varname)
		{
			EvNode node = Find(WelnerixCommon.Instance.GlobalValues, varname, 6);
			return node != null ? node.b_value : false;
		}
		public AudioClip GetACGlobalValues(string varname)
		{
			EvNode node = Find(WelnerixCommon.Instance.GlobalValues, varname, 7);
			return node != null ? node.audio_value : null;
		}

		public int SaveGlobalValueAsString(int i, string varname, string value)
		{
			EvNode node = At(WelnerixCommon.Instance.GlobalValues, i, 0);
			if (node != null) node.s_value = value;
			return 1;
		}
		public int SaveGlobalValueAsWelnerixEvent(int i, string varname, WelnerixEvent value)
		{
			EvNode node = At(WelnerixCommon.Instance.GlobalValues, i, 1);
			if (node != null) node.o_value = value;
			return 1;
		}
		public int SaveGlobalValueAsFloat(int i, string varname, float value)
		{
			EvNode node = At(WelnerixCommon.Instance.GlobalValues, i, 2);
			if (node != null) node.f_value = value;
			return 1;
		}
		public int SaveGlobalValueAsGameObject(int i, string varname, GameObject value)
		{
			EvNode node = At(WelnerixCommon.Instance.GlobalValues, i, 3);
			if (node != null) node.go_value = value;
			return 1;
		}
		public int SaveGlobalValueAsVector3(int i, string varname, Vector3 value)
		{
			EvNode node = At(WelnerixCommon.Instance.GlobalValues, i, 4);
			if (node != null) node.v3_value = value;
			return 1;
		}
		public int SaveGlobalValueAsVector2(int i, string varname, Vector2 value)
		{
			EvNode node = At(WelnerixCommon.Instance.GlobalValues, i, 5);
			if (node != null) node.v2_value = value;
			return 1;
		}
		public int SaveGlobalValueAsBool(int i, string varname, bool value)
		{
			EvNode node = At(WelnerixCommon.Instance.GlobalValues, i, 6);
			if (node != null) node.b_value = value;
			return 1;
		}
		public int SaveGlobalValueAsAudioClip(int i, string varname, AudioClip value)
		{
			EvNode node = At(WelnerixCommon.Instance.GlobalValues, i, 7);
			if (node != null) node.audio_value = value;
			return 1;
		}

		/// <summary>
		/// The first entry with this name and type, or null.
		/// </summary>
		static EvNode Find(List<EvNode> list, string varname, int type)
		{
			for (int a = 0; a < list.Count; a++)
			{
				if (list[a].varname == varname && list[a].type == type)
				{
					return list[a];
				}
			}
			return null;
		}

		/// <summary>
		/// Entry i, now of this type, or null when the list is shorter.
		/// </summary>
		static EvNode At(List<EvNode> list, int i, int type)
		{
			if (list.Count <= i)
			{
				return null;
			}
			list[i].type = type;
			return list[i];
		}

		/// <summary>
		/// The dialog being played, as CurrDialog in dialog scripts.
		/// </summary>
		public WelnerixDialog GetCurrDialog()
		{
			return WelnerixCommon.Instance.Curr_Dialog;
		}
	}
}
