/*
 * Types text into a UI Text through a TextAutotype, and each onLineUpdate replaces the Text's
 * contents. Starting a new Play stops the previous coroutine, so two runs never write at once.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Undying
{
    public class TypewriterEffect : MonoBehaviour
    {
        [SerializeField]
        private Text  text;
        [SerializeField]
        private float speed = 1f;
        [SerializeField]
        private float duration = 2f;
        [SerializeField]
        private bool  fixedDuration;

        private TextAutotype _textAutotype;
        private string       _contentCache;
        private Coroutine    _coroutine;

        private void Awake()
        {
            _textAutotype = new TextAutotype();
            _textAutotype.onLineUpdate.AddListener(OnRunLine);
        }

        public void Play()
        {
            // With fixedDuration, the whole string takes about duration seconds, so 2 seconds over
            // 40 characters gives 0.05 per character. The length includes tag characters, which
            // take no time, so tagged text finishes sooner.
            var charSpeed = fixedDuration ? duration / text.text.Length : speed;
            Play(text.text, charSpeed);
        }

        public void Play(string content, float charSpeed)
        {
            if (_coroutine != null)
            {
                StopCoroutine(_coroutine);
                _coroutine = null;
            }

            _contentCache = content;

            text.text = string.Empty;

            _coroutine = StartCoroutine(_textAutotype.DoRunLine(string.Empty, _contentCache, charSpeed, false));
        }

        private void OnRunLine(string txt)
        {
            text.text = txt;
        }
    }
}
