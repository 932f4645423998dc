/*
 * Colours the sibling Text once at Start: white when IsOn is set, otherwise DisabledColor.
 * Changing IsOn later has no effect, because nothing else calls these methods.
 */
using UnityEngine;

public class TextToggleElementBehaviour : MonoBehaviour
{
    public Color DisabledColor = new Color(170/255f, 175/255f, 182/255f);
    public bool IsOn;
	
	void Start () {
        if (IsOn)
            OnToggleEnabled();
        else
            OnToggleDisabled();
	
	}

    // Update is called once per frame
    void Update()
    {

    }

    void OnToggleEnabled()
    {
        GetComponent<UnityEngine.UI.Text>().color = Color.white;
    }

    void OnToggleDisabled()
    {
        GetComponent<UnityEngine.UI.Text>().color = DisabledColor;
    }
}
