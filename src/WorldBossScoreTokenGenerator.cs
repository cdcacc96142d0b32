/// <summary>
/// Signs the user id followed by the score, keyed with serverSecret and salt concatenated.
/// </summary>
public static class WorldBossScoreTokenGenerator {
	
	public static string Generate(string userid, string serverSecret, string salt, int scorePlusDamage)
    {
		
		string temp = userid + scorePlusDamage;
		
		return TokenGenerator.Generate(temp, serverSecret + salt);
	}
}
