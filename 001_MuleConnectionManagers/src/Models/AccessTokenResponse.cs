/*
 * Holds the token fields parsed from the JSON token and login responses.
 */
using Newtonsoft.Json;

namespace MuleConnectionManagers.Models;

internal class AccessTokenResponse
{
    [JsonProperty("access_token")]
    public string? AccessToken { get; set; }

    [JsonProperty("expires_in")]
    public int? ExpiresIn { get; set; }

    [JsonProperty("token_type")]
    public string? TokenType { get; set; }
}
