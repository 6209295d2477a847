/*
 * Sends game API requests as HTTP POSTs and dispatches each JSON reply to callbacks by its
 * "status" field. Each request carries the stored session, a device hash, the store type and the
 * client version. It is sent as one form field with a ten-second timeout. A "session" value in any
 * reply replaces the stored session in PlayerPrefs, so later requests send it.
 */
using System;

using UnityEngine;
using LitJson;
using BestHTTP;

using static GoogleAnalytics;

namespace TELRIVIO
{
    public class GameNetwork
    {
        private const string SessionPrefs = "session";

        public string ServerIP { get; set; }
        /// <summary>
        /// Read from PlayerPrefs on every access, with an empty string when unset. The setter saves
        /// at once, so the session survives app restarts.
        /// </summary>
        public string Session
        {
            get { return PlayerPrefs.GetString(SessionPrefs, string.Empty); }
            set
            {
                Debug.Log("session updated");
                PlayerPrefs.SetString(SessionPrefs, value);
                PlayerPrefs.Save();
            }
        }

        public GameNetwork(string serverIP)
        {
            this.ServerIP = serverIP;
        }

        public delegate void OnSuccess(JsonData data);
        public delegate void OnFailure(JsonData data);
        public delegate void OnMaintenance(JsonData data);
        public delegate void OnNeedUpdate(JsonData data);
        public delegate void OnError(int errCode,string detail);
        public delegate void OnCanceled();
        public delegate void OnRetry();


        /// <summary>
        /// The URL is ServerIP and protocol joined as plain text. In the reply handler, onFinal
        /// runs exactly once on every path. onRetry runs only when the request did not finish.
        /// </summary>
        public void PostMessage(string protocol, JsonData data, OnSuccess onSuccess = null, OnFailure onFailure = null, 
            OnError            onError            = null, 
            OnMaintenance          onMaintenance     = null,
            OnNeedUpdate           onNeedUpdate      = null,
            Action                  onFinal     = null, OnRetry onRetry = null)
        {
            HTTPRequest request = new HTTPRequest(new Uri(ServerIP + protocol), HTTPMethods.Post, (originalRequest, response) =>
            {
                // Any state other than Finished, such as an error, abort or timeout, calls onFinal
                // and then onRetry, and no status callback.
                if (originalRequest.State != HTTPRequestStates.Finished)
                {

                    Debug.LogErrorFormat("HttpRequest state {0}", originalRequest.State);

                    if(onFinal != null)
                    {
                        onFinal();
                    }

                    if(onRetry != null)
                    {
                        onRetry();
                    }

                    return;
                }

                // A null response, or an empty body with a non-success status, skips status
                // handling, and only onFinal runs.
                if (response != null)
                {
                    if ((response.Data != null && response.Data.Length > 0) || response.IsSuccess)
                    {
                        JsonData rootJson;
                        try
                        {
                            rootJson = JsonMapper.ToObject(response.DataAsText);
                        }
                        catch (Exception e)
                        {
                            Debug.LogErrorFormat("HttpRequest parse error {0}", e.Message);
                            if (onError != null)
                            {
                                onError(response.StatusCode, e.Message);
                            }
                            if (onFinal != null)
                            {
                                onFinal();
                            }
                            return;
                        }
                        // The session is stored before any status callback, so those callbacks and
                        // later requests already use the new value.
                        JsonData sessionJson =  (LitJson.ExJsonData.HasField(rootJson, "session")) ? rootJson["session"] : null;
                        if (sessionJson != null)
                        {
                            this.Session = (string) sessionJson;
                        }

                        // A reply without "status" is handled as "error", which reads its "msg"
                        // field.
                        string status = (LitJson.ExJsonData.HasField(rootJson, "status")) ? (string)rootJson["status"] : "error";
                        switch (status)
                        {
                            case "succeeded":
                                if (onSuccess != null)
                                {
                                    onSuccess(rootJson);
                                }
                                break;

                            case "failed":
                                if (onFailure != null)
                                {
                                    onFailure(rootJson);
                                }
                                break;

                            case "maintenance":
                                if(onMaintenance != null)
                                {
                                    onMaintenance(rootJson);
                                }
                                break;

                            case "need_update":
                                if (onNeedUpdate != null)
                                {
                                    onNeedUpdate(rootJson);
                                }
                                break;
                            case "error":
                                if (onError != null)
                                {
                                    string errMsg = rootJson["msg"].ToString();
                                    onError(0,errMsg);
                                }
                                break;

                            // An unrecognized status shows the platform restart notice with
                            // localized text. No status callback runs, only onFinal.
                            default:
                                PlatformNative.GetPlatformNative().RestartAppNotice(Locale.GetInstance.GetValue("PopUp_Error_Client")); 
                                break;
                        }
                    }
                }

                if (onFinal != null)
                {
                    onFinal();
                }
            });

            int timeoutMs = 10000;
            //post field
            WWWForm form = new WWWForm();

            // These fields are written into the caller's own JsonData, so the caller sees them
            // after the call. The session is added only when one is stored.
            if (!string.IsNullOrEmpty(this.Session))
            {
                data["session"] = this.Session;
            }

            data["device_hash"] = Client.ClientID;
            data["store_type"] = Boracay.GetInstance.GetStoreType();
            data["client_version"] = Boracay.GetInstance.GetClientVersion();
            // The whole payload goes as JSON text in a single form field named "text".
            form.AddField("text", data.ToJson());

            // The timeout value is taken as milliseconds, so 10000 gives 10 seconds.
            request.Timeout = TimeSpan.FromMilliseconds(timeoutMs);
            request.SetFields(form);
            request.Send();
        }


    }
}
