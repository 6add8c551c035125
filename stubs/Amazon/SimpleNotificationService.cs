// Stand-in for the Amazon push notification service (SNS), for running the game here. The service
// lives in memory: its state is static, so it outlives the app, and tests can read or Reset it.
// Every request is handled and answered on a later frame.
using System;
using System.Collections.Generic;
using System.Linq;
using Amazon.Runtime;
using Amazon.SimpleNotificationService.Model;
using UnityEngine;

namespace Amazon.SimpleNotificationService
{
    public interface IAmazonSimpleNotificationService
    {
        void GetEndpointAttributesAsync(GetEndpointAttributesRequest request, AmazonServiceCallback<GetEndpointAttributesRequest, GetEndpointAttributesResponse> callback);
        void CreatePlatformEndpointAsync(CreatePlatformEndpointRequest request, AmazonServiceCallback<CreatePlatformEndpointRequest, CreatePlatformEndpointResponse> callback);
        void SetEndpointAttributesAsync(SetEndpointAttributesRequest request, AmazonServiceCallback<SetEndpointAttributesRequest, SetEndpointAttributesResponse> callback);
        void SubscribeAsync(SubscribeRequest request, AmazonServiceCallback<SubscribeRequest, SubscribeResponse> callback);
        void UnsubscribeAsync(UnsubscribeRequest request, AmazonServiceCallback<UnsubscribeRequest, UnsubscribeResponse> callback);
    }

    public sealed record SnsSubscription(string TopicArn, string EndpointArn);

    public class AmazonSimpleNotificationServiceClient : IAmazonSimpleNotificationService
    {
        static readonly Dictionary<string, Dictionary<string, string>> endpoints = new Dictionary<string, Dictionary<string, string>>();
        static readonly Dictionary<string, SnsSubscription> subscriptions = new Dictionary<string, SnsSubscription>();

        /// <summary>
        /// Credentials and region are ignored: nothing is signed or sent, and every client shares
        /// the same in-memory endpoints and subscriptions.
        /// </summary>
        public AmazonSimpleNotificationServiceClient(AWSCredentials credentials, RegionEndpoint region)
        {
        }

        // Endpoints by ARN with their attributes (Token, Enabled).
        public static IReadOnlyDictionary<string, Dictionary<string, string>> Endpoints
        {
            get { return endpoints; }
        }

        // Subscriptions by ARN.
        public static IReadOnlyDictionary<string, SnsSubscription> Subscriptions
        {
            get { return subscriptions; }
        }

        public void GetEndpointAttributesAsync(GetEndpointAttributesRequest request, AmazonServiceCallback<GetEndpointAttributesRequest, GetEndpointAttributesResponse> callback)
        {
            Debug.Log("[Amazon] GetEndpointAttributes " + request.EndpointArn);
            Answer(request, callback, () =>
            {
                Dictionary<string, string> attributes = Find(request.EndpointArn);
                return new GetEndpointAttributesResponse { Attributes = new Dictionary<string, string>(attributes) };
            });
        }

        public void CreatePlatformEndpointAsync(CreatePlatformEndpointRequest request, AmazonServiceCallback<CreatePlatformEndpointRequest, CreatePlatformEndpointResponse> callback)
        {
            Debug.Log("[Amazon] CreatePlatformEndpoint app=" + request.PlatformApplicationArn + " token=" + request.Token);
            Answer(request, callback, () =>
            {
                string prefix = request.PlatformApplicationArn + "/";
                // As in SNS, a token already registered under this application gets its existing
                // ARN back; new ARNs are the application ARN plus '/' and a GUID, not the
                // endpoint/ form SNS builds.
                string arn = endpoints.Where(e => e.Key.StartsWith(prefix, StringComparison.Ordinal) && e.Value["Token"] == request.Token).Select(e => e.Key).FirstOrDefault();
                if (arn == null)
                {
                    arn = prefix + Guid.NewGuid().ToString();
                    endpoints[arn] = new Dictionary<string, string> { { "Token", request.Token }, { "Enabled", "true" } };
                }
                return new CreatePlatformEndpointResponse { EndpointArn = arn };
            });
        }

