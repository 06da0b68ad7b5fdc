using UnityEngine;

namespace Welnerix
{
	/// <summary>
	/// Put on a slot of the skill tree: the skill that slot shows and enables.
	/// </summary>
	public class WelnerixSetSkill : MonoBehaviour
	{
		public WelnerixSkill Skill;
	}
}
