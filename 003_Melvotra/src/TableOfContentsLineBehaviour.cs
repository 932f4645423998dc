/*
 * One clickable table-of-contents row that holds an entry name and a measure id. Clicks go back to
 * its owning table, and selection switches the text colour between the pink highlight and the
 * colour captured in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class TableOfContentsLineBehaviour : MonoBehaviour 
{

	public TableOfContentsBehaviour TableOfContents;

	public Text NameText;

	public string Name = "";
	public int MeasureId = -1;

	Color DefaultTextColor;
    private void Awake()
    {
		DefaultTextColor = NameText.color;
	}


    public void Set(TableOfContentsBehaviour toc, string n, int mid)
	{
		TableOfContents = toc;
		Name = n;
		MeasureId = mid;
		NameText.text = Name;
	}

	public void OnClick()
    {
		TableOfContents.OnLineClick(this);

	}

	public void SetSelected(bool isSelected)
    {
		NameText.color = isSelected ? SETTINGS.MelvotraPink : DefaultTextColor;
    }

	// Update is called once per frame
	void Update () {
	
	}
}
