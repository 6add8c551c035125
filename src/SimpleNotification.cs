/*
 * Registers the device for push notifications through Amazon SNS and schedules local bonus
 * reminders. Init starts the UTNotifications manager and hooks SendRegistrationId, which either
 * creates a platform endpoint or checks the stored one. CreateEndpoint stores the new endpoint ARN
 * and then checks it with GetEndpoint, which calls SetEndpoint when the token or Enabled flag is
 * out of date. Once the endpoint is current, SetNotificationBool with syncing subscribes to or
 * unsubscribes from the topic according to isNotification. Endpoint and subscription ARNs persist
 * in ObscuredPrefs, keyed by the pool id and topic strings.
 */
using UnityEngine;

using UTNotifications;
using CodeStage.AntiCheat.ObscuredTypes;

using Amazon.Runtime;
using Amazon.CognitoIdentity;
using Amazon.SimpleNotificationService;
using Amazon.SimpleNotificationService.Model;

class SimpleNotification:Singleton<SimpleNotification>{
	private const string TAG = "SimpleNotification";
	
	/// <summary>
	/// Also the ObscuredPrefs key under which the endpoint ARN is saved, so changing it loses track
	/// of the saved endpoint.
	/// </summary>
	private string IdentityPoolId = "YOUR_COGNITO_IDENTITY_POOL_ID";
	public string AndroidPlatformApplicationArn = "YOUR_ANDROID_PLATFORM_APPLICATION_ARN";
	public string iOSPlatformApplicationArn = string.Empty;
	
	/// <summary>
	/// Also the ObscuredPrefs key for the subscription ARN that UnSubscribe reads back.
	/// </summary>
	private const string SnsTopic = "YOUR_SNS_TOPIC_ARN";
	
	private Amazon.Runtime.AWSCredentials _credentials;
	private IAmazonSimpleNotificationService _snsClient;
	
	private Amazon.RegionEndpoint _cognitoRegion = Amazon.RegionEndpoint.USEast1;
	private Amazon.RegionEndpoint _snsRegion = Amazon.RegionEndpoint.USEast1;

	private const string strTitle = "Shining Slots";
	private const string strBonusMessage = "Get free bonus Coins!";
	/// <summary>
	/// Starts true, is replaced in Awake by the saved setting, and decides both whether local bonus
	/// notifications are scheduled and which way a sync goes.
	/// </summary>
	private bool isNotification = true;
	public bool IsNotification{ get { return isNotification; } set{isNotification = value;} }

	/// <summary>
	/// Built from the Cognito pool and region on first access, then reused; SnsClient depends on
	/// it.
	/// </summary>
	AWSCredentials Credentials {
		get {
			if (_credentials == null)
				_credentials = new CognitoAWSCredentials(IdentityPoolId, _cognitoRegion);

			return _credentials;
		}
	}

	/// <summary>
	/// Created lazily on first use, so every SNS call in this class shares one client.
	/// </summary>
	IAmazonSimpleNotificationService SnsClient {
		get {
			if (_snsClient == null)
			{
				_snsClient = new AmazonSimpleNotificationServiceClient(Credentials, _snsRegion);
			}

			return _snsClient;
		}
	}

	void Awake()
	{
		// Falls back to notifications on when no setting has been saved.
		isNotification = SaveData.GetBool(SaveData.keySettingNoti, true);
	}

	public void Init()
	{
		Manager.Instance.Initialize(true, 0, false);
		// This handler is where the SNS endpoint flow starts once the manager reports a token.
		Manager.Instance.OnSendRegistrationId += SendRegistrationId;
	}
	
	/// <summary>
	/// Always records the flag; only with bSync does it also call Subscribe for true or UnSubscribe
	/// for false.
	/// </summary>
	public void SetNotificationBool(bool bSet, bool bSync = false)
	{
		isNotification = bSet;

		if(bSync)
		{
			if(bSet)
			{
				Subscribe();
			}
			else
			{
				UnSubscribe();
			}
		}
	}

	/// <summary>
	/// An empty result here makes SendRegistrationId create a new endpoint.
	/// </summary>
	string retrieveEndpointArn()
	{
		return ObscuredPrefs.GetString(IdentityPoolId);
	}

	void storeEndpointArn(string endpointArn)
	{
		ObscuredPrefs.SetString(IdentityPoolId, endpointArn);
	}
	
	protected void SendRegistrationId(string providerName, string token)
	{
		// With an empty token, no endpoint is created or checked.
		if(string.IsNullOrEmpty(token))
		{
			RiverLogger.Log("Failed to get the registration id");
			return;
		}

		RiverLogger.Log(string.Format("Your registration Id is = {0}", token));
			
		string _endpointArn = retrieveEndpointArn();
		bool createNewEndpoint = string.IsNullOrEmpty(_endpointArn);
		
		if (createNewEndpoint)
		{
			CreateEndpoint(token);
		}
		else
		{
			GetEndpoint(_endpointArn, token);
		}
	}
	
