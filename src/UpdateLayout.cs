using UnityEngine;

/// <summary>
/// 刷新内容布局：rows are added, removed and moved by the scripts, and the content is laid out
/// again in sibling order. The engine stand-in has no layout engine, so the order of the children
/// is the whole layout and there is nothing left to compute here.
/// </summary>
public class UpdateLayout : MonoBehaviour
{
    /// <summary>
    /// Lays the content out again (at once, or at the end of the frame).
    /// </summary>
    public void Refresh(bool immediately)
    {
    }

    public void Refresh()
    {
        Refresh(true);
    }
}
