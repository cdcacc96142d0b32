/*
 * Maps the four instrument stone types to MusicalInstrument through a lazily created singleton
 * component. Convert throws ArgumentException for any other type, such as Recover, so callers
 * check CanConvert first.
 */
using UnityEngine;
using System.Collections.Generic;

public class StoneTypeConverter : BaseMonoBehaviour {
	
	private static StoneTypeConverter instance;
	
	public static StoneTypeConverter Instance {
		get {
			if(instance == null) {
				
				GameObject newObj = new GameObject("StoneTypeConverter");
				// Created on first access on a new GameObject; OnDestroy clears the field so the
				// next access builds a fresh one.
				instance = newObj.AddComponent<StoneTypeConverter>();
			}
			return instance;
		}
	}
	
	private Dictionary<StoneType, MusicalInstrument> typeMapper;

    public StoneTypeConverter()
    {
		
		// Built in the constructor, so the table is ready as soon as AddComponent returns.
		Dictionary<StoneType, MusicalInstrument> dict = new Dictionary<StoneType, MusicalInstrument>();
        dict.Add(StoneType.Keyboard, MusicalInstrument.Keyboard);
		dict.Add(StoneType.Percussion, MusicalInstrument.Percussion);
		dict.Add(StoneType.String, MusicalInstrument.String);
		dict.Add(StoneType.Wind, MusicalInstrument.Wind);
		typeMapper = dict;
	}
	
	private void OnDestroy() {
		
		instance = null;
	}
	
	public static bool CanConvert(StoneType stoneType) {
		
		return Instance.typeMapper.ContainsKey(stoneType);
	}
	
	public static MusicalInstrument Convert(StoneType stoneType) {
		
		if(!CanConvert(stoneType))
			throw new System.ArgumentException("Cannot convert this type: " + stoneType);
		
		return Instance.typeMapper[stoneType];
	}
}
