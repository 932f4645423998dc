// Stand-in for DOTween's DG.Tweening.Core delegates (the getter/setter pair of DOTween.To).
namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}
