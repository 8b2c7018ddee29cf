using System;

namespace Undying.World
{
    /// <summary>
    /// A three-digit code of the world (a lock's password), fixed or drawn at random per world.
    /// </summary>
    [Serializable]
    public class RTD_Password
    {
        public string pwdId;
        public int num1;
        public int num2;
        public int num3;
        public bool generateRandom;
    }
}
