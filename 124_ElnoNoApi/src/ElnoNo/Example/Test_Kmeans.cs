/*
 * Calls KmeansClustersV2 a hundred times for one fixed dataset id, printing each call's elapsed
 * seconds, the returned item count and the number of distinct non-null ClusterId values.
 */
using System;
using ElnoNo.Api;
using ElnoNo.Client;
using ElnoNo.Model;
using System.Linq;

namespace ElnoNo.Example
{
    public class Test_Kmeans
    {
        public void TestKmeans()
        {
            var apiInstance = new KmeansControllerApi(VH_ApiContainer.Common.Basepath);


            // The catch is inside the loop, so a failed round prints its message and the remaining
            // rounds still run.
            for (int i = 0; i < 100; i++)
            {
                try
                {

                    var timer = new System.Diagnostics.Stopwatch();
                    timer.Start();
                    string datasetId = "a38eb18c-8a61-46c1-ab3c-7b6a36893f8a";
                    var list = apiInstance.KmeansClustersV2(datasetId);

                    timer.Stop();
                    Console.WriteLine("total time " + timer.Elapsed.TotalSeconds);

                    Console.WriteLine("list.Count " + list.Count);
                    // Nulls are dropped before Distinct, so ClusterIds A, A, null, B give a
                    // parent.Count of 2.
                    var parent = list.Select(x => x.ClusterId).Where(x => x != null).Distinct().ToList();

                    Console.WriteLine("parent.Count " + parent.Count);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Exception when calling KmeansControllerApi.KmeansClusters: " + e.Message);
                }

            }
        }


    }
}
