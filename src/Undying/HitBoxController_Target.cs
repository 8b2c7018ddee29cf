/*
 * Builds trigger hurt boxes on a character's skeleton at Start. It finds ten named bones under
 * this object's parent and gives each one a child "HitBox" with a trigger BoxCollider, sized and
 * offset by the serialized parameters. Each box also gets a HurtBoxTarget linked to the
 * AttackDetector on this object, so every hit on a body part resolves to that one detector and its
 * owner. Left and right limbs share the same parameters, and the head and spine bones are also
 * handed to the detector as aim positions.
 */
using UnityEngine;
using SF;

namespace Undying
{
	public class HitBoxController_Target : MonoBehaviour
	{
		/// <summary>
		/// Each Pos is the box center in the bone's local space and each Size is the box size; one
		/// pair serves both the left and right limb.
		/// </summary>
		[Header("Para")]
		[SerializeField]
		Vector3 paraPos_Head = new Vector3(-0.1f, 0, 0);
		[SerializeField]
		Vector3 paraSize_Head = new Vector3(0.25f, 0.25f, 0.25f);
		[SerializeField]
		Vector3 paraPos_UpperBody = new Vector3(0.1f, 0, 0);
		[SerializeField]
		Vector3 paraSize_UpperBody = new Vector3(0.65f, 0.25f, 0.3f);
		[SerializeField]
		Vector3 paraPos_UpperArm = new Vector3(0, 0, 0);
		[SerializeField]
		Vector3 paraSize_UpperArm = new Vector3(0.2f, 0.1f, 0.1f);
		[SerializeField]
		Vector3 paraPos_LowerArm = new Vector3(-0.05f, 0, 0);
		[SerializeField]
		Vector3 paraSize_LowerArm = new Vector3(0.2f, 0.1f, 0.1f);
		[SerializeField]
		Vector3 paraPos_UpperLeg = new Vector3(-0.2f, 0, 0);
		[SerializeField]
		Vector3 paraSize_UpperLeg = new Vector3(0.3f, 0.2f, 0.1f);
		[SerializeField]
		Vector3 paraPos_LowerLeg = new Vector3(-0.2f, 0, 0);
		[SerializeField]
		Vector3 paraSize_LowerLeg = new Vector3(0.3f, 0.2f, 0.1f);


		/// <summary>
		/// Fetched in Awake, so it already exists when Start hands it to each new hurt box.
		/// </summary>
		AttackDetector targetDetector;
		/// <summary>
		/// This object's parent, searched recursively for the bones; this object must have a
		/// parent.
		/// </summary>
		Transform modelTransform;

		private const string EnemyDetector = "enemy_detector";

		/// <summary>
		/// Bone names matched against the model hierarchy; every one must exist under the parent
		/// for Start to finish.
		/// </summary>
		private const string transform_head = "Bip001 Head";
		private const string transform_upperBody = "Bip001 Spine1";
		private const string transform_l_upperArm = "Bip001 L UpperArm";
		private const string transform_l_lowerArm = "Bip001 L Forearm";
		private const string transform_l_upperLeg = "Bip001 L Thigh";
		private const string transform_l_lowerLeg = "Bip001 L Calf";
		private const string transform_r_upperArm = "Bip001 R UpperArm";
		private const string transform_r_lowerArm = "Bip001 R Forearm";
		private const string transform_r_upperLeg = "Bip001 R Thigh";
		private const string transform_r_lowerLeg = "Bip001 R Calf";


		private void Awake()
		{
			targetDetector = transform.GetComponent<AttackDetector>();
		}

		void Start()
		{
			modelTransform = transform.parent.transform;
			var head_trans = modelTransform.FindTransformRecurse(transform_head).transform;	
			CreateTrigger(head_trans, paraSize_Head, paraPos_Head, "Head");

			var upperBody_trans = modelTransform.FindTransformRecurse(transform_upperBody).transform;
			CreateTrigger(upperBody_trans, paraSize_UpperBody, paraPos_UpperBody, "Body");

			// Head and upper body become the detector's aim points before the limb boxes are
			// built.
			targetDetector.SetAimPosition(head_trans, upperBody_trans);

			var l_upperArm_trans = modelTransform.FindTransformRecurse(transform_l_upperArm).transform;
			CreateTrigger(l_upperArm_trans, paraSize_UpperArm, paraPos_UpperArm);

			var l_lowerArm_trans = modelTransform.FindTransformRecurse(transform_l_lowerArm).transform;
			CreateTrigger(l_lowerArm_trans, paraSize_LowerArm, paraPos_LowerArm);

			var l_upperLeg_trans = modelTransform.FindTransformRecurse(transform_l_upperLeg).transform;
			CreateTrigger(l_upperLeg_trans, paraSize_UpperLeg, paraPos_UpperLeg);

			var l_lowerLeg_trans = modelTransform.FindTransformRecurse(transform_l_lowerLeg).transform;
			CreateTrigger(l_lowerLeg_trans, paraSize_LowerLeg, paraPos_LowerLeg);


			var r_upperArm_trans = modelTransform.FindTransformRecurse(transform_r_upperArm).transform;
			CreateTrigger(r_upperArm_trans, paraSize_UpperArm, paraPos_UpperArm);

			var r_lowerArm_trans = modelTransform.FindTransformRecurse(transform_r_lowerArm).transform;
			CreateTrigger(r_lowerArm_trans, paraSize_LowerArm, paraPos_LowerArm);

			var r_upperLeg_trans = modelTransform.FindTransformRecurse(transform_r_upperLeg).transform;
			CreateTrigger(r_upperLeg_trans, paraSize_UpperLeg, paraPos_UpperLeg);

			var r_lowerLeg_trans = modelTransform.FindTransformRecurse(transform_r_lowerLeg).transform;
			CreateTrigger(r_lowerLeg_trans, paraSize_LowerLeg, paraPos_LowerLeg);
		}


		private void CreateTrigger(Transform trans, Vector3 _size,Vector3 _center, string _tag = null)
        {
			// Parented to the bone with a zero local pose so the box follows the bone's animation;
			// the only offset comes from box.center.
			var hitBoxObject = new GameObject("HitBox");
			hitBoxObject.transform.SetParent(trans);
			hitBoxObject.transform.localPosition = Vector3.zero;
			hitBoxObject.transform.localEulerAngles = Vector3.zero;

			var box = hitBoxObject.AddComponent<BoxCollider>();
			box.isTrigger = true;
			// Uses the same tag string as Detector.EnemyDetector, and puts the box on layer 20.
			box.tag = EnemyDetector;
			box.gameObject.layer = 20;
			box.size = _size;
			box.center = _center; ;
			// Added after the BoxCollider because HurtBoxTarget caches that collider in its Awake.
			// Setting targetDetector then registers the new box with the detector.
			var comp = hitBoxObject.AddComponent<HurtBoxTarget>();
			comp.targetDetector = targetDetector;
		}

		void Update()
		{

		}
	}
}
