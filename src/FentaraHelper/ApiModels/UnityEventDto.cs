/*
 * Names an event with its user and UUID, plus a string-keyed set of untyped parameter values.
 */
using System.Collections.Generic;

namespace ObreRel.ApiModels
{
    public class UnityEventDto
    {
        public string eventName { get; set; }
        public string userID { get; set; }
        public string eventUUID { get; set; }
        public Dictionary<string, object> eventParams { get; set; }
    }
}
