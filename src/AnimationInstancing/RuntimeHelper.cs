/*
 * Merges the bones of several skinned mesh renderers into one list with no duplicates, collects a
 * matching bind pose for each bone, and disables each source renderer. It also rebuilds a rotation
 * from a matrix's forward and up columns.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AnimationInstancing
{
	public class RuntimeHelper
	{
		/// <summary>
		/// If a bone appears in more than one renderer, the later renderer's pose overwrites the
		/// earlier one. This keeps bindPose index-aligned with the returned array; for example,
		/// bone k of the result uses bindPose[k].
		/// </summary>
		public static Transform[] MergeBone(SkinnedMeshRenderer[]	meshRender, List<Matrix4x4> bindPose)
		{
			List<Transform> boneList = new List<Transform>(150);
			for (int i = 0; i != meshRender.Length; ++i)
			{
				var bones = meshRender[i].bones;
				var poses = meshRender[i].sharedMesh.bindposes;
				for (int index = 0; index != bones.Length; ++index)
				{
					// The search compares bone references one by one, so the total cost grows with
					// the bone count times the number of bones seen so far.
					int nFindIndex = boneList.FindIndex(q=> q == bones[index]);
					if (nFindIndex < 0)
					{
						boneList.Add(bones[index]);
						if (bindPose != null)
						{
							bindPose.Add(poses[index]);
						}
					}
					else if (bindPose != null)
					{
						bindPose[nFindIndex] = poses[index];
					}
				}
				// A renderer is disabled only after all of its bones and poses have been gathered.
				meshRender[i].enabled = false;
			}
			return boneList.ToArray();
		}

		/// <summary>
		/// Column 2 of the matrix is taken as the z (forward) axis and column 1 as the y (up) axis,
		/// and LookRotation builds the rotation from them; the translation column is ignored.
		/// </summary>
		public static Quaternion QuaternionFromMatrix(Matrix4x4 mat)
		{
			Vector3 vForward;
			vForward.x = mat.m02;
			vForward.y = mat.m12;
			vForward.z = mat.m22;
			
			Vector3 vUp;
			vUp.x = mat.m01;
			vUp.y = mat.m11;
			vUp.z = mat.m21;

			return Quaternion.LookRotation(vForward, vUp);
		}
	}
}
