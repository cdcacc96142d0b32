public static class AdsRewardTokenGenerator {

    /// <summary>
    /// Ties an ad reward claim to the user and the ad session, keyed with the user's salt.
    /// </summary>
    public static string Generate(string userId, string sessionId){
        return TokenGenerator.Generate(userId + sessionId, UserSaltGenerator.Generate(userId));
    }
}
