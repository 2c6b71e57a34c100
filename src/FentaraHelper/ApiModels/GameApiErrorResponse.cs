/*
 * Shapes an error reply as an integer status and a name, plus a nested metadata object that
 * carries the message text.
 */
namespace ObreRel.ApiModels
{
    public class GameApiErrorResponse
    {
        public class GameApiErrorResponseMetadata
        {
            public string message { get; set; }
        }

        public int status { get; set; }
        public GameApiErrorResponseMetadata metadata { get; set; }
        public string name { get; set; }
    }
}
