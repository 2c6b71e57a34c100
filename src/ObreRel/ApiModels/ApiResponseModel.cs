/*
 * Holds the token endpoint's JSON reply: an error text or an access token.
 */
namespace ObreRel;

internal class ApiResponseModel
{
  public string Error { get; set; }
  public string access_token { get; set; }
}
