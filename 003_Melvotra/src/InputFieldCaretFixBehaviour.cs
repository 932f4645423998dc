/*
 * Two frames after being enabled, moves the input field's caret child directly before the
 * placeholder in sibling order, so it is drawn just beneath it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(InputField))]
public class InputFieldCaretFixBehaviour : MonoBehaviour
{
    private void OnEnable()
    {
        StartCoroutine(FixCoroutine());
    }

    private System.Collections.IEnumerator FixCoroutine()
    {
        yield return null;
        yield return null;

        var inputField = GetComponent<InputField>();
        var caretTransform = inputField.transform.Find(inputField.gameObject.name + " Input Caret");
        var placeholderIndex = inputField.placeholder.transform.GetSiblingIndex();
        if (caretTransform != null)
        {
            // A caret sitting earlier shifts the placeholder down one once moved: caret at 0 and
            // placeholder at 2 put the caret at 1, right before it.
            if (caretTransform.transform.GetSiblingIndex() < placeholderIndex)
            {
                placeholderIndex--;
            }
            caretTransform.transform.SetSiblingIndex(placeholderIndex);
        }
    }
}
