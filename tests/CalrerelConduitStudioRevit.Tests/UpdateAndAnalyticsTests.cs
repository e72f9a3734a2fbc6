/*
 * Tests that the UpdateAvailable command and AnalyticsController take their targets from the
 * add-in's Properties.Settings. Each test saves the setting values it overwrites and points them
 * at something on this machine: a shell script for the update link, a loopback HTTP listener for
 * analytics. Each test restores those values in a finally block. Sharing the collection keeps
 * these edits from overlapping other tests that read the same settings.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using Calrerel.ConduitStudio.Revit.Controllers;
using Calrerel.ConduitStudio.Revit.Helpers;
using Calrerel.ConduitStudio.Revit.Models;
using Xunit;

namespace Calrerel.ConduitStudio.Revit.Tests
{
    /// <summary>
    /// The update link and the usage analytics follow the add-in's settings,
    /// which the tests point at this machine.
    /// </summary>
    [Collection("Shared settings")]
    public class UpdateAndAnalyticsTests
    {
        private static Properties.Settings Settings => Properties.Settings.Default;

        [Fact]
        public void UpdateAvailable_OpensTheLinkOfTheSetting()
        {
            // A link the shell opens: here a script that leaves a mark.
            string folder = Path.Combine(Path.GetTempPath(), "ConduitStudioTests", Guid.NewGuid().ToString("N"));
            // A new folder per run, named by a fresh GUID, keeps a mark left by an earlier run
            // from passing this test.
            Directory.CreateDirectory(folder);
            string script = Path.Combine(folder, "open.sh"), mark = Path.Combine(folder, "opened");
            File.WriteAllText(script, "#!/bin/sh\ntouch '" + mark + "'\n");
            // The script needs the executable bit before the shell can run it as a link;
            // WaitForExit makes sure chmod has finished before the command runs.
            System.Diagnostics.Process.Start("chmod", "+x '" + script + "'").WaitForExit();
            object link = Settings["updaterAddress"];
            try
            {
                Settings["updaterAddress"] = script;
                string message = string.Empty;
                Assert.Equal(Autodesk.Revit.UI.Result.Succeeded, new RunModel().UiApp.RunExternalCommand(new UpdateAvailable(), ref message, new ElementSet()));
                // The link opens in another process, so the test polls for the mark up to 50 times
                // at 100 ms, about five seconds, before asserting.
                for (int i = 0; i < 50 && !File.Exists(mark); i++) System.Threading.Thread.Sleep(100);
                Assert.True(File.Exists(mark));
            }
            finally
            {
                Settings["updaterAddress"] = link;
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void Analytics_ArePostedToTheSettingsAddress_OnlyWhenEnabled()
        {
            // Binding port 0 lets the OS choose a free loopback port, which is read back from the
            // endpoint.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            // The probe is stopped so that HttpListener can bind the same port.
            probe.Stop();
            object address = Settings["analyticsMeasureID"], body = Settings["analyticsPostData"];
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            try
            {
                Settings["analyticsMeasureID"] = "http://127.0.0.1:" + port + "/collect?user=";
                Settings["analyticsPostData"] = "v=1";
                // Replacing lftSettings whole gives a known userGuid, u1, which must appear as the
                // user query value.
                LFTSettings.lftSettings = new LFTRibbonSettings { submitAnalytics = false, userGuid = "u1" };
                // One pending context serves both calls; if the disabled call had posted anything,
                // this task would already be complete.
                Task<HttpListenerContext> next = listener.GetContextAsync();

                AnalyticsController.SubmitWebAnalytics("ConduitStudio", "tool", "off");
                // No request within one second is taken as the disabled case sending nothing.
                Assert.False(next.Wait(1000));

                LFTSettings.lftSettings.submitAnalytics = true;
                AnalyticsController.SubmitWebAnalytics("ConduitStudio", "tool", "on");
                Assert.True(next.Wait(10000));
                HttpListenerRequest request = next.Result.Request;
                Assert.Equal("POST", request.HttpMethod);
                // The query is the setting's suffix "user=" followed by the userGuid, then
                // software, tool and action taken from the call's arguments.
                Assert.Equal("?user=u1&software=ConduitStudio&tool=tool&action=on", request.Url.Query);
                Task<string> read = new StreamReader(request.InputStream).ReadToEndAsync();
                Assert.True(read.Wait(10000));
                // The request body is the analyticsPostData setting unchanged.
                Assert.Equal("v=1", read.Result);
                next.Result.Response.Close();
            }
            finally
            {
                // Abort cancels any pending context and releases the port, even after a failed
                // assertion.
                listener.Abort();
                Settings["analyticsMeasureID"] = address;
                Settings["analyticsPostData"] = body;
            }
        }
    }
}
