/*
 * Turns a list of assembly file paths into instances of every exported, non-abstract type
 * assignable to CustomMetric. The paths are copied into a list when the object is built, and
 * LoadCustomMetrics walks them in order. A file that fails to load is reported on standard error
 * and skipped, so the other files still load.
 */
using System;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using IXREMEX.ReportService.CustomMetricBase;

namespace IXREMEX.ReportService.Core
{
    public class CustomMetricLoader
    {
        private readonly List<string> _customMetricDlls;
        
        public CustomMetricLoader(IEnumerable<string> customMetrics)
        {
            // A null sequence stays null, so LoadCustomMetrics returns null instead of an empty
            // list.
            _customMetricDlls = customMetrics == null ? null : customMetrics.ToList();
        }

        public List<CustomMetric> LoadCustomMetrics()
        {
            if (_customMetricDlls == null) return null;

            var customMetrics = new List<CustomMetric>();

            //Load dll from folder
            foreach (var customMetricDll in _customMetricDlls)
            {
                try
                {
                    //Load assembly into memory
                    var loadedCustom = Assembly.LoadFile(Path.GetFullPath(customMetricDll));

                    //Check if null
                    if (loadedCustom == null) continue;
                    var exportedTypes = loadedCustom.GetExportedTypes().ToList();


                    // Activator.CreateInstance calls each type's parameterless constructor; a type
                    // without one throws, sending this file to the catch.
                    customMetrics.AddRange(exportedTypes.Where(x => typeof(CustomMetric).IsAssignableFrom(x) && !x.IsAbstract).Select(customMetricType => (CustomMetric)Activator.CreateInstance(customMetricType)));
                }
                catch (Exception exception)
                {
                    Console.Error.WriteLine("Custom metrics of " + customMetricDll + " not loaded: " + exception);
                }


            }

            return customMetrics;
        }
    }
}
