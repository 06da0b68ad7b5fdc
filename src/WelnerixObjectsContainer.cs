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
			for (int a = 0; a < WelnerixForLua.Count; a++)
			{
				if (WelnerixForLua[a].varname == varname && WelnerixForLua[a].type == 1)
				{
					return WelnerixForLua[a].o_value;
				}
			}
			return null;
		}

		public GameObject GetGOForLua(string varname)
		{
			for (int a = 0; a < WelnerixForLua.Count; a++)
			{
				if (WelnerixForLua[a].varname == varname && WelnerixForLua[a].type == 3)
				{
					return WelnerixForLua[a].go_value;
				}
			}
			return null;
		}

		public int SaveWelnerixForLuaAsString(int i, string varname, string value)
		{
			if (WelnerixForLua.Count > i)
			{
				WelnerixForLua[i].type = 0;
				WelnerixForLua[i].s_value = value;
			}
			return 1;
		}
		public int SaveWelnerixForLuaAsWelnerixEvent(int i, string varname, WelnerixEvent value)
		{
			if (WelnerixForLua.Count > i)
			{
				WelnerixForLua[i].type = 1;
				WelnerixForLua[i].o_value = value;
			}
			return 1;
		}
		/// <summary>
		/// The value also goes into s_value as a Lua number literal, since a type 2 entry is
		/// declared from s_value.
		/// </summary>
		public int SaveWelnerixForLuaAsFloat(int i, string varname, float value)
		{
			if (WelnerixForLua.Count > i)
			{
				WelnerixForLua[i].type = 2;
				WelnerixForLua[i].f_value = value;
				WelnerixForLua[i].s_value = value.ToString("R", CultureInfo.InvariantCulture);
			}
			return 1;
		}
		public int SaveWelnerixForLuaAsGameObject(int i, string varname, GameObject value)
		{
			if (WelnerixForLua.Count > i)
			{
				WelnerixForLua[i].type = 3;
				WelnerixForLua[i].go_value = value;
			}
			return 1;
		}
		public int SaveWelnerixForLuaAsVector3(int i, string varname, Vector3 value)
		{
			if (WelnerixForLua.Count > i)
			{
				WelnerixForLua[i].type = 4;
				WelnerixForLua[i].v3_value = value;
			}
			return 1;
		}
		public int SaveWelnerixForLuaAsVector2(int i, string varname, Vector2 value)
		{
			if (WelnerixForLua.Count > i)
			{
				WelnerixForLua[i].type = 5;
				WelnerixForLua[i].v2_value = value;
			}
			return 1;
		}
		public int SaveWelnerixForLuaAsBool(int i, string varname, bool value)
		{
			if (WelnerixForLua.Count > i)
			{
				WelnerixForLua[i].type = 6;
				WelnerixForLua[i].b_value = value;
			}
			return 1;
		}
		public int SaveWelnerixForLuaAsAudioClip(int i, string varname, AudioClip value)
		{
			if (WelnerixForLua.Count > i)
			{
				WelnerixForLua[i].type = 7;
				WelnerixForLua[i].audio_value = value;
			}
			return 1;
		}

		/// <summary>
		/// The Get…GlobalValues lookups return the first global with this name and type, or the
		/// type's default.
		/// </summary>
		public WelnerixEvent GetWelnerixGlobalValues(string varname)
		{
			List<EvNode> gv = WelnerixCommon.Instance.GlobalValues;
			for (int a = 0; a < gv.Count; a++)
			{
				if (gv[a].varname == varname && gv[a].type == 1)
				{
					return gv[a].o_value;
				}
			}
			return null;
		}
		public GameObject GetGOGlobalValues(string varname)
		{
			List<EvNode> gv = WelnerixCommon.Instance.GlobalValues;
			for (int a = 0; a < gv.Count; a++)
			{
				if (gv[a].varname == varname && gv[a].type == 3)
				{
					return gv[a].go_value;
				}
			}
			return null;
		}
		public Vector3 GetVector3GlobalValues(string varname)
		{
			List<EvNode> gv = WelnerixCommon.Instance.GlobalValues;
			for (int a = 0; a < gv.Count; a++)
			{
				if (gv[a].varname == varname && gv[a].type == 4)
				{
					return gv[a].v3_value;
				}
			}
			return Vector3.zero;
		}
		public Vector2 GetVector2GlobalValues(string varname)
		{
			List<EvNode> gv = WelnerixCommon.Instance.GlobalValues;
			for (int a = 0; a < gv.Count; a++)
			{
				if (gv[a].varname == varname && gv[a].type == 5)
				{
					return gv[a].v2_value;
				}
			}
			return Vector2.zero;
		}
		public bool GetBoolGlobalValues(string varname)
		{
			List<EvNode> gv = WelnerixCommon.Instance.GlobalValues;
			for (int a = 0; a < gv.Count; a++)
			{
				if (gv[a].varname == varname && gv[a].type == 6)
				{
					return gv[a].b_value;
				}
			}
			return false;
		}
		public AudioClip GetACGlobalValues(string varname)
		{
			List<EvNode> gv = WelnerixCommon.Instance.GlobalValues;
			for (int a = 0; a < gv.Count; a++)
			{
				if (gv[a].varname == varname && gv[a].type == 7)
				{
					return gv[a].audio_value;
				}
			}
			return null;
		}

		public int SaveGlobalValueAsString(int i, string varname, string value)
		{
			List<EvNode> gv = WelnerixCommon.Instance.GlobalValues;
			if (gv.Count > i)
			{
				gv[i].type = 0;
				gv[i].s_value = value;
			}
			return 1;
		}
		public int SaveGlobalValueAsWelnerixEvent(int i, string varname, WelnerixEvent value)
		{
			List<EvNode> gv = WelnerixCommon.Instance.GlobalValues;
			if (gv.Count > i)
			{
				gv[i].type = 1;
				gv[i].o_value = value;
			}
			return 1;
		}
		public int SaveGlobalValueAsFloat(int i, string varname, float value)
		{
			List<EvNode> gv = WelnerixCommon.Instance.GlobalValues;
			if (gv.Count > i)
			{
				gv[i].type = 2;
				gv[i].f_value = value;
			}
			return 1;
		}
		public int SaveGlobalValueAsGameObject(int i, string varname, GameObject value)
		{
			List<EvNode> gv = WelnerixCommon.Instance.GlobalValues;
			if (gv.Count > i)
			{
				gv[i].type = 3;
				gv[i].go_value = value;
			}
			return 1;
		}
		public int SaveGlobalValueAsVector3(int i, string varname, Vector3 value)
		{
			List<EvNode> gv = WelnerixCommon.Instance.GlobalValues;
			if (gv.Count > i)
			{
				gv[i].type = 4;
				gv[i].v3_value = value;
			}
			return 1;
		}
		public int SaveGlobalValueAsVector2(int i, string varname, Vector2 value)
		{
			List<EvNode> gv = WelnerixCommon.Instance.GlobalValues;
			if (gv.Count > i)
			{
				gv[i].type = 5;
				gv[i].v2_value = value;
			}
			return 1;
		}
		public int SaveGlobalValueAsBool(int i, string varname, bool value)
		{
			List<EvNode> gv = WelnerixCommon.Instance.GlobalValues;
			if (gv.Count > i)
			{
				gv[i].type = 6;
				gv[i].b_value = value;
			}
			return 1;
		}
		public int SaveGlobalValueAsAudioClip(int i, string varname, AudioClip value)
		{
			List<EvNode> gv = WelnerixCommon.Instance.GlobalValues;
			if (gv.Count > i)
			{
				gv[i].type = 7;
				gv[i].audio_value = value;
			}
			return 1;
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
