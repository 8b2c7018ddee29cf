namespace Undying
{
    /// <summary>
    /// One way an item can be enhanced: its key, how many levels it has, what each level costs
    /// and how it reads.
    /// </summary>
    [System.Serializable]
    public abstract class ItemEnhanceOption
    {
        /// <summary>
        /// Translation term of the option's name.
        /// </summary>
        public string nameTerm;

        public abstract string Key { get; }

        /// <summary>
        /// The highest level index; level 0 is the base level.
        /// </summary>
        public abstract int MaxLevel { get; }

        public abstract ItemMaterial[] GetEnhanceMaterialsRequired(int level);

        public abstract string GetDescription(int level);
    }
}
