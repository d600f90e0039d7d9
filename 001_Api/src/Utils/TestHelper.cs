/*
 * Test switches and a repeating request routine. RunTestTask starts CheckTokenChanged on the
 * ApiHelper object. While the application plays, the routine runs ten rounds of requests and then
 * waits 30 seconds. Each round requests a sequence, saves the collected logs as error "test",
 * writes a result, forces a token reload and fetches the last topic, waiting for each callback
 * before going on.
 */
using System.Collections;
using UnityEngine;

namespace Utils
{
public class TestHelper
{
    public static string[] testPcNames = new[]
    {
        "DESKTOP-EXAMPLE1",
    };

    public static bool IsTestMode => false;

    /// <summary>
    /// Read by StatManager; when true, the statistics save is created with its fourth argument
    /// false.
    /// </summary>
    internal static bool TestSaves = false;

    internal static void RunTestTask()
    {
        Api.ApiHelper.GetHelper().StartCoroutine(CheckTokenChanged());
    }

    static IEnumerator CheckTokenChanged()
    {
        while (Application.isPlaying)
        {
            for (int i = 0; i < 10; i++)
            {
                var done = false;
                Session.I.RequestSorobanSequence(
                    new int[1], GameType.Minus, 1, Capacity.One, "", "", false, (seq) =>
                    {
                        done = true;
                    });

                // WaitUntil checks done every frame, so the routine stays here if the callback
                // never runs.
                yield return new WaitUntil(() => done);

                done = false;
                done = false;
                Api.ErrorApi.Save("test", LogHelper.logs.ToString());

                yield return new WaitForSeconds(1f);

                done = false;
                Session.I.RequestWriteResult((bool flag) =>
                    {
                        done = true;
                    },
                    new int[1], GameType.Minus, 4, 0, 0, 0, 0, false, "", "", 1);


                yield return new WaitUntil(() => done);

                Api.ApiHelper.ForceReloadToken();
                yield return new WaitForSeconds(1f);

                done = false;
                Api.UserApi.GetLastTopic(result =>
                {
                    done = true;
                });

                yield return new WaitUntil(() => done);
            }

            yield return new WaitForSeconds(30f);
        }
    }
}
}
