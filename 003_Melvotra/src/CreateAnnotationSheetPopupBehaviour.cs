/*
 * Drives a name-entry popup from the keyboard: enabling it focuses the input field so typing can
 * start at once, and each frame Escape submits the return button while Return or keypad Enter
 * submits the save button.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CreateAnnotationSheetPopupBehaviour : MonoBehaviour {
    public InputField Name;
    public Button ReturnButton;
    public Button SaveButton;

    void Start() {
    }

    void OnEnable() {
        Name.Select();
        Name.ActivateInputField();
    }

    void Update() {
        if (Input.GetKeyUp(KeyCode.Escape)) {
            // Escape is checked first, so if both keys are released in the same frame only the
            // return button is submitted.
            ExecuteEvents.Execute(ReturnButton.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
        }
        else if (Input.GetKeyUp(KeyCode.KeypadEnter) || Input.GetKeyUp(KeyCode.Return)) {
            ExecuteEvents.Execute(SaveButton.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
        }
    }
}
