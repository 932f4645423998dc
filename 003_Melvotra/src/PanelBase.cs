/*
 * Base for screen panels. It tracks whether the panel is open through OnOpened and OnClosed, so
 * overrides have to call the base to keep IsOpened correct. It exposes the serialized animator.
 * SwapPanel replaces this panel with another through the shared screen manager.
 */
using System;
using UnityEngine;

[Serializable]
public class PanelBase : MonoBehaviour
{
	public bool IsAlwaysActive;

	public bool IsOpened { get; private set; }

	[SerializeField]
	private Animator animator;

	public Animator GetAnimator()
	{
		return animator;
	}

	public virtual void OnOpened()
	{
		IsOpened = true;
	}

	public virtual void OnClosed()
	{
		IsOpened = false;
	}

	public virtual void OnFocusedOut()
	{

	}

	public virtual void OnFocusedIn()
	{

	}

	public void UpdateLayout()
	{
		UpdateLayout(false);
	}

	public virtual void UpdateLayout(bool hasResolutionChanged, bool hasOrientationChanged = false)
	{

	}

	public void SwapPanel(PanelBase panel)
	{
		SwapPanel(panel, false);
	}

	public void SwapPanel(PanelBase panel, bool doSetBlur)
	{
		// Closes this panel before opening the next one.
		BasicObjects.Instance.ScreenManager.ClosePanel(this);
		BasicObjects.Instance.ScreenManager.OpenPanel(panel, false, doSetBlur);
	}
}
