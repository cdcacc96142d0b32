/// <summary>
/// Derives a per-user value by passing the user id to TokenGenerator with Server.Salt.
/// </summary>
public static class UserSaltGenerator {
	
	public static string Generate(string userid){
		return TokenGenerator.Generate(userid, Server.Salt);
	}
}
