/*
 * Marks and moves one group of lifting walls and its teleport points. The mark methods hang a
 * TextMesh labelled with the template id on each wall and track them in markList, with ishaveMark
 * blocking a second set. MoveUpWalls raises the walls and hides the teleport pipes and icons.
 * MoveDownWalls and MoveDownWallsNow lower the walls, link teleport entries 0 and 1 to each other
 * and show the pipes again.
 */
using System.Collections.Generic;
using System.Linq;
using Undying.Actor;
using Undying.Interaction;
using Undying.Service;
using UnityEngine;

namespace Undying
{
    //升降墙信息对象
    //墙和墙面上的传送阵为一组，主要用于检测升降墙的状态信息，以及通知传送阵是否可用
    [System.Serializable]
    public class WallGroupsTemplete
    {
        //墙ID，贴有告示框
        public string _templeteId;
        //告示框描述
        public string _tipsTerm;
        //组中的墙
        public Animator[] _walls;
        //墙上的传送阵
        public Transform[] _teleportPoints = new Transform[2];

        private bool ishaveMark = false;
        private List<GameObject> markList = new List<GameObject>();

        //编辑器模式下 在关卡场景中显示升降墙ID
        public void ShowWallsInScene()
        {
            // If _walls is empty, no mark is made and the flag stays false.
            if(ishaveMark)
            {
                return;
            }
            for (int i = 0; i < _walls.Length; i++)
            {
                GameObject gameObject = new GameObject("Mark");
                gameObject.transform.SetParent(_walls[i].transform);
                // The offset is applied after parenting, so it sits in each wall's local space and
                // the label moves with the wall.
                gameObject.transform.localPosition = new Vector3(-0.114f, 2.482f, 0.06f);
                TextMesh textMesh = gameObject.AddComponent<TextMesh>();
                textMesh.text = _templeteId;
                textMesh.characterSize = 2;
                textMesh.anchor = TextAnchor.MiddleCenter;
                markList.Add(gameObject);
                ishaveMark = true;
            }
        }

        public void HideWallsInScene()
        {
            ClearMarkInEditor();
        }

        public void ClearMark()
        {
            for (int i = 0; i < markList.Count; i++)
            {
                // Destroy is deferred to the end of the frame and is meant for play mode;
                // ClearMarkInEditor uses DestroyImmediate for edit mode.
                GameObject.Destroy(markList[i]);
            }
            markList.Clear();
            ishaveMark = false;
        }

        public void ClearMarkInEditor()
        {
            for (int i = 0; i < markList.Count; i++)
            {
                GameObject.DestroyImmediate(markList[i]);
            }
            markList.Clear();
            ishaveMark = false;
        }
        //有动画播放，不会立即移动
        public void MoveUpWalls(WallGroupsTemplete downWalls)
        {
            // Walls that also belong to the given group are skipped, so a wall shared by both
            // groups is not raised.
            List<Animator> list = downWalls._walls.ToList();
            for (int i = 0; i < _walls.Length; i++)
            {
                if (!list.Contains(_walls[i]))
                {
                    _walls[i].Play("MoveUp", 0, 0f);
                }
            }
            for (int i = 0; i < _teleportPoints.Length; i++)
            {
                _teleportPoints[i].parent.GetComponent<Animator>().Play("PipeDisappear", 0, 0f);
                var icon = _teleportPoints[i].GetComponent<InteractTargetIcon>();
                icon.GetIcon3D().Alpha = 0;
                icon.Enable = false;
                SoundService.PlaySFX3DOneShot("event:/SFXV2/Environment/HauntedHouseTricks/VentUpDown", _teleportPoints[i].position);
            }
            SoundService.PlaySFX2D("event:/SFXV2/Environment/HauntedHouseTricks/WallUpDown");
        }

        public void MoveDownWalls()
        {
            for (int i = 0; i < _walls.Length; i++)
            {
                // Only walls whose child NavMeshObstacle sits at a local height of exactly 0 play
                // MoveDown; walls at any other height are left untouched.
                if (_walls[i].GetComponentInChildren<UnityEngine.AI.NavMeshObstacle>().transform.localPosition.y == 0)
                {
                    _walls[i].Play("MoveDown", 0, 0f);
                }
            }

            // Each of the two points is set to target the other, so the link works in both
            // directions.
            _teleportPoints[0].GetComponent<TeleportBehavior>().SetTargetTeleportPoint(_teleportPoints[1].GetComponent<TeleportBehavior>());
            _teleportPoints[1].GetComponent<TeleportBehavior>().SetTargetTeleportPoint(_teleportPoints[0].GetComponent<TeleportBehavior>());
            for (int i = 0; i < _teleportPoints.Length; i++)
            {
                _teleportPoints[i].parent.GetComponent<Animator>().Play("PipeAppear", 0, 0f);
                _teleportPoints[i].GetComponent<InteractTargetIcon>().Enable = true;
                SoundService.PlaySFX3DOneShot("event:/SFXV2/Environment/HauntedHouseTricks/VentUpDown", _teleportPoints[i].position);
            }
            SoundService.PlaySFX2D("event:/SFXV2/Environment/HauntedHouseTricks/WallUpDown");
        }
        //立即移动（之前直接改动画，没播放动画不行，所以用写Animator状态机StayDown状态
        public void MoveDownWallsNow()
        {
            for (int i = 0; i < _walls.Length; i++)
            {
                // Unlike MoveDownWalls, every wall is sent to StayDown without the obstacle height
                // check, and no 2D wall sound follows.
                _walls[i].Play("StayDown", 0, 0f);
            }

            _teleportPoints[0].GetComponent<TeleportBehavior>().SetTargetTeleportPoint(_teleportPoints[1].GetComponent<TeleportBehavior>());
            _teleportPoints[1].GetComponent<TeleportBehavior>().SetTargetTeleportPoint(_teleportPoints[0].GetComponent<TeleportBehavior>());
            for (int i = 0; i < _teleportPoints.Length; i++)
            {
                _teleportPoints[i].parent.GetComponent<Animator>().Play("PipeAppear", 0, 0f);
                _teleportPoints[i].GetComponent<InteractTargetIcon>().Enable = true;
                SoundService.PlaySFX3DOneShot("event:/SFXV2/Environment/HauntedHouseTricks/VentUpDown", _teleportPoints[i].position);
            }
        }
    }
}
