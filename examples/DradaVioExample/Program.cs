/*
 * Drives the analysis manager once from a console: it subscribes to failures, reports an app
 * launch, adds a user attribute, reports a page load and a custom event, then waits for Enter.
 */
using System;
using System.Collections.Generic;
using DradaVio;

namespace DradaVioExample
{
    class Program
    {
        static void Main()
        {
            // The handler is attached before any report call, so failures raised during the calls
            // below can reach the console.
            BelviLixAnalysisManager.ExceptionAction += e => Console.WriteLine("ExceptionAction: " + e.Message);

            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // The same current Unix time in seconds is passed for both time arguments.
            BelviLixAnalysisManager.ReportAppLaunch("DradaVioExample", "1.0.0", DataServicesPlatform.direct_package, now, now, "DradaVioExample", false);
            BelviLixAnalysisManager.AddUserInfoKeyValue("plan", "trial");
            BelviLixAnalysisManager.ReportPageLoad("MainPage");
            BelviLixAnalysisManager.ReportCustomEvent("export_click", new List<KeyValuePair<string, object>>
            {
                new KeyValuePair<string, object>("format", "pdf")
            });

            Console.WriteLine("Records queued; press Enter to quit.");
            // Keeps the process alive until Enter is pressed.
            Console.ReadLine();
        }
    }
}
