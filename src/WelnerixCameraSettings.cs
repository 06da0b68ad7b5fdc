/*
 * Hides each listed object while the component is enabled and restores their earlier active states
 * when it is disabled. Each late frame it asks WelnerixCommon whether windows are open: if so, it
 * hides MenuForAction and forces the cursor on; otherwise it restores the menu and cursor.
 */
namespace Welnerix
{
	using UnityEngine;
	using System.Collections.Generic;

	public class WelnerixCameraSettings : MonoBehaviour
	{
		public Camera					TempCam ;
		public List<GameObject>			OffThisObj = new List<GameObject>(0) ;
		/// <summary>
		/// Index-aligned with OffThisObj, holding false for null slots, so OnDisable can restore by
		/// the same position.
		/// </summary>
		private List<bool>				OldSettingObjBool = new List<bool>(0) ;

		/// <summary>
		/// -1 means no window was open last frame; 1 means the menu state was saved.
		/// </summary>
		private int						prevint = -1 ;
		private bool					prevbool ;

		void OnEnable()
		{
			OldSettingObjBool = new List<bool>(0) ;

			for ( int a = 0 ; a < OffThisObj.Count ; a++ )
			{
				if ( OffThisObj[a] )
				{
					OldSettingObjBool.Add( OffThisObj[a].activeSelf ) ;
					OffThisObj[a].SetActive( false ) ;
				}
				else
					OldSettingObjBool.Add( false ) ;
			}
		}

		void OnDisable()
		{
			for ( int a = 0 ; a < OffThisObj.Count ; a++ )
			{
				if ( OffThisObj[a] )
				{
					OffThisObj[a].SetActive( OldSettingObjBool[a] ) ;
				}
			}
		}

		void LateUpdate()
		{
			if ( WelnerixCommon.Instance.CheckActiveWindows( string.Empty ) == true )
			{
				// Saving only on the first open frame keeps prevbool from capturing the menu after
				// it is hidden below.
				if ( prevint == -1 )
				{
					prevint = 1 ;

					if ( WelnerixCommon.Instance.MenuForAction != null )
						prevbool = WelnerixCommon.Instance.MenuForAction.activeSelf ;
				}

				if ( WelnerixCommon.Instance.MenuForAction != null )
					WelnerixCommon.Instance.MenuForAction.SetActive( false ) ;

				WelnerixCommon.Instance.ShowCursor = true ;
			}
			else
			{
				if ( prevint == 1 )
				{
					prevint = -1 ;

					if ( WelnerixCommon.Instance.MenuForAction != null )
						WelnerixCommon.Instance.MenuForAction.SetActive( prevbool ) ;
				}

				WelnerixCommon.Instance.ShowCursor = WelnerixCommon.Instance.ShowCursorOrg ;
			}
		}
	}
}
