using UnityEngine;

namespace Welnerix
{
	/// <summary>
	/// On the inventory preview camera: the mouse axes orbit the camera round Target, at the
	/// distance the camera had from it when it became the target. scene is where a previewed item
	/// is put.
	/// </summary>
	public class MouseOrbit : MonoBehaviour
	{
		public Transform Target;
		public GameObject scene;

		private Transform lastTarget;
		private float distance;
		private float x;
		private float y;

		void LateUpdate()
		{
			if (Target == null)
			{
				return;
			}
			if (Target != lastTarget)
			{
				lastTarget = Target;
				distance = (transform.position - Target.position).magnitude;
				if (distance < 0.1f)
				{
					distance = 2f;
				}
				Vector3 angles = transform.eulerAngles;
				x = angles.y;
				y = (angles.x > 180f) ? angles.x - 360f : angles.x;
			}
			x += Input.GetAxis("Mouse X") * 5f;
			y -= Input.GetAxis("Mouse Y") * 5f;
			y = Mathf.Clamp(y, -20f, 80f);

			Quaternion rotation = Quaternion.Euler(y, x, 0f);
			transform.rotation = rotation;
			transform.position = Target.position + rotation * new Vector3(0f, 0f, -distance);
		}
	}
}
