/*
 * Game system that, on load, publishes its serialized ItemService and CodyService assets as those
 * services' static Instance, so static service calls reach them.
 */
using Undying.GameCharacter;
using Undying.GameSystem;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    [CreateAssetMenu(menuName = "Undying/Systems/ServiceSystem")]
    public class ServiceSystem : GameSystemBase
    {
        [SerializeField] private BaseService[] services;
        [SerializeField] private ItemService itemService;
        [SerializeField] private CodyService codyService;
        
        protected override void OnLoad()
        {
            ItemService.Instance = itemService;
            CodyService.Instance = codyService;
        }
    }
}
