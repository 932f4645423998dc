/*
 * Marks the annotations popup as shown while it is enabled, and scrolls its list back to the top
 * on each enable.
 */
using Melvotra;
using UnityEngine;
using UnityEngine.UI;

public class ChooseAnnotationsPopupBehavious : MonoBehaviour
{

    public bool IsOn;
    public ScrollRect Scroll;
    void Start ()
    {
		
	}
	
	private void OnEnable()
	{
	    IsOn = true;
	    if (Scroll != null)
	    {
	        Scroll.verticalNormalizedPosition = 1;
	    }
    }

    private void OnDisable()
    {
        IsOn = false;
    }

    
}
