using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using LitJson;
using System;

[System.Serializable]
public class WebRequestManager : MonoBehaviour
{   
    //Singleton pattern
    public static WebRequestManager Instance { get; private set; }

    //URL to make requests.
    private string apiURL { get { return ConfigurationManager.Instance.ActiveURL; }}
    //Token sent with every request once signed in to the API
    public string AuthToken{ get; private set; }
    
    //Timeout before we reattempt
    public float retryDelay = 1.5f;
    //Number of retries before we fail, a negative value retries forever
    private const int maxErrorLimit = -1;

    private uint serverTime;
    private float timeFetched;
	
	public DateTime ServerTime{ get{
		if(serverTime == 0){
			GetServerTime();
			return DateTime.MinValue;
		}
		return ComplexGuiUtilities.DateTimeFromUnixTime(serverTime).AddSeconds( Time.realtimeSinceStartup - timeFetched);
	} }

    private static bool getServerTime_RequestInProgress = false;

    public double serverSecondsSinceEpoc { get { return (ServerTime - ComplexGuiUtilities.unixEpoc).TotalSeconds; } }

    //Reminder:
    //Since this monobehaviour is it's own instance, be sure to add it to the library.
    private void Awake()
    {
        WebRequestManager.Instance = this;
    }

    private void Start()
    {
        GetServerTime();
    }


    
    #region Pausing
    

    void OnApplicationPause(bool pauseStatus)
    {
        if(!pauseStatus)
        {
            GetServerTime();
        }
    }

    public void StartPollingForInternetConnection()
    {
        StartCoroutine(handleCheckForInternetConnection());
    }

    IEnumerator handleCheckForInternetConnection()
    {
        float interval = System.Convert.ToSingle(30); 
        
        while (true)
        {            
            yield return new WaitForSeconds(interval);
            GetServerTime();
        }
    }
    #endregion

    #region SERVER TIME
    public void GetServerTime()
    {
        //We don't need more than one outstanding request, so Iff the last request is still running, bail.
        if(getServerTime_RequestInProgress ) return;
        getServerTime_RequestInProgress = true;
        StartCoroutine(EndServerTimeRequest(GetRequest("time", null, 
             (string data)=>{ 
                uint.TryParse(data, out serverTime); 
                timeFetched = Time.realtimeSinceStartup; 
                SceneManager.Instance.HideNoInternetErrorMessage();
            }, 
            (string str) => 
                {
                    serverTime=0;
					if(MapManager.Instance == null || MapManager.Instance.CurrentMapMode != MapMode.Shooting){
                        SceneManager.Instance.ShowNoInternetErrorMessage();
					}                  
                } )));   
    }

    // A failed attempt is retried by the request itself, so the flag is cleared only once the request ends.
    private IEnumerator EndServerTimeRequest(IEnumerator request)
    {
        yield return StartCoroutine(request);
        getServerTime_RequestInProgress = false;
    }

    #endregion SERVER TIME
    #region State
    public IEnumerator DownloadStateFile(string file, uint timestamp, Action<FileDownload> onSuccess, Action<string> onFailure )
    {
        //Check the time stamp on the file and request the update if it's newer than the timestamp given.
        Debug.Log("Downloading state file " + file);
        Hashtable p = new Hashtable();
        p["timestamp"] = timestamp;
        Action<string> success = (str)=>
            {
                if (onSuccess != null)
                {
                    Debug.Log("Got response" + str);
                    FileDownload data = JsonMapper.ToObject<FileDownload>(str);
                    
                    Debug.Log("Calling on success");
                    onSuccess(data);
                }
            };
        //Send the request
        yield return StartCoroutine(GetRequest("state/" + file, p, success, onFailure));
    }

