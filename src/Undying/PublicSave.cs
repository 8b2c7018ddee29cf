using System;
using System.Collections.Generic;
using Undying.Achievement;
using Undying.Costumes;
using Undying.Item;

namespace Undying
{
    /// <summary>
    /// The save shared by every game of the player: records, unlocks, high scores, costumes,
    /// rewards and settings that outlive a world. The save system loads and stores Instance.
    /// </summary>
    [Serializable]
    public class PublicSave
    {
        public static PublicSave Instance;

        /// <summary>
        /// Rewards from a stream drop waiting in the mailbox: the benefit they came from and the
        /// items still to take.
        /// </summary>
        [Serializable]
        public class TwitchDropData
        {
            public string benefitId;
            public List<ItemInfo> items = new List<ItemInfo>();
        }

        /// <summary>
        /// The save format version this was written with.
        /// </summary>
        public int serializedVersion;
        public SimpleBlackboard.Blackboard blackboard = new SimpleBlackboard.Blackboard();
        public AchievementRecordLibrary achievementRecordLibrary = new AchievementRecordLibrary();
        public List<EndlessModeRecord> endlessModeRecords = new List<EndlessModeRecord>();
        public bool endlessModeUnlocked;
        public string headSetId;
        public int skillPt;
        public int highScore_SuperBombFarmer;
        public int highScore_GunRabbit;
        public int highScore_RabbitApocalyse;
        public string localComment;
        public string localCommentLanguage;
        public DateTime lastCommentTime;
        public List<string> hiddenFoodRecords = new List<string>();
        public List<string> craftedFoodRecords = new List<string>();
        public List<string> tutorialsShown = new List<string>();
        public List<EndingType> endingsAchieved = new List<EndingType>();
        public List<TwitchDropData> twitchDropRewards = new List<TwitchDropData>();
        public CharacterCostumesData AnlingCostumes = new CharacterCostumesData();
        public CharacterCostumesData CodyCostumes = new CharacterCostumesData();

        /// <summary>
        /// Marks a tutorial as shown, so it can be read again in the tutorial review.
        /// </summary>
        public void AddReviewToturial(string tutorialId)
        {
            tutorialsShown ??= new List<string>();
            if (!tutorialsShown.Contains(tutorialId))
            {
                tutorialsShown.Add(tutorialId);
            }
        }

        public void RecordCraftFoodType(string itemId)
        {
            craftedFoodRecords ??= new List<string>();
            if (!craftedFoodRecords.Contains(itemId))
            {
                craftedFoodRecords.Add(itemId);
            }
        }

        public bool CheckTheFoodHasBeenCrafted(string itemId)
        {
            return craftedFoodRecords != null && craftedFoodRecords.Contains(itemId);
        }

        public void AddEndingAchieved(EndingType endingType)
        {
            endingsAchieved ??= new List<EndingType>();
            if (!endingsAchieved.Contains(endingType))
            {
                endingsAchieved.Add(endingType);
            }
        }

        /// <summary>
        /// True once every ending has been reached.
        /// </summary>
        public bool AllEndingAchieved
        {
            get
            {
                foreach (EndingType ending in Enum.GetValues(typeof(EndingType)))
                {
                    if (endingsAchieved == null || !endingsAchieved.Contains(ending))
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        public void AddTwitchDropRewards(string benefitId, List<ItemInfo> items)
        {
            twitchDropRewards ??= new List<TwitchDropData>();
            twitchDropRewards.Add(new TwitchDropData { benefitId = benefitId, items = items });
        }

        /// <summary>
        /// Leaves restCount of the item in the reward after some was taken; an item all taken
        /// leaves the reward, and a reward with nothing left leaves the mailbox.
        /// </summary>
        public void ChangeTwitchDropRewards(TwitchDropData data, string itemId, int restCount)
        {
            if (data == null || data.items == null)
            {
                return;
            }

            int index = data.items.FindIndex(item => item.itemId == itemId);
            if (index < 0)
            {
                return;
            }

            if (restCount > 0)
            {
                var item = data.items[index];
                item.count = restCount;
                data.items[index] = item;
            }
            else
            {
                data.items.RemoveAt(index);
            }

            if (data.items.Count == 0)
            {
                twitchDropRewards?.Remove(data);
            }
        }
    }
}
