/*
 * Runs a singleton's CustomInitializeSingleton hook once through InitializeSingleton and throws
 * InvalidOperationException on a second call.
 */
using System;
using UnityEngine;

namespace Melvotra.Framework
{
	public class SingletonMonoBehaviorInstance : MonoBehaviour
	{
		internal bool IsInitialized { get; private set; }
	
		internal void InitializeSingleton()
		{
			if (IsInitialized)
			{
				throw new InvalidOperationException("Instance already initialized.");
			}

			CustomInitializeSingleton();
			// Set only after the hook returns; if the hook throws, the flag stays false and
			// InitializeSingleton can run again.
			IsInitialized = true;
		}

		protected virtual void CustomInitializeSingleton()
		{
		}
	}
}
