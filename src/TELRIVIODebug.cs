/*
 * Writes protocol request and response logs to text files, one file per hour inside a folder per
 * day under persistentDataPath. Each request block opens with a line of # and ends with dashes,
 * and each response block closes with #. A request followed by its response therefore reads as one
 * framed entry.
 */
using UnityEngine;
using System;
using System.IO;

public class TELRIVIODebug {
	public static void ServerRequest(string protocol, LitJson.JsonData request) {
        // A null JSON request is dropped without logging.
        if (request == null) {
            return;
        }
		ServerRequest(protocol, request.ToJson());
	}

	public static void ServerRequest(string protocol, string request) {
		string text = "####################################################################################\n\n";
		text = string.Format("{0}Protocol : {1}\nTime : {2}\n", text, protocol, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
		text = string.Format("{0}Request : \n{1}\n\n", text, request);
		text = string.Format("{0}------------------------------------------------------------------------------------\n", text);

		Append(text);
	}

	public static void ServerResponse(string protocol, bool success, string response) {		
		string text = string.Format("Protocol : {0}\nTime : {1}\nSuccess : {2}\n", protocol, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), success);

		text = string.Format("{0}Response : \n{1}\n\n", text, response);
		text = string.Format("{0}####################################################################################\n", text);

		Append(text);
	}

	public static void Append(string text) {
		DateTime now = DateTime.Now;

		// This uses local time. A call at 14:05 appends to Log/<yyyyMMdd>/14.txt.
		string fileName = string.Format("{0}.txt", now.ToString("HH"));
		string directory = string.Format("{0}/Log/{1}", Application.persistentDataPath, now.ToString("yyyyMMdd"));
		string path = string.Format("{0}/{1}", directory, fileName);

		if (!Directory.Exists(directory)) {
			Directory.CreateDirectory(directory);
		}

		FileStream file = null;

		if (!File.Exists(path)) {
			file = new FileStream(path, FileMode.Create);
		} else {
			file = File.Open(path, FileMode.Append);
		}

		StreamWriter writer = new StreamWriter(file);

		writer.WriteLine(text);
		// Closing the writer flushes the text before the file stream is closed.
		writer.Close();

		file.Close();
	}
}
