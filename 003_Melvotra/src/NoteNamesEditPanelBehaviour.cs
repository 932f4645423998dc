/*
 * Settings panel for note names. Each slider's value-changed handler only updates its label. Each
 * end-slide handler stores the value in a static field, saves it to PlayerPrefs and refreshes
 * every NoteNameBehaviour in the scene. The statics are shared by all panel instances.
 * ProcessNoteNamesForThisPage updates one page's note names and, in scaling mode 1, evens out
 * their scales.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.UI;

public class NoteNamesEditPanelBehaviour : MonoBehaviour
{

	public TMP_Text ButtonLabel;

	public Slider VerticalPosSlider;
	public TMP_Text VerticalPosLabel;

	public Slider MaxScaleSlider;
	public TMP_Text MaxScaleLabel;

	public Slider FontMaxScaleSlider;
	public TMP_Text FontMaxScaleLabel;

	public Slider TransparencySlider;
	public TMP_Text TransparencyLabel;

	public Slider FontTransparencySlider;
	public TMP_Text FontTransparencyLabel;

	public Slider FontSlider;
	public TMP_Text FontLabel;

	public TMP_Text ColorModeLabel;

	public static bool UseBold = true;
	public static float VerticalPosInMeasure = 0;
	public static float MaxScale = 1;
	public static float FontMaxScale = 1;
	public static float Transparency = 1;
	public static float FontTransparency = 1;
	public static int ScalingMode = 0;
	public static float FontScale = 1;
	public static int ColorMode = 0;

	public void OnVerticalPosValueChanged()
	{
		VerticalPosLabel.text = Mathf.RoundToInt(VerticalPosSlider.value).ToString();
	}

	public void OnVerticalPosEndSlide()
	{
		// Slider units are hundredths: a value of 25 gives 0.25, while the rounded 25 is what gets
		// saved.
		VerticalPosInMeasure = VerticalPosSlider.value / 100f;
		PlayerPrefs.SetInt("NoteNameVerticalPos", Mathf.RoundToInt(VerticalPosSlider.value));
		PlayerPrefs.Save();

		UpdateAllNoteNames();
	}

	public void ProcessNoteNamesForThisPage(List<NoteNameBehaviour> noteNames)
	{
		// An empty page returns here, which also guards the read of index 0 below.
		if (noteNames.Count < 1) return;


		// Starts at index 0, so every note name is updated here and rescaled below.
		for (int i = 0; i < noteNames.Count; ++i)
		{
			noteNames[i].UpdateMyself();
		}

		// Modes other than 0 and 1 leave the scales as UpdateMyself set them.
		if (ScalingMode == 0)
		{
			// Ignore scaling
		}
		else if (ScalingMode == 1)
		{
			// Find min scale of this page.
			float minScale = noteNames[0].GetScale();
			for (int i = 1; i < noteNames.Count; ++i)
			{
				if (noteNames[i].GetScale() < minScale) minScale = noteNames[i].GetScale();
			}

			// Figure out the new max scale.
			float multiplier = 1.325f;
			// Caps the page at its smallest scale times 1.325 or at MaxScale, whichever is lower.
			// E.g. scales 0.8 and 1.2 with MaxScale 1.5 give newScale = min(1.5, 1.06) = 1.06, so
			// 0.8 is set to minScale 0.8 and 1.2 is set to 1.06.
			float newScale = Mathf.Min(MaxScale, minScale * multiplier);

			// If the new max scale is less than or equal to one of the scales of the note names, then shrink it.
			for (int i = 0; i < noteNames.Count; ++i)
			{
				if (noteNames[i].GetScale() < newScale)
				{
					// Use the height of the smaller note name (unscaled) instead of the height of the larger note name.
					noteNames[i].SetScale(minScale, false);
				}
				else
				{
					noteNames[i].SetScale(newScale, false);
				}
			}
		}
	}

	private void UpdateBoldButton()
	{
		ButtonLabel.text = UseBold ? "Bold" : "Light";
	}

	public void OnBoldButtonClick()
	{
		// Unlike the slider settings, the bold choice is not written to PlayerPrefs here.
		UseBold = !UseBold;
		UpdateBoldButton();

		NoteNameBehaviour[] noteNames = FindObjectsOfType<NoteNameBehaviour>();
		for (int i = 0; i < noteNames.Length; ++i)
		{
			noteNames[i].UpdateMyself();
		}
	}

	private void Awake()
	{
		UpdateBoldButton();
	}

	public void SetColorMode(int colorMode)
	{
		ColorMode = colorMode;
		PlayerPrefs.SetInt("NoteNameColorMode", ColorMode);
		PlayerPrefs.Save();

		UpdateColorModeVisuals();
		UpdateAllNoteNames();
	}

	private void UpdateAllNoteNames()
	{
		// FindObjectsOfType returns only active note names, so inactive ones are not refreshed.
		NoteNameBehaviour[] noteNames = FindObjectsOfType<NoteNameBehaviour>();
		for (int i = 0; i < noteNames.Length; ++i)
		{
			noteNames[i].UpdateMyself();
		}
	}

	private void UpdateColorModeVisuals()
	{
		// Values other than 0, 1 and 2 leave the label unchanged.
		switch (ColorMode)
		{
			case 0:
				ColorModeLabel.text = "pink-pink";
				break;
			case 1:
				ColorModeLabel.text = "grey-grey";
				break;
			case 2:
				ColorModeLabel.text = "black-grey";
				break;
		}
	}

	public void OnFontSliderValueChanged()
	{
		// Shows the value as a percentage with two decimals, e.g. 0.4567 * 10000 = 4567, then /
		// 100 = 45.67.
		FontLabel.text = (Mathf.RoundToInt(FontSlider.value * 10000f) / 100f).ToString();
	}

	public void OnFontEndSlide()
	{
		// The value is stored only when sliding ends, so note names are rebuilt once per drag
		// rather than on each step.
		FontScale = FontSlider.value;
		PlayerPrefs.SetFloat("NoteNameFont", FontScale);
		PlayerPrefs.Save();

		UpdateAllNoteNames();
	}

	public void OnTransparencySliderValueChanged()
	{
		TransparencyLabel.text = (Mathf.RoundToInt(TransparencySlider.value * 10000f) / 100f).ToString();
	}

	public void OnTransparencyEndSlide()
	{
		Transparency = TransparencySlider.value;
		PlayerPrefs.SetFloat("NoteNameTransparency", Transparency);
		PlayerPrefs.Save();

		UpdateAllNoteNames();
	}

	public void OnFontTransparencySliderValueChanged()
	{
		FontTransparencyLabel.text = (Mathf.RoundToInt(FontTransparencySlider.value * 10000f) / 100f).ToString();
	}

	public void OnFontTransparencyEndSlide()
	{
		FontTransparency = FontTransparencySlider.value;
		PlayerPrefs.SetFloat("NoteNameFontTransparency", FontTransparency);
		PlayerPrefs.Save();

		UpdateAllNoteNames();
	}

	public void OnMaxScaleSliderValueChanged()
	{
		MaxScaleLabel.text = (Mathf.RoundToInt(MaxScaleSlider.value * 10000f) / 100f).ToString();
	}

	public void OnMaxScaleEndSlide()
	{
		MaxScale = MaxScaleSlider.value;
		PlayerPrefs.SetFloat("NoteNameMaxScale", MaxScale);
		PlayerPrefs.Save();

		UpdateAllNoteNames();
	}

	public void OnFontMaxScaleSliderValueChanged()
	{
		FontMaxScaleLabel.text = (Mathf.RoundToInt(FontMaxScaleSlider.value * 10000f) / 100f).ToString();
	}

	public void OnFontMaxScaleEndSlide()
	{
		FontMaxScale = FontMaxScaleSlider.value;
		PlayerPrefs.SetFloat("NoteNameFontMaxScale", FontMaxScale);
		PlayerPrefs.Save();

		UpdateAllNoteNames();
	}
}
