using UnityEngine;

namespace Welnerix
{
	/// <summary>
	/// On the game camera. Camera type 0 follows the selected character (Selected[0]) from behind,
	/// 1 looks from its eyes, and any other type leaves the camera where it is put. aim is true
	/// while the right button is held, and the third-person view then comes over the shoulder.
	/// While the cursor is locked the mouse turns the view. crosshair is shown while drawCrosshair
	/// is set.
	/// </summary>
	public class WelnerixCamera : MonoBehaviour
	{
		public bool drawCrosshair;
		public bool aim;
		public GameObject crosshair;

		private int cameraType;
		private float yaw;
		private float pitch;

		public void SetCameraType(int type)
		{
			cameraType = type;
		}

		void Start()
		{
			Vector3 angles = transform.eulerAngles;
			yaw = angles.y;
			pitch = (angles.x > 180f) ? angles.x - 360f : angles.x;
		}

		void LateUpdate()
		{
			aim = Input.GetMouseButton(1);
			if ((crosshair != null) && (crosshair.activeSelf != drawCrosshair))
			{
				crosshair.SetActive(drawCrosshair);
			}

			WelnerixCommon pv = WelnerixCommon.Instance;
			if (((cameraType != 0) && (cameraType != 1)) || (pv == null) || (pv.Selected == null) || (pv.Selected.Count == 0) || (pv.Selected[0] == null))
			{
				return;
			}
			if (Cursor.lockState == CursorLockMode.Locked)
			{
				yaw += Input.GetAxis("Mouse X") * 3f;
				pitch = Mathf.Clamp(pitch - Input.GetAxis("Mouse Y") * 3f, -40f, 60f);
			}
			Quaternion rotation = Quaternion.Euler(pitch, yaw, 0f);
			Vector3 eyes = pv.Selected[0].transform.position + Vector3.up * 1.6f;
			if (cameraType == 1)
			{
				transform.position = eyes;
			}
			else if (aim)
			{
				transform.position = eyes + rotation * new Vector3(0.6f, 0f, -1.8f);
			}
			else
			{
				transform.position = eyes + rotation * new Vector3(0f, 0f, -4f);
			}
			transform.rotation = rotation;
		}
	}
}
