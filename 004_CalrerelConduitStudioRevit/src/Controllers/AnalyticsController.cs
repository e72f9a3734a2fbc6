/*
 * Sends a usage event naming a software, tool and action to a web analytics endpoint on a
 * background task, only when the user's settings allow it. The request address is built from
 * stored setting pieces, the user's GUID and the arguments, and the body is a fixed setting
 * string.
 */
using System;
using System.Threading.Tasks;
using Calrerel.ConduitStudio.Revit.Helpers;

namespace Calrerel.ConduitStudio.Revit.Controllers
{
    public class AnalyticsController
    {

        /// <summary>
        /// As async void it cannot be awaited; the caller continues at the first await while the
        /// request runs on the thread pool.
        /// </summary>
        public static async void SubmitWebAnalytics(string software, string tool, string tool_action)
        {
            await Task.Run(() =>
            {
                if (LFTSettings.lftSettings.submitAnalytics)
                {
                    System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();

                    string postData = Properties.Settings.Default.analyticsPostData;

                    byte[] bytes = encoding.GetBytes(postData);

                    string userGuid = LFTSettings.lftSettings.userGuid;

                    // Any request or response failure is swallowed, so the calling tool is never
                    // interrupted.
                    try
                    {
                        System.Net.WebRequest req = System.Net.WebRequest.Create(Properties.Settings.Default.analyticsMeasureID + userGuid + Properties.Settings.Default.analyticsAPISecret + software + Properties.Settings.Default.analyticsEventName + tool + Properties.Settings.Default.analyticsToolAction + tool_action);
                        req.Method = Properties.Settings.Default.analyticsAPIMethod;
                        req.ContentType = Properties.Settings.Default.analyticsAPIContentType;
                        req.ContentLength = bytes.Length;
                        using (System.IO.Stream body = req.GetRequestStream())
                        {
                            body.Write(bytes, 0, bytes.Length);
                        }

                        System.IO.Stream stream = req.GetResponse().GetResponseStream();
                        System.IO.StreamReader reader = new System.IO.StreamReader(stream);
                        // The response body is read to the end and discarded.
                        reader.ReadToEnd();
                        reader.Close();
                        stream.Close();
                    }
                    catch { }
                }
            });
        }
    }
}
