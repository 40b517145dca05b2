/*
 * Shows and hides a window by fading its CanvasGroup's alpha over 0.3 seconds, switching
 * interaction and raycast blocking on or off at the same time. The Group property looks up the
 * CanvasGroup on first use and adds one if the object has none, so Show or Hide can run before
 * anything else sets it up.
 */
using DG.Tweening;
using UnityEngine;

namespace GeneralBehaviour
{
    /// <summary>
    /// 通过CanvasGroup的透明度显示或隐藏窗口；隐藏时窗口不接收点击
    /// </summary>
    public class UIShowHideViaAlpha : ShowOrHideBehavior
    {
        private CanvasGroup canvasGroup;

        private CanvasGroup Group
        {
            get
            {
                if (canvasGroup == null)
                {
                    canvasGroup = GetComponent<CanvasGroup>();
                    if (canvasGroup == null)
                    {
                        canvasGroup = gameObject.AddComponent<CanvasGroup>();
                    }
                }
                return canvasGroup;
            }
        }

        public override void Show()
        {
            Group.DOFade(1, 0.3f);
            Group.interactable = true;
            Group.blocksRaycasts = true;
        }

        public override void Hide(bool immediately = false)
        {
            if (immediately)
            {
                Group.alpha = 0;
            }
            else
            {
                Group.DOFade(0, 0.3f);
            }
            // These are set at once even while the fade is still running, so a window that is
            // fading out stops taking clicks straight away.
            Group.interactable = false;
            Group.blocksRaycasts = false;
        }
    }
}
