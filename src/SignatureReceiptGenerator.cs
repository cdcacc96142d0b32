/// <summary>
/// Builds a token from the transaction id plus platform transaction id, keyed by
/// UserSaltGenerator's value derived from the user id.
/// </summary>
public static class SignatureReceiptGenerator {

    public static string Generate(string transactionId, string userId, string platformTransactionId)
    {
        string userIdMD5 = UserSaltGenerator.Generate(userId);
        return TokenGenerator.Generate(transactionId + platformTransactionId, userIdMD5);
    }
}
