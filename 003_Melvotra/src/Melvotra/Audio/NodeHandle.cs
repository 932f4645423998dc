using System;
using System.Runtime.InteropServices;

namespace Melvotra.Audio
{
	/// <summary>
	/// Owns one native audio node. The native Create functions return it and every other native call
	/// takes it; releasing it (Dispose or finalization) destroys the node exactly once.
	/// </summary>
	public abstract class NodeHandle : SafeHandle
	{
		/// <summary>
		/// The marshaller creates the handle empty and stores the native pointer in it afterwards.
		/// </summary>
		protected NodeHandle() : base(IntPtr.Zero, true)
		{
		}

		public override bool IsInvalid => handle == IntPtr.Zero;

		/// <summary>
		/// Each node type frees its native object with its own Destroy entry point.
		/// </summary>
		protected abstract void Destroy();

		protected override bool ReleaseHandle()
		{
			Destroy();
			return true;
		}
	}
}
