/*
 * Instrument slot bit flags with no zero member, so a default value matches no member.
 */
using System;

[Flags]
public enum MusicalInstrument
{
	String        = 0x0001,
	Keyboard      = 0x0002,
	Wind          = 0x0004,
	Percussion    = 0x0008,
	Mystery       = 0x0010
}
