/*
 * Plain data record of a user's email, identifier and UTC creation time.
 */
using System;

namespace ObreRel
{
  public class ReportUserModel
  {
    public string email { get; set; }
    public string userId { get; set; }
    public DateTime userUtcCreated { get; set; }
  }
}
