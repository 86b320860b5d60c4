using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// Calls to the content server (baseUrl + script or file) and to full addresses. A failed request
/// (no server, an HTTP error, a time-out) hands back an empty answer and never throws.
/// </summary>
public static class WWWCall{
	// The content server's address, set by whoever starts the app.
	public static string baseUrl = "";
	public static string dataFolder = "data/";
	public static bool hasConnection = false;
	// Fields of the next request, sent as form fields with it and then cleared.
	public static Dictionary<string, object> data = new Dictionary<string, object>();
	public static WWW w;
	public static bool _isRequesting = false;
	// Seconds after which manageTimeOut abandons the request under way.
	public static float timeOut = 10f;
	private static float startTime;
	private static bool timedOut = false;

	public static bool isRequesting(){
		return _isRequesting;
	}
	public static void reset(){
		data.Clear();
		w = null;
		_isRequesting = false;
		timedOut = false;
	}
	public static void manageTimeOut(){
		if (_isRequesting && Time.realtimeSinceStartup - startTime > timeOut) {
			timedOut = true;
		}
	}
	public static bool emailIsValid(string s){
		return Function.emailIsValid (s);
	}
	public static IEnumerator asynchronousCall(string script, Action<string> result){
		return asynchronousCallFullURL (baseUrl + script, result);
	}
	public static IEnumerator asynchronousCallFullURL(string url, Action<string> result){
		WWW call = null;
		yield return request (url, value => call = value);
		result (call == null ? "" : call.text);
	}
	public static IEnumerator asynchronousCall(string file, bool save, Action<byte[]> result){
		WWW call = null;
		yield return request (baseUrl + file, value => call = value);
		byte[] bytes = call == null ? new byte[0] : call.bytes;
		if (call != null && save) {
			IOData.SaveFile (file, bytes);
		}
		result (bytes);
	}
	/// <summary>
	/// Hands back the finished request, or null when it failed or was abandoned.
	/// </summary>
	private static IEnumerator request(string url, Action<WWW> done){
		WWWForm form = new WWWForm ();
		foreach (KeyValuePair<string, object> kv in data) {
			form.AddField (kv.Key, kv.Value.ToString ());
		}
		WWW call = data.Count > 0 ? new WWW (url, form) : new WWW (url);
		data.Clear ();
		w = call;
		_isRequesting = true;
		timedOut = false;
		startTime = Time.realtimeSinceStartup;
		while (!call.isDone && !(timedOut && w == call)) {
			yield return null;
		}
		if (w == call) {
			_isRequesting = false;
		}
		done (call.isDone && string.IsNullOrEmpty (call.error) ? call : null);
	}
}
