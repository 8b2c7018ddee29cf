/*
 * Holds inspector links to a Slider and a percentage Text for load progress; its Start, Update and
 * OnDisable bodies are empty.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    public class PreloaderProgressView : MonoBehaviour
    {
        [SerializeField]
        private Slider slider;

        [SerializeField]
        private Text percentText;

        private void Start()
        {
        }

        private void Update()
        {
        }

        private void OnDisable()
        {
        }
    }
}
