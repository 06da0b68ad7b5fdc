using UnityEngine;
using UnityEngine.UI;

namespace Welnerix
{
	/// <summary>
	/// A quest marker on the HUD. Each frame it moves itself to the screen point of TargetMarker,
	/// as Camera.main sees it, and its Image shows only while the target is set and in front of
	/// the camera.
	/// </summary>
	public class PointOfInterestMarker : MonoBehaviour
	{
		public WelnerixDialog quest;
		/// <summary>
		/// Name the marker is removed by (QuestMarkerByNameRemove).
		/// </summary>
		public string idname = string.Empty;
		public Transform TargetMarker;

		void LateUpdate()
		{
			Image image = GetComponent<Image>();
			Camera cam = Camera.main;
			if ((TargetMarker == null) || (cam == null))
			{
				if (image != null)
				{
					image.enabled = false;
				}
				return;
			}
			Vector3 screenPos = cam.WorldToScreenPoint(TargetMarker.position);
			// A negative z is behind the camera, where the projected point is mirrored.
			bool inFront = screenPos.z > 0f;
			if (image != null)
			{
				image.enabled = inFront;
			}
			if (inFront)
			{
				transform.position = new Vector3(screenPos.x, screenPos.y, 0f);
			}
		}
	}
}
