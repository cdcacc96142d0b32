/*
 * Builds a region repository by naming every Region enum value from the RegionDetails.txt message
 * source, using the value's name as the key, and serves lookups from that dictionary.
 */
using System.Collections.Generic;
using UnityEngine;

public static class RegionDetailsRepositoryFactory {
	public const string filename = "RegionDetails.txt";

	public static RegionDetailsRepository Get() {
		MessageSource message = MessageSourceFactory.Get(filename);
		var regions = System.Enum.GetValues(typeof(Region)) as Region[];
		var result = new Dictionary<Region, RegionDetails>(regions.Length);
		foreach (var region in regions) {
			var d = new RegionDetails();
			d.region = region;
			d.name = message.GetMessage(region.ToString());
			result[region] = d;
		}
		return new RegionDetailsRepositoryImpl(result);
	}

	internal class RegionDetailsRepositoryImpl : RegionDetailsRepository {
		Dictionary<Region, RegionDetails> data;
		
		internal RegionDetailsRepositoryImpl(Dictionary<Region, RegionDetails> data) {
			this.data = data;
		}

		public RegionDetails FindByRegion(Region region) {
			// Every defined Region has an entry; a value outside the enum throws
			// KeyNotFoundException.
			return data[region];
		}
	}
}
