// Plain stand-in of the vendor manager's JSON request dispatcher: answers each well-formed request with its name.
using dorrono.Base;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace dorronoManager.RequestReceiver
{
    public class RequestReceiver
    {
        public string JsonResponse { get; private set; } = "";

        public RequestReceiver()
        {
        }

        public int receiveRequest(string json)
        {
            JsonResponse = "";
            JObject request;
            try
            {
                request = JObject.Parse(json);
            }
            catch (JsonException ex)
            {
                dorronoLogging.Log(CoderE.General, ex, "RequestReceiver.receiveRequest: malformed request " + json.ToStringWithQuotationMarks());
                return 0;
            }

            JObject response = new JObject
            {
                ["request"] = request["request"],
                ["result"] = 1
            };
            JsonResponse = response.ToString(Formatting.None);
            dorronoLogging.Log(CoderE.General, SeverityE.Info, "RequestReceiver.receiveRequest: " + JsonResponse);
            return 1;
        }
    }
}
