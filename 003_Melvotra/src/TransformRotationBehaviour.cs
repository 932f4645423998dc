/*
 * Spins the object about its z axis by MySpeed degrees per second, independent of frame rate.
 */
using UnityEngine;
public class TransformRotationBehaviour : MonoBehaviour
{
	public float MySpeed = -125;

	void Update()
	{
		float angle = transform.rotation.eulerAngles.z + MySpeed * Time.deltaTime;
		transform.rotation = Quaternion.Euler(0f, 0f, angle);
	}
}
