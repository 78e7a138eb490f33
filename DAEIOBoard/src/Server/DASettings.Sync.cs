using System;
using Newtonsoft.Json.Linq;

namespace DAEIOBoard
{
    public static partial class DASettings
    {
        /// <summary>
        /// Stores the organisation settings that the server returns with a login (see
        /// DAServer.Authenticate); the program itself only reads them.
        /// </summary>
        internal static void ApplyServerSettings(JToken login)
        {
            OrganizationSys = login.Value<int>("OrganizationSys");
            UserSys = login.Value<int>("UserSys");
            HealthCare = login.Value<bool>("HealthCare");
            DefaultRollCallProfile = login["DefaultRollCallProfile"]?.ToObject<Guid?>();
            ServerTimeZoneOffSet = login.Value<int?>("ServerTimeZoneOffset");
            if (ServerTimeZoneOffSet != null)
                DACommon.CurrentObject.DAServer.ServerTimeZoneOffset = new TimeSpan(0, ServerTimeZoneOffSet.Value, 0);
        }
    }
}
