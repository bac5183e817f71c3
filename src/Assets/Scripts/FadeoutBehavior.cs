// 召唤物被击中时减少的次数
public enum FadeoutBehavior
{
    /// <summary>
    /// FADEOUT is set explicitly to 1, so no member holds the default value 0.
    /// </summary>
    FADEOUT = 1
}
