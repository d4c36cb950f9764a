// Stand-in for Unity.Collections.NativeArray and UnityEngine.Experimental.Rendering's enums: a managed array view, and texture format names.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
	public struct NativeArray<T> : IEnumerable<T>, IDisposable where T : struct
	{
		readonly T[] data;
		// A view over an engine-owned array: writes go straight to it (used for texture data).
		internal NativeArray(T[] backing) { data = backing; }
		public int Length => data.Length;
		public T this[int index] { get => data[index]; set => data[index] = value; }
		public void Dispose() { }
		public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)data).GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => data.GetEnumerator();
	}
}

namespace UnityEngine.Experimental.Rendering
{
	[Flags] public enum TextureCreationFlags { None = 0, MipChain = 1, Crunch = 64 }

	public enum GraphicsFormat
	{
		None = 0, R8_SRGB = 1, R8G8_SRGB = 2, R8G8B8_SRGB = 3, R8G8B8A8_SRGB = 4, R8_UNorm = 5, R8G8_UNorm = 6, R8G8B8_UNorm = 7, R8G8B8A8_UNorm = 8,
		R16G16B16A16_SFloat = 48, R32G32B32A32_SFloat = 52, B8G8R8A8_SRGB = 57, B8G8R8A8_UNorm = 58,
	}
}
