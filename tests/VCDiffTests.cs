/*
 * Checks the VCDiff encoder and decoder wrappers against a fixed ASCII dictionary, using Setting
 * values for their options.
 */
using VCDiffDotNet;
using VCDiffDotNet.LowLevel;
using Xunit;

namespace Tests
{
	public class VCDiffTests
	{
		private static readonly byte[] Dictionary = System.Text.Encoding.ASCII.GetBytes("The quick brown fox jumps over the lazy dog.");

		[Fact]
		public void Encoder_InitEncoder_OnADictionary_ReturnsTrue()
		{
			var setting = new Setting { Checksum = true, TargetMatches = true };
			using (var encoder = new Encoder())
				Assert.True(encoder.InitEncoder(Dictionary, setting.Checksum, setting.Interleaved, setting.Json, setting.TargetMatches));
		}

		[Fact]
		public void Decoder_FinishDecoding_TrueOnlyOnceAfterStartDecoding()
		{
			var setting = new Setting();
			using (var decoder = new Decoder())
			{
				decoder.InitDecoder(Dictionary, setting.AllowVcdTarget, setting.MaxTargetFileSize, setting.MaxTargetWindowSize);
				// FinishDecoding returns false before StartDecoding, true once after it, then
				// false again.
				Assert.False(decoder.FinishDecoding());
				decoder.StartDecoding();
				Assert.True(decoder.FinishDecoding());
				Assert.False(decoder.FinishDecoding());
			}
		}
	}
}