    public IEnumerator UploadStateFile(string file, string data, Action onSuccess, Action<string> onFailure  )
    {
        Action<WWW> success = (WWW obj)=>
        {
            if (onSuccess != null)
            {
                onSuccess();
            }
        };
        //Generate the hashtable that represents the data to send to the server.
        Hashtable p = new Hashtable();
        p["timestamp"] = ComplexGuiUtilities.ToUnixTime(ServerTime);
        p["data"] = data;
        p["force"] = true;

        yield return StartCoroutine(PostRequest( "state/" + file, p, success, onFailure ));
    }

    public IEnumerator LoadVersionedData(string branch, string version, string hash, Action<string> onSuccess, Action<string> onFailure)
    {
        //Create a hash list
        Hashtable p = new Hashtable(); 
        p["branch"] = ConfigurationManager.Instance.ActiveBranch; 
        p["version"] = ConfigurationManager.Instance.ActiveVersion;
        if (!string.IsNullOrEmpty(hash)) p["hash"] = hash;
        //Send the request
        yield return StartCoroutine(GetRequest("definitions", p, onSuccess, onFailure));
    }

    #endregion

    #region Account management
    private class SignInResponse
    {
        public string auth_token;
    }

    private class APIError
    {
        public string error;
    }
    /// <summary>
    /// Signs the user into the system, all the requests made later will be allowed because of the signin
    /// </summary>
    public void SignIn(string user, string pass, Action onSuccess, Action<string> onFailure)
    {
        Hashtable p = new Hashtable();
        p["username"] = user;
        p["password"] = pass;


        Action<string> success = (str) =>
        {
            
            SignInResponse resp = JsonMapper.ToObject<SignInResponse>(str);
            AuthToken = resp.auth_token;
            if (onSuccess != null) onSuccess();
        };
        StartCoroutine(PostRequest("sign_in", p, success, onFailure));

    }
    
    #endregion

    #region Content management
    /// <summary>
    /// Gets a list of the modification requests returned via the API
    /// </summary>
    /// <param name="onSuccess"></param>
    /// <param name="onFailure"></param>
    public void GetModificationRequests(Action<List<ModifyRequest>> onSuccess, Action<string> onFailure)
    {
        Action<string> success = (str) =>
        {
            List<ModifyRequest> data = JsonMapper.ToObject<List<ModifyRequest>>(str);
            if (onSuccess != null) onSuccess(data);
        };

        StartCoroutine(GetRequest("modifications", null, success, onFailure));
    }

    /// <summary>
    /// Gets information about our device to the server.
    /// </summary>
    public void WhoAmI()
    {
        StartCoroutine(GetRequest("me", null, 
            (string ok) => { },
            (string err) => { }
            ));
    }

    #endregion

    #region FRIENDS
    public void FriendEveryone(Action onSuccess, Action<string> onFailure)
    {
        Action<string> success = (str) =>
        {
            FriendResult result = JsonMapper.ToObject<FriendResult>(str);
            FriendManager.Instance.OnGotFriends(result);
            onSuccess();
        };
        StartCoroutine(PostRequest("social/friend_all", null, success, onFailure));
    }   
    
    public void UnfriendEveryone( Action onSuccess, Action<string> onFailure )
    {
        Action<string> success = (str) =>
        {
            FriendResult result = JsonMapper.ToObject<FriendResult>(str);
            FriendManager.Instance.OnGotFriends(result);
            onSuccess();
        };

        StartCoroutine(PostRequest("social/unfriend_all", null, success, onFailure));
    }

    public void RegisterSocialAccount( string platform, string id, Action onSuccess, Action<string> onFailure )
    {
        Hashtable p = new Hashtable();
        p["id"] = id;
        p["platform"] = platform;

        StartCoroutine(PostRequest("social/accounts/add", p, (WWW obj) =>
        {
            onSuccess();
        }, onFailure));
    }

    public void RegisterFriends(string platform, List<string> platform_ids, Action<List<int>> onSuccess, Action<string> onFailure)
    {
        Hashtable p = new Hashtable();
        p["platform"] = platform;
        p["friends"] = JsonMapper.ToJson(platform_ids);
  
        Action<string> success = (str) =>
        {
            List<int> result = JsonMapper.ToObject<List<int>>(str);
            onSuccess(result);
        };
        StartCoroutine(PostRequest("social/friends/add", p, success, onFailure));
    }

