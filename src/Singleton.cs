using UnityEngine;

/// <summary>
/// Every singleton work with a gameobject in scene.
/// </summary>
/// <typeparam name="T"> type of singleton </typeparam>
public class Singleton<T>:MonoBehaviour where T:MonoBehaviour
{
    private static T _instance;  //单例类的引用
    private static object _lock = new object();  //线程锁

    //得到这个类的实例对象
    public static T Instance
    {
        get
        {
            
            // Only the first access searches the scene or creates an object; later ones return the
            // cached value.
            lock (_lock)
            {
                
                if (_instance == null)
                {
                    _instance =(T)FindObjectOfType(typeof(T));

                    // With more than one instance in the scene, any one of them is returned as
                    // found.
                    if (FindObjectsOfType(typeof(T)).Length > 1)
                    {
                        return _instance;
                    }

                    // If none exists, a new GameObject named after the type is created to hold it.
                    if (_instance == null)
                    {
                        GameObject singleton = new GameObject();
                        _instance =(T) singleton.AddComponent(typeof(T));
                        singleton.name = (typeof(T)).ToString();
                    }
                }
                return _instance;
            }
        }
    }

    /// <summary>
    ///当切换场景时，需要重置这个值
    /// </summary>
    public void OnDestroy()
    {
        _instance = null;
    }

    /// <summary>
    ///当切换场景时，检查这个值是否不存在
    /// </summary>
    public static bool IsDestroy()
    {
        return _instance == null;
    }
}
