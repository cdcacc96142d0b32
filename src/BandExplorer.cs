/*
 * Exposes read-only access to a PhantomKey, a Baton and at most one Character per
 * MusicalInstrument.
 */
using System.Collections.Generic;

public interface BandExplorer {

	PhantomKey PhantomKey {
		get;
	}

	Baton Baton {
		get;
	}

	Dictionary<MusicalInstrument, Character> Characters {
		get;
	}
}