	void GetEndpoint(string endpointArn, string token)
	{
		SnsClient.GetEndpointAttributesAsync(new GetEndpointAttributesRequest(){
			EndpointArn = endpointArn
		},
			(AmazonServiceResult<GetEndpointAttributesRequest, GetEndpointAttributesResponse> resultObject) =>
		{
		    if(resultObject.Exception == null)
		    {
		        GetEndpointAttributesResponse response = resultObject.Response;
		        
				// Updates the endpoint when its token differs from the new one or Enabled is not
				// exactly "true"; otherwise the endpoint is current and only the subscription is
				// synced.
				if(!token.Equals(response.Attributes["Token"]) || !"true".Equals(response.Attributes["Enabled"]))
				{
					SetEndpoint(endpointArn, token);
				}
				else
				{
					SetNotificationBool(isNotification, true);
				}
				
				RiverLogger.Log(string.Format("Token is = {0}", response.Attributes["Token"]));
				RiverLogger.Log(string.Format("Enabled is = {0}", response.Attributes["Enabled"]));
		    }
		    else
			{
				RiverLogger.Log(string.Format("Exception is = {0}", resultObject.Exception is NotFoundException));
				// Only a NotFoundException leads to creating a new endpoint; any other error is
				// logged and the flow stops.
				if(resultObject.Exception is NotFoundException)
				{
					CreateEndpoint(token);
				}
			}
		});
	}
	
	void CreateEndpoint(string token)
	{
		// Registers against the Android platform application ARN.
		SnsClient.CreatePlatformEndpointAsync(new CreatePlatformEndpointRequest(){
			Token = token,
			PlatformApplicationArn = AndroidPlatformApplicationArn
		},
			(AmazonServiceResult<CreatePlatformEndpointRequest, CreatePlatformEndpointResponse> resultObject) =>
		{
		    if(resultObject.Exception == null)
		    {
		        CreatePlatformEndpointResponse response = resultObject.Response;

				// Saved first so later runs take the GetEndpoint path instead of creating another
				// endpoint.
				storeEndpointArn(response.EndpointArn);

				// Checking the new endpoint leads on to the subscription sync, either directly or
				// through SetEndpoint.
				GetEndpoint(response.EndpointArn, token);
				
				RiverLogger.Log(string.Format("Platform endpoint arn is = {0}", response.EndpointArn));
		    }
		});
	}

	void SetEndpoint(string endpoint, string token)
	{		
		// Sends the new token and Enabled set to "true" in one request, then syncs the
		// subscription on success.
		SnsClient.SetEndpointAttributesAsync(new SetEndpointAttributesRequest(){
			EndpointArn = endpoint,
			Attributes = new System.Collections.Generic.Dictionary<string, string>(){
				{ "Token", token },
				{"Enabled", "true"}
			}
		},
		(AmazonServiceResult<SetEndpointAttributesRequest, SetEndpointAttributesResponse> resultObject) =>
		{
		    if(resultObject.Exception == null)
		    {
		        SetEndpointAttributesResponse response = resultObject.Response;
		        
				RiverLogger.Log("SetEndpointAttributesResponse is success..");

				SetNotificationBool(isNotification, true);
		    }
		});
	}

	public void Subscribe()
	{
		string _endpointArn = retrieveEndpointArn();
		// With no stored endpoint there is nothing to subscribe, so it logs an error and returns.
		if(string.IsNullOrEmpty(_endpointArn))
		{
			RiverLogger.LogError("_endpointArn is null..");
			return;
		}
		
		SnsClient.SubscribeAsync(new SubscribeRequest(){
			Protocol = "Application",
			TopicArn = SnsTopic,
			Endpoint = _endpointArn
		},
		(AmazonServiceResult<SubscribeRequest, SubscribeResponse> resultObject) =>
		{
		    if(resultObject.Exception == null)
		    {
		        SubscribeResponse response = resultObject.Response;
				// Kept so UnSubscribe can remove this subscription later.
				ObscuredPrefs.SetString(SnsTopic, response.SubscriptionArn);

		        RiverLogger.Log("_subscriptionArn is success..");
		    }
		});
	}

	public void UnSubscribe()
	{
		// Sends the subscription ARN that Subscribe last stored.
		SnsClient.UnsubscribeAsync(new UnsubscribeRequest(){
			SubscriptionArn = ObscuredPrefs.GetString(SnsTopic)
		},
		(AmazonServiceResult<UnsubscribeRequest, UnsubscribeResponse> resultObject) =>
		{
		    if(resultObject.Exception == null)
		    {
				RiverLogger.Log("UnsubscribeAsync is success..");
		    }
		});
	}

	#region LocalNotification

	public void SendBonusNotification(int id, int delay)
	{
		// Nothing is scheduled while the user has notifications turned off.
		if(!isNotification)
			return;

		// The id and delay come straight from the caller; the title and message are the fixed
		// constants above.
		Manager.Instance.ScheduleNotification(delay, strTitle, strBonusMessage, id, null, "icon_res");
	}
	#endregion
}
