/*
 * Level option button whose selection controller is assigned in code by the level controller's
 * Awake.
 */
using UnityEngine;

public class LevelButtonRedesignBehaviour : SelectOptionButtonBehaviour
{
	public void SetController(ISelectButtonController controller)
	{
		this.controller = controller;
	}
}
