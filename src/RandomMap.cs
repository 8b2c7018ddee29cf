/*
 * Lays out a map of points around a home point each time Space is pressed. The map state is
 * cleared first, then every single point is put one grid step from home in its own direction, and
 * the matching direction counters on both ends are bumped. Double points then go on the horizontal
 * or vertical lines through their direction-info point, using only free cells within range of
 * their distance-info point. `_usedPos` holds every occupied position. `_direction` holds the
 * directions not yet taken, so it must be refilled before single points are placed.
 */
using System.Collections.Generic;
using UnityEngine;

public class RandomMap : MonoBehaviour
{
    public int _homeLimit_X;
    public int _homeLimit_Y;  
    /// <summary>
    /// Grid step: every placement offset is a whole multiple of this value.
    /// </summary>
    public int _unitDistance;
    public Transform _map;
    public Transform _home;
    public GameObject _point;
    /// <summary>
    /// Set in Awake by the first instance only; later instances leave it unchanged.
    /// </summary>
    private static RandomMap _instance;

    public List<PointInfo> SinglePoint = new List<PointInfo>();
    public List<PointInfo> DoublePoint = new List<PointInfo>();
    /// <summary>
    /// Pool of directions still free around home; NewSinglePoint removes each one it uses.
    /// </summary>
    private List<Vector3> _direction = new List<Vector3>();
    private Vector3 north = new Vector3(0, 1, 0);
    private Vector3 south = new Vector3(0, -1, 0);
    private Vector3 west = new Vector3(-1, 0, 0);
    private Vector3 east = new Vector3(1, 0, 0);

    public static RandomMap GetInstance() 
    { 
        return _instance; 
    }
    /// <summary>
    /// Every position taken so far, home included; ClearList uses it to drop occupied candidates.
    /// </summary>
    public List<Vector3> _usedPos = new List<Vector3>();

    public void Start()
    {
        
    }
    private void Update()
    {
        // Reset runs before placement: counters and `_usedPos` are cleared and all four directions
        // are restored, since NewSinglePoint takes from `_direction`.
        if(Input.GetKeyDown(KeyCode.Space))
        {
            ResetDirection();
            ResetMap();
            SetHome();
        }
    }

