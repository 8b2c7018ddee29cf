/*
 * Stores app ids with shared secrets, and converts a key to and from a longer hex form.
 * MapToLongKey XORs each character with one of four random hex characters, writes each result as
 * two hex digits and appends the four characters. RestoreOriginalKey takes the last four
 * characters back off and XORs each pair of digits with them.
 */
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Conf/SharedSecretConfig")]
    public class SharedSecretConfig : ScriptableObject
    {
        public SharedSecret twitchDropSharedSecret;
        public SharedSecret CommentWallSharedSecret;
        


        //混淆密钥
        public string MapToLongKey(string originalKey)
        {
            string randomKeys = GenerateRandomHexChars(4); // 生成随机4个字母
            //对每二个随机字母作为密钥异或原始密钥的所有字符，得到加密后的字符序列
            var modifiedKey = new System.Text.StringBuilder();
            for (int i = 0; i < originalKey.Length; i++)
            {
                // Key characters cycle by position: the fifth original character reuses
                // randomKeys[0].
                var charValue = (int)originalKey[i] ^ (int)randomKeys[i % 4];
                // Example with random characters "3f0c": 'a' (0x61) ^ '3' (0x33) = 0x52 gives
                // "52", and 'b' (0x62) ^ 'f' (0x66) = 0x04 gives "04", so "ab" becomes "52043f0c".
                modifiedKey.Append(charValue.ToString("x2")); // 将每个字符表示为两位十六进制数
            }
            modifiedKey.Append(randomKeys);
            return modifiedKey.ToString();
        }

        //还原密钥
        public static string RestoreOriginalKey(string longKey)
        {
            // The final four characters are the key characters appended by MapToLongKey.
            var index = longKey.Length - 4;
            string longKeyHeader = longKey.Substring(0, index);
            string restoreKeys = longKey.Substring(index); // 随机密钥
            var originalKey = new System.Text.StringBuilder(); // 还原后的原始密钥
            for (int i = 0; i < longKeyHeader.Length; i += 2)
            {
                int charValue = int.Parse(longKeyHeader.Substring(i, 2),
                    System.Globalization.NumberStyles.HexNumber); // 恢复每个字符以16进制存储的值
                // i / 2 is the pair index, so pair 4 reuses restoreKeys[0], matching i % 4 in
                // MapToLongKey.
                int restoreKey = (int)restoreKeys[i / 2 % 4]; // 获取随机密钥
                int originalCharValue = charValue ^ restoreKey; // 用随机密钥还原原始字符的值
                originalKey.Append((char)originalCharValue); // 将还原后的字符添加到还原后的原始密钥中
            }

            return originalKey.ToString(); // 返回还原后的原始密钥
        }

        //随机生成16进制字母
        public string GenerateRandomHexChars(int lenght)
        {
            string hexChars = "0123456789abcdef";
            // A negative length gives an empty array and the loop below does not run, so the
            // result is an empty string.
            byte[] randomBytes = new byte[System.Math.Max(lenght, 0)];
            using (var random = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                random.GetBytes(randomBytes);
            }
            System.Text.StringBuilder hexString = new System.Text.StringBuilder();
            for (int i = 0; i < lenght; i++)
            {
                // 256 is a multiple of 16, so every hex character is equally likely.
                int index = randomBytes[i] % hexChars.Length; // 生成随机索引
                hexString.Append(hexChars[index]); // 根据随机索引获取相应的字母，并添加到结果字符串中
            }

            return hexString.ToString();
        }
    }

    [System.Serializable]
    public class SharedSecret
    {
        public string appId;
        public string sharedSecret;
    }
}
