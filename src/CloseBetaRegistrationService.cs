/*
 * Posts a registration code, with a salted MD5 digest of it, to the configured endpoint and
 * reports back through the callback. The callback gets a message built from the server's error
 * code, or null for success.
 */
using System;
using UnityEngine;
using SimpleJSON;
using System.Text;
using System.Security.Cryptography;

public class CloseBetaRegistrationService: Singleton<CloseBetaRegistrationService>
{
	public string endpoint;
  public int timeout = 10;

	public void Register(string registerCode, System.Action<string> callback){
    WWWForm form = new WWWForm();
    form.AddField("register_code", registerCode);
    // The digest is lowercase hex of MD5 over Server.Salt followed by the code, built by
    // ComputeHash.
    form.AddField("hash", ComputeHash(registerCode, Server.Salt));

    RequestExecutor.Execute(endpoint, (error, text, bytes) => {
      if (string.IsNullOrEmpty(error)){
        var json = JSON.Parse(text);
        if (json["error"] != null){
          // The server's error string must name an ErrorCode member for EnumHelper.Parse to map it
          // to a message.
          var errorCode = EnumHelper.Parse<ErrorCode>((string)json["error"]);
          callback((string) Errors.FromErrorCode(errorCode));
        }else{
          callback(null);  
        }
      }else{
        // A request error also passes null, the same value a success passes.
        callback(null);
      }
    }, timeout, form);
  }

  public static string ComputeHash(string registerCode, string salt){
    using (var md5Hash = MD5.Create() ) {
      byte[] computedHash = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(salt + registerCode));
      // BitConverter gives "AB-CD-..." for the 16 digest bytes; dropping dashes and lowering
      // yields 32 hex characters.
      return BitConverter.ToString(computedHash).Replace("-", string.Empty).ToLower();
    }
  }

}
