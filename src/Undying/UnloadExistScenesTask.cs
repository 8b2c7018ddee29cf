/*
 * Unloads every loaded scene except the one named SingletonScene, then unloads unused assets, as a
 * loading task. OnStart starts all the scene unloads and wraps each in a sub-task. The sub-tasks
 * are then polled one at a time, each OnUpdate starting the next once the current one finishes.
 * Scenes holding a SceneLoadHandleReference on a root object unload through Addressables, and the
 * rest through SceneManager. CollectAndUnloadScenes starts the same scene unloads and returns
 * their handles instead of polling them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace Undying
{
    public class UnloadExistScenesTask : ILoadingTask
    {
        /// <summary>
        /// Finished is set by the subclasses' polling and never reset, so a sub-task counts as done
        /// once.
        /// </summary>
        public class SubTaskBase
        {
            public bool Finished;

            public virtual void OnStart(){}
            public virtual void OnUpdate(){}
        }

        public class AddressablesSubTask : SubTaskBase
        {
            public AsyncOperationHandle<SceneInstance> Handle;

            public override void OnUpdate()
            {
                if (!Finished)
                {
                    Finished = Handle.IsDone;
                }
            }
        }

        public class NormalSubTask : SubTaskBase
        {
            public AsyncOperation AsyncOperation;

            public override void OnUpdate()
            {
                if (!Finished)
                {
                    Finished = AsyncOperation.isDone;
                }
            }
        }

        /// <summary>
        /// Starts the asset unload only when its turn comes, after every scene sub-task before it
        /// has finished.
        /// </summary>
        public class UnloadResourceSubTask : SubTaskBase
        {
            private AsyncOperation op;
            public override void OnStart()
            {
                op = Resources.UnloadUnusedAssets();
            }

            public override void OnUpdate()
            {
                if (!Finished)
                {
                    Finished = op.isDone;
                }
            }
        }
        
        private List<SubTaskBase> _subTasks;
        private SubTaskBase _currentTask;
        
        public override string ToString()
        {
            int sceneCount = _subTasks?.Count ?? 0;
            return $"UnloadExistScenesTask(taskCount:{sceneCount})";
        }

        public void OnStart()
        {
            _subTasks = new List<SubTaskBase>();
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                var scene = SceneManager.GetSceneAt(i);
                if (scene.name == "SingletonScene") continue;
                
                var rootObjs = scene.GetRootGameObjects();
                bool addressableLoaded = false;
                foreach (var rootObj in rootObjs)
                {
                    if (rootObj.TryGetComponent<SceneLoadHandleReference>(out var handleReference))
                    {
                        // The unload starts here, during the scan, so all scene unloads run at
                        // once and the sub-tasks only wait for them in order.
                        var handle = Addressables.UnloadSceneAsync(handleReference.GetHandle(), true);
                        _subTasks.Add(new AddressablesSubTask()
                        {
                            Handle = handle
                        });
                        addressableLoaded = true;
                        // Stops at the first handle reference, so each scene is unloaded once even
                        // when several root objects carry one.
                        break;
                    }
                }
                if (!addressableLoaded)
                {
                    var asyncOperation = SceneManager.UnloadSceneAsync(scene);
                    _subTasks.Add(new NormalSubTask()
                    {
                        AsyncOperation = asyncOperation
                    });
                }
                
            }
            // Added last, so the list always holds at least this entry and asset cleanup follows
            // every scene unload.
            _subTasks.Add(new UnloadResourceSubTask());
            
            if (_subTasks.Count > 0)
            {
                // The first sub-task is removed from the list and started here, which leaves
                // OnUpdate only to poll and advance.
                _currentTask = _subTasks[0];
                _subTasks.RemoveAt(0);
                _currentTask.OnStart();
            }
            

            Debug.Log($"Task:{this} 开始,Time;{Time.realtimeSinceStartup}");
        }

        public bool OnUpdate()
        {
            // A null current sub-task means the list ran out; this is the only way to return true.
            if (_currentTask == null)
            {
                return true;
            }
            else
            {
                _currentTask.OnUpdate();
                if (_currentTask.Finished)
                {
                    // A finished sub-task starts its successor in the same call, but true comes
                    // only on the next call, so the last boundary costs one extra frame.
                    _currentTask = null;
                    if (_subTasks.Count > 0)
                    {
                        _currentTask = _subTasks[0];
                        _subTasks.RemoveAt(0);
                        _currentTask.OnStart();
                    }
                    
                }
            }
            return false;
        }

        /// <summary>
        /// 执行时机:场景卸载之后
        /// </summary>
        public void OnFinished()
        {
            // Starts another unused-asset unload without waiting for it.
            Resources.UnloadUnusedAssets();
            
            Debug.Log($"Task:{this} 完成,Time;{Time.realtimeSinceStartup}");
        }
        

        public float GetWeight()
        {
            return 0;
        }

        public float GetProgress()
        {
            // Always reports full progress, so while this is the Preloader's current task, the
            // bar's target treats it as complete.
            return 1;
        }
        
        /// <summary>
        /// 提取所有允许被卸载的场景,并且创建卸载句柄
        /// </summary>
        public static (AsyncOperationHandle<SceneInstance>[], AsyncOperation[]) CollectAndUnloadScenes()
        {
            List<AsyncOperationHandle<SceneInstance>> allAddressableHandles = new List<AsyncOperationHandle<SceneInstance>>();
            List<AsyncOperation> allNormalHandles = new List<AsyncOperation>();
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                var scene = SceneManager.GetSceneAt(i);
                if (scene.name == "SingletonScene") continue;

                AsyncOperationHandle<SceneInstance> unloadSceneAsync;
                bool addressableLoaded = false;
                var handleReference = SceneLoadHandleReference.GetHandleReferenceInScene(scene);
                if (handleReference != null)
                {
                    unloadSceneAsync = Addressables.UnloadSceneAsync(handleReference.GetHandle(), true);
                    allAddressableHandles.Add(unloadSceneAsync);
                    addressableLoaded = true;
                }
                
                if (!addressableLoaded)
                {
                    var asyncOperation = SceneManager.UnloadSceneAsync(scene);
                    allNormalHandles.Add(asyncOperation);
                }
            }

            // Returns Addressables handles and plain operations separately; unlike OnStart, it
            // starts no unused-asset unload.
            return (allAddressableHandles.ToArray(), allNormalHandles.ToArray());
        }
    }
}
