/*
 * Parses a WWW response's raw header text into a dictionary, reading it by reflection from a
 * public or non-public property; a missing property or value yields an empty dictionary.
 */
using UnityEngine;
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Reflection;

public static class WWWExtensions {
	public static Dictionary<string,string> GetResponseHeaders(this WWW www){
		const string responseHeaders = "responseHeadersString";
		PropertyInfo pi = typeof(WWW).GetProperty(responseHeaders, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		var dict = new Dictionary<string, string>();
		if (pi != null){
			string src = pi.GetValue(www,null) as string;
			if (src != null){
				string[]headers = src.ToString().Split(new string[]{"\r\n", "\n"}, StringSplitOptions.RemoveEmptyEntries);
				
				if (headers != null && headers.Length > 0){			
					//http response status
					Match m = Regex.Match(headers[0], "(\\d{3})"); 
					// The first three-digit run becomes STATUS. For example, "HTTP/1.1 200 OK"
					// yields "200", since "1.1" has no three digits in a row.
					if (m.Success){
						string status = m.Groups[1].Value;
						if(!Application.isEditor && Debug.isDebugBuild) Debug.Log("HTTP STATUS:" + status);
						dict["STATUS"] = status;
					}else {
						if(!Application.isEditor && Debug.isDebugBuild) Debug.Log("FIRST LINE:" + headers[0]);
					}
					string[] separators = new string[]{":"};
					for (int i =1 ; i < headers.Length; i++){
						string header = headers[i];
						// Splitting at the first colon only keeps values that contain colons
						// whole. "Content-Type: text/html" stores key CONTENT-TYPE with the
						// untrimmed value " text/html", and a repeated header keeps its last
						// value.
						string[]kv = header.Split(separators, 2, StringSplitOptions.RemoveEmptyEntries);
						if (kv.Length >=2){
							dict[kv[0].Trim().ToUpper()] = kv[1];
							if(!Application.isEditor && Debug.isDebugBuild) Debug.Log(string.Format("{0}:{1}",kv[0], kv[1]));
						}else{
							Debug.LogWarning("header:"+header + " cannot parse");
						}
					}
				}
			}
		}
		return dict;
	}
	
}
