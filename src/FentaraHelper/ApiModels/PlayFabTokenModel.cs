/*
 * PlayFabTokenProvider.ExtractToken deserializes into this type and reads only data.EntityToken,
 * leaving TokenExpiration unread.
 */
using System;

namespace ObreRel.ApiModels
{
    public class PlayFabTokenModel
    {
        public PlayFabTokenModelData data { get; set; }
    }

    public class PlayFabTokenModelData
    {
        public string EntityToken { get; set; }

        public DateTime TokenExpiration { get; set; }
    }
}
