/*
 * Reads evaluation and management service data over RPC and keeps the built EMLevelOfService array
 * in a static cache for the life of the process. GetEMOptions builds the cache on first use. It
 * finds the office-visit line among the BGOVEM GETSL results, sends two of its fields to BGOVEM
 * GETDATA, and has EMFactory turn the returned lines into levels of service. IsNewPatient is a
 * separate, uncached check against the current context patient.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORVOTRO.Model;
using CDACommon.VueCentric;

namespace NORVOTRO.Repository
{
    public static class EMRepository
    {
        /// <summary>
        /// Null until the first GetEMOptions call; after that, every call returns this same array
        /// instance.
        /// </summary>
        static EMLevelOfService[] _emCache;
        /// <summary>
        /// Gets cached E&M service levels used for RSI/ROS, Physical Exam, and MDM (Medical Decision making)
        /// </summary>
        /// <returns></returns>
        public static EMLevelOfService[] GetEMOptions()
        {
            return _emCache ?? (_emCache = _buildEMCache());
        }
        /// <summary>
        /// Gets if the current visit has previous visits in the history
        /// </summary>
        /// <returns></returns>
        public static bool IsNewPatient()
        {
            // Sends the handle of the patient in the current Context and returns the RPC's boolean
            // result as is.
            return RpcClient.CallBool("BGOUTL FIRVIS", Context.Patient.Handle);
        }
        /// <summary>
        /// Returns a fully built candidate of EM used to build EM options based on RPCs
        /// </summary>
        /// <returns></returns>
        private static EMLevelOfService[] _buildEMCache()
        {
            var levelsOfService = _getEMServiceLevels();
            // Matching with '^' on both sides means the line has at least three '^'-separated
            // fields, so split[2] below exists.
            var officeVisit = levelsOfService.FirstOrDefault(x => x.Contains("^OFFICE VISIT^"));
            if (officeVisit == null) throw new InvalidOperationException("E&M: No entry found for 'OFFICE VISIT' service level in results of 'BGOVEM GETSL'.");
            var split = officeVisit.Split('^');
            // For a line such as "12^OFFICE VISIT^7", sLevelIEN is "12" and stypIEN is "7", and
            // BGOVEM GETDATA receives "12;7".
            var sLevelIEN = split[0];
            var stypIEN = split[2];
            var rsiRos = _getEMDefinitions(sLevelIEN, stypIEN);
            var factory = new EMFactory();
            _emCache = factory.GetLevelsOfService(rsiRos).ToArray();
            return _emCache;
        }
        /// <summary>
        /// Gets the lines of the result of "BGOVEM GETSL", used to see possible lines for different EM services
        /// </summary>
        /// <returns></returns>
        static IList<string> _getEMServiceLevels()
        {
            return RpcClient.CallList("BGOVEM GETSL", 0);
        }
        /// <summary>
        /// Gets the lines of the result of "BGOVEM GETDATA", used to see options for an EM service level
        /// </summary>
        /// <param name="serviceTypeIen"></param>
        /// <param name="serviceLevelIen"></param>
        /// <returns></returns>
        static IList<string> _getEMDefinitions(string serviceTypeIen, string serviceLevelIen)
        {
            return RpcClient.CallList("BGOVEM GETDATA", serviceTypeIen + ";" + serviceLevelIen);
        }
    }
}
