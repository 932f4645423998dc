/*
 * A contract with one method, GoToTop, which takes no arguments and returns nothing.
 */
using UnityEngine.UI;

public interface IGoToTop
{
    void GoToTop();
}
