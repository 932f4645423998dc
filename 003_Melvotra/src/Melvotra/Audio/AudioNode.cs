/*
 * Owns a NodeHandle and disposes it in Dispose; subclasses can override Dispose to add their own
 * cleanup.
 */
using System;
using Cysharp.Threading.Tasks;
using Cysharp.Threading.Tasks.Linq;

namespace Melvotra.Audio
{
	public class AudioNode : IDisposable
	{
		protected readonly NodeHandle Handle;

		public AudioNode(NodeHandle handle)
		{
			Handle = handle;
		}

		public virtual void Dispose()
		{
			Handle.Dispose();
		}
	}
}
