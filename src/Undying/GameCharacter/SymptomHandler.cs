/*
 * MonoBehaviour on a symptom GameObject. It supplies the symptom's id, which is the GameObject
 * name, along with localized title and description, icon, flags and duration, and forwards add and
 * remove notifications to an ISymptomEventReceiver on the same object. Text comes from
 * LanguageService terms. When a ConfigContainer or LevelConfigContainer is attached, its value
 * strings fill the description placeholders, and a LevelConfigContainer also gives titles a Mild
 * or Severe prefix. Duration comes from a GradedSymptomDurationConfig when one is present;
 * otherwise durationInHour is converted to seconds.
 */
using System;
using System.Linq;
using UnityAtoms.BaseAtoms;
using UnityEngine;

namespace Undying.GameCharacter
{
    public class SymptomHandler : MonoBehaviour
    {
        [SerializeField]
        protected string comment = "注释";


        [SerializeField]
        protected string titleTerm = "空";
        [SerializeField]
        protected string plainTitleTerm = "空";

        [SerializeField]
        protected string descriptionTerm = "空";
        /// <summary>
        /// Holds the unleveled description once it has been built and is never rebuilt, so a
        /// language or config change after the first successful call is not reflected.
        /// </summary>
        string _descCache;
        /// <summary>
        /// Receives the text built by PreviewDescription for _previewLevel.
        /// </summary>
        string _descriptionPreview;

        [SerializeField]
        protected string iconSpriteAddress = string.Empty;
        [SerializeField]
        Sprite iconSprite;

        /// <summary>
        /// Converted to seconds by GetDuration; the default 24 hours gives 86400.
        /// </summary>
        [SerializeField]
        protected float durationInHour = 24;
        [SerializeField]
        SymptomEffectType effectType;
        [SerializeField]
        bool includeInRandomPool = true;
        [SerializeField]
        bool removable = true;

        /// <summary>
        /// Renaming the GameObject changes the symptom's id.
        /// </summary>
        public string SymptomId => gameObject.name;

        public string PlainTitle => LanguageService.GetTranslation(plainTitleTerm);

        public string IconSpriteAddress => iconSpriteAddress;

        public Sprite IconSprite => iconSprite;

        public SymptomEffectType EffectType => effectType;

        public bool IncludeInRandomPool => includeInRandomPool;

        public bool Removable => removable;

        void Start()
        {

        }

        /// <summary>
        /// Does nothing when the object has no ISymptomEventReceiver; TryGetComponent picks the
        /// first one found.
        /// </summary>
        public void OnEffectAdd(Effect effect)
        {
            if (TryGetComponent<ISymptomEventReceiver>(out var receiver))
            {
                receiver.OnAdd(effect);
            }
        }

        public void OnSymptomRemove()
        {
            if (TryGetComponent<ISymptomEventReceiver>(out var receiver))
            {
                receiver.OnRemove();
            }
        }

        /// <summary>
        /// The cache counts as filled only when it is non-null. A format error leaves it null, so
        /// the failing format is retried and null is returned on every call.
        /// </summary>
        string GetDescription()
        {
            if (_descCache != null)
            {
                return _descCache;
            }

            if (TryGetComponent<ConfigContainer>(out var configContainer))
            {
                // Config strings fill {0}, {1} and so on in list order. For example, a Value-mode
                // config of 5 with Up renders as "+5", so "Hunger {0}" becomes "Hunger +5".
                object[] args = configContainer.Configs.Select(x => (object)x.GetValueString()).ToArray();
                try
                {
                    _descCache = string.Format(LanguageService.GetTranslation(descriptionTerm), args);
                }
                catch (Exception ex)
                {
                    Debug.LogError($"拼接描述错误，Id：{gameObject.name},多语言文本:{LanguageService.GetTranslation(descriptionTerm)},参数个数:{args.Length}");
                    Debug.LogException(ex);
                }
            }
            else
            {
                _descCache = LanguageService.GetTranslation(descriptionTerm);
            }

            return _descCache;
        }

        /// <summary>
        /// A LevelConfigContainer takes precedence. Its text is rebuilt on every call, is not
        /// cached, and becomes an empty string on a format error. Without one, the cached unleveled
        /// description is returned.
        /// </summary>
        public virtual string GetDescription(SymptomLevelType levelType)
        {
            //除了症状配置表的描述符外，还需要为特定症状实现等级配置表的描述符
            if (TryGetComponent<LevelConfigContainer>(out var container))
            {
                // The level is passed to each config as its integer enum value, which selects that
                // level's value string.
                object[] args = container.Configs.Select(x => (object)x.GetValueString((int)levelType)).ToArray();
                try
                {
                    return string.Format(LanguageService.GetTranslation(descriptionTerm), args);
                }
                catch (Exception ex)
                {
                    Debug.LogError($"拼接描述错误，Id：{gameObject.name}");
                    Debug.LogException(ex);
                    return string.Empty;
                }

            }

            return _descCache = GetDescription();

        }


        string GetTitle()
        {
            return LanguageService.GetTranslation(titleTerm);
        }

        string GetPlainTitle()
        {
            return LanguageService.GetTranslation(plainTitleTerm);
        }

        /// <summary>
        /// The prefix is added only when a LevelConfigContainer is present, and only for Mild or
        /// Severe; other levels such as Normal get the bare title.
        /// </summary>
        public string GetTitle(SymptomLevelType levelType)
        {
            if (TryGetComponent<LevelConfigContainer>(out var _))
            {
                string prefix = string.Empty;
                switch (levelType)
                {
                    case SymptomLevelType.Mild:
                        prefix = LanguageService.GetTranslation("UI/Debuff/Inform/Prefix/Mild");
                        break;
                    case SymptomLevelType.Severe:
                        prefix = LanguageService.GetTranslation("UI/Debuff/Inform/Prefix/Severe");
                        break;
                }
                return prefix + GetTitle();
            }
            else
            {
                return GetTitle();
            }

        }

        /// <summary>
        /// Same rule as GetTitle, but with the Title prefix terms instead of the Inform ones,
        /// applied to the plain title.
        /// </summary>
        public string GetPlainTitle(SymptomLevelType levelType)
        {
            if (TryGetComponent<LevelConfigContainer>(out var _))
            {
                string prefix = string.Empty;
                switch (levelType)
                {
                    case SymptomLevelType.Mild:
                        prefix = LanguageService.GetTranslation("UI/Debuff/Title/Prefix/Mild");
                        break;
                    case SymptomLevelType.Severe:
                        prefix = LanguageService.GetTranslation("UI/Debuff/Title/Prefix/Severe");
                        break;
                }
                return prefix + GetPlainTitle();
            }
            else
            {
                return GetPlainTitle();
            }

        }


        /// <summary>
        /// Returns seconds. For example, 1.5 hours gives 5400; the int cast drops fractional
        /// seconds, so 0.0001 hours (0.36 s) gives 0.
        /// </summary>
        public int GetDuration(SymptomLevelType levelType)
        {
            if (TryGetComponent<GradedSymptomDurationConfig>(out var grade))
            {
                return grade.GetDuration(levelType);
            }

            return (int)(durationInHour * 3600);
        }

        void PreviewDescription()
        {
            _descriptionPreview = GetDescription(_previewLevel);
        }




        /// <summary>
        /// Defaults to Normal, so the preview shows no level-specific values unless changed.
        /// </summary>
        SymptomLevelType _previewLevel = SymptomLevelType.Normal;
    }
}
