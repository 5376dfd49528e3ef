/*
 * Static coroutine that fetches a JSON reply from a fixed server URL, logs it, and reads the
 * facebook_id field of the entry keyed "1". Callers must run it through StartCoroutine on some
 * MonoBehaviour.
 */
using UnityEngine;
using System.Collections.Generic;

public class ServerCommands
{	
	public static System.Collections.IEnumerator PingServer()
    {
		Debug.Log("Pinging server");
        WWW www = new WWW("http://game-server.example/json/get/get_user?user_id=1");
        while(!www.isDone)
		{
            yield return null;
		}
        if(www.error != null)
		{
            Debug.Log("WWW error: " + www.error);
			yield break; 
		}
		
		string json_string = www.text;
		Debug.Log("Received Json Reply: " + json_string);
		
		// use Deserialize for interpreting into a dictionary;
		Dictionary<string, object> results = JSONObject.Deserialize(json_string);
		// This cast throws when the reply has no "1" key or that entry is not an object.
		Dictionary<string, object> test1 = (Dictionary<string, object>)results["1"];
		Debug.Log(test1["facebook_id"]);
	}
}