        public void SetEndpointAttributesAsync(SetEndpointAttributesRequest request, AmazonServiceCallback<SetEndpointAttributesRequest, SetEndpointAttributesResponse> callback)
        {
            Debug.Log("[Amazon] SetEndpointAttributes " + request.EndpointArn + " " + Describe(request.Attributes));
            Answer(request, callback, () =>
            {
                Dictionary<string, string> attributes = Find(request.EndpointArn);
                if (request.Attributes != null)
                {
                    foreach (KeyValuePair<string, string> pair in request.Attributes)
                    {
                        attributes[pair.Key] = pair.Value;
                    }
                }
                return new SetEndpointAttributesResponse();
            });
        }

        public void SubscribeAsync(SubscribeRequest request, AmazonServiceCallback<SubscribeRequest, SubscribeResponse> callback)
        {
            Debug.Log("[Amazon] Subscribe protocol=" + request.Protocol + " topic=" + request.TopicArn + " endpoint=" + request.Endpoint);
            Answer(request, callback, () =>
            {
                // Only the endpoint is checked, not the topic; subscribing the same endpoint to a
                // topic twice makes a second subscription, where SNS returns the existing one.
                Find(request.Endpoint);
                string arn = request.TopicArn + ":" + Guid.NewGuid().ToString();
                subscriptions[arn] = new SnsSubscription(request.TopicArn, request.Endpoint);
                return new SubscribeResponse { SubscriptionArn = arn };
            });
        }

        public void UnsubscribeAsync(UnsubscribeRequest request, AmazonServiceCallback<UnsubscribeRequest, UnsubscribeResponse> callback)
        {
            Debug.Log("[Amazon] Unsubscribe " + request.SubscriptionArn);
            Answer(request, callback, () =>
            {
                if (request.SubscriptionArn == null || !subscriptions.Remove(request.SubscriptionArn))
                {
                    throw new NotFoundException("Subscription does not exist: " + request.SubscriptionArn);
                }
                return new UnsubscribeResponse();
            });
        }

        static Dictionary<string, string> Find(string endpointArn)
        {
            Dictionary<string, string> attributes;
            if (endpointArn == null || !endpoints.TryGetValue(endpointArn, out attributes))
            {
                throw new NotFoundException("Endpoint does not exist: " + endpointArn);
            }
            return attributes;
        }

        static string Describe(Dictionary<string, string> attributes)
        {
            return attributes == null ? "" : string.Join(",", attributes.Select(a => a.Key + "=" + a.Value));
        }

        // Handles the request on a later frame and calls back with its response or its NotFoundException.
        static void Answer<TRequest, TResponse>(TRequest request, AmazonServiceCallback<TRequest, TResponse> callback, Func<TResponse> handle) where TResponse : class
        {
            Engine.Later(() =>
            {
                AmazonServiceResult<TRequest, TResponse> result;
                try
                {
                    result = new AmazonServiceResult<TRequest, TResponse>(request, handle(), null);
                }
                catch (NotFoundException e)
                {
                    // Only NotFoundException becomes a result; any other exception escapes the
                    // queued action instead of reaching the callback as it would in the SDK.
                    result = new AmazonServiceResult<TRequest, TResponse>(request, null, e);
                }
                if (callback != null)
                {
                    callback(result);
                }
            });
        }
    }
}

namespace Amazon.SimpleNotificationService.Model
{
    /// <summary>
    /// Derives straight from Exception, not the SDK's AmazonServiceException, so handlers catching
    /// that base type miss it.
    /// </summary>
    public class NotFoundException : Exception
    {
        public NotFoundException(string message) : base(message)
        {
        }
    }

    public class GetEndpointAttributesRequest
    {
        public string EndpointArn { get; set; }
    }

    public class GetEndpointAttributesResponse
    {
        public Dictionary<string, string> Attributes { get; set; }
    }

    public class CreatePlatformEndpointRequest
    {
        public string Token { get; set; }
        public string PlatformApplicationArn { get; set; }
    }

    public class CreatePlatformEndpointResponse
    {
        public string EndpointArn { get; set; }
    }

    public class SetEndpointAttributesRequest
    {
        public string EndpointArn { get; set; }
        public Dictionary<string, string> Attributes { get; set; }
    }

    public class SetEndpointAttributesResponse
    {
    }

    public class SubscribeRequest
    {
        public string Protocol { get; set; }
        public string TopicArn { get; set; }
        public string Endpoint { get; set; }
    }

    public class SubscribeResponse
    {
        public string SubscriptionArn { get; set; }
    }

    public class UnsubscribeRequest
    {
        public string SubscriptionArn { get; set; }
    }

    public class UnsubscribeResponse
    {
    }
}
