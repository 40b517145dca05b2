/*
 * Abstract show and hide contract; each subclass decides how, and Hide's immediately flag defaults
 * to false.
 */
using UnityEngine;

namespace GeneralBehaviour
{
    /// <summary>
    /// 窗口的显示与隐藏，编辑窗口通过它打开和关闭自己
    /// </summary>
    public abstract class ShowOrHideBehavior : MonoBehaviour
    {
        public abstract void Show();

        public abstract void Hide(bool immediately = false);
    }
}
