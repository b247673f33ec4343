// Stand-in of DOTween (DG.Tweening), the tweening plug-in for Unity: tweens that animate nothing and can be killed.
namespace DG.Tweening;

public enum LoopType
{
    Yoyo = 1
}

public abstract class Tween
{
    /// <summary>Set once Kill has been called.</summary>
    internal bool Killed { get; set; }
}

public class Tweener : Tween
{
}

public static class ShortcutExtensions
{
    public static Tweener DOScale(this UnityEngine.Transform target, float endValue, float duration) => new Tweener();
}

public static class TweenSettingsExtensions
{
    public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween => t;

    public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween => t;
}

public static class TweenExtensions
{
    public static void Kill(this Tween t, bool complete = false) => t.Killed = true;
}
