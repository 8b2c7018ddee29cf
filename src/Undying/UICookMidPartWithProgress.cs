/*
 * Extends the cooking middle panel to show a platform's output with a progress fill shader,
 * percentage text, attribute list and a small output icon. RefreshOutput reads the output and
 * progress, shows the recipe target as a preview when nothing is produced yet, and compares
 * against outputCache from the previous call. It plays a glow animation when the count grows.
 * Start gives the fill image its own material copy, and Update feeds that copy time and a tweened
 * delta while progress lies strictly between 0 and 1. All tweens are set to ignore Time.timeScale.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Undying.Actor;
using Undying.Item;
using Undying.Service;
using Undying.UI;

namespace Undying
{
    public class UICookMidPartWithProgress : UICookMidPart
    {
        [SerializeField]
        private ItemAttributeHandleCenter attributeHandleCenter;

        [SerializeField]
        private Image outputImgFill;

        [SerializeField]
        private Image outputImgGlow;

        [SerializeField]
        private Text progressText;

        [SerializeField]
        private Image outputSmallImg;

        [SerializeField]
        private Text outputSmallCountText;

        [SerializeField]
        private ItemAttributeList attributeList;

        [SerializeField]
        private Material fillMat;

        [SerializeField]
        private float frequencyDeltaStart;

        [Header("图片")]
        [SerializeField]
        private Sprite[] outputGlowSprites;

        /// <summary>
        /// Progress from the last refresh; Update reads it to decide whether to animate.
        /// </summary>
        private float progressCache;

        /// <summary>
        /// Tweened from frequencyDeltaStart down to 0 after each refresh and passed to the shader
        /// as _Delta.
        /// </summary>
        private float frequencyDelta;

        private Material matCache;

        private void Start()
        {
            // A copy, so shader values set here affect only this image and not the shared material
            // asset.
            matCache = new Material(fillMat);
            outputImgFill.material = matCache;
        }

        public override void RefreshOutput(CookPlatformBehaviour platformBehaviour)
        {
            // Resets the glow image to transparent at the big output's position and scale, the
            // starting state PlayGlowAnimation animates from.
            outputImgGlow.color = new Color(1f, 1f, 1f, 0f);
            outputImgGlow.transform.position = outputImg.transform.position;
            outputImgGlow.transform.localScale = outputImg.transform.localScale;
            emissionPartGlowImg.color = new Color(1f, 1f, 1f, 0f);
            ItemInfo craftOutput = platformBehaviour.GetOutput(out var progress);
            if (platformBehaviour.UseCraftOutput)
            {
                // A finished output forces progress to 1, which also blanks the percentage text
                // and stops the Update animation.
                progress = 1f;
            }
            bool isPreview = false;
            // When nothing is produced yet but the platform can work, the recipe target is shown
            // as a preview; isPreview marks this preview state.
            if (platformBehaviour.CanWork && craftOutput.Equals(ItemInfo.Null) && platformBehaviour.CraftAreaValue > 0f)
            {
                craftOutput = platformBehaviour.Recipe.TargetOutput;
                isPreview = true;
            }
            RefreshBg(platformBehaviour);
            if (!craftOutput.Equals(ItemInfo.Null))
            {
                Sprite itemIcon = ItemService.GetItemIcon(craftOutput.itemId);
                // A preview shows a count of 0, which also skips attributes and keeps the small
                // icon hidden.
                int outputCount = (isPreview ? 0 : craftOutput.count);
                outputImg.sprite = itemIcon;
                outputText.text = "X" + outputCount + " " + ItemService.GetItemName(craftOutput.itemId);
                outputImgFill.sprite = itemIcon;
                outputImgFill.material.SetFloat("_FillValue", progress);
                // Restarts the delta each refresh; it falls to 0 over 1.2 seconds.
                frequencyDelta = frequencyDeltaStart;
                DOTween.To(() => frequencyDelta, delegate (float x)
                {
                    frequencyDelta = x;
                }, 0f, 1.2f).SetUpdate(isIndependentUpdate: true);
                progressText.text = ((!platformBehaviour.UseCraftOutput) ? (progress * 100f).ToString("f1") + "%" : "");
                // The platform level indexes outputGlowSprites, so the array needs an entry for
                // every level.
                outputImgGlow.sprite = outputGlowSprites[platformBehaviour.Level];
                attributeList.Clear();
                if (outputCount > 0)
                {
                    List<ItemAttribute> attributes = attributeHandleCenter.GetAttributes(craftOutput.itemId);
                    attributeList.ShowAttributes(attributes);
                }
                outputSmallImg.sprite = itemIcon;
                outputSmallCountText.text = "X" + outputCount;
                // outputCache still holds the previous call's output here. The small icon is
                // hidden in preview or when the previous count was empty, and otherwise left as is
                // until the animation callback reveals it.
                if (isPreview || outputCache.count <= 0)
                {
                    outputSmallImg.gameObject.SetActive(false);
                    outputSmallCountText.gameObject.SetActive(false);
                }
                // The glow plays only when the count rose since the last refresh, for example from
                // 2 to 3.
                if (!isPreview && outputCache.count < craftOutput.count)
                {
                    PlayGlowAnimation();
                }
                outputRoot.SetActive(true);
            }
            else
            {
                outputRoot.SetActive(false);
            }
            // Re-read from the platform rather than the preview target, so the next comparison
            // uses the real output.
            outputCache = platformBehaviour.GetOutput(out _);
            progressCache = progress;
        }

        private void PlayGlowAnimation()
        {
            // Timeline: the glow fades to full over 0.25 s, then to half over 0.25 s. The emission
            // glow fades in from 0.2 s and out from 0.5 s. The glow then moves and scales onto the
            // small icon over 0.5 s, after which the small icon and count are revealed.
            Sequence sequence = DOTween.Sequence();
            sequence.Append(DOTween.To(() => outputImgGlow.color.a, delegate (float x)
            {
                outputImgGlow.color = new Color(1f, 1f, 1f, x);
            }, 1f, 0.25f).SetUpdate(isIndependentUpdate: true));
            sequence.Append(DOTween.To(() => outputImgGlow.color.a, delegate (float x)
            {
                outputImgGlow.color = new Color(1f, 1f, 1f, x);
            }, 0.5f, 0.25f).SetUpdate(isIndependentUpdate: true));
            sequence.Insert(0.2f, DOTween.To(() => emissionPartGlowImg.color.a, delegate (float x)
            {
                emissionPartGlowImg.color = new Color(1f, 1f, 1f, x);
            }, 1f, 0.3f).SetUpdate(isIndependentUpdate: true));
            sequence.Insert(0.5f, DOTween.To(() => emissionPartGlowImg.color.a, delegate (float x)
            {
                emissionPartGlowImg.color = new Color(1f, 1f, 1f, x);
            }, 0f, 0.3f).SetUpdate(isIndependentUpdate: true));
            sequence.Append(outputImgGlow.transform.DOMove(outputSmallImg.transform.position, 0.5f).SetUpdate(isIndependentUpdate: true));
            sequence.Join(outputImgGlow.transform.DOScale(outputSmallImg.transform.localScale, 0.5f).SetUpdate(isIndependentUpdate: true));
            sequence.AppendCallback(delegate
            {
                outputSmallImg.gameObject.SetActive(true);
                outputSmallCountText.gameObject.SetActive(true);
            });
            sequence.Append(DOTween.To(() => outputImgGlow.color.a, delegate (float x)
            {
                outputImgGlow.color = new Color(1f, 1f, 1f, x);
            }, 1f, 0.2f).SetUpdate(isIndependentUpdate: true));
            sequence.Join(DOTween.To(() => outputImgGlow.color.a, delegate (float x)
            {
                outputImgGlow.color = new Color(1f, 1f, 1f, x);
            }, 0f, 0.2f).SetUpdate(isIndependentUpdate: true));
            sequence.SetUpdate(isIndependentUpdate: true).Play();
        }

        private void Update()
        {
            // The shader is driven only while output is visible and progress is partway. At 0 or 1
            // it keeps its last values.
            if (outputRoot.activeSelf && progressCache != 0f && progressCache != 1f)
            {
                matCache.SetFloat("_UnscaledTime", Time.unscaledTime);
                matCache.SetFloat("_Delta", frequencyDelta);
            }
        }
    }
}
