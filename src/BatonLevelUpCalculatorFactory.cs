/*
 * Each call returns a new BatonLevelUpCalculatorImpl; nothing is cached or shared.
 */
using UnityEngine;

public static class BatonLevelUpCalculatorFactory {
	
	public static BatonLevelUpCalculator Get() {
		return new BatonLevelUpCalculatorImpl();
	}
	
}
