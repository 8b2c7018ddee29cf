/*
 * Scene-wide singleton that spawns enemies from templates and can move a spawn onto a generation
 * point the camera cannot see. On awake and on scene start it collects the children of the scene
 * root node GenPoints, along with the main camera. ObtainEnemy instantiates a template under a
 * parent and returns its Enemy component. The static CreateEnemy helpers add drops and a patrol
 * route, and GetTemplate makes a weighted random choice among template cells. Registering the
 * enemy with a generator through InitEnemy is left to the caller.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SF;
using UnityEngine;
using Undying.Service;

namespace Undying {
    /// <summary>
    /// 生成敌人/ NPC
    /// </summary>
    public class EnemyGenerator : SSingleton<EnemyGenerator> {
        private const string GEN_POINTS_NODE = "GenPoints";

        private Transform[] _points;
        private Camera _camera;

        private Plane[] _cameraPlanes = new Plane[6];
        private List<Transform> _tempGenPoints = new List<Transform>();

        public void OnSceneAwake() {
        }

        // 当前场景所有生成点
        // 最好是生成结束标记一下，不然额外搜索比较吃性能
        public void OnSceneStart() {
            init_all_gen_points();

            if (GameRuntime.Instance != null) {
                _camera = GameRuntime.Instance.mainCamera;
            }
        }

        public void OnSceneEnd() {
        }

        /// <summary>
        /// 获取一个敌人
        /// 要注意的一点是这里直接返回了new出来的对象。
        /// </summary>
        public Enemy ObtainEnemy(Transform parent, Vector3 targetPos, EnemyTemplate enemyTemplate, bool _fixGenPoint, bool _setInitPos = true) {
            // The best point is computed even when _fixGenPoint is false. Whenever points exist,
            // this still needs the main player and the camera.
            var platformPos = get_best_gen_point(targetPos);
            Vector3 _pos;
            // Uses targetPos unless a fixed point is requested and one was found.
            if (_fixGenPoint == false || platformPos == null) {
                _pos = targetPos;
            } else {
                _pos = platformPos.position;
            }

            if (enemyTemplate == null) {
                Debug.LogError($"template为空", parent);
                return null;
            }

            // Spawned with the parent's rotation. SetParent with true then keeps the spawned world
            // position.
            var prefab = EnemyTemplateHelper.SpawnEnemy(enemyTemplate, _pos, parent.rotation);

            if (prefab == null) {
                return null;
            }

            prefab.transform.SetParent(parent, true);

            var enemy = prefab.GetComponentInChildren<EnemyController>();
            // The controller's initial position is set to targetPos, even when the enemy was
            // placed at a generation point.
            if (_setInitPos) {
                enemy._overrideInitPos = targetPos;
            }
            // Returns the Enemy found on the spawned root object, not on its children.
            return prefab.GetComponent<Enemy>();
        }

        #region override
        /// <summary>
        /// Falls back to Camera.main only when GameRuntime exists but has no main camera. If
        /// GameRuntime is missing, _camera stays unset.
        /// </summary>
        protected override void SingletonAwake() {
            init_all_gen_points();

            if (GameRuntime.Instance != null) {
                if (GameRuntime.Instance != null && GameRuntime.Instance.mainCamera != null) {
                    _camera = GameRuntime.Instance.mainCamera;
                }
                else {
                    _camera = Camera.main;
                }
            }
        }

        protected override void SingletonDestroy() {
        }
        #endregion


        #region Helper Fcuntions
        /// <summary>
        /// A point counts as visible only when it lies on the positive side of all six frustum
        /// planes. Failing any single plane marks it as outside.
        /// </summary>
        private bool point_in_frustum(Vector3 pos) {
            for (int i = 0; i < _cameraPlanes.Length; i++) {
                var plane = _cameraPlanes[i];
                if (plane.GetSide(pos) == false) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Recomputes the frustum on each call. Example: with A and B off-screen and C on-screen,
        /// whichever of A and B is closer to targetPos wins. If all three are on-screen, an error
        /// is logged and the point farthest from the main player is returned.
        /// </summary>
        private Transform get_best_gen_point(Vector3 targetPos) {
            if (_points == null || _points.Length == 0) {
                return null;
            }

            var playerTrans = CharacterService.GetMainPlayer().GetTransform();

            _tempGenPoints.Clear();
            GeometryUtility.CalculateFrustumPlanes(_camera, _cameraPlanes);
            for (int i = 0; i < _points.Length; i++) {
                var t = _points[i].transform;
                if (point_in_frustum(t.position) == false) {
                    _tempGenPoints.Add(t);
                }
            }

            // 没有在视觉外的生成点
            // 选取最远的一个返回
            if (_tempGenPoints.Count == 0) {
                SLog.Error(gameObject, "没有找到视野外的生成点：选取最远点");
                for (int i = 0; i < _points.Length; i++) {
                    var t = _points[i].transform;
                    _tempGenPoints.Add(t);
                }
                return AIHelper.GetFarthest(playerTrans, _tempGenPoints);
            }
            else {
                return AIHelper.GetClosest(targetPos, _tempGenPoints);
            }

            
        }

        /// <summary>
        /// 记录待生成的点
        /// </summary>
        private void init_all_gen_points() {
            // Only direct children of the GenPoints root become points, so deeper transforms are
            // ignored.
            GameObject pointsRoot = SUtils.FindInSceneRootNode(GEN_POINTS_NODE);

            // With no root or no children, _points is null, so get_best_gen_point returns null and
            // every spawn uses its target position.
            if(pointsRoot == null) {
                _points = null;
                return;
            }

            int cnt = pointsRoot.transform.childCount;
            if (cnt == 0) {
                _points = null;
                SLog.Error(gameObject, "GenPoints下 无子节点");
                return;
            }

            _points = new Transform[cnt];
            for (int i = 0; i < cnt; i++) {
                _points[i] = pointsRoot.transform.GetChild(i);
            }

        }
        #endregion

        /// <summary>
        /// 生成的默认版本
        /// </summary>
        public static async Task<Enemy> CreateEnemyByTemplateCell(Transform root, EnemyTemplateDropCell dropCell, Transform patrolRoot, EnemyTemplateCell templateCell, Vector3 pos, bool _fixGenPos, bool setInitPos = true) {
            // Calls ObtainEnemy, which can return null; a null result is returned as is.
            var enemy = EnemyGenerator.Instance.ObtainEnemy(root, pos, templateCell.GetTemplate(PoisonFogService.CheckCurrentLevelHasPoisonFog()), _fixGenPos, setInitPos);
            if (enemy == null) {
                return null;
            }
            // dropCell must not be null. Neither static helper calls InitEnemy, so the enemy is
            // not registered with any generator here. Both contain no await, so they finish
            // synchronously and return a completed task.
            InitDrop(dropCell, enemy);
            InitPatrol(patrolRoot, enemy);

            return enemy;
        }

        /// <summary>
        /// 通用生成函数
        /// </summary>
        public static async Task<Enemy> CreateEnemyByTemplate(Transform root, EnemyTemplateDropCell dropCell, Transform patrolRoot, EnemyTemplate template, Vector3 pos, bool _fixGenPos, bool setInitPos = true) {
            // Uses the template as given, without the poison-fog choice that template cells make.
            var enemy = EnemyGenerator.Instance.ObtainEnemy(root, pos, template, _fixGenPos, setInitPos);
            if (enemy == null) {
                return null;
            }
            InitDrop(dropCell, enemy);
            InitPatrol(patrolRoot, enemy);
            
            return enemy;
        }


        /// <summary>
        /// Weighted pick: rates 3 and 1 become thresholds 0.75 and 1.0, so a roll of 0.8 selects
        /// the second cell. The last cell is returned when no threshold is above the roll.
        /// </summary>
        public static EnemyTemplateCell GetTemplate(EnemyTemplateCell[] cells) {
            if (cells == null || cells.Length == 0) {
                return null;
            }

            CalculateCellsTempRate(cells);

            var compareFlag = UnityEngine.Random.value;
            for (int i = 0; i < cells.Length; i++) {
                if (compareFlag < cells[i]._temp_rate) {
                    return cells[i];
                }
            }

            return cells[cells.Length - 1];
        }
        /// <summary>
        /// The scaled thresholds are cached on the cells and computed only while the first cell's
        /// _temp_rate is not positive. Later edits to _rate are therefore not picked up.
        /// </summary>
        private static void CalculateCellsTempRate(EnemyTemplateCell[] cells) {
            if (cells == null || cells.Length == 0) {
                return;
            }

            if (cells[0]._temp_rate > 0) {
                return;
            }

            float sum = 0.0f;
            for (int i = 0; i < cells.Length; i++) {
                sum += cells[i]._rate;
            }
            var cumulativeRate = 0.0f;
            for (int i = 0; i < cells.Length; i++) {
                cumulativeRate += cells[i]._rate;
                cells[i]._temp_rate = cumulativeRate / sum;
            }
        }

        /// <summary>
        /// 初始化掉落物
        /// </summary>
        private static void InitDrop(EnemyTemplateDropCell dropCell, Enemy enemy) {
            if (dropCell._dropData != null) {
                enemy.InitDrop(dropCell._dropData, DropType.DT_ITEM);
            }

            if (dropCell._hideDropData != null) {
                enemy.InitDrop(dropCell._hideDropData, DropType.DT_HIDE);
            }
        }

        /// <summary>
        /// 初始化敌人移动路线
        /// </summary>
        private static void InitPatrol(Transform patrolRoot, Enemy enemy) {
            // Nothing is set without a patrol root. Otherwise the character must implement
            // IEnemyController, because the cast result is used directly.
            if (patrolRoot == null) {
                return;
            }

            (enemy.thisCharacter as Undying.GameCharacter.Enemy.IEnemyController).SetPatrolRoot(patrolRoot);
        }
    }
}
