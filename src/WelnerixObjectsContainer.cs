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
		/// Updates the entry with this name, or appends a WelnerixEvent one.
		/// </summary>
		public void SetWelnerixForLua(string varname, WelnerixEvent value)
		{
			for (int a = 0; a < WelnerixForLua.Count; a++)
			{
				if (WelnerixForLua[a].varname == varname)
				{
					WelnerixForLua[a].type = (int)VariableTypeEvent.WelnerixEvent;
					WelnerixForLua[a].o_value = value;
					return;
				}
			}
			EvNode node = new EvNode();
			node.varname = varname;
			node.type = (int)VariableTypeEvent.WelnerixEvent;
			node.o_value = value;
			WelnerixForLua.Add(node);
		}

		public WelnerixEvent GetWelnerixForLua(string varname)
		{
			EvNode node = Find(WelnerixForLua, varname, VariableTypeEvent.WelnerixEvent);
			return node != null ? node.o_value : null;
		}

		public GameObject GetGOForLua(string varname)
		{
			EvNode node = Find(WelnerixForLua, varname, VariableTypeEvent.GameObject);
			return node != null ? node.go_value : null;
		}

		public int SaveWelnerixForLuaAsString(int i, string varname, string value)
		{
			EvNode node = At(WelnerixForLua, i, VariableTypeEvent.String);
			if (node != null) node.s_value = value;
			return 1;
		}
		public int SaveWelnerixForLuaAsWelnerixEvent(int i, string varname, WelnerixEvent value)
		{
			EvNode node = At(WelnerixForLua, i, VariableTypeEvent.WelnerixEvent);
			if (node != null) node.o_value = value;
			return 1;
		}
		/// <summary>
		/// The value also goes into s_value as a Lua number literal, since a Float entry is
		/// declared from s_value.
		/// </summary>
		public int SaveWelnerixForLuaAsFloat(int i, string varname, float value)
		{
			EvNode node = At(WelnerixForLua, i, VariableTypeEvent.Float);
			if (node != null)
			{
				node.f_value = value;
				node.s_value = value.ToString("R", CultureInfo.InvariantCulture);
			}
			return 1;
		}
		public int SaveWelnerixForLuaAsGameObject(int i, string varname, GameObject value)
		{
			EvNode node = At(WelnerixForLua, i, VariableTypeEvent.GameObject);
			if (node != null) node.go_value = value;
			return 1;
		}
		public int SaveWelnerixForLuaAsVector3(int i, string varname, Vector3 value)
		{
			EvNode node = At(WelnerixForLua, i, VariableTypeEvent.Vector3);
			if (node != null) node.v3_value = value;
			return 1;
		}
		public int SaveWelnerixForLuaAsVector2(int i, string varname, Vector2 value)
		{
			EvNode node = At(WelnerixForLua, i, VariableTypeEvent.Vector2);
			if (node != null) node.v2_value = value;
			return 1;
		}
		public int SaveWelnerixForLuaAsBool(int i, string varname, bool value)
		{
			EvNode node = At(WelnerixForLua, i, VariableTypeEvent.Bool);
			if (node != null) node.b_value = value;
			return 1;
		}
		public int SaveWelnerixForLuaAsAudioClip(int i, string varname, AudioClip value)
		{
			EvNode node = At(WelnerixForLua, i, VariableTypeEvent.AudioClip);
			if (node != null) node.audio_value = value;
			return 1;
		}

		/// <summary>
		/// The Get…GlobalValues lookups return the first global with this name and type, or the
		/// type's default.
		/// </summary>
		public WelnerixEvent GetWelnerixGlobalValues(string varname)
		{
			EvNode node = Find(WelnerixCommon.Instance.GlobalValues, varname, VariableTypeEvent.WelnerixEvent);
			return node != null ? node.o_value : null;
		}
		public GameObject GetGOGlobalValues(string varname)
		{
			EvNode node = Find(WelnerixCommon.Instance.GlobalValues, varname, VariableTypeEvent.GameObject);
			return node != null ? node.go_value : null;
		}
		public Vector3 GetVector3GlobalValues(string varname)
		{
			EvNode node = Find(WelnerixCommon.Instance.GlobalValues, varname, VariableTypeEvent.Vector3);
			return node != null ? node.v3_value : Vector3.zero;
		}
		public Vector2 GetVector2GlobalValues(string varname)
		{
			EvNode node = Find(WelnerixCommon.Instance.GlobalValues, varname, VariableTypeEvent.Vector2);
			return node != null ? node.v2_value : Vector2.zero;
		}
		public bool GetBoolGlobalValues(string varname)
		{
			EvNode node = Find(WelnerixCommon.Instance.GlobalValues, varname, VariableTypeEvent.Bool);
			return node != null ? node.b_value : false;
		}
		public AudioClip GetACGlobalValues(string varname)
		{
			EvNode node = Find(WelnerixCommon.Instance.GlobalValues, varname, VariableTypeEvent.AudioClip);
			return node != null ? node.audio_value : null;
		}

		public int SaveGlobalValueAsString(int i, string varname, string value)
		{
			EvNode node = At(WelnerixCommon.Instance.GlobalValues, i, VariableTypeEvent.String);
			if (node != null) node.s_value = value;
			return 1;
		}
		public int SaveGlobalValueAsWelnerixEvent(int i, string varname, WelnerixEvent value)
		{
			EvNode node = At(WelnerixCommon.Instance.GlobalValues, i, VariableTypeEvent.WelnerixEvent);
			if (node != null) node.o_value = value;
			return 1;
		}
		public int SaveGlobalValueAsFloat(int i, string varname, float value)
		{
			EvNode node = At(WelnerixCommon.Instance.GlobalValues, i, VariableTypeEvent.Float);
			if (node != null) node.f_value = value;
			return 1;
		}
		public int SaveGlobalValueAsGameObject(int i, string varname, GameObject value)
		{
			EvNode node = At(WelnerixCommon.Instance.GlobalValues, i, VariableTypeEvent.GameObject);
			if (node != null) node.go_value = value;
			return 1;
		}
		public int SaveGlobalValueAsVector3(int i, string varname, Vector3 value)
		{
			EvNode node = At(WelnerixCommon.Instance.GlobalValues, i, VariableTypeEvent.Vector3);
			if (node != null) node.v3_value = value;
			return 1;
		}
		public int SaveGlobalValueAsVector2(int i, string varname, Vector2 value)
		{
			EvNode node = At(WelnerixCommon.Instance.GlobalValues, i, VariableTypeEvent.Vector2);
			if (node != null) node.v2_value = value;
			return 1;
		}
		public int SaveGlobalValueAsBool(int i, string varname, bool value)
		{
			EvNode node = At(WelnerixCommon.Instance.GlobalValues, i, VariableTypeEvent.Bool);
			if (node != null) node.b_value = value;
			return 1;
		}
		public int SaveGlobalValueAsAudioClip(int i, string varname, AudioClip value)
		{
			EvNode node = At(WelnerixCommon.Instance.GlobalValues, i, VariableTypeEvent.AudioClip);
			if (node != null) node.audio_value = value;
			return 1;
		}

		/// <summary>
		/// The first entry with this name and type, or null.
		/// </summary>
		static EvNode Find(List<EvNode> list, string varname, VariableTypeEvent type)
		{
			for (int a = 0; a < list.Count; a++)
			{
				if (list[a].varname == varname && list[a].type == (int)type)
				{
					return list[a];
				}
			}
			return null;
		}

		/// <summary>
		/// Entry i, now of this type, or null when the list is shorter.
		/// </summary>
		static EvNode At(List<EvNode> list, int i, VariableTypeEvent type)
		{
			if (list.Count <= i)
			{
				return null;
			}
			list[i].type = (int)type;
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