    public void GetFriends(Action<FriendResult> onSuccess, Action<string> onFailure)
    {
        Action<string> success = (str) =>
        {
            FriendResult result = JsonMapper.ToObject<FriendResult>(str);
            onSuccess(result);
        };
        StartCoroutine(GetRequest("social/friends", null, success, onFailure));
    }

    public void SendSidekick(int friendId, Action<SendDravotixResult> onSuccess, Action<string> onFailure)
    {
        Action<string> success = (str) =>
        {
            SendDravotixResult result = JsonMapper.ToObject<SendDravotixResult>(str);
            onSuccess(result);
        };
        Hashtable p = new Hashtable();
        p["friend"] = friendId;

        StartCoroutine(PostRequest("social/kreons/send", p, success, onFailure));
    }
    public void GetSidekickCount(Action<int> onSuccess, Action<string> onFailure)
    {
        Action<string> success = (str) =>
        {
            int count = 0;
            int.TryParse(str, out count);
            onSuccess(count);
        };
        StartCoroutine(GetRequest("social/kreons", null, success, onFailure));
    }

    public void UseSidekick(Action<int> onSuccess, Action<string> onFailure)
    {
        Action<string> success = (str) =>
        {
            int left = 0;
            int.TryParse(str, out left);
            onSuccess(left);
        };
        StartCoroutine(PostRequest("social/kreons/use", null, success, onFailure));
    }

    public void VisitFriend(int friendId, Action<FileDownload> onSuccess, Action<string> onFailure)
    {
        Action<string> success = (str) =>
        {
            if (onSuccess != null)
            {
                Debug.Log("Got response" + str);
                FileDownload data = JsonMapper.ToObject<FileDownload>(str);

                Debug.Log("Calling on success");
                onSuccess(data);
            }
        };
        StartCoroutine(GetRequest("state/friend/" + friendId, null, success, onFailure));
    }

    #endregion

    #region purchasing
    public void GetPurchaseItems(string platform, Action<List<AppPurchaseItem>> successCallback, Action<string> failCallback)
    {
        Action<WWW> success = (WWW response) =>
        {
            List<AppPurchaseItem> items = JsonMapper.ToObject<List<AppPurchaseItem>>(response.text);

            if (successCallback != null)
            {
                successCallback(items);
            }
        };
                
        Hashtable pot = new Hashtable();
        pot["platform"] = platform;

        StartCoroutine(GetRequest("purchases", pot, success, failCallback));
    }

    public void CheckForUnredeemedPurchases(Action<List<RedemptionResponse>> success )
    {
        Action<string> internalSuccess = (response) =>
        {
            List<RedemptionResponse> items = JsonMapper.ToObject<List<RedemptionResponse>>(response);
            
            if (success != null)
            {
                success(items);
            }
        };

        StartCoroutine(PostRequest("purchases/redeem", null, internalSuccess, null));
    }

    private string GetCurrencyName(RedemptionResponse r)
    {
        if(r.type == "coins")
        {
            return "kvci_coins";
        }
        else if(r.type =="gems")
        {
            return "kvci_bricks";
        }
        else
        {
            return "kvci_tickets";
        }
    }

    private string GetPrice(string productId)
    {
        return "FREE!";
    }
    
    public void RedeemTransaction(GooglePurchase t, Action<RedemptionResponse, GooglePurchase> success, Action<GooglePurchase> failure )
    {
        Action<string> internalSuccess = (response) =>
        {
            RedemptionResponse data = JsonMapper.ToObject<RedemptionResponse>(response);

            if (success != null)
            {
                success(data, t );
            }
        };

        Action<string> internalFailure = (response) =>
        {
            if (failure != null)
            {
                failure(t);
            }
        };

        Hashtable p = new Hashtable();
        p.Add("id", "DUMMY_PLAYER_ID");
        p.Add("packageName", t.packageName);
        p.Add("orderId", t.orderId);
        p.Add("purchaseTime", t.purchaseTime);
        p.Add("qty", 1);
        p.Add("recipt", WWW.EscapeURL(t.originalJson));      
        p.Add("product_id", t.productId);
        p.Add("platform", "android");
        p.Add("signature", WWW.EscapeURL( t.signature ));

        StartCoroutine(PostRequest("purchases", p, internalSuccess, internalFailure));
    }
    #endregion purchasing

