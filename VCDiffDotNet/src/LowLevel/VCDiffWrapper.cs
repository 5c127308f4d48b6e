using System;
using System.Runtime.InteropServices;

namespace VCDiffDotNet.LowLevel
{
	/// <summary>
	/// Our C++ wrapper, written in C#: the encoder and decoder state that Encoder and Decoder hold
	/// by pointer. It lives in unmanaged memory (Create), and so do its copies of the dictionaries.
	/// </summary>
	public unsafe struct VCDiffWrapper
	{
		private bool checksum;
		private bool interleaved;
		private bool json;
		private bool target_matches;
		private bool allow_vcd_target;
		private ulong max_target_file_size;
		private ulong max_target_window_size;
		private sbyte* dictionary;
		private ulong dictionary_size;
		private sbyte* decoder_dictionary;
		private bool target_hash_ready;
		private bool decoding;

		/// <summary>
		/// A new, zeroed wrapper in unmanaged memory; VCDiffWrapper.Delete frees it.
		/// </summary>
		public static VCDiffWrapper* Create()
		{
			var wrapper = (VCDiffWrapper*)Marshal.AllocHGlobal(sizeof(VCDiffWrapper));
			*wrapper = default(VCDiffWrapper);
			return wrapper;
		}

		public void SetEncodingParams(bool checksum, bool interleaved, bool json, bool target_matches)
		{
			this.checksum = checksum;
			this.interleaved = interleaved;
			this.json = json;
			this.target_matches = target_matches;
		}

		/// <summary>
		/// Frees a wrapper from Create together with its dictionary copies; null is ignored.
		/// </summary>
		public static void Delete(VCDiffWrapper* wrapper)
		{
			if (wrapper == null) return;
			Interop.Delete(wrapper->dictionary);
			Interop.Delete(wrapper->decoder_dictionary);
			Interop.Delete(wrapper);
		}

		/// <summary>
		/// Keeps its own copy of the dictionary, since the caller frees its buffer right after.
		/// </summary>
		public void InitEncoder(sbyte* dictionary, ulong size)
		{
			this.dictionary = copy(dictionary, size);
			dictionary_size = size;
		}

		/// <summary>
		/// The decoder's dictionary, copied as InitEncoder copies the encoder's.
		/// </summary>
		public void InitDecoder(sbyte* dictionary, ulong size)
		{
			decoder_dictionary = copy(dictionary, size);
		}

		private static sbyte* copy(sbyte* source, ulong size)
		{
			var copy = (sbyte*)Marshal.AllocHGlobal((IntPtr)(long)Math.Max(size, 1));
			Buffer.MemoryCopy(source, copy, size, size);
			return copy;
		}

		/// <summary>
		/// Whether an encoder has started on a dictionary.
		/// </summary>
		public bool encoder_started()
		{
			return dictionary != null;
		}

		public void SetAllowVcdTarget(bool allow_vcd_target)
		{
			this.allow_vcd_target = allow_vcd_target;
		}

		public void SetMaxTargetFileSize(ulong max_target_file_size)
		{
			this.max_target_file_size = max_target_file_size;
		}

		public void SetMaxTargetWindowSize(ulong max_target_window_size)
		{
			this.max_target_window_size = max_target_window_size;
		}

		/// <summary>
		/// Readies the decoder's target over the dictionary InitDecoder gave; decoding starts only
		/// after it.
		/// </summary>
		public void InitTargetHash()
		{
			target_hash_ready = decoder_dictionary != null;
		}

		public void StartDecoding()
		{
			decoding = target_hash_ready;
		}

		/// <summary>
		/// True when decoding was started and nothing is left pending; false when there is nothing
		/// to finish, because decoding never started or has already finished.
		/// </summary>
		public bool FinishDecoding()
		{
			var finished = decoding;
			decoding = false;
			return finished;
		}
	}

	public static class Interop
	{
		/// <summary>
		/// Frees memory that the wrapper allocated.
		/// </summary>
		public static unsafe void Delete(void* memory)
		{
			Marshal.FreeHGlobal((IntPtr)memory);
		}
	}
}
