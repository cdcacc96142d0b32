/*
 * Board gravity contract: where a combined stone group lands, and which stones move when Fit
 * settles the board.
 */
using System.Collections.Generic;

internal interface GravityProcessor {
	StonePosition ProcessCombinePosition(StoneGroup stoneGroup);

	List<StoneMoved> Fit();
}
