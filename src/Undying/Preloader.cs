using System.Collections;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using System.Threading;
using Undying.Service;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;


// 任务队列
namespace Undying
{
    public class Preloader : MonoBehaviour
    {
#if UNITY_EDITOR
        private const bool FastLoadEnable = true;
#endif
        public static Preloader Instance;

        private int maxCountOfLevelToLoad = 2; // ! 最大加载的场景数目
        private float speedBeforeLoaded = 0.15f; // ! 未加载完的时候速度
        private float speedWhenLoadlong = 0.05f; // ! 加载时间过长的时候速度(一般长时间加载都是第一次启动时的编译)
        private float speedAfterLoaded = 1f; // ! 场景全部加载完成之后速度（会加速完成）
        private float loadLongTimeFlag = 2f; // ! 加载时间大于多少秒认为是长时间加载

        private Queue<ILoadingTask> tasks;
        private ILoadingTask currentTask;
        private ILoadingTask taskToFinish;

        public bool Loading => currentTask != null;
        private bool _loading;

        [SerializeField] private Transform sliderValue;

        private void Awake()
        {
            Instance = this;
            gameObject.SetActive(false);
        }

        private void OnEnable()
        {
            sliderValue.localScale = new Vector3(0, 1, 1);
            fakeProgress = 0;
            loadTimeCount = 0;
        }

        private void OnDisable()
        {

        }

        public void PushTasks(IEnumerable<ILoadingTask> tasksToLoad)
        {
            tasks = new Queue<ILoadingTask>();
            foreach (ILoadingTask task in tasksToLoad)
            {
                tasks.Enqueue(task);
            }

            currentTask = null;
            _loading = true;

            var sb = new System.Text.StringBuilder();
            foreach (var t in tasks)
            {
                sb.Append(t.ToString() + "\n");
            }

            LogService.Log("Tasks如下:\n" + sb.ToString(), LogLabelType.Loading);
        }

        public async UniTask UnlockScenesAsync(CancellationToken token)
        {
            UnloadExistScenesTask unloadTask = new UnloadExistScenesTask();
            unloadTask.OnStart();
            while (!unloadTask.OnUpdate())
            {
                token.ThrowIfCancellationRequested();
                await UniTask.Yield();
            }

            unloadTask.OnFinished();
        }

        /// <summary>
        /// 检查是否所有任务都完成
        /// </summary>
        public bool CheckAllTaskFinish()
        {
            return tasks.Count == 0 && currentTask == null && taskToFinish == null && fakeProgress == 1f;
        }

        private void OnAllTaskFinish()
        {
            // 当所有任务加载完成时，这里调用
            _loading = false;
            Debug.Log($"[Loading Screen]All Task Finish,frameCount:{Time.frameCount}");
        }

        public float FakeProgress => fakeProgress;

        private float fakeProgress = 0;
        private float loadTimeCount = 0;

        private void CalculateFakeProgress(float progress)
        {
            loadTimeCount += Time.unscaledDeltaTime;
            float targetProgress =
                (maxCountOfLevelToLoad - tasks.Count - 1 + progress) / maxCountOfLevelToLoad;
            float speed = 0f;

            if (targetProgress < 1)
            {
                if (loadTimeCount > loadLongTimeFlag)
                {
                    speed = speedWhenLoadlong;
                }
                else
                {
                    speed = speedBeforeLoaded;
                }
            }
            else
            {
                speed = speedAfterLoaded;
            }

            //for limit fake progress
            float deltaTime = Mathf.Clamp(Time.unscaledDeltaTime, 0, 0.05f);
            float max = Mathf.Max(fakeProgress, targetProgress);
            fakeProgress = Mathf.Clamp(fakeProgress + speed * deltaTime, 0,
                max);

            sliderValue.localScale = new Vector3(fakeProgress, 1, 1);
        }

        private void Update()
        {
            // 无论是否加载，都要进行任务完成的操作
            if (taskToFinish != null)
            {
                taskToFinish.OnFinished();
                taskToFinish = null;
            }
            else if (_loading)
            {
                if (currentTask != null)
                {
                    if (currentTask.OnUpdate())
                    {
                        taskToFinish = currentTask;
                        currentTask = null;
                    }
                }
                else
                {
                    if (tasks.Count > 0)
                    {
                        currentTask = tasks.Dequeue();
                        currentTask.OnStart();
                    }
                    else
                    {
                        OnAllTaskFinish();
                    }
                }
            }

            var result = tasks == null || fakeProgress == 1;
            if (!result)
            {
                CalculateFakeProgress(currentTask?.GetProgress() ?? 1);
            }
        }

        private void OnDestroy()
        {
            tasks = null;
            Instance = null;
        }

        // 构建者模式
        public static TaskQueueBuilder StartBuildTaskQueue()
        {
            return new TaskQueueBuilder();
        }

        public class TaskQueueBuilder
        {
            private List<ILoadingTask> tasks;

            public TaskQueueBuilder()
            {
                tasks = new List<ILoadingTask>();
            }

            public TaskQueueBuilder Apend(ILoadingTask task)
            {
                tasks.Add(task);
                return this;
            }

            public ILoadingTask[] Build()
            {
                if (tasks.Count == 0)
                {
                    Debug.LogError("场景加载队列中没有任务");
                }

                return tasks.ToArray();
            }
        }

        public static float GetProgress()
        {
            return 1;
        }
    }
}
