/*
 * Copies each key and value of a string dictionary into Dapper DynamicParameters, so queries can
 * bind names built at run time.
 */
using Dapper;
using System.Collections.Generic;

namespace Salamandra.DataAccess.Utils
{
    public static class ParametersUtils
    {
        public static DynamicParameters GetAsDynamicParameters(this Dictionary<string, string> parameters)
        {
            var dynamicParameters = new DynamicParameters();

            foreach (var item in parameters)
            {
                dynamicParameters.Add(item.Key, item.Value);
            }

            return dynamicParameters;
        }
    }
}
