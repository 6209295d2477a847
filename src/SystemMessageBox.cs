/*
 * Singleton key-value store for passing objects between parts of the game.
 */
using UnityEngine;
using System.Collections.Generic;

public class SystemMessageBox : MonoSingletonWithCreate<SystemMessageBox> {
	//멤버 변수
	private Dictionary<string, object> message;
	void Awake(){
		InitializeSingleton(null);
	}
	public void SetMessage(string key, object value ){
		// The dictionary is created lazily on the first write.
		if(message == null){
			message = new Dictionary<string, object>();
		}
		// An existing key is overwritten instead of making Add throw on a duplicate.
		if(message.ContainsKey(key)){
			message.Remove(key);
		}
		message.Add(key, value);
	}
	
	public object GetMessage(string key, object defaultObj){
		// Returns defaultObj both when nothing has been stored yet and when the key is absent.
		if(message != null && message.ContainsKey(key)){
			return message[key];
		} else {
			return defaultObj;
		}
	}
}