    #region Push Notifications
    /// <summary>
    /// Connects to the SNP system and registers the device against that user for receiving push notifications.
    /// </summary>
    private void OnDeviceRegistered(string deviceId)
    {
        Debug.Log("-----------------------------REGISTERING " + deviceId + " on Server-----------------------------");
        AddDevice(deviceId);
    }

    private void OnDeviceUnregistered(string deviceId)
    {
        RemoveDevice(deviceId);
    }

    public void AddDevice(string deviceId)
    {
        Action<string> success = (response) =>
            {
                Debug.Log("Device Add Success response : " + response);
            };

        Action<string> failed = (response) =>
        {
            Debug.Log("Device Add Fail response : " + response);
        };

        Hashtable p = new Hashtable();
        p.Add("device_id", deviceId);
        string platform = string.Empty;  
    

#if UNITY_ANDROID && !UNITY_FIRE 
        platform = "android";
#elif  UNITY_IOS
        platform = "ios";
#elif UNITY_FIRE
        platform = "amazon";
#endif

        StartCoroutine(PostRequest("devices/" + platform + "/add", p, success, failed ));
    }
        
    public void RemoveDevice(string deviceId)
    {
        Action<string> success = (response) =>
        {
            Debug.Log("Device Remove Success response : " + response);
        };

        Action<string> failed = (response) =>
        {
            Debug.Log("Device Remove Fail response : " + response);
        };

        Hashtable p = new Hashtable();
        p.Add("device_id", deviceId);
        string platform = string.Empty;


#if UNITY_ANDROID && !UNITY_FIRE 
        platform = "android";
#elif  UNITY_IOS
        platform = "ios";
#elif UNITY_FIRE
        platform = "amazon";
#endif

        StartCoroutine(PostRequest("devices/" + platform + "/remove", p, success, failed));
    }
    #endregion

    #region Web Calls GET / POST
    /// <summary>
    /// Makes a GET request to a given system command.
    /// </summary>
    /// <param name="command"></param>
    /// <param name="options"></param>
    /// <param name="success"></param>
    /// <param name="failure"></param>
    /// <returns></returns>
    private IEnumerator GetRequest(string command, Hashtable opts, Action<string> success, Action<string> failure)
    {
        return GetRequest(command, opts, (WWW o) => { success(o.text); }, failure);
    }
    private IEnumerator GetRequest( string command, Hashtable opts, Action<byte[]> success, Action<string> failure)
    {
        return GetRequest(command, opts, (WWW o) => { success(o.bytes); }, failure);
    }

    private IEnumerator GetRequest(string command, Hashtable opts, Action<WWW> success, Action<string> failure)
    {
        int errors = 0;
        while (errors < maxErrorLimit || maxErrorLimit < 0)
        {
            StringBuilder sb = new StringBuilder(255); //be sure to request enough capacity to hold the url!
            sb.Append(apiURL);
            sb.Append(command);

            char s = '?'; //the token string

            //If we need an auth token, append that to all urls
            if (!string.IsNullOrEmpty(AuthToken))
            {
                sb.Append(s);
                sb.Append("auth_token=");
                sb.Append(AuthToken);
                s = '&';
            }
            
            //Loop through the Hashtable arguments and append them to the URL
            if (opts != null)
            {
                foreach (object key in opts.Keys)
                {
                    sb.Append(s); //either a ? or a & depending on the position
                    sb.Append(key.ToString());
                    sb.Append('=');
                    sb.Append(opts[key]);
                    s = '&'; //Next time, we're not at the first so we need a &
                }
            }
            using (WWW www = new WWW(sb.ToString()))
            {
                yield return www; //Perform the web request, async      
                if (ValidateResponse(www, success, failure))
                {
                    yield break;	
                }
            }

            Debug.LogWarning("Get request failed, retrying attempt " + errors);
            yield return new WaitForSeconds(retryDelay);
            ++errors;
        }
    }