    private void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
        }
    }

    public void SetHome() //設置起始點
    {
        // Home is recorded first so that later candidate cells never land on it.
        _usedPos.Add(_home.localPosition);
        NewSinglePoint();
    }
    private void NewSinglePoint()
    {
        for (int i = 0; i < SinglePoint.Count; i++)
        {
            // A direction is removed after each use, so no two single points share a side; with
            // four directions the loop can place at most four points.
            int rnd = Random.Range(0, _direction.Count);
            //依照前一個方向，記錄其它方向的距離(Sence:感知)
            if (_direction[rnd] == north)
            {
                // The counters are filled in pairs: a point north of home senses home to its
                // south, and home senses it to its north.
                SinglePoint[i]._southSence += 1;
                _home.GetComponent<PointInfo>()._northSence += 1;
            }
            else if (_direction[rnd] == south)
            {
                SinglePoint[i]._northSence += 1;
                _home.GetComponent<PointInfo>()._southSence += 1;
            }
            else if (_direction[rnd] == east)
            {
                SinglePoint[i]._westSence += 1;
                _home.GetComponent<PointInfo>()._eastSence += 1;
            }
            else if (_direction[rnd] == west)
            {
                SinglePoint[i]._eastSence += 1;
                _home.GetComponent<PointInfo>()._westSence += 1;
            }

            SinglePoint[i].transform.localPosition = _home.localPosition + _unitDistance * _direction[rnd];
            _usedPos.Add(SinglePoint[i].transform.localPosition);         
            _direction.RemoveAt(rnd);
            SinglePoint[i].gameObject.SetActive(true);          
        }
        NewDoublePoint();     
    }
    private void NewDoublePoint()
    {
        bool placed = false;
        for (int i = 0; i < DoublePoint.Count; i++)
        {            
            List<Vector3> usePos = new List<Vector3>();
            ResetDirection();

            // Only a hidden point whose direction-info and distance-info points are already shown
            // is handled, so points that rely on others placed in this pass wait for a later pass.
            if (!DoublePoint[i].gameObject.activeSelf && DoublePoint[i]._postDirectionInfo.gameObject.activeSelf && DoublePoint[i]._postDistanceInfo.gameObject.activeSelf)
            {
                PointInfo inforPoint = DoublePoint[i]._postDirectionInfo;
                PointInfo distancePoint = DoublePoint[i]._postDistanceInfo;
                Vector3 info = inforPoint.transform.localPosition;
                Vector3 dis = distancePoint.transform.localPosition;
                List<Vector3> AllPos = new List<Vector3>();

                // Builds 36 candidates, nine steps each way along x and along y from the info
                // point; with `_unitDistance` 2 they reach ±18.
                for (int step = 1; step < 10; step++)
                {
                    float offset = step * _unitDistance;
                    Vector3 right = new Vector3(info.x + offset, info.y, info.z);
                    AllPos.Add(right);
                    Vector3 left = new Vector3(info.x - offset, info.y, info.z);
                    AllPos.Add(left);
                }
                for (int step = 1; step < 10; step++)
                {
                    float offset = step * _unitDistance;
                    Vector3 north = new Vector3(info.x, info.y + offset, info.z);
                    AllPos.Add(north);
                    Vector3 south = new Vector3(info.x, info.y - offset, info.z);
                    AllPos.Add(south);
                }

                List<Vector3> PosList = ClearList(AllPos);
                foreach (Vector3 pos in PosList)
                {
                    // With `_distanceRange` 3 and `_unitDistance` 2, a candidate must lie within 6
                    // units of the distance point.
                    if(Vector3.Distance(pos, dis) <= distancePoint._distanceRange * _unitDistance)
                    {
                        usePos.Add(pos);
                    }
                }

                if(usePos.Count > 0)
                { 
                    DoublePoint[i].transform.localPosition = usePos[UnityEngine.Random.Range(0, usePos.Count)];
                    DoublePoint[i].gameObject.SetActive(true);
                    _usedPos.Add(DoublePoint[i].transform.localPosition);
                    placed = true;
                    // Only one point is placed per pass. The recursive call then scans again,
                    // skipping points now shown and taking up points whose info points have just
                    // appeared, until a pass places nothing.
                    break;
                }
                else
                {
                    Debug.LogError(DoublePoint[i].name + "的距离条件范围太近");
                }           
            }
        }
        if (placed && DoublePoint.Count > 0)
        {
           NewDoublePoint();
        }
    }

    /// <summary>
    /// Removes used positions from the given list in place, using Unity's approximate Vector3
    /// equality, and returns that same list.
    /// </summary>
    private List<Vector3> ClearList(List<Vector3> list)
    {
        for (int i = 0; i < _usedPos.Count; i++)
        {
            for (int j = 0; j < list.Count; j++)
            {
                if (_usedPos[i] == list[j])
                {
                    Vector3 dirRemove = list[j];
                    list.Remove(dirRemove);
                }
            }
        }
        return list;
    }
    /// <summary>
    /// Removes only the first matching entry and logs it; nothing happens if the direction is
    /// already gone.
    /// </summary>
    private void RemovedDirection(Vector3 targetDir)
    {
        for (int i = 0; i < _direction.Count; i++)
        {
            if (_direction[i] == targetDir)
            {               
                _direction.RemoveAt(i);
                Debug.Log(targetDir);
                break;
            }
        }
    }
    private float GetSmall(float a, float b)
    {       
        // On a tie the first argument is returned; GetBig works the same way.
        return a <= b ? a : b;  
    }
    private float GetBig(float a, float b)
    {       
        return a >= b ? a : b;
    }
    private void ResetDirection()
    {
        _direction.Clear();
        _direction.Add(east);
        _direction.Add(west);
        _direction.Add(north);
        _direction.Add(south);
    }
    private void ResetMap()
    {
        // Hides each single point and zeroes its four counters, together with home's counters, so
        // counts don't carry over between runs.
        for (int i = 0; i < SinglePoint.Count; i++)
        {
            SinglePoint[i].gameObject.SetActive(false);
            SinglePoint[i]._northSence = SinglePoint[i]._southSence = SinglePoint[i]._westSence = SinglePoint[i]._eastSence = 0;
        }
        PointInfo home = _home.GetComponent<PointInfo>();
        home._northSence = home._southSence = home._westSence = home._eastSence = 0;
        for (int i = 0; i < DoublePoint.Count; i++)
        {
            DoublePoint[i].gameObject.SetActive(false);
        }
        _usedPos.Clear();
    }
}
