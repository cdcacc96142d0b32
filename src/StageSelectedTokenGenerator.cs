/// <summary>
/// Signs the user id, the featuring friend's id if there is one, and the drop sum times 1000 added
/// numerically to expires. For example, a scaled sum of 250 with expires 100 appends "350".
/// </summary>
public static class StageSelectedTokenGenerator {

    public static string Generate(string userid, string salt, ExtraDrops extraDrops, FriendData featuring, long expires){

        int sum = (int)(Player.RoundPercent(extraDrops.Sum()) * 1000);

        string content = userid + (featuring != null ? featuring.userId : string.Empty) + (sum + expires);

        return TokenGenerator.Generate(content, salt);
    }
}
