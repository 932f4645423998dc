/*
 * A panel that raises inspector-assigned events when it opens, closes or lays itself out, and
 * keeps an optional OrientationScaleBehaviour in step with orientation changes. OnOpened forces a
 * layout pass with both change flags set, so the scaler is updated before onOpened fires.
 */
using UnityEngine;
using UnityEngine.Events;

public class TriggerPanelBase : PanelBase
{
  public       OrientationScaleBehaviour Scaler;
  public       UnityEvent                onOpened;
  public       UnityEvent                onClosed;
        public UnityEvent                onResolutionChanged;
  // -----------------------------------------------------------------------------------------------------------------
  public override void UpdateLayout(bool hasResolutionChanged,
    bool hasOrientationChanged = false)
  {
    base.UpdateLayout(hasResolutionChanged, hasOrientationChanged);

    if (Scaler != null && hasOrientationChanged)
    {
      Scaler.UpdateOrientation();
    }

    // Fires on every layout pass, whatever the flags.
    onResolutionChanged?.Invoke();
  }
  // -----------------------------------------------------------------------------------------------------------------
  public override void OnOpened()
  {
    base.OnOpened();
    UpdateLayout(true, true);

    onOpened?.Invoke();
  }
  // -----------------------------------------------------------------------------------------------------------------
  public override void OnClosed()
  {
    base.OnClosed();

    onClosed?.Invoke();
  }
  // -----------------------------------------------------------------------------------------------------------------
}
