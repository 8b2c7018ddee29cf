/*
 * Extension methods for player objects: one removes the concealment buff when present, the other
 * turns the main player toward a world position.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using Undying.GameCharacter.Player;
using System.Threading;
using Undying.GameCharacter;

namespace Undying
{
    public static class IPlayerExtension
    {
        public static void RemoveSmellPotionBuffIfHave(this IPlayer player)
        {
            var buff = player.GetBuff("ConcealmentBuff");
            // Checks first so RemoveBuff runs only when the buff exists.
            if (buff != null)
            {
                player.RemoveBuff("ConcealmentBuff");
            }
        }

        /// <summary>
        /// 转向某个坐标
        /// </summary>
        public static async UniTask RotateToAsync(this IMainPlayer mainPlayer, Vector3 targetPosition, CancellationToken token)
        {
            // The direction is target minus current position and is not normalized here.
            Vector3 direction = targetPosition - (mainPlayer as ICharacter).Position;
            await mainPlayer.RotateAlignAsync(direction, token);
        }
    }
}
