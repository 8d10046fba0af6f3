/*
 * Fetches traffic measurements from a remote HTTP API by sending two requests through one injected
 * HttpClient. The first is a form POST that exchanges the client id and secret for a bearer token,
 * and the second is a GET of the traffic data for a time window that carries that token. Each
 * GetTrafficDataAsync call requests a new token first, and no token is kept between calls. Every
 * failure is logged and rethrown with its original type.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;
using Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.Client;
using Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.Config;
using Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.Models;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;

namespace Braroro.Elvovia.TC.Omnia.PATrafficServiceAdapter.Tasks
{
	public class TrafficSensorClient : ITrafficSensorClient
	{
		private readonly HttpClient httpClient;
		private readonly ITrafficSensorConfig sensorConfig;

		/// <summary>
		/// Both dependencies are required, so a null for either one fails construction with
		/// ArgumentNullException rather than later on first use.
		/// </summary>
		public TrafficSensorClient(HttpClient client, ITrafficSensorConfig config)
		{
			httpClient   = client  ?? throw new ArgumentNullException(nameof(client));
			sensorConfig = config  ?? throw new ArgumentNullException(nameof(config));
		}

		public async Task<TrafficDataResponse> GetTrafficDataAsync(
			DateTime fromDate,
			DateTime toDate,
			System.Threading.CancellationToken ct)
		{
			string accessToken;
			try
			{
				// 1) Acquisisco Bearer token
				accessToken = await AcquireTokenAsync(ct);
			}
			catch (Exception ex)
			{
				Logger.Error(ex,
					"Error acquiring OAuth2 token from {TokenUrl}",
					sensorConfig.TokenUrl);
				throw;
			}

			try
			{
				// 2) Costruisco URL: baseUrl.AbsolutePath + TrafficDataPath + query string
				var baseUri = new Uri(sensorConfig.BaseUrl);
				// Joins the BaseUrl path and TrafficDataPath with exactly one slash: a base path
				// of /api/ and a data path of /traffic give /api/traffic, and a bare host gives
				// /traffic.
				var basePath   = baseUri.AbsolutePath.TrimEnd('/')
				                         + "/"
				                         + sensorConfig.TrafficDataPath.TrimStart('/');

				// Dates are sent to the minute with no seconds or zone, and EscapeDataString turns
				// the space into %20 and the colon into %3A.
				var fromStr = Uri.EscapeDataString(fromDate.ToString("yyyy-MM-dd HH:mm"));
				var toStr   = Uri.EscapeDataString(toDate.ToString("yyyy-MM-dd HH:mm"));
				var queryStr = $"fromDate={fromStr}&toDate={toStr}";

				// UriBuilder keeps the scheme, host and port of BaseUrl but replaces its path and
				// query, so any query already in BaseUrl is not sent.
				var requestUri = new UriBuilder(baseUri)
				{
					Path  = basePath,
					Query = queryStr
				}.Uri;

				Logger.Debug($"Calling TrafficSensor API at {requestUri}");

				// 3) Eseguo GET
				// The token goes on this request alone, not on the shared HttpClient's default
				// headers, so concurrent calls cannot overwrite each other's value.
				using var request = new HttpRequestMessage(HttpMethod.Get, requestUri);
				request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
				var response = await httpClient.SendAsync(request, ct);
				response.EnsureSuccessStatusCode();

				var contentString = await response.Content.ReadAsStringAsync();
				Logger.Debug("Received JSON data: {Json}", contentString);

				// 4) Deserializzo in TrafficDataResponse
				var jsonOptions = new JsonSerializerOptions
				{
					PropertyNameCaseInsensitive = true
				};
				// Deserialize returns null when the body is the JSON literal null, which the
				// return line then turns into a JsonException; case-insensitive matching accepts
				// differently cased property names.
				var result = JsonSerializer
					.Deserialize<TrafficDataResponse>(contentString, jsonOptions);

				return result ?? throw new JsonException("Deserialized TrafficDataResponse was null");
			}
			catch (HttpRequestException hre)
			{
				Logger.Error("HTTP error when calling " + hre.Message);
				throw;
			}
			catch (JsonException jex)
			{
				Logger.Error(jex, "JSON parse/deserialize error for TrafficDataResponse");
				throw;
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Unexpected error in GetTrafficDataAsync");
				throw;
			}
		}

		/// <summary>
		/// Esegue la POST verso TokenUrl per Client Credentials e ritorna access_token.
		/// </summary>
		private async Task<string> AcquireTokenAsync(System.Threading.CancellationToken ct)
		{
			try
			{
				// **Costruzione form coerente con curl**:
				// grant_type=client_credential&client_id=…&client_secret=…
				var formData = new FormUrlEncodedContent(new[]
				{
					new System.Collections.Generic.KeyValuePair<string, string>("grant_type", "client_credential"),
					new System.Collections.Generic.KeyValuePair<string, string>("client_id", sensorConfig.ClientId),
					new System.Collections.Generic.KeyValuePair<string, string>("client_secret", sensorConfig.ClientSecret)
				});

				Logger.Debug("Requesting token from {TokenUrl}", sensorConfig.TokenUrl);

				var response = await httpClient
					.PostAsync(sensorConfig.TokenUrl, formData, ct);
				response.EnsureSuccessStatusCode();

				var jsonString = await response.Content.ReadAsStringAsync();
				Logger.Debug("Token response received");

				using var tokenDoc = JsonDocument.Parse(jsonString);
				// TryGetProperty needs an object root, so a token response that is an array or a
				// scalar throws InvalidOperationException, which the last catch handles.
				if (!tokenDoc.RootElement.TryGetProperty("access_token", out var accessTokenProp))
				{
					throw new JsonException("Token response did not contain access_token");
				}
				// GetString gives null for a JSON null, which is caught here, and it throws for a
				// number or any other non-string value.
				var accessToken = accessTokenProp.GetString()
					?? throw new JsonException("access_token was null");

				// Math.Min keeps Substring in range, so a six-character token is logged whole
				// instead of throwing.
				Logger.Debug("Acquired access_token (first 10 chars): {Token}", accessToken.Substring(0, Math.Min(10, accessToken.Length)));
				return accessToken;
			}
			catch (HttpRequestException hre)
			{
				Logger.Error(hre, "HTTP error acquiring token from {TokenUrl}", sensorConfig.TokenUrl);
				throw;
			}
			catch (JsonException jex)
			{
				Logger.Error(jex, "JSON error parsing token response");
				throw;
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Unexpected error in AcquireTokenAsync");
				throw;
			}
		}
	}
}
