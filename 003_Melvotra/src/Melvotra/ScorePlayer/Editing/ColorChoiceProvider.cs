/*
 * Builds one toggle per configured color under a toggle group in Awake, replacing whatever
 * children the group had. It exposes the selected color and an event raised when a color toggle
 * turns on, with the first color as the starting choice.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Melvotra.ScorePlayer.Editing
{
    public class ColorChoiceProvider : MonoBehaviour
    {
        [SerializeField] private ToggleGroup _colorToggleGroup;
        [SerializeField] private Toggle _colorTogglePrefab;
        [SerializeField] private List<Color> _availableColors;

        [HideInInspector]
        public UnityEvent<Color> ColorChanged = new UnityEvent<Color>();
        public Color Color { get; private set; }

        private void Awake()
        {
            // Needs at least one configured color; an empty list throws here.
            Color = _availableColors[0];
            TransformUtils.DestroyChildren(_colorToggleGroup.transform, true);

            for (int i = 0; i < _availableColors.Count; i++)
            {
                var color = _availableColors[i];

                var colorToggle = Instantiate(_colorTogglePrefab, _colorToggleGroup.transform);
                // The first toggle is switched on before its listener is added, so no ColorChanged
                // is raised at startup.
                colorToggle.isOn = i == 0;
                colorToggle.group = _colorToggleGroup;
                // A per-iteration copy, so each lambda captures its own index rather than the loop
                // variable.
                int index = i;
                colorToggle.onValueChanged.AddListener(isOn => OnColorSelected(isOn, index));

                colorToggle.targetGraphic.color = color;
            }
        }


        private void OnColorSelected(bool isOn, int colorIndex)
        {
            // Changing the selection also fires the old toggle with false, so only the true call
            // updates Color, giving one event per choice.
            if (!isOn) return;

            Color = _availableColors[colorIndex];
            ColorChanged.Invoke(Color);
        }
    }
}
