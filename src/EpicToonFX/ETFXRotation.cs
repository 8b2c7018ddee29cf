/*
 * Spins its object every frame by rotateVector degrees per second, in local or world space as
 * rotateSpace selects.
 */
using UnityEngine;

namespace EpicToonFX
{
	public class ETFXRotation : MonoBehaviour
	{
		[Header("Rotate axises by degrees per second")]
		public Vector3 rotateVector = Vector3.zero;
		public enum spaceEnum{Local, World};
		public spaceEnum rotateSpace;

		void Start ()
		{
		
		}

		void Update ()
		{
			if(rotateSpace == spaceEnum.Local)
			{
				// Multiplying by deltaTime turns the per-second rate into this frame's step, so
				// the speed does not depend on frame rate.
				transform.Rotate(rotateVector * Time.deltaTime);
			}
			if(rotateSpace == spaceEnum.World)
			{
				transform.Rotate(rotateVector * Time.deltaTime,Space.World);
			}
		}
	}
}
