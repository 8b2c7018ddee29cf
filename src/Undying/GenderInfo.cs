using UnityEngine;
using UnityEngine.Serialization;

namespace Undying
{
    [ExecuteInEditMode]
    public class GenderInfo : MonoBehaviour
    {
        [SerializeField] 
        private GenderType gender;
        [SerializeField]
        [HideInInspector] 
        private bool isFirstTimeAdded;

        public GenderType Gender => gender;

        #if UNITY_EDITOR
        private void OnValidate()
        {
            if(!Application.isPlaying && !isFirstTimeAdded)
            {
                isFirstTimeAdded = true;
                // 判断性别
                if (name.Contains("Female"))
                {
                    gender = GenderType.Female;
                }
                else if(name.Contains("Male"))
                {
                    gender = GenderType.Male;
                }
            }
        }
        #endif
    }
}
