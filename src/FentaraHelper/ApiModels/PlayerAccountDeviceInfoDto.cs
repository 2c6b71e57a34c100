/*
 * Links a device id to a player account id, with a flag for whether the player is playing.
 */
namespace ObreRel.ApiModels
{
    public class PlayerAccountDeviceInfoDto
    {
        public bool IsPlaying { get; set; }
        public string DeviceId { get; set; }
        public string PlayerAccountId { get; set; }
    }
}
