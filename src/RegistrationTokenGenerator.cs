/// <summary>
/// Passes the registration key to TokenGenerator, with Server.Salt, zone and UTC offset
/// concatenated as the salt.
/// </summary>
public static class RegistrationTokenGenerator {

    public static string Generate(string registrationKey, string zone, int utcOffset){
        string clientSalt = Server.Salt + zone + utcOffset;
        string token = TokenGenerator.Generate(registrationKey, clientSalt);

        return token;
    }
}
