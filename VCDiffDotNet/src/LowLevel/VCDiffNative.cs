using System;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security;


namespace VCDiffDotNet.LowLevel
{
	public class Encoder : IDisposable
	{
		// Our C++ wrapper
		private unsafe VCDiffWrapper* vcdiffWrapper;

		/// <summary>
		/// Creates a fresh native wrapper on each call, freeing the one before, and applies the
		/// encoding flags before the dictionary is loaded. The result is whatever the native encoder
		/// reports as started.
		/// </summary>
		public unsafe bool InitEncoder(byte[] source, bool checksum, bool interleaved, bool json, bool target_matches)
		{
			VCDiffWrapper.Delete(vcdiffWrapper);
			vcdiffWrapper = VCDiffWrapper.Create();
			vcdiffWrapper->SetEncodingParams(checksum, interleaved, json, target_matches);

			// The source is copied to unmanaged memory only for the duration of the native call
			// and is freed straight after, so the wrapper must keep its own copy if it needs the
			// dictionary later.
			IntPtr unmanagedPointer = Marshal.AllocHGlobal(source.Length);

			try
			{
				Marshal.Copy(source, 0, unmanagedPointer, source.Length);
				vcdiffWrapper->InitEncoder((sbyte*)unmanagedPointer.ToPointer(), (ulong)(source.Length));

			}
			finally
			{
				Marshal.FreeHGlobal(unmanagedPointer);
			}

			return (vcdiffWrapper->encoder_started());
		}

		public Encoder()
		{
		}

		~Encoder()
		{
			Dispose(false);
		}

		[HandleProcessCorruptedStateExceptions]
		// Protected implementation of Dispose pattern.
		protected virtual unsafe void Dispose(bool disposing)
		{
			// The native wrapper is freed by Dispose and by the finalizer alike.
			VCDiffWrapper.Delete(vcdiffWrapper);
			if (!disposing)
			{
				return;
			}

			// Only an explicit Dispose clears the pointer. The finalizer path returns early, as
			// the object is not used again.
			vcdiffWrapper = null;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);

		}
	}

	public class Decoder : IDisposable
	{
		// Our C++ wrapper
		private unsafe VCDiffWrapper* vcdiffWrapper;

		public unsafe void InitDecoder(byte[] source, bool allow_vcd_target, int max_target_file_size, int max_target_window_size)
		{
			VCDiffWrapper.Delete(vcdiffWrapper);
			vcdiffWrapper = VCDiffWrapper.Create();
			vcdiffWrapper->SetAllowVcdTarget(allow_vcd_target);
			// The int limits are widened to ulong for the native setters.
			vcdiffWrapper->SetMaxTargetFileSize((ulong)max_target_file_size);
			vcdiffWrapper->SetMaxTargetWindowSize((ulong) max_target_window_size);

			IntPtr unmanagedPointer = Marshal.AllocHGlobal(source.Length);

			try
			{
				Marshal.Copy(source, 0, unmanagedPointer, source.Length);
				vcdiffWrapper->InitDecoder((sbyte*)unmanagedPointer.ToPointer(), (ulong)(source.Length));

			}
			finally
			{
				Marshal.FreeHGlobal(unmanagedPointer);
			}

			// This runs only after the dictionary has been passed in.
			vcdiffWrapper->InitTargetHash();
		}

		/// <summary>
		/// InitDecoder must run first, or the wrapper pointer is still null.
		/// </summary>
		public unsafe void StartDecoding()
		{
			vcdiffWrapper->StartDecoding();
		}

		public unsafe bool FinishDecoding()
		{
			return vcdiffWrapper->FinishDecoding();
		}

		public Decoder()
		{
		}

		~Decoder()
		{
			Dispose(false);
		}

		[HandleProcessCorruptedStateExceptions]
		// Protected implementation of Dispose pattern.
		protected virtual unsafe void Dispose(bool disposing)
		{
			// The native wrapper is freed by Dispose and by the finalizer alike.
			VCDiffWrapper.Delete(vcdiffWrapper);
			if (!disposing)
			{
				return;
			}

			vcdiffWrapper = null;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);

		}
	}

	internal sealed class Tools
	{
		/// <summary>
		/// Takes ownership of buff. It copies size bytes into a managed array and then deletes the
		/// native buffer, so the caller must not touch buff afterwards.
		/// </summary>
		public static unsafe byte[] Convert(sbyte * buff, ulong size)
		{
			byte[] bytes;
			// Size is narrowed to int, so only values up to 2147483647 convert as intended.
			int asize = (int)size;
			bytes = new byte[asize];
			IntPtr pBytes = new IntPtr(buff);
			Marshal.Copy(pBytes, bytes, 0, asize);
			Interop.Delete(buff);

			return bytes;
		}
	}
}
