// Stand-in for Cartoon FX's spawn pool (CFX_SpawnSystem): hands out an inactive instance of a prefab, making one when all are in use.
using System.Collections.Generic;
using UnityEngine;

public static class CFX_SpawnSystem
{
    static readonly Dictionary<GameObject, List<GameObject>> s_pools = new Dictionary<GameObject, List<GameObject>>();

    public static GameObject GetNextObject(GameObject sourceObj, bool activateObject = true)
    {
        List<GameObject> pool;
        if (!s_pools.TryGetValue(sourceObj, out pool)) s_pools[sourceObj] = pool = new List<GameObject>();
        pool.RemoveAll(o => o == null);
        GameObject go = pool.Find(o => !o.activeSelf);
        if (go == null)
        {
            go = Object.Instantiate(sourceObj);
            pool.Add(go);
        }
        if (activateObject) go.SetActive(true);
        return go;
    }
}
