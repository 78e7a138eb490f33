using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace DAEIOBoard
{
    /// <summary>The integrations with other services that are configured on the server.</summary>
    public class DAIntegration
    {
        /// <summary>The server's table of facial recognition integrations.</summary>
        internal const string FacialRecognitionTable = "FacialRecognitionIntegrations";

        /// <summary>
        /// The facial recognition integrations of the organisation, each read as the settings
        /// type of its service (IntegrationType "Safr" gives IntegrationSettingSafr). Asks the
        /// server at DASettings.WebServiceAddress; throws when it cannot.
        /// </summary>
        public List<IntegrationSetting> GetFacialRecognitionIntegrations()
        {
            JToken answer = DAServer.Call(DASettings.WebServiceAddress, "GetRows", new JObject
            {
                ["userName"] = DASettings.AdminUserName,
                ["password"] = DASettings.AdminPassword,
                ["tableName"] = FacialRecognitionTable,
                ["sinceVersion"] = 0,
                ["take"] = 0
            });

            var integrations = new List<IntegrationSetting>();
            foreach (JObject row in answer["Rows"])
            {
                if ((string)row["IntegrationType"] == "Safr")
                    integrations.Add(row.ToObject<IntegrationSettingSafr>());
                else
                    integrations.Add(row.ToObject<IntegrationSetting>());
            }
            return integrations;
        }
    }
}
