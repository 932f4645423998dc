using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds a single letter in LetterText.
/// </summary>
public class LetterBehaviour : MonoBehaviour
{
    public Text LetterText;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
