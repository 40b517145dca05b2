// Stand-in for the tween asset (DG.Tweening): with no renderer to animate, a fade brings the
// CanvasGroup's alpha to its end value at once.
using UnityEngine;

namespace DG.Tweening
{
    public class Tweener
    {
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            target.alpha = endValue;
            return new Tweener();
        }
    }
}
