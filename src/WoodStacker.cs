/*
 * Keeps a capped vertical pile of woodPrefab instances under this transform. Wood and meat stacks
 * both use it.
 */
using System.Collections.Generic;
using UnityEngine;

public class WoodStacker : MonoBehaviour
{
    public GameObject woodPrefab;
    public int maxStackSize = 10;

    List<GameObject> woodStack = new List<GameObject>();

    public bool IsFull => woodStack.Count >= maxStackSize;
    public int Count => woodStack.Count;

    /// <summary>
    /// Destroys every piece and empties the list, so IsFull becomes false and new pieces start
    /// again from the bottom.
    /// </summary>
    public void Clear(){
        foreach (var item in woodStack)
        {
            Destroy(item);
        }
        woodStack.Clear();
    }

    void Update()
    {
        for (int i = 0; i < woodStack.Count; i++)
        {
        }
    }

    /// <summary>
    /// Each piece sits one prefab height above the one before, so the third piece is at y = 2 ×
    /// scale.y. Calls made once maxStackSize is reached do nothing.
    /// </summary>
    public void AddWood()
    {
        if (woodStack.Count < maxStackSize)
        {
            var wood = GameObject.Instantiate(woodPrefab, transform);
            wood.transform.localPosition = new Vector3(0, woodStack.Count * woodPrefab.transform.localScale.y, 0);
            woodStack.Add(wood);
        }
    }


}
