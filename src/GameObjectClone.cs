/*
 * Instantiates a copy of a GameObject under the same parent with the original's local position and
 * scale.
 */
using UnityEngine;

public static class GameObjectClone
{
    public static GameObject Clone(GameObject go)
    {
        GameObject clone = GameObject.Instantiate(go);
        clone.transform.parent        = go.transform.parent;
        clone.transform.localPosition = go.transform.localPosition;
        clone.transform.localScale    = go.transform.localScale;
        return clone;
    }
}
