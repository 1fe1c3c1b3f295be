/*
 * Posts one message to a company's SMS gateway and turns the reply into one smsResponseList entry
 * per recipient, so callers check responsesuccessfull per number instead of catching exceptions.
 */
using System;
using System.Collections.Generic;
using BradaBex.Models;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace BradaBex
{
    // Sends a text through the bulk-SMS gateway at SMSURL.
    // Request (POST, JSON): {"apikey", "username", "senderid", "mobile", "message"}.
    // Reply: {"responses": [{"response-code": 200, "response-description": "Success", "mobile", "messageid", "networkid"}, ...]},
    // one entry per recipient; a refused request gets {"response-code", "response-description"} without "responses".
    // A failed send is logged and comes back as one entry for the number with responsesuccessfull false; it never throws.
    public class SMSHandler
    {
        public List<smsResponseList> sendsms(smslist sms)
        {
            List<smsResponseList> results = new List<smsResponseList>();
            // Local time is set first, so an entry built in the catch still has a time if the
            // time-zone conversion below throws.
            DateTime now = DateTime.Now;
            try
            {
                // Converts server time to the zone named by GlobalMethod.timezone; an unknown zone
                // id throws and lands in the catch.
                now = TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.Now, TimeZoneInfo.Local.Id, GlobalMethod.timezone);

                RestClient client = new RestClient(sms.SMSURL);
                RestRequest request = new RestRequest(Method.POST);
                request.AddJsonBody(new
                {
                    apikey = sms.SMsAPIKey,
                    username = sms.SMsUserName,
                    senderid = sms.SMsSenderID,
                    mobile = sms.MobileNo,
                    message = sms.SMSText
                });
                IRestResponse response = client.Execute(request);
                // A transport error or non-2xx status is turned into an exception so it reaches
                // the single failure path below.
                if (!response.IsSuccessful)
                {
                    throw new ArgumentException("SMS gateway answered " + (int)response.StatusCode + " " + (response.ErrorMessage ?? response.Content));
                }

                JObject reply = JObject.Parse(response.Content);
                JArray responses = reply["responses"] as JArray;
                if (responses == null || responses.Count == 0)
                {
                    throw new ArgumentException("SMS gateway refused the message: " + reply["response-code"] + " " + reply["response-description"]);
                }

                foreach (JToken entry in responses)
                {
                    // Reading the code as a string lets a numeric 200 in the JSON compare equal to
                    // "200"; any other code, 201 included, marks the entry Failed.
                    string code = (string)entry["response-code"];
                    // For the mobile field, the gateway's echo of the number wins; without it the
                    // requested number is used, and empty text if both are null.
                    results.Add(new smsResponseList
                    {
                        responsecode = code,
                        responsedescription = (string)entry["response-description"],
                        responsemobile = (string)entry["mobile"] ?? sms.MobileNo ?? "",
                        responsemessageid = (string)entry["messageid"],
                        responsenetworkid = (string)entry["networkid"],
                        responsestatus = code == "200" ? "Sent" : "Failed",
                        responseTransDate = now,
                        responsesuccessfull = code == "200"
                    });
                }
            }
            catch (Exception ex)
            {
                GlobalMethod.LogError("sendsms", sms.MobileNo + ": " + ex.Message);
                // Drops entries already added, so a reply that throws part-way through the loop
                // still yields exactly one failed entry.
                results.Clear();
                results.Add(new smsResponseList
                {
                    responsecode = "",
                    responsedescription = ex.Message,
                    responsemobile = sms.MobileNo ?? "",
                    responsestatus = "Failed",
                    responseTransDate = now,
                    responsesuccessfull = false
                });
            }
            return results;
        }
    }
}
