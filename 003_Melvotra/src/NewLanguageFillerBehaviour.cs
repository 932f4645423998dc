/*
 * Unity component with no members; attaching it adds no behaviour of its own.
 */
using TMPro;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.UI;



public class NewLanguageFillerBehaviour : MonoBehaviour
{


}
