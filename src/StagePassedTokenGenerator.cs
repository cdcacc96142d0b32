public static class StagePassedTokenGenerator {

    // The feature user id can be null, and fugitives list can be null too. (no user's character as the friend, no fugitives caught)
    public static string Generate(string userid, string featuringUserId, string serverSecret, string salt, int combo, bool isCurrentStage, double extraExp = 0, double extraCoins = 0, int[] fugitives = null) {

        // Fields are appended with no separators, so different inputs can produce the same content
        // string.
        string content = userid;

        if (featuringUserId != null)
            content += featuringUserId;

        // Fractions are scaled by 10000, e.g. 0.15 gives "1500". Values of zero or below are left
        // out.
        if (extraExp > 0)
            content += (extraExp * 10000).ToString();

        if (extraCoins > 0)
            content += (extraCoins * 10000).ToString();

        // e.g. combo 5 appends "155".
        if (combo > 0)
            content += combo * 31;

        if (isCurrentStage)
            content += 13;

        // A null or empty list appends 24, so a catch list whose ids sum to 24 gives the same
        // content.
        if (fugitives == null || fugitives.Length == 0)
            content += 24;
        else {

            int sum = 0;
            for (int i = 0; i < fugitives.Length; i++) {

                sum += fugitives[i];
            }

            content += sum;
        }

        // Hashed with the secret first, then hashed again with the salt.
        string token = TokenGenerator.Generate(content, serverSecret);
        string finalToken = TokenGenerator.Generate(token, salt);

        return finalToken;
    }
}
