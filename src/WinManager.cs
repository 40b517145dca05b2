using UnityEngine;

public class WinManager : MonoBehaviour
{
    /// <summary>
    /// 游戏最开始的时候要隐藏的一些UI
    /// </summary>
    public GameObject[] willHideGOsAfterAtarting;

    // Start is called before the first frame update
    void Start()
    {
        // Each entry must be assigned; an empty slot throws and stops the rest from being hidden.
        for (int i = 0, count = willHideGOsAfterAtarting.Length; i < count; i++)//隐藏一些元素
        {
            willHideGOsAfterAtarting[i].SetActive(false);
        }
    }

   
}
