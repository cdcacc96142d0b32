/*
 * Bit flags for music genres that combine with OR, for example Rock|Jazz = 3, while None (zero)
 * means no genre.
 */
using System;

[Flags]
public enum Genre
{
	None    = 0x0000,
	Rock    = 0x0001,
	Jazz    = 0x0002,
	Classic = 0x0004,
	Country = 0x0008
}
