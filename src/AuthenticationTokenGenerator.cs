public static class AuthenticationTokenGenerator {

    /// <summary>
    /// The Basic-auth token of a user id, keyed with the server secret.
    /// </summary>
    public static string Generate(string userid){
        return TokenGenerator.Generate(userid, Server.Secret);
    }

    /// <summary>
    /// The tester service keys the same id with the secret and the server salt, so a game token
    /// is not accepted there.
    /// </summary>
    public static string GenerateForTesterService(string userid){
        return TokenGenerator.Generate(userid, Server.Secret + Server.Salt);
    }
}
