// Stand-in for DOTween: the program imports the namespace and calls nothing in it.
namespace DG.Tweening
{
    internal static class DOTween { }
}
