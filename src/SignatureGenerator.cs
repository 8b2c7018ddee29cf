/*
 * Builds a request signature. A random nonce and the current Unix time in seconds are joined with
 * the app id, the parameter string and the shared secret and hashed with SHA-256. The hash is
 * returned together with the nonce and the timestamp as strings.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class SignatureGenerator
{
    public static SignInfo Generatesignature(string app_id, string paramsStr, string sharedSecret)
    {
        // 生成随机数 nonce
        string nonce = GenerateRandomNonce(16); // 生成 16 字节的随机数

        // 获取当前时间戳，单位：秒
        long timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        // 拼接所有参数和共享密钥，计算 signature
        string signature = CalculateSHA256Hash(app_id + nonce + timestamp.ToString() + paramsStr + sharedSecret);

        // 返回包含 signature、nonce 和 timestamp 的对象
        SignInfo result = new SignInfo
        {
            signature = signature,
            nonce = nonce,
            timestamp = timestamp.ToString()
        };
        return result;
    }

    // 生成随机数 nonce（16 字节）
    private static string GenerateRandomNonce(int length)
    {
        byte[] nonceBytes = new byte[length];
        using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
        {
            rng.GetBytes(nonceBytes);
        }
        // 16 bytes become 32 hex characters.
        return BitConverter.ToString(nonceBytes).Replace("-", "").ToLower(); // 转小写并去掉"-"字符
    }

    // 计算 SHA256 哈希
    private static string CalculateSHA256Hash(string input)
    {
        // The result is 64 lowercase hex characters.
        using (SHA256 sha256 = SHA256.Create())
        {
            // 将输入的字符串转换为字节
            byte[] inputBytes = Encoding.UTF8.GetBytes(input);
            // 获取哈希值
            byte[] hashBytes = sha256.ComputeHash(inputBytes);
            // 将字节转换为十六进制字符串并转换为小写
            return BitConverter.ToString(hashBytes).Replace("-", "").ToLower();
        }
    }

    // 生成返回的信息对象
    public struct SignInfo
    {
        public string signature;
        public string nonce;
        public string timestamp;
    }
}
