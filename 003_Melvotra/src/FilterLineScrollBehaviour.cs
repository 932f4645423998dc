/*
 * Binds the generic dynamic scroll list to filter line rows.
 */
using UnityEngine;

public class FilterLineScrollBehaviour : DynamicScrollBehaviour<FilterLineBehaviour, FilterLineData>
{
}
