/*
 * Holds an IsValid flag with Message, UserId and Sid strings.
 */
namespace ObreRel.ApiModels
{
  public class ValidateTokenModel
  {
    public bool IsValid { get; set; }
    public string Message { get; set; }
    public string UserId { get; set; }
    public string Sid { get; set; }
  }
}
