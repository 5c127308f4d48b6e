/*
 * Holds tunable options for encoding and decoding in Setting, with defaults set in its
 * constructor. VCDiff keeps one Setting, uses its BufferSize to bound each stream read, and writes
 * output byte arrays whole.
 */
using System;
using System.IO;

namespace VCDiffDotNet
{
	public class Setting
	{
		/// <summary>
		/// 67108864 is 64 MiB, which fits in an int, so the casts in the constructor keep the value
		/// unchanged.
		/// </summary>
		static ulong kDefaultMaxTargetSize = 67108864ul;

		private int buffer_size;
		private bool allow_vcd_target;
		private bool checksum;
		private bool interleaved;
		private bool json;
		private bool target_matches;
		private int max_target_file_size;
		private int max_target_window_size;

		public Setting()
		{
			// 1048576 bytes (1 MiB) is the largest count a single ReadInput call asks the stream
			// for.
			buffer_size = 1048576;
			allow_vcd_target = true;
			checksum = false;
			interleaved = false;
			json = false;
			target_matches = false;
			max_target_file_size = (int)kDefaultMaxTargetSize;
			max_target_window_size = (int)kDefaultMaxTargetSize;
		}

		public int BufferSize
		{
			set { buffer_size = value; }
			get{ return buffer_size; }
		}

		public bool AllowVcdTarget
		{
			set { allow_vcd_target = value; }
			get{ return allow_vcd_target; }
		}

		public bool Checksum
		{
			set { checksum = value; }
			get { return checksum; }
		}

		public bool Interleaved
		{
			set { interleaved = value; }
			get { return interleaved; }
		}

		public bool Json
		{
			set { json = value; }
			get { return json; }
		}

		public bool TargetMatches
		{
			set { target_matches = value; }
			get { return target_matches; }
		}

		public int MaxTargetFileSize
		{
			set { max_target_file_size = value; }
			get { return max_target_file_size; }
		}

		public int MaxTargetWindowSize
		{
			set { max_target_window_size = value; }
			get { return max_target_window_size; }
		}

	}

	public class VCDiff : IDisposable
	{

		Setting setting;

		/// <summary>
		/// The Setting is kept by reference, so later changes to it affect reads made afterwards.
		/// </summary>
		public VCDiff(Setting setting)
		{
			this.setting = setting;
		}

		public VCDiff()
		{
			this.setting = new Setting();
		}

		~VCDiff()
		{
		}

		/// <summary>
		/// Writes the whole array in one call and always returns true; a stream failure surfaces as
		/// an exception instead.
		/// </summary>
		private bool WriteOutput(Stream stream, byte[] bytes)
		{
			stream.Write(bytes, 0, bytes.Length);
			return true;
		}

		/// <summary>
		/// Asks for up to BufferSize bytes, so inBuff must be at least that long; the count stored
		/// through bytes_read is 0 at end of stream, and the result is always true.
		/// </summary>
		private unsafe bool ReadInput(Stream targetStream, byte[] inBuff, ulong* bytes_read)
		{
			*bytes_read = (ulong)targetStream.Read(inBuff, 0, setting.BufferSize);
			return true;
		}

		// Protected implementation of Dispose pattern.
		protected virtual void Dispose(bool disposing)
		{
			if(!disposing)
			{
				return;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
