/*
 * Switches between a checked and an unchecked object; CheckerOn must be assigned while CheckerOff
 * is optional, and OnValidate reapplies the serialized flag after inspector edits.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageCheckerBehaviour : MonoBehaviour
{
    [SerializeField] private GameObject CheckerOn;
    [SerializeField] private GameObject CheckerOff;

    [SerializeField] private bool _isChecked;
    public bool IsChecked
    {
        get => _isChecked;
        set
        {
            _isChecked = value;
            CheckerOn.SetActive(value);
            if (CheckerOff != null)
            {
                CheckerOff.SetActive(!value);
            }
        }
    }

    public void OnValidate()
    {
        IsChecked = _isChecked;
    }
}