    /// <summary>
    /// Validates a web response from the server to look for error strings
    /// </summary>
    /// <param name="www">The request made to the API</param>
    /// <param name="success">The callback made when a request succeeds</param>
    /// <param name="failure">The callback made when a request fails</param>
    /// <returns></returns>
    private bool ValidateResponse(WWW www, Action<WWW> success, Action<string> failure)
    {
        string errorString = null;
        bool success_hit_limit = true;
        if (string.IsNullOrEmpty(www.error))
        {
            if (!string.IsNullOrEmpty(www.text))
            {
                try
                {
                    APIError error = JsonMapper.ToObject<APIError>(www.text);
                    if (error != null)
                    {
                        errorString = error.error;
                    }
                }
                catch (JsonException)
                {
                }
            }
        }
        else
        {
            errorString = www.error;

            success_hit_limit = false;
        }
        if (string.IsNullOrEmpty(errorString))
        {
            success(www);
        }
        else
        {
            if (failure != null)
            {
                Debug.LogError("URI used was " + www.url.Split('?')[0] + " errorString = " + errorString);
                failure(errorString);
            }
            else
            {
                Debug.LogError("DefaultFailureHandler : " + www.url.Split('?')[0] + " failed with " + errorString);
            }
        }
        return success_hit_limit;
    }

    /// <summary>
    /// Makes a POST request to a given system command.
    /// </summary>
    /// <param name="command"></param>
    /// <param name="options"></param>
    /// <param name="success"></param>
    /// <param name="failure"></param>
    /// <returns></returns>
    private IEnumerator PostRequest(string command, Hashtable opts, Action<string> success, Action<string> failure)
    {
        return PostRequest(command, opts, (WWW o) => { success(o.text); }, failure);
    }
    private IEnumerator PostRequest( string command, Hashtable opts, Action<byte[]> success, Action<string> failure)
    {
        return PostRequest(command, opts, (WWW o) => { success(o.bytes); }, failure);
    }

    private IEnumerator PostRequest(string command, Hashtable opts, Action<WWW> success, Action<string> failure)
    {
        int errors = 0;
        while (errors < maxErrorLimit || maxErrorLimit < 0)
        {
            WWWForm form = new WWWForm();
            if (opts != null)
            {
                foreach (string key in opts.Keys)
                {
                    //Handle primitive types
                    if (opts[key] is int)
                    {
                        form.AddField(key, (int)opts[key]);
                    }
                    else if (opts[key] is uint)
                    {
                        form.AddField(key, (int)(uint)opts[key]);
                    }
                    //Handle binary data.
                    else if (opts[key] is byte[])
                    {
                        byte[] bdata = (byte[])opts[key];
                        form.AddBinaryData(key, bdata, "file_" + key);
                    }
                    //Handle everything else
                    else if (opts[key] != null)
                    {
                        form.AddField(key, opts[key].ToString());
                    }
                    //Handle nulls
                    else
                    {
                        form.AddField(key, string.Empty);
                    }
                }
            }
            
            //If we're authed, send the auth_token
            if (!string.IsNullOrEmpty(AuthToken))
            {
                form.AddField("auth_token", AuthToken);
            }

            using (WWW www = new WWW(apiURL + command, form))
            {
                yield return www;
                if (ValidateResponse(www, success, failure))
                {
                    yield break;
                }
            }

            Debug.LogWarning("Post request failed, retrying attempt " + errors);
            yield return new WaitForSeconds(retryDelay);
            errors += 1;
        }
    }
    #endregion Web Calls GET / POST
}
