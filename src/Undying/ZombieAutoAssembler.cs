/*
 * Assembles a zombie from its template once the save has loaded, then sets up and wakes its enemy
 * controller.
 */
using System.Collections;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// 用于角色选择的时候，进行角色组装
    /// </summary>
    public class ZombieAutoAssembler: MonoBehaviour
    {
        [SerializeField] EnemyTemplate template;
        [SerializeField] GameObject parent;
        [SerializeField] GameObject controller;
        [SerializeField] GameObject skin;

        private void Awake()
        {
            if(controller!=null && controller.TryGetComponent<Animator>(out var animator))
            {
                animator.enabled = false;
            }
        }

        IEnumerator Start()
        {
            // Start runs as a coroutine and waits until SaveService.SaveLoaded is true before
            // assembling.
            yield return new WaitUntil(() => SaveService.SaveLoaded);

            EnemyTemplateHelper.Assemble(template, parent, controller, skin);
            var enemyController = controller.GetComponent<EnemyController>();
            // Setup receives whether this object's NavMeshAgent is enabled, so that component must
            // exist on the same object.
            enemyController.Setup(GetComponent<UnityEngine.AI.NavMeshAgent>().enabled,false);

            enemyController.WakeUp();
        }
    }
}
