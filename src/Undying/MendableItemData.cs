using System;
using Undying.GameData;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// What mending one item costs. Material counts are for mending from nothing (100 percent
    /// lost) and shrink with the share of endurance lost, at least one of each; Power is what
    /// mending 100 points of endurance costs, paid in proportion to the points mended.
    /// </summary>
    [Serializable]
    public class MendableItemData : IGameData
    {
        public string itemId;
        public string Mat1;
        public int Mat1Num;
        public string Mat2;
        public int Mat2Num;
        public string Mat3;
        public int Mat3Num;
        public string Mat4;
        public int Mat4Num;
        public float Power;

        public override string GetId() => itemId;

        private static int Scale(int fullCount, float enduranceLostPercent)
        {
            return Mathf.Max(1, Mathf.CeilToInt(fullCount * Mathf.Clamp(enduranceLostPercent, 0, 100) / 100f));
        }

        public int GetMat1Num(float enduranceLostPercent) => Scale(Mat1Num, enduranceLostPercent);

        public int GetMat2Num(float enduranceLostPercent) => Scale(Mat2Num, enduranceLostPercent);

        public int GetMat3Num(float enduranceLostPercent) => Scale(Mat3Num, enduranceLostPercent);

        public int GetMat4Num(float enduranceLostPercent) => Scale(Mat4Num, enduranceLostPercent);

        public float GetPowerCost(float enduranceLost) => Power * Mathf.Max(0, enduranceLost) / 100f;
    }
}
