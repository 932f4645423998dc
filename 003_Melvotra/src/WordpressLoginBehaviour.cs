/*
 * Declares WordpressLoginBehaviour as a MonoBehaviour with no members, so attaching it adds no
 * behaviour.
 */
using UnityEngine;
using UnityEngine.Networking;
using Melvotra.Utils;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class WordpressLoginBehaviour : MonoBehaviour
{
}
