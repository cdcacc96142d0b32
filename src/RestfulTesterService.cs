/*
 * Talks to a tester web service through RequestExecutor. One call asks for test stage data for a
 * tester and the other registers a tester id. Both send a Basic Authorization header built from a
 * user id and a token generated for it.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using Common.Cryptography;
using SimpleJSON;
using System;
using System.Collections;
using System.Text;
using UnityEngine;

public class RestfulTesterService : BaseMonoBehaviour, TesterService
{
    public string testStageUrl;
    public string registerUrl;
    public float requestTimeout;

    public void PlayTestStage(string testerId, Action<string, JSONNode> callback)
    {
        RequestExecutor.Execute(testStageUrl, (error, text, bytes) =>
        {
            if (error == null)
            {
                var data = JSON.Parse(text);

                // A body that has an errorCode field becomes an error string through Errors, and
                // no data is passed on. Otherwise the whole parsed JSON goes to the callback with
                // a null error.
                if (data["errorCode"] != null)
                {
                    callback.Invoke(Errors.FromErrorCode(EnumHelper.Parse<ErrorCode>(data["errorCode"])), null);
                }
                else
                {
                    callback.Invoke(null, data);
                }
            }
            else
            {
                callback.Invoke(error, null);
            }
        },requestTimeout, CreateAuthenticationHeader(testerId));
    }

    public void Register(string testerId, Action<string> callback)
    {
        WWWForm form = new WWWForm();
        form.AddField("testerId", testerId);

        RequestExecutor.Execute(registerUrl, (error, text, bytes) =>
        {
            // Only the error is reported and the response body is ignored. The header here uses
            // the current player's id, not testerId.
            callback.Invoke(error);

        }, requestTimeout, form, CreateAuthenticationHeader());
    }

    /// <summary>
    /// The header value is "Basic " plus the Base64 of the UTF-8 text "userid:token"; a null userid
    /// falls back to Player.Instance.UserId.
    /// </summary>
    public static Hashtable CreateAuthenticationHeader(string userid = null)
    {
        if (userid == null)
        {
            userid = Player.Instance.UserId;
        }

        var auth = new Hashtable();
        auth.Add("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}:{1}",
            userid, AuthenticationTokenGenerator.GenerateForTesterService(userid)))));
        return auth;
    }
}
