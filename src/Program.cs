using System;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.Threading;

namespace BradaBex
{
    // Does the host's part that IIS did for Service.svc: serves Service as JSON over HTTP at the base address
    // of the settings (App.config, which plays Web.config's part) until the process is stopped.
    public static class Program
    {
        public static void Main()
        {
            var host = new WebServiceHost(typeof(Service), new Uri(ConfigurationManager.AppSettings["BaseAddress"]));
            // A new Service for every call, as the home host gives a service whose binding has no session.
            host.Description.Behaviors.Find<ServiceBehaviorAttribute>().InstanceContextMode = InstanceContextMode.PerCall;
            var endpoint = host.AddServiceEndpoint(typeof(IService), new System.ServiceModel.WebHttpBinding(), "");
            endpoint.Behaviors.Add(new WebHttpBehavior { DefaultOutgoingResponseFormat = System.ServiceModel.Web.WebMessageFormat.Json });
            host.Open();
            Console.WriteLine("BradaBex service listening at " + ConfigurationManager.AppSettings["BaseAddress"]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
