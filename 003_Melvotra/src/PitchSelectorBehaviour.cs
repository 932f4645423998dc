/*
 * Holds one pitch button's state: SetAll shows the selected and default markers, colours the label
 * white when selected and grey otherwise, and stores the pitch the popup reads on click.
 */
using UnityEngine;
using UnityEngine.UI;

public class PitchSelectorBehaviour : MonoBehaviour
{
    public GameObject Selected;
    public GameObject Default;
    public Text Label;
    public int Pitch;
    private Color SelectedColor = Color.white;
    private Color UnselectedColor = new Color(107f / 255f, 107f / 255f, 107f / 255f);
    public void SetAll(bool isDefault, bool isSelected, string label, int pitch)
    {
        Selected.SetActive(isSelected);
        Default.SetActive(isDefault);
        Label.text = label;
        Label.color = isSelected ? SelectedColor : UnselectedColor;
        Pitch = pitch;
    }
}
