using UnityEngine;
using System.Collections.Generic;

namespace Welnerix
{
	/// <summary>
	/// A patrol path: a character in state 1 (on path) walks from element to element and back to
	/// the first after the last.
	/// </summary>
	public class WelnerixPath : MonoBehaviour
	{
		public List<Transform> pathelements = new List<Transform>(0);

		/// <summary>
		/// World position of element n. An index outside the list, or an empty element, gives the
		/// path's own position.
		/// </summary>
		public Vector3 GetPathElementPos(int n)
		{
			if ((n >= 0) && (n < pathelements.Count) && (pathelements[n] != null))
			{
				return pathelements[n].position;
			}
			return transform.position;
		}
	}
}
