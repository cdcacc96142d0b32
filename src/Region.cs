/*
 * Region bit flags, one bit each, so regions combine, for example Destra|Festa = 3.
 */
using System;

[Flags]
public enum Region
{
	Destra = 0x0001,
	Festa = 0x0002,
	Heimlich = 0x0004,
	Glanzend = 0x0008,
	Maestos_Hall = 0x0010,
	Tomb = 0x0020,
	Side_Story = 0x0040
}
