/*
 * Lazily loads save packages and their parsed items for story and endless mode and keeps them in
 * static fields. The first read of a property or Get method loads through SaveService; later reads
 * reuse the cached arrays until Clear drops one. Story packages are split into one auto-save item
 * and manual items whose ids contain "Slot"; endless mode keeps only "Slot" items. Init resets
 * every static at subsystem registration.
 */
using System.Collections.Generic;
using Undying.Save;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    public class UISavePackageCache
    {
        static Undying.Save.SavePackage[] _savePackages;
        static SaveItem _autoSaveItem;
        static List<SaveItem> _manualSaveItems;
        static Undying.Save.SavePackage[] _endlessSavePackages;
        static List<SaveItem> _endlessModeSaveItems;

        /// <summary>
        /// Runs at subsystem registration, so the statics start empty each play session even when
        /// domain reload is skipped.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void Init()
        {
            if (_savePackages != null)
            {
                for (int i = 0; i < _savePackages.Length; i++)
                {
                    _savePackages[i] = null;
                }
            }
            _savePackages = null;
            _autoSaveItem = SaveItem.Empty;
            _manualSaveItems = null;
            if (_endlessSavePackages != null)
            {
                for (int i = 0; i < _endlessSavePackages.Length; i++)
                {
                    _endlessSavePackages[i] = null;
                }
            }
            _endlessSavePackages = null;
            _endlessModeSaveItems = null;
        }

        /// <summary>
        /// Reading this or the other properties triggers the load if the cache is empty.
        /// </summary>
        public static SaveItem AutoSaveItem
        {
            get
            {
                GetSavePackages();
                return _autoSaveItem;
            }
        }

        public static List<SaveItem> ManualSaveItems
        {
            get
            {
                GetSavePackages();
                return _manualSaveItems;
            }
        }


        public static List<SaveItem> EndlessModeSaveItems
        {
            get
            {
                GetEndlessSavePackages();
                return _endlessModeSaveItems;
            }
        }

        public static SavePackage[] GetSavePackages()
        {
            if (_savePackages == null)
            {
                //清除chapter.save缓存
                LoadSaveSystem.Instance.ClearChapterSave();
                // SaveItem lists are rebuilt from scratch every time the package array is
                // reloaded.
                _savePackages = SaveService.GetAllSavePackages();
                _autoSaveItem = SaveItem.Empty;
                _manualSaveItems = new List<SaveItem>();

                for (int i = 0; i < _savePackages.Length; i++)
                {
                    // Example: ids "auto", "Slot0" and "Slot3" give one auto item and at most two
                    // manual items. Empty parses are dropped, and any id fitting neither rule is
                    // ignored.
                    if (_savePackages[i].SaveId == "auto")
                    {
                        _autoSaveItem = SaveService.ParseSavePackage(GameModeType.StoryMode, _savePackages[i]);
                    }
                    else if (_savePackages[i].SaveId.Contains("Slot"))
                    {
                        SaveItem item = SaveService.ParseSavePackage(GameModeType.StoryMode, _savePackages[i]);
                        if (!item.isEmpty())
                            _manualSaveItems.Add(item);
                    }
                }
            }

            return _savePackages;
        }

        public static SavePackage[] GetEndlessSavePackages()
        {
            if (_endlessSavePackages == null)
            {
                _endlessSavePackages = SaveService.GetAllEndlessModeSavePackages();
                _endlessModeSaveItems = new List<SaveItem>();

                for (int i = 0; i < _endlessSavePackages.Length; i++)
                {
                    if (_endlessSavePackages[i].SaveId.Contains("Slot"))
                    {
                        SaveItem item = SaveService.ParseSavePackage(GameModeType.EndlessMode, _endlessSavePackages[i]);
                        if (!item.isEmpty())
                            _endlessModeSaveItems.Add(item);
                    }
                }
            }
            return _endlessSavePackages;
        }

        public static void Clear(bool isEndlessMode)
        {
            // Only the package array is set to null. The next Get call sees null and rebuilds both
            // the packages and their item list.
            if (isEndlessMode)
                _endlessSavePackages = null;
            else
                _savePackages = null;
        }

        /// <summary>
        /// Resets the packages of both modes.
        /// </summary>
        public static void Clear()
        {
            Clear(false);
            Clear(true);
        }
    }
}
