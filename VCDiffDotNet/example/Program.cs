// VCDiffDotNet's short example: example <dictionary-file>
using System;
using System.IO;
using VCDiffDotNet;
using VCDiffDotNet.LowLevel;

var dictionary = File.ReadAllBytes(args[0]);
var setting = new Setting();

// Only prints what InitEncoder returns; the encoder is disposed at the end of this statement.
using (var encoder = new Encoder())
	Console.WriteLine("InitEncoder: " + encoder.InitEncoder(dictionary, setting.Checksum, setting.Interleaved, setting.Json, setting.TargetMatches));

using (var decoder = new Decoder())
{
	decoder.InitDecoder(dictionary, setting.AllowVcdTarget, setting.MaxTargetFileSize, setting.MaxTargetWindowSize);
	decoder.StartDecoding();
	Console.WriteLine("FinishDecoding: " + decoder.FinishDecoding());
	// Calls FinishDecoding again on a decoder that has already finished, and prints what it
	// returns then.
	Console.WriteLine("FinishDecoding again: " + decoder.FinishDecoding());
}
