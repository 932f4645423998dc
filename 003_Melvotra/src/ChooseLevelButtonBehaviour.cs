/*
 * Holds a level button's text fields, and on click passes its stored score index to the
 * controller's OnChooseLevelClick.
 */
using UnityEngine;
using UnityEngine.UI;

using Melvotra.Framework;

public class ChooseLevelButtonBehaviour : MonoBehaviour
{

    public int CorrenpondingScoreId;
    public ChooseLevelControllerBehaviour ChooseLevelController;
    public Text NumberTextField;
    public Text NameTextField;

    public void OnClickMe()
    {
        ChooseLevelController.OnChooseLevelClick(CorrenpondingScoreId);
    }

}
