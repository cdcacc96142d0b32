// Stand-in for CodeStage Anti-Cheat Toolkit's SpeedHackDetector (plain stand-in: the clock here is never tampered
// with, so detection never fires).
using System;

namespace CodeStage.AntiCheat.Detectors
{
	public class SpeedHackDetector
	{
		public static void StartDetection(Action callback)
		{
		}
	}
}
